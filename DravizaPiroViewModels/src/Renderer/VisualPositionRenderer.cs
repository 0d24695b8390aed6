/*
 * Draws one plate position onto a visual render target as up to three retained WPF visuals: a
 * functional-area shape behind it, an optional text label, and the position itself as a circle or,
 * when nothing is allocated, a cross. Render does nothing unless the base class reports a pending
 * re-render, and each boolean property calls Invalidate when its value actually changes, so
 * callers set flags and then call Render. DrawFunctionalArea runs before DrawPosition because it
 * computes and caches the area bounds that DrawPosition reads for the normalization stroke and the
 * alternative-well hatching. Visuals are reused when they already exist, and DisposeRenderer takes
 * all of them off the target.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.Renderer.ColorManagement;
using Draviza.Piro.ViewModels.Renderer.Visuals;
using System.Globalization;

namespace Draviza.Piro.ViewModels.Renderer
{
    /// <summary>
    /// Wraps a single Position; the renderer passed in supplies the render target, the scaling
    /// factor and the line widths used by every drawing step.
    /// </summary>
    public class VisualPositionRenderer : ObjectRenderer
    {
        private Position _positionToRender;
        /// <summary>
        /// Visuals owned by this renderer; each stays null until first drawn, and the area visual
        /// returns to null whenever the area is cleared or the position is marked.
        /// </summary>
        private FunctionalAreaVisual _functionalAreaVisual;
        private PositionVisual _positionVisual;
        private LabelVisual _labelVisual;
        private bool _isFunctionalAreaSelected;
        private bool _isIncomingFluidTransport;
        private bool _isOutgoingFluidTransport;
        private bool _hasFluidTransport;
        private bool _isHighlighted;
        
        /// <summary>
        /// Bounds of the last drawn functional area, null while no area is shown;
        /// DrawFunctionalArea writes them, DrawPosition reads them, and a non-null _areaX is how
        /// DrawFunctionalArea knows an earlier area visual must be removed.
        /// </summary>
        private double? _areaX = null;
        private double? _areaY = null;
        private double? _areaWidth = null;
        private double? _areaHeight = null;
        
        private bool _isMarked;
        private bool _setPositionHasNoFunctionalArea;
        private bool _markedAsSkipped;
        /// <summary>
        /// Only stored by the DilutionLevel property; the tick marks in DrawPosition count from the
        /// well content's dilution base instead.
        /// </summary>
        private int _dilutionLevel;
        private bool _isPostRunReportRender;
        
        /// <summary>
        /// Only keeps the position; nothing is drawn until Render is called.
        /// </summary>
        public VisualPositionRenderer(Position position, IRenderer renderer) : base(renderer)
        {
            _positionToRender = position;
        }

        public override void Render()
        {
            // Skips all drawing unless the base class reports a pending re-render.
            if (!NeedsReRender)
                return;

            // The area must be computed first: DrawPosition uses _areaX, _areaY, _areaWidth and
            // _areaHeight, which are only set here.
            DrawFunctionalArea();

            // Labels are drawn per position only when the plate uses position labelling.
            if (_positionToRender.Plate.PlateLabelingStrategy == PlateLabelingStrategy.PositionLabeling)
                DrawPositionLabel();

            DrawPosition();

            base.Render();
        }

        private void DrawPositionLabel()
        {
            // The existing label visual is reused; RenderOpen discards its previous content, so
            // when ShowLabel is false the visual ends up empty rather than being removed.
            LabelVisual newVisual = null;
            if (_labelVisual == null)
            {
                newVisual = new LabelVisual();
            }
            else
            {
                newVisual = _labelVisual;
            }

            using (DrawingContext dc = newVisual.RenderOpen())
            {
                // The label point is the position's global coordinates plus the label offset from
                // PositionLabelingInfo.
                double x = _positionToRender.GlobalCoordinates.X + _positionToRender.PositionLabelingInfo.Offset.X;
                double y = _positionToRender.GlobalCoordinates.Y + _positionToRender.PositionLabelingInfo.Offset.Y;

                if (_positionToRender.PositionLabelingInfo.ShowLabel)
                {
                    // A non-null override text takes precedence over the position's
                    // DisplayCoordinate.
                    if (_positionToRender.PositionLabelingInfo.OverwriteDisplayCoordinate != null)
                    {
                        DrawText(_positionToRender.PositionLabelingInfo.OverwriteDisplayCoordinate, x, y, _positionToRender.PositionLabelingInfo.LabelSize, dc);
                    }
                    else
                    {
                        DrawText(_positionToRender.DisplayCoordinate, x, y, _positionToRender.PositionLabelingInfo.LabelSize, dc);
                    }
                }
            }

            var renderT = Renderer.RenderTarget as VisualRenderTarget;

            // The first time, the new visual is added and kept; afterwards the same visual, now
            // redrawn, is removed from the target and added back.
            if (_labelVisual == null)
            {
                renderT.AddVisual(newVisual);
                _labelVisual = newVisual;
            }
            else
            {

                renderT.RemoveVisual(_labelVisual);
                renderT.AddVisual(newVisual);
            }            
        }

        /// <summary>
        /// Draws the text centred on (x, y) in SlateGray with an ArialNarrow typeface and en-US
        /// culture.
        /// </summary>
        private void DrawText(string textString, double x, double y, double size, DrawingContext dc)
        {
            // A null string is turned into an empty one so FormattedText always gets text.
            if (textString == null)
                textString = string.Empty;

            SolidColorBrush foreGround = Brushes.SlateGray;

            if (_functionalAreaVisual != null)
                foreGround = Brushes.SlateGray;

            FormattedText formattedText;
            // The requested size is divided by Renderer.ScalingFactor so the text uses the same
            // scale as the other drawing.
            formattedText = new FormattedText(
                textString,
                CultureInfo.GetCultureInfo("en-us"),
                FlowDirection.LeftToRight,
                new Typeface("ArialNarrow"),
                size/Renderer.ScalingFactor,
                foreGround);

            // Width and height are truncated to int and halved with integer division; for example
            // a width of 37.8 becomes 37, and 37 / 2 is 18, so text centred at x = 100 starts at
            // 82.
            var height = (int) formattedText.Height;
            var width = (int) formattedText.Width;
            var position = new Point(x - (width/2), y - (height/2));

            dc.DrawText(formattedText, position);
        }

        /// <summary>
        /// Finds the functional area to show, works out its bounds and draws it, or removes an
        /// earlier area visual when nothing should be shown.
        /// </summary>
        private void DrawFunctionalArea()
        {
            FunctionalAreaShape functionalAreaShape = FunctionalAreaShape.Rectangle;
            FunctionalArea functionalArea = _positionToRender.FunctionalArea;

            // An alternative well without its own area borrows the area of its parent content.
            if (functionalArea == null)
            {
                if (_positionToRender.Allocation is Well)
                {
                    var well = _positionToRender.Allocation as Well;
                    if (well.IsAlternativeWell && well.AlternativeWellParentContent != null)
                        functionalArea = well.AlternativeWellParentContent.FunctionalArea;
                }
            }

            Brush fillBrush = null;

            // The default fill comes from the colour manager by area type in its unselected form.
            if (functionalArea != null)
                fillBrush = FunctionalAreaColorManagementRenderer.GetBrushForType(functionalArea.GetType(), false);

            // No area and nothing drawn earlier: there is nothing to draw or remove.
            if (functionalArea == null && _areaX == null)
                return;

            // When the position no longer has an area, or is told to draw without one, any area
            // drawn earlier is removed and the cached bounds are cleared, and nothing is drawn.
            if (functionalArea == null || SetPositionHasNoFunctionalArea)
            {
                if (_areaX != null)
                {
                    _areaX = null;
                    _areaY = null;
                    _areaWidth = null;
                    _areaHeight = null;
                    var renderTarget = Renderer.RenderTarget as VisualRenderTarget;
                    renderTarget.RemoveVisual(_functionalAreaVisual);
                    _functionalAreaVisual = null;
                }
                return;
            }

            // In a post-run report only reaction areas stay visible, with a gradient fill; any
            // other area is taken off the target.
            if (IsPostRunReportRender && functionalArea != null)
            {
                if (functionalArea is ReactionArea)
                {

                    // The gradient runs from a light red at the offset-origin toward white; the
                    // brush is frozen after its stops are added, so it cannot be changed
                    // afterwards.
                    fillBrush =
                        new RadialGradientBrush()
                            {
                                GradientOrigin = new Point(0.2, 0.2),
                                Center = new Point(0.5, 0.5),
                                RadiusX = 0.8,
                                RadiusY = 0.8
                            };

                    (fillBrush as RadialGradientBrush).GradientStops.Add(
                    new GradientStop(
                    Color.FromRgb(255, (byte)(150), (byte)(150))
                  , 0.0));

                    (fillBrush as RadialGradientBrush).GradientStops.Add(
                    new GradientStop(
                    Colors.White
                    , 1.2));

                    fillBrush.Freeze();
                }
                else
                {
                    // Same clearing as the no-area case above: bounds reset, visual removed and
                    // field set to null.
                    _areaX = null;
                    _areaY = null;
                    _areaWidth = null;
                    _areaHeight = null;
                    var renderTarget = Renderer.RenderTarget as VisualRenderTarget;
                    renderTarget.RemoveVisual(_functionalAreaVisual);
                    _functionalAreaVisual = null;
                    return;
                }

            }

            // Explicit location info wins: bounds are global coordinates plus the offset, and
            // width and height are taken as given, with no division by ScalingFactor.
            if (_positionToRender.FunctionalAreaLocationInfo != null)
            {
                functionalAreaShape = _positionToRender.FunctionalAreaLocationInfo.AreaFunctionalAreaShape;

                _areaX = _positionToRender.GlobalCoordinates.X +
                         _positionToRender.FunctionalAreaLocationInfo.Offset.X;

                _areaY = _positionToRender.GlobalCoordinates.Y +
                         _positionToRender.FunctionalAreaLocationInfo.Offset.Y;

                _areaWidth = _positionToRender.FunctionalAreaLocationInfo.Width;
                _areaHeight = _positionToRender.FunctionalAreaLocationInfo.Height;
            }
            else
            {
                // Without location info each edge lies halfway to the nearest position on that
                // side. Example with ScalingFactor 10: position X 10000, left neighbour 7000,
                // right 14000 gives _areaX = (10000 - 1500) / 10 = 850, a right edge of (10000 +
                // 2000) / 10 = 1200, and _areaWidth = 350.
                Plate plate = _positionToRender.Plate;

                Position left = plate.FindNearestPosition(_positionToRender, Orientation.Left);
                Position right = plate.FindNearestPosition(_positionToRender, Orientation.Right);
                Position top = plate.FindNearestPosition(_positionToRender, Orientation.Up);
                Position bottom = plate.FindNearestPosition(_positionToRender, Orientation.Down);

                // A missing neighbour on one side mirrors the other side, so a position at a plate
                // edge gets a symmetric box; only with no neighbour on either side do the diameter
                // fallbacks below apply.
                if (left == null && right != null) left = right;
                if (right == null && left != null) right = left;
                if (top == null && bottom != null) top = bottom;
                if (bottom == null && top != null) bottom = top;

                // With no horizontal neighbours the box spans one full diameter on each side of
                // the centre.
                if (left == null)
                {
                    _areaX = (_positionToRender.GlobalCoordinates.X - _positionToRender.Allocation.Diameter);
                    _areaX = _areaX / Renderer.ScalingFactor;
                }
                else
                {
                    double tempX = left.GlobalCoordinates.X;
                    double distance = _positionToRender.GlobalCoordinates.X - tempX;
                    if (distance < 0) distance = -(distance);
                    _areaX = _positionToRender.GlobalCoordinates.X - (distance / 2);
                    _areaX = _areaX / Renderer.ScalingFactor;
                }

                if (right == null)
                {
                    double temp = _positionToRender.GlobalCoordinates.X + _positionToRender.Allocation.Diameter;
                    temp = temp / Renderer.ScalingFactor;
                    _areaWidth = temp - _areaX;
                }
                else
                {
                    double tempX = right.GlobalCoordinates.X;
                    double distance = tempX - _positionToRender.GlobalCoordinates.X;
                    if (distance < 0) distance = -(distance);
                    double temp = _positionToRender.GlobalCoordinates.X + (distance / 2);
                    temp = temp / Renderer.ScalingFactor;
                    _areaWidth = temp - _areaX;
                }

                // With no vertical neighbours the box spans diameter / 1.5 above and below.
                // Example: Y 5000, diameter 3000, ScalingFactor 10 gives _areaY = (5000 - 2000) /
                // 10 = 300, a bottom of 700 and _areaHeight = 400.
                if (top == null)
                {
                    _areaY =
                        (_positionToRender.GlobalCoordinates.Y - (_positionToRender.Allocation.Diameter / 1.5));
                    _areaY = _areaY / Renderer.ScalingFactor;
                }
                else
                {
                    double tempY = top.GlobalCoordinates.Y;
                    double distance = _positionToRender.GlobalCoordinates.Y - tempY;
                    if (distance < 0) distance = -(distance);
                    _areaY = _positionToRender.GlobalCoordinates.Y - (distance / 2);
                    _areaY = _areaY / Renderer.ScalingFactor;
                }

                if (bottom == null)
                {
                    double temp =
                        _positionToRender.GlobalCoordinates.Y + (_positionToRender.Allocation.Diameter / 1.5);
                    temp = temp / Renderer.ScalingFactor;
                    _areaHeight = temp - _areaY;
                }
                else
                {
                    double tempY = bottom.GlobalCoordinates.Y;
                    double distance = tempY - _positionToRender.GlobalCoordinates.Y;
                    if (distance < 0) distance = -(distance);
                    double temp = _positionToRender.GlobalCoordinates.Y + (distance / 2);
                    temp = temp / Renderer.ScalingFactor;
                    _areaHeight = temp - _areaY;
                }

            }

            // On a waste-hole plate a waste area is overridden to the square that exactly encloses
            // the position's circle, whichever branch above ran.
            if (functionalArea is WasteArea && _positionToRender.Plate is WastePlate && (_positionToRender.Plate as WastePlate).IsWasteHolePlate)
            {
                _areaX = (_positionToRender.GlobalCoordinates.X - _positionToRender.Allocation.Diameter / 2) / (Renderer.ScalingFactor);
                _areaY = (_positionToRender.GlobalCoordinates.Y - _positionToRender.Allocation.Diameter / 2) / (Renderer.ScalingFactor);
                _areaWidth = ((_positionToRender.Allocation.Diameter)) / Renderer.ScalingFactor;
                _areaHeight = ((_positionToRender.Allocation.Diameter)) / Renderer.ScalingFactor;
            }


            // An existing area visual is redrawn in place; RenderOpen replaces its old content.
            FunctionalAreaVisual newFunctionalAreaVisual = null;
            if (_functionalAreaVisual == null)
            {
                newFunctionalAreaVisual = new FunctionalAreaVisual();
            }
            else
            {
                newFunctionalAreaVisual = _functionalAreaVisual;
            }

            using (DrawingContext dc = newFunctionalAreaVisual.RenderOpen())
            {
                Pen pen;
                // The outline pen is scaled by LineScaleFactor; selection changes only the fill,
                // and marking swaps in the selected pen.
                pen = FunctionalAreaColorManagementRenderer.GetPen(Renderer.LineWidth / Renderer.LineScaleFactor);

                if (IsFunctionalAreaOfPositionSelected)
                    fillBrush = FunctionalAreaColorManagementRenderer.GetBrushForType(functionalArea.GetType(), true);

                if (IsMarked)
                    pen = FunctionalAreaColorManagementRenderer.GetSelectedPen(Renderer.LineWidth / Renderer.SelectedLineScaleFactor);

                // For an ellipse, DrawEllipse takes the point as the centre and the width and
                // height as radii; the default case is a rounded rectangle with corner radii of 1.
                switch (functionalAreaShape)
                {
                    case FunctionalAreaShape.Ellipse:
                        dc.DrawEllipse(fillBrush,
                                       pen,
                                       new Point((double)_areaX, (double)_areaY),
                                       (double)_areaWidth,
                                       (double)_areaHeight);
                        break;

                    case FunctionalAreaShape.Rectangle:
                        dc.DrawRectangle(fillBrush,
                                         pen,
                                         new Rect((double)_areaX,
                                              (double)_areaY,
                                              (double)_areaWidth,
                                              (double)_areaHeight));
                        break;

                    default:
                        dc.DrawRoundedRectangle(fillBrush,
                                                pen,
                                                new Rect((double)_areaX,
                                              (double)_areaY,
                                              (double)_areaWidth,
                                              (double)_areaHeight), 1, 1);
                        break;
                }
            }

            // Back-references let the visual lead back to this renderer and to the area it shows.
            newFunctionalAreaVisual.ObjectRenderer = this;
            newFunctionalAreaVisual.FunctionalArea = functionalArea;

            var target = Renderer.RenderTarget as VisualRenderTarget;

            // When marked, the area visual is taken off the target and the field cleared, and the
            // position visual is removed and added back, so the placement step below treats the
            // area visual as new.
            if (IsMarked)
            {
                if (_functionalAreaVisual != null)
                {
                    target.RemoveVisual(_functionalAreaVisual);
                    _functionalAreaVisual = null;
                }

                if (_positionVisual != null)
                {
                    target.RemoveVisual(_positionVisual);
                    target.AddVisual(_positionVisual);
                }
            }

            // A new area visual is added on its own when no position visual exists yet, or
            // inserted relative to the position visual through InsertVisual; an area visual
            // already on the target is left where it is.
            if (_functionalAreaVisual == null && _positionVisual == null)
            {
                newFunctionalAreaVisual.ObjectRenderer = this;
                newFunctionalAreaVisual.FunctionalArea = functionalArea;
                target.AddVisual(newFunctionalAreaVisual);
            }
            else if (_functionalAreaVisual == null && _positionVisual != null)
            {
                newFunctionalAreaVisual.ObjectRenderer = this;
                newFunctionalAreaVisual.FunctionalArea = functionalArea;
                target.InsertVisual(_positionVisual, newFunctionalAreaVisual);
            }
            
            _functionalAreaVisual = newFunctionalAreaVisual;
        }

        /// <summary>
        /// Draws the position as a filled circle with overlays for its state, or as a cross when
        /// nothing is allocated, reusing the existing visual.
        /// </summary>
        private void DrawPosition()
        {
            PositionVisual newPosition = null;
            bool isAlternativeWell = false;
            if (_positionVisual == null)
            {
                newPosition = new PositionVisual();
            }
            else
            {
                newPosition = _positionVisual;
            }

            // The centre is the position's global coordinates divided by ScalingFactor, the same
            // scale the neighbour-based area bounds use.
            var x = _positionToRender.GlobalCoordinates.X / Renderer.ScalingFactor;
            var y = _positionToRender.GlobalCoordinates.Y / Renderer.ScalingFactor;

            var well = _positionToRender.Allocation as Well;
            if (well != null)
                isAlternativeWell = well.IsAlternativeWell;

            using (DrawingContext dc = newPosition.RenderOpen())
            {
                if (_positionToRender.Allocation != null)
                {
                    var positionRadius = _positionToRender.Allocation.Diameter / 2 / Renderer.ScalingFactor;

                    Brush fillBrush = PositionColorManagementRenderer.GetBrushForEmptyPosition();

                    // Positions in a waste area draw nothing inside the allocation branch, leaving
                    // the visual empty.
                    if (_positionToRender.FunctionalArea is WasteArea == false)
                    {
                        // Fill priority: skipped beats all; for wells, incoming transport beats
                        // outgoing, and outgoing only changes the fill when HasFluidTransport is
                        // also set; otherwise HasFluidTransport alone selects the
                        // used-in-transport fill.
                        if (_markedAsSkipped)
                            fillBrush = PositionColorManagementRenderer.GetBrushForSkippedPosition();
                        else if (_positionToRender.Allocation is Well)
                        {
                            if (IsIncomingFluidTransport)
                                fillBrush = PositionColorManagementRenderer.GetBrushForIncomingTransport();
                            else if (IsOutgoingFluidTransport)
                            {
                                if (HasFluidTransport)
                                    fillBrush = PositionColorManagementRenderer.GetBrushForUsedInTransport();
                            }
                            else if (HasFluidTransport)
                                fillBrush = PositionColorManagementRenderer.GetBrushForUsedInTransport();

                            // In a post-run report, wells outside a reaction area are always shown
                            // with the empty fill, overriding the transport colours.
                            if (IsPostRunReportRender == true && !(_positionToRender.FunctionalArea is ReactionArea))
                                fillBrush = PositionColorManagementRenderer.GetBrushForEmptyPosition();
                        }
                        else if (_positionToRender.Allocation is Tip && ((Tip)_positionToRender.Allocation).TipState == TipState.Available)
                            fillBrush = PositionColorManagementRenderer.GetBrushForAvailableTipPosition();

                        // Selection swaps the outline for the selected pen, scaled by the selected
                        // line width and factor.
                        Pen pen = PositionColorManagementRenderer.GetPenForPosition(Renderer.LineWidth / Renderer.LineScaleFactor);

                        if (IsSelected)
                            pen = PositionColorManagementRenderer.GetPenForSelectedPosition(Renderer.SelectedLineWidth / Renderer.SelectedLineScaleFactor);

                        dc.DrawEllipse(
                            fillBrush,
                            pen,
                            new Point(x, y),
                            positionRadius, positionRadius);

                        // A highlight adds a white disc at half the position radius over the main
                        // circle.
                        if (IsHighlighted)
                        {
                            const double highLightFactor = 0.5;

                            dc.DrawEllipse(
                            Brushes.White,
                            new Pen(Brushes.Black, Renderer.LineWidth / Renderer.LineScaleFactor),
                            new Point(x, y),
                            positionRadius * highLightFactor, positionRadius * highLightFactor);
                        }

                        // Outgoing transport adds a black disc of fixed radius 1000 drawing units,
                        // not scaled by ScalingFactor.
                        if (IsOutgoingFluidTransport)
                        {
                            dc.DrawEllipse(
                            Brushes.Black,
                            new Pen(Brushes.Black, Renderer.LineWidth / Renderer.LineScaleFactor),
                            new Point(x, y),
                            (1000), (1000));
                        }

                        // A normalization area gets a diagonal stroke inset by 10% of the area
                        // width on each end. Example: width 350 gives an inset of 35, so the line
                        // runs from (areaX + 35, areaY + height - 35) to (areaX + 315, areaY +
                        // 35).
                        if (_positionToRender.FunctionalArea is NormalizationArea && _areaX != null && _areaY != null)
                        {
                            var widthPercentage = ((double)_areaWidth) * 80 / 100;
                            var percentTobeIndentStartLine = (((double)_areaWidth) - widthPercentage) / 2;

                            dc.DrawLine(PositionColorManagementRenderer.GetPenForPosition(Renderer.LineWidth / Renderer.LineScaleFactor),
                                 new Point((double)_areaX + percentTobeIndentStartLine, ((double)_areaY + (double)_areaHeight) - percentTobeIndentStartLine),
                                 new Point((double)_areaX + (double)_areaWidth - (percentTobeIndentStartLine), ((double)_areaY + percentTobeIndentStartLine)));
                        }

                        // The exact type check means subclasses of DilutionArea get no tick marks.
                        if (_positionToRender.FunctionalArea != null && _positionToRender.FunctionalArea.GetType() == typeof(DilutionArea))
                        {
                            double diluentVolume = 0.648;
                            double angle = 5.235987755982989;

                            var dilutionBase = (((_positionToRender.Allocation as Well).Content) as DilutionContent).DilutionBase;

                            if (dilutionBase != null)
                            {
                                // One radial tick per dilution level, from one third of the radius
                                // out to four thirds of it; the first sits at the fixed start
                                // angle in radians and each next one is 0.648 rad further, so
                                // level 3 gives ticks at angle, angle + 0.648 and angle + 1.296.
                                for (int i = 0; i < dilutionBase.DilutionLevel; i++)
                                {
                                    double angle_i = angle + (diluentVolume * i); 
                                    double X1 = x + (positionRadius * (1.0 / 3.0) * Math.Cos(angle_i));
                                    double Y1 = y + (positionRadius * (1.0 / 3.0) * Math.Sin(angle_i));

                                    double X2 = x + (positionRadius + (positionRadius * (1.0 / 3.0))) * Math.Cos(angle_i);
                                    double Y2 = y + (positionRadius + (positionRadius * (1.0 / 3.0))) * Math.Sin(angle_i);

                                    dc.DrawLine(PositionColorManagementRenderer.GetPenForPosition(400), new Point(X1, Y1), new Point(X2, Y2));
                                }
                            }
                        }

                        
                        // Alternative wells get a cross-hatch over the whole cached area
                        // rectangle, so they need area bounds from DrawFunctionalArea.
                        if (isAlternativeWell && _areaX != null && _areaY != null && _areaWidth != null && _areaHeight != null)
                        {
                            var visualBrush = new VisualBrush();
                            visualBrush.TileMode = TileMode.Tile;
                            // Viewport and viewbox are both 3000 by 3000 in absolute units, so
                            // each tile is drawn unscaled and the two diagonals meet across tile
                            // boundaries into a continuous diamond pattern.
                            visualBrush.Viewport = new Rect(0, 0, 3000, 3000);
                            visualBrush.ViewportUnits = BrushMappingMode.Absolute;
                            visualBrush.Viewbox = new Rect(0, 0, 3000, 3000);
                            visualBrush.ViewboxUnits = BrushMappingMode.Absolute;

                            System.Windows.Controls.Canvas canvas = new System.Windows.Controls.Canvas();
                            Path path1 = new Path();
                            path1.Stroke = new SolidColorBrush(Colors.Black);
                            path1.StrokeThickness = Renderer.LineWidth / 1.6;
                            path1.StrokeLineJoin = PenLineJoin.Miter;
                            path1.StrokeEndLineCap = PenLineCap.Flat;
                            path1.Data = Geometry.Parse("M 0 0 L 3000 3000");

                            Path path2 = new Path();
                            path2.Stroke = new SolidColorBrush(Colors.Black);
                            path2.StrokeThickness = Renderer.LineWidth / 1.6;
                            path2.StrokeLineJoin = PenLineJoin.Miter;
                            path2.StrokeEndLineCap = PenLineCap.Flat;
                            path2.Data = Geometry.Parse("M 0 3000 L 3000 0");

                            canvas.Children.Add(path1);
                            canvas.Children.Add(path2);

                            visualBrush.Visual = canvas;

                            dc.DrawRectangle(visualBrush, new Pen() , new Rect((double)_areaX, (double)_areaY, (double)_areaWidth, (double)_areaHeight));
                        }

                    }
                }
                else
                {
                    // With no allocation, a transparent 2000-unit square is drawn around the
                    // centre, with a cross of the same extent on top.
                    dc.DrawRectangle(
                        Brushes.Transparent,
                        new Pen(Brushes.Transparent, 0),
                        new Rect(x - 1000, y - 1000, 2000, 2000));

                    // When selected, a circle of RectangleRadius is added and both cross lines use
                    // the selected pen.
                    if (IsSelected)
                    {
                        dc.DrawEllipse(Brushes.Transparent, PositionColorManagementRenderer.GetPenForSelectedPosition(Renderer.SelectedLineWidth / Renderer.SelectedLineScaleFactor), new Point(x, y), Renderer.RectangleRadius, Renderer.RectangleRadius);

                        dc.DrawLine(PositionColorManagementRenderer.GetPenForSelectedPosition(Renderer.SelectedLineWidth / Renderer.SelectedLineScaleFactor),
                            new Point(x - 1000, y - 1000),
                            new Point(x + 1000, y + 1000));

                        dc.DrawLine(PositionColorManagementRenderer.GetPenForSelectedPosition(Renderer.SelectedLineWidth / Renderer.SelectedLineScaleFactor),
                            new Point(x + 1000, y - 1000),
                            new Point(x - 1000, y + 1000));
                    }
                    else
                    {
                        dc.DrawLine(PositionColorManagementRenderer.GetPenForPosition(Renderer.LineWidth / Renderer.LineScaleFactor),
                       new Point(x - 1000, y - 1000),
                       new Point(x + 1000, y + 1000));

                        dc.DrawLine(PositionColorManagementRenderer.GetPenForSelectedPosition(Renderer.LineWidth / Renderer.LineScaleFactor),
                        new Point(x + 1000, y - 1000),
                        new Point(x - 1000, y + 1000));
                    }
                }
            }

            newPosition.ObjectRenderer = this;

            var target = Renderer.RenderTarget as VisualRenderTarget;

            // Only the first render hands the visual to the target, in place of the still-null
            // field; later renders redraw the same visual object and leave the target untouched.
            if (_positionVisual == null)
            {
                target.ReplaceVisual(_positionVisual, newPosition);
                _positionVisual = newPosition;
            }
        }

        /// <summary>
        /// Each flag setter below follows the same rule: an unchanged value returns early, and a
        /// changed one is stored and then Invalidate is called so the next Render redraws.
        /// </summary>
        public bool MarkedAsSkipped
        {
            get { return _markedAsSkipped; }
            set
            {
                if (_markedAsSkipped == value) return;
                _markedAsSkipped = value;

                Invalidate();
            }
        }

        public bool IsFunctionalAreaOfPositionSelected
        {
            get { return _isFunctionalAreaSelected; }
            set
            {
                if (_isFunctionalAreaSelected == value) return;
                _isFunctionalAreaSelected = value;

                Invalidate();
            }
        }

        public bool IsIncomingFluidTransport
        {
            get { return _isIncomingFluidTransport; }
            set
            {
                if (_isIncomingFluidTransport == value) return;
                _isIncomingFluidTransport = value;

                Invalidate();
            }
        }

        public bool IsOutgoingFluidTransport
        {
            get { return _isOutgoingFluidTransport; }
            set
            {
                if (_isOutgoingFluidTransport == value) return;
                _isOutgoingFluidTransport = value;

                Invalidate();
            }
        }

        public bool HasFluidTransport
        {
            get { return _hasFluidTransport; }
            set
            {
                if (_hasFluidTransport == value) return;
                _hasFluidTransport = value;

                Invalidate();
            }
        }

        /// <summary>
        /// The wrapped model object is the position passed to the constructor.
        /// </summary>
        public override ModelBase WrappedObject
        {
            get { return _positionToRender; }
        }

        public bool IsHighlighted
        {
            get { return _isHighlighted; }
            set 
            {
                if (_isHighlighted == value) return;
                _isHighlighted = value;

                Invalidate();
            }

        }

        public bool IsMarked
        {
            get { return _isMarked; }
            set
            {
                if (_isMarked == value) return;
                _isMarked = value;

                Invalidate();
            }
        }

        public bool SetPositionHasNoFunctionalArea
        {
            get { return _setPositionHasNoFunctionalArea; }
            set
            {
                if (_setPositionHasNoFunctionalArea == value) return;
                _setPositionHasNoFunctionalArea = value;

                Invalidate();
            }
        }

        public bool IsPostRunReportRender
        {
            get { return _isPostRunReportRender; }
            set
            {
                if (_isPostRunReportRender == value) return;
                _isPostRunReportRender = value;

                Invalidate();
            }
        }

        /// <summary>
        /// Detaches the position from the renderer, takes every visual off the target and clears
        /// back-references, so the visuals no longer lead back to this renderer or its area; base
        /// cleanup runs last.
        /// </summary>
        public override void DisposeRenderer()
        {
            Renderer.Remove(_positionToRender);

            var target = Renderer.RenderTarget as VisualRenderTarget;

            target.RemoveVisual(_positionVisual);
            target.RemoveVisual(_functionalAreaVisual);

            if (_positionVisual != null)
                _positionVisual.ObjectRenderer = null;

            if (_functionalAreaVisual != null)
            {
                _functionalAreaVisual.ObjectRenderer = null;
                _functionalAreaVisual.FunctionalArea = null;
            }

            if (_labelVisual != null)
            {
                target.RemoveVisual(_labelVisual);
                _labelVisual = null;
            }

            base.DisposeRenderer();
        }

        public FunctionalAreaVisual FunctionalAreaVisual
        {
            get { return _functionalAreaVisual; }
        }

        public PositionVisual PositionVisual
        {
            get { return _positionVisual; }
        }

        /// <summary>
        /// Setting opacity pushes the same value to the area, label and position visuals.
        /// </summary>
        public override double Opacity
        {
            get
            {
                return base.Opacity;
            }
            set
            {
                base.Opacity = value;

                if (_functionalAreaVisual != null)
                {
                    _functionalAreaVisual.Opacity = value;
                }

                if (_labelVisual != null)
                {
                    _labelVisual.Opacity = value;
                }

                // The position visual is used without a null check, so this setter expects Render
                // to have run at least once.
                _positionVisual.Opacity = value;
            }
        }

        public RobotVisual LabelVisual
        {
            get { return _labelVisual; }
        }

        /// <summary>
        /// Unlike the boolean properties, storing a value here does not call Invalidate.
        /// </summary>
        public int DilutionLevel
        {
            get { return _dilutionLevel; }
            set { _dilutionLevel = value; }
        }
    }
}
