/*
 * Draws the base plate boundary as a filled, closed polygon and paints its unusable areas on top.
 * The drawing happens only while the renderer is marked for redraw. It converts deck coordinates
 * to element coordinates by dividing by the renderer's ScalingFactor, and registers the visual as
 * hit testable.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.Renderer.ColorManagement;
using Draviza.Piro.ViewModels.Renderer.Visuals;

namespace Draviza.Piro.ViewModels.Renderer
{
    /// <summary>
    /// Draws the base plate as the outline of its boundaries, with its unusable areas hatched
    /// grey; a click on empty deck hits the base plate.
    /// </summary>
    public class VisualBasePlateRenderer : ObjectRenderer
    {
        private readonly BasePlate _basePlate;

        public VisualBasePlateRenderer(BasePlate basePlate, IRenderer renderer)
            : base(renderer)
        {
            _basePlate = basePlate;
        }

        public override void Render()
        {
            // True at first and again after Invalidate, which includes a change of IsSelected.
            if (!NeedsReRender)
                return;

            // The existing visual is reused so that RenderOpen replaces its drawing in place; a
            // new one is made only on the first render.
            RobotVisual visual = _visual ?? new RobotVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                StreamGeometry outline = new StreamGeometry();
                using (StreamGeometryContext context = outline.Open())
                {
                    // Boundaries must hold at least one point; the figure is filled and closed, so
                    // the last point joins back to the first.
                    context.BeginFigure(ToPoint(_basePlate.Boundaries[0]), true, true);
                    context.PolyLineTo(_basePlate.Boundaries.Skip(1).Select(ToPoint).ToList(), true, false);
                }
                dc.DrawGeometry(PlateColorManagementRenderer.GetBasePlateBrush(), PlateColorManagementRenderer.GetPlatePen(CurrentLineWidth), outline);

                foreach (UnusableArea area in _basePlate.UnusableAreas)
                {
                    // Unusable areas are filled without an outline; Rect normalises the two
                    // corners whatever their order.
                    dc.DrawRectangle(PlateColorManagementRenderer.GetUnusableAreaBrush(), null, new Rect(ToPoint(area.Coordinates1), ToPoint(area.Coordinates2)));
                }
            }

            // Hit testable, so a click that hits no other visual reaches the base plate.
            ShowVisual(visual, true);
            // Called after drawing, because it clears the redraw flag and removes this renderer
            // from the modified list.
            base.Render();
        }

        private Point ToPoint(Coordinates coordinates)
        {
            // For example, X = 500 with a ScalingFactor of 2 gives 250; the area selection
            // multiplies by the same factor to go back.
            return new Point(coordinates.X / Renderer.ScalingFactor, coordinates.Y / Renderer.ScalingFactor);
        }

        public override ModelBase WrappedObject
        {
            get { return _basePlate; }
        }
    }
}
