/*
 * Draws one arrestor into the workspace's visual render target. A reference point becomes a
 * black-outlined circle with two opposite filled quarters, plus a coordinate label when it sits on
 * a base plate; a snap point becomes a gray circle. Render redraws only when NeedsReRender is set,
 * and the HasPlate and label-correction setters call Invalidate to request that. The first draw
 * creates an ArrestorVisual and swaps it into the render target; later draws repaint that same
 * visual. The label offsets are static, so each draw overwrites the values shared by all
 * instances.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.Renderer.Visuals;

namespace Draviza.Piro.ViewModels.Renderer
{
    public class VisualArrestorRenderer : ObjectRenderer
    {
        private Arrestor _arrestorToRender;
        /// <summary>
        /// These are drawing radii: 2000 and 1000 are kept unless the arrestor reports a positive
        /// diameter, which replaces only the radius for its own type.
        /// </summary>
        private double _referenceArrestorRadius;
        private double _snapPointArrestorRadius;
        /// <summary>
        /// The base plate size is divided by the renderer's scaling factor, which puts it in the
        /// same units as the scaled coordinates; it stays 0 when the owner is not a BasePlate.
        /// </summary>
        private double _basePlateWidth;
        private double _basePlateHeight;
        private bool _hasPlate;
        /// <summary>
        /// Per-instance shifts added to the computed label position.
        /// </summary>
        private double _labelOffsetXCorrection;
        private double _labelOffsetYCorrection;
        /// <summary>
        /// These are shared by every instance and recomputed before each label is drawn, so the
        /// initial 5000 values last only until the first base-plate reference point is drawn.
        /// </summary>
        private static double _labelOffsetX = 5000;
        private static double _labelOffsetY = 5000;

        public VisualArrestorRenderer(Arrestor arrestor, IRenderer renderer)
            : base(renderer)
        {
            _arrestorToRender = arrestor;
            _referenceArrestorRadius = 2000;
            _snapPointArrestorRadius = 1000;
            if (arrestor.Diameter > 0)
            {
                if (arrestor.ArrestorType == ArrestorType.ReferencePoint)
                {
                    // For example, a reference point with diameter 3000 gets radius 1500; a zero
                    // or negative diameter keeps the defaults.
                    _referenceArrestorRadius = arrestor.Diameter / 2;
                }
                else
                {
                    _snapPointArrestorRadius = arrestor.Diameter / 2;
                }
            }
            if (arrestor.Owner is BasePlate)
            {
                // The ScalingFactor at construction is used, so a later change of the factor does
                // not update these sizes.
                _basePlateWidth = (arrestor.Owner as BasePlate).Width / renderer.ScalingFactor;
                _basePlateHeight = (arrestor.Owner as BasePlate).Height / renderer.ScalingFactor;
            }
        }

        public override void Render()
        {
            // Skips all drawing when nothing has invalidated this renderer.
            if (!NeedsReRender)
            {
                return;
            }
            DrawArrestor();
            base.Render();
        }

        private void DrawArrestor()
        {
            double x, y;

            ArrestorVisual arrestorVisual = null;
            // The first draw creates the visual; later draws reuse the existing instance and only
            // repaint it.
            if (_visual == null)
            {
                arrestorVisual = new ArrestorVisual();
            }
            else
            {
                arrestorVisual = _visual as ArrestorVisual;
            }

            // The drawing context is disposed at the end of the using block, which commits the new
            // content to the visual.
            using (DrawingContext dc = arrestorVisual.RenderOpen())
            {
                if (_arrestorToRender.ArrestorType == ArrestorType.ReferencePoint)
                {
                    // The circle radius is used unscaled, while the highlight square is six
                    // reference radii divided by ScalingFactor; a selected arrestor is drawn with
                    // double radius, so 1500 becomes 3000.
                    double arrestorShapeRadius = _referenceArrestorRadius;
                    double highlightRadiusX = _referenceArrestorRadius * 6 / Renderer.ScalingFactor;
                    double highlightRadiusY = _referenceArrestorRadius * 6 / Renderer.ScalingFactor;
                    if (IsSelected)
                    {
                        arrestorShapeRadius = _referenceArrestorRadius*2;
                    }
                    x = _arrestorToRender.Coordinates.X / Renderer.ScalingFactor;
                    y = _arrestorToRender.Coordinates.Y / Renderer.ScalingFactor;

                    
                    // A Transparent brush is hit-testable in WPF, so this invisible square extends
                    // the clickable area around the point without showing anything.
                    dc.DrawRectangle(Brushes.Transparent, new Pen(Brushes.Transparent, 0), new Rect(x - highlightRadiusX, y - highlightRadiusY, highlightRadiusX * 2, highlightRadiusY * 2));
                    dc.DrawEllipse(Brushes.Transparent, new Pen(Brushes.Black, Renderer.LineWidth / Renderer.MouseWheelScalingFactor), new Point(x, y), arrestorShapeRadius, arrestorShapeRadius);

                    // Draw arrow
                    PathFigure pathFigure = new PathFigure();
                    // First figure: from the top of the circle, a clockwise quarter arc to the
                    // right point, a line to the center and the closing edge fill the top-right
                    // quarter.
                    pathFigure.StartPoint = new Point(x, y-arrestorShapeRadius);
                    pathFigure.IsClosed = true;

                    pathFigure.Segments.Add(
                        new ArcSegment(
                            new Point(x + arrestorShapeRadius, y),
                            new Size(arrestorShapeRadius, arrestorShapeRadius), 45, false, SweepDirection.Clockwise, true
                        )
                    );

                    pathFigure.Segments.Add(new LineSegment(new Point(x, y), true));

                    PathGeometry myPathGeometry = new PathGeometry();
                    myPathGeometry.Figures.Add(pathFigure);

                    // Second figure: from the center down to the bottom point, then a clockwise
                    // arc to the left point; WPF fills open figures as if closed, so the
                    // bottom-left quarter is filled as well.
                    pathFigure = new PathFigure();
                    pathFigure.StartPoint = new Point(x, y);
                    pathFigure.IsClosed = false;

                    pathFigure.Segments.Add(new LineSegment(new Point(x, y + arrestorShapeRadius), true));
                    pathFigure.Segments.Add(
                        new ArcSegment(
                            new Point(x - arrestorShapeRadius, y),
                            new Size(arrestorShapeRadius, arrestorShapeRadius), 45, false, SweepDirection.Clockwise, true
                        )
                    );

                    myPathGeometry.Figures.Add(pathFigure);
                    // The outline above takes its pen width from MouseWheelScalingFactor, while
                    // the quarters and the snap circle use LineScaleFactor.
                    dc.DrawGeometry(Brushes.Black, new Pen(Brushes.Black, Renderer.LineWidth / Renderer.LineScaleFactor), myPathGeometry);

                    // Labels are drawn only for reference points owned by a base plate.
                    if (_arrestorToRender.Owner is BasePlate)
                    {
                        /* Reset Label Offset to fit Base Plate */
                        if (HasPlate)
                        {
                            // With ScalingFactor 10, the offsets are 350 and 4700 with a plate,
                            // and 600 and 600 without one.
                            _labelOffsetX = 3500 / Renderer.ScalingFactor;
                            _labelOffsetY = 47000 / Renderer.ScalingFactor;
                        }
                        else
                        {
                            _labelOffsetX = 6000 / Renderer.ScalingFactor;
                            _labelOffsetY = 6000 / Renderer.ScalingFactor;
                        }
                        // If the label would fall past the base plate height, the offsets switch
                        // to 3500 and 38000 scaled, which gives 350 and 3800 at factor 10.
                        if (y + _labelOffsetY > _basePlateHeight)
                        {
                            _labelOffsetY = 38000 / Renderer.ScalingFactor;
                            _labelOffsetX = 3500 / Renderer.ScalingFactor;
                        }
                        DrawText(_arrestorToRender.DisplayCoordinate, x + _labelOffsetX + _labelOffsetXCorrection, y + _labelOffsetY + _labelOffsetYCorrection, 5500, dc);
                    }
                }
                else if (_arrestorToRender.ArrestorType == ArrestorType.SnapPoint)
                {
                    x = _arrestorToRender.Coordinates.X / Renderer.ScalingFactor;
                    y = _arrestorToRender.Coordinates.Y / Renderer.ScalingFactor;
                    dc.DrawEllipse(Brushes.Transparent, new Pen(Brushes.Gray, Renderer.LineWidth / Renderer.LineScaleFactor), new Point(x, y), _snapPointArrestorRadius, _snapPointArrestorRadius);
                }
            }

            // Draw the visual
            arrestorVisual.ObjectRenderer = this;
            // The visual's back-reference to this renderer is set on every draw, before the render
            // target is touched.
            VisualRenderTarget renderTarget = Renderer.RenderTarget as VisualRenderTarget;
            if (_visual == null)
            {
                // ReplaceVisual is called only on the first draw, with null as the old visual;
                // later draws repaint the visual already stored in _visual.
                renderTarget.ReplaceVisual(_visual, arrestorVisual);
                _visual = arrestorVisual;
            }
        }

        /// <summary>
        /// The text will be aligned in its center with the x and y coordinates.
        /// </summary>
        /// <param name="textString"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="size">The font size, divided by the scaling factor of the workspace.</param>
        /// <param name="dc"></param>
        private void DrawText(string textString, double x, double y, double size, DrawingContext dc)
        {
            // The font size is the passed size divided by ScalingFactor, so 5500 at factor 10
            // gives 550.
            FormattedText text = new FormattedText(
                textString,
                System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                FlowDirection.LeftToRight,
                new Typeface("ArialNarrow"),
                size / Renderer.ScalingFactor,
                Brushes.DarkSlateGray
                );

            // Height and width are truncated to int and halved with integer division; a width of
            // 37.8 becomes 37 and shifts the text left by 18.
            int textHeight = (int)text.Height;
            int textWidth = (int)text.Width;

            Point textPoint = new Point(x - textWidth / 2, y - textHeight / 2);
            dc.DrawText(text, textPoint);
        }

        public override Domain.ModelBase WrappedObject
        {
            get { return _arrestorToRender; }
        }

        /// <summary>
        /// Removes the arrestor from the renderer.
        /// </summary>
        public override void DisposeRenderer()
        {
            // The arrestor is removed from the renderer before the base class disposes its own
            // state.
            Renderer.Remove(_arrestorToRender);
            base.DisposeRenderer();
        }

        public bool HasPlate
        {
            get { return _hasPlate; }
            set
            {
                // Setting the same value returns early, so no redraw is requested; the label
                // correction setters below have no such check and invalidate on every set.
                if (_hasPlate == value)
                {
                    return;
                }
                _hasPlate = value;
                Invalidate();
            }
        }

        public double LabelOffsetXCorrection
        {
            get { return _labelOffsetXCorrection; }
            set
            {
                _labelOffsetXCorrection = value;
                Invalidate();
            }
        }

        public double LabelOffsetYCorrection
        {
            get { return _labelOffsetYCorrection; }
            set
            {
                _labelOffsetYCorrection = value;
                Invalidate();
            }
        }
    }
}
