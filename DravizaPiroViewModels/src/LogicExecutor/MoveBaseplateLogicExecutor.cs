/*
 * Shifts the renderer's translate transformation by dragging with the middle button, or with the
 * left button on the base plate or on an arrestor holding a plate while the move-objects toggle is
 * checked. Init attaches only the mouse-down handler. A qualifying press records the pointer, puts
 * the owner into move-baseplate mode and attaches the move and up handlers. Mouse up or leaving
 * the element detaches them again. Each move adds the pointer delta to the transform, and ending
 * the drag restores a cursor chosen from the ribbon and toggle state.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ViewModels;

namespace Draviza.Piro.ViewModels.LogicExecutor {
    public class MoveBaseplateLogicExecutor : WFELogicExecutorBase {
        /// <summary>old mouse position while moving plate on screen</summary>
        private Point _oldMousePosition;

        public MoveBaseplateLogicExecutor(WorkspaceFrameworkElement wfe)
            : base(wfe) {
        }

        public override void Init() {
            AttachMouseDown();
        }

        /// <summary>
        /// Mouse down on selected plate handler 
        /// </summary>
        protected override void MouseDown(object sender, MouseButtonEventArgs e) {
            try {
                // Stored on every press, even one that starts no drag, because the first move
                // delta is measured from this point.
                _oldMousePosition = e.GetPosition(_owner);
                Plate plateOnArrestor = null;
                // The plate lookup is only done for an arrestor; an empty arrestor leaves
                // plateOnArrestor null and so cannot start a left-button drag.
                if (_owner.MouseLeftButtonDownHittedObject is Arrestor) {
                    plateOnArrestor = _applicationController.GetCurrentProject().Robot.BasePlate.GetPlateOnArrestor(
                        _owner.MouseLeftButtonDownHittedObject as Arrestor);
                }
                // The middle button starts a drag whatever was hit and whatever the toggle state;
                // the left button needs the toggle plus a hit on the base plate or on an occupied
                // arrestor.
                if (e.MiddleButton == MouseButtonState.Pressed ||
                    (_applicationController.IsMoveObjectsToggleButtonChecked
                    && e.LeftButton == MouseButtonState.Pressed
                    && (_owner.MouseLeftButtonDownHittedObject is BasePlate
                        || (_owner.MouseLeftButtonDownHittedObject is Arrestor && plateOnArrestor != null)))) {
                    _owner.ChangeMouseCursor(Cursors.ScrollAll);
                    _owner.IsInMoveBaseplateMode = true;
                    // Move and up handlers exist only while dragging, so pointer moves without a
                    // qualifying press never touch the transform.
                    AttachMouseMove();
                    AttachMouseUp();
                }
            }
            catch (Exception ex) {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }


        /// <summary>
        /// Mouse move handler if moving plate
        /// </summary>
        protected override void MouseMove(object sender, MouseEventArgs e) {
            try {
                if (_owner.IsInMoveBaseplateMode) {
                    Point mousePosition = e.GetPosition(_owner);
                    UpdateMovePlateTranslationOffset(mousePosition);
                }
            }
            catch (Exception ex) {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }

        /// <summary>
        /// Mouse up handler when plate was moved 
        /// </summary>
        protected override void MouseUp(object sender, MouseButtonEventArgs e) {
            try {
                // Handlers are detached before the mode flag is cleared, so no later move event
                // can shift the transform after the drag ends.
                DetachMouseMove();
                DetachMouseUp();
                EndMoveBaseplate();
            }
            catch (Exception ex) {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }

        /// <summary>
        /// Cursor priority after a drag: the plate cursor while a ribbon plate is chosen, then
        /// ScrollAll while the move toggle stays checked, otherwise null for the default cursor.
        /// </summary>
        private void EndMoveBaseplate() {
            if (_applicationController.IsRibbonPlateSelected) {
                _owner.ChangeMouseCursor(PiroCursors.PlateCursor);
            }
            else if (_applicationController.IsMoveObjectsToggleButtonChecked) {
                _owner.ChangeMouseCursor(Cursors.ScrollAll);
            }
            else {
                _owner.ChangeMouseCursor(null);
            }
            _owner.IsInMoveBaseplateMode = false;
        }

        /// <see cref="WFELogicExecutorBase"/>
        public override void NotifyMouseLeave() {
            try {
                // Leaving without an active drag returns early, so the current cursor is left
                // untouched.
                if (!_owner.IsInMoveBaseplateMode) {
                    return;
                }
                DetachMouseMove();
                DetachMouseUp();
                EndMoveBaseplate();
            }
            catch (Exception ex) {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }

        /// <summary>
        /// Updates plate translation offset while moving plate
        /// depending on mouse position
        /// </summary>
        /// <param name="mousePosition">current mouse position</param>
        private void UpdateMovePlateTranslationOffset(Point mousePosition) {
            // Example: old (100, 50) and new (110, 45) add 10 to X and -5 to Y; the stored point
            // then becomes (110, 45), so each move applies only its own increment.
            double tmpTranslationOffsetX = mousePosition.X - _oldMousePosition.X;
            double tmpTranslationOffsetY = mousePosition.Y - _oldMousePosition.Y;
            Renderer.TranslateTransformation.X += tmpTranslationOffsetX;
            Renderer.TranslateTransformation.Y += tmpTranslationOffsetY;
            _oldMousePosition = mousePosition;
        }
    }
}
