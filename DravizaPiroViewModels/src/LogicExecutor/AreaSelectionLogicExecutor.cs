/*
 * Turns a left-button drag on the workspace element into a rectangle on the deck and the positions
 * inside it. A qualifying press stores the start point, and each later move rebuilds the
 * rectangle. Each move asks the base plate for the positions in that rectangle, marks them in the
 * renderer and redraws a dashed frame. Release or leaving the element clears the frame and
 * restores the controller's marked items. Other executors read the owner's IsInAreaSelectionMode
 * flag, which is set on the first real move and cleared on release or leave.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ViewModels;

namespace Draviza.Piro.ViewModels.LogicExecutor
{
    /// <summary>
    /// Selects the positions inside a rectangle dragged with the left button. A drag starts on
    /// empty deck or a plate, or anywhere during a fluid transport, where the positions become
    /// the transport's target (the fluid transport logic reads SelectedItems); otherwise they are
    /// selected on release. Attached after the other executors, so they see the mode on release.
    /// </summary>
    public class AreaSelectionLogicExecutor : WFELogicExecutorBase
    {
        /// <summary>
        /// In screen pixels: a shorter move is still a click.
        /// </summary>
        private const double MinimumDragDistance = 4;

        /// <summary>
        /// Null when no drag can begin; it is set only by a press that qualifies.
        /// </summary>
        private Point? _startPoint;
        private Rect _selectedArea = Rect.Empty;
        /// <summary>
        /// Kept after release so it can still be read, and reset to empty on each qualifying press.
        /// </summary>
        private ReadOnlyCollection<ModelBase> _selectedItems = new List<ModelBase>().AsReadOnly();
        /// <summary>
        /// Created on the first frame of a drag and removed and set to null when the frame is
        /// cleared.
        /// </summary>
        private DrawingVisual _frameVisual;

        public AreaSelectionLogicExecutor(WorkspaceFrameworkElement wfe)
            : base(wfe)
        {
        }

        public override void Init()
        {
            AttachMouseLeftButtonDown();
            AttachMouseMove();
            AttachMouseLeftButtonUp();
        }

        /// <summary>
        /// The positions in the last dragged rectangle.
        /// </summary>
        public ReadOnlyCollection<ModelBase> SelectedItems
        {
            get { return _selectedItems; }
        }

        /// <summary>
        /// The last dragged rectangle, in deck coordinates.
        /// </summary>
        public Rect SelectedArea
        {
            get { return _selectedArea; }
        }

        protected override void MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Cleared first so that a press ignored below cannot reuse the start point of an
            // earlier drag.
            _startPoint = null;
            // While any move state or the move toggle is active, or a ribbon plate is selected,
            // the press belongs to other logic and no drag starts.
            if (_owner.IsInMoveContentState || _owner.IsInMovePlateState || _owner.IsInMoveBaseplateMode ||
                _applicationController.IsMoveObjectsToggleButtonChecked || _applicationController.IsRibbonPlateSelected)
                return;
            ModelBase hittedObject = _owner.MouseLeftButtonDownHittedObject;
            // In fluid transport mode a drag may start on anything; otherwise a press on a
            // position, content or functional area is left to the click logic.
            if (_applicationController.IsInFluidTranportMode || !(hittedObject is Position || hittedObject is Content || hittedObject is FunctionalArea))
            {
                _startPoint = e.GetPosition(_owner);
                // Emptied here, so a press that never becomes a drag leaves SelectedItems empty.
                _selectedItems = new List<ModelBase>().AsReadOnly();
            }
        }

        protected override void MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // Ignores moves with no qualifying press, or moves after the button has been let
                // go.
                if (_startPoint == null || e.LeftButton != MouseButtonState.Pressed)
                    return;
                Point point = e.GetPosition(_owner);
                // The threshold applies only before the mode is on; screen offsets of (2,3) give
                // 3.6 and stay a click, while (3,4) gives 5 and starts the selection.
                if (!_owner.IsInAreaSelectionMode && (_owner.PointToScreen(point) - _owner.PointToScreen(_startPoint.Value)).Length < MinimumDragDistance)
                    return;
                _owner.IsInAreaSelectionMode = true;

                TranslateTransform pan = Renderer.TranslateTransformation;
                // A Rect built from two points normalises them, so dragging up or left still gives
                // a positive width and height.
                Rect frame = new Rect(_startPoint.Value, point);
                // Subtracts the pan to get deck coordinates; for example a frame X of 150 with a
                // pan X of 50 gives 100.
                _selectedArea = new Rect(frame.X - pan.X, frame.Y - pan.Y, frame.Width, frame.Height);
                double scale = Renderer.ScalingFactor;
                BasePlate basePlate = Renderer.Project.Robot.BasePlate;
                // Scaling by ScalingFactor reverses the division in
                // VisualBasePlateRenderer.ToPoint, so the range is in the base plate's own units.
                _selectedItems = basePlate.FindPositionsInCoordinateRange(
                    new Coordinates(_selectedArea.Left * scale, _selectedArea.Top * scale),
                    new Coordinates(_selectedArea.Right * scale, _selectedArea.Bottom * scale)).Cast<ModelBase>().ToList().AsReadOnly();
                Renderer.MarkedItems = _selectedItems;
                Renderer.Render();
                // The frame uses the unpanned rectangle because it is drawn in element
                // coordinates.
                DrawFrame(frame);
            }
            catch (Exception ex)
            {
                // Shown in a dialog instead of escaping the mouse event handler.
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }

        protected override void MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Cleared before the mode check, so a plain click also ends the pending drag.
                _startPoint = null;
                // A click that never crossed the threshold changes neither the drawing nor the
                // selection.
                if (!_owner.IsInAreaSelectionMode)
                    return;
                _owner.IsInAreaSelectionMode = false;
                DrawFrame(Rect.Empty);
                // Replaces the positions marked during the drag with the controller's own marked
                // items.
                Renderer.MarkedItems = _applicationController.MarkedItems;
                Renderer.Render();
                // In fluid transport mode the positions stay only in SelectedItems, and an empty
                // rectangle keeps the current selection.
                if (!_applicationController.IsInFluidTranportMode && _selectedItems.Count > 0)
                {
                    _applicationController.ActionSelectItem(_selectedItems.ToList(), _applicationController.IsCtrlPressed, this);
                }
            }
            catch (Exception ex)
            {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }

        public override void NotifyMouseLeave()
        {
            // Only a drag already in selection mode is cancelled here, and its positions are not
            // selected.
            if (!_owner.IsInAreaSelectionMode)
                return;
            _startPoint = null;
            _owner.IsInAreaSelectionMode = false;
            DrawFrame(Rect.Empty);
            Renderer.MarkedItems = _applicationController.MarkedItems;
            Renderer.Render();
        }

        /// <summary>
        /// Draws the dragged frame in element coordinates; an empty frame takes it away.
        /// </summary>
        private void DrawFrame(Rect frame)
        {
            VisualCollection visuals = _owner.RenderTarget.VisualCollection;
            if (frame.IsEmpty)
            {
                // No visual exists when nothing was drawn yet.
                if (_frameVisual != null)
                    visuals.Remove(_frameVisual);
                _frameVisual = null;
                return;
            }
            // The visual is added only once per drag; later moves redraw it in place through
            // RenderOpen.
            if (_frameVisual == null)
            {
                _frameVisual = new DrawingVisual();
                visuals.Add(_frameVisual);
            }
            using (DrawingContext dc = _frameVisual.RenderOpen())
            {
                // Uses the same width as unselected lines at the current zoom, LineWidth divided
                // by LineScaleFactor, like ObjectRenderer.CurrentLineWidth.
                Pen pen = new Pen(Brushes.Black, Renderer.LineWidth / Renderer.LineScaleFactor) { DashStyle = DashStyles.Dash };
                dc.DrawRectangle(null, pen, frame);
            }
        }
    }
}
