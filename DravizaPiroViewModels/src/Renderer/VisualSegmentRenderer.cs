/*
 * Draws a segment of a fluid plate as a rounded, unfilled frame around the bounding box of its
 * allocated positions, scaled into drawing units by the renderer's scaling factor.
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
    /// Draws a segment of a fluid plate as a dashed frame around its positions; the frame has no
    /// fill, so clicks inside still reach the positions.
    /// </summary>
    public class VisualSegmentRenderer : ObjectRenderer
    {
        private readonly Segment _segment;

        public VisualSegmentRenderer(Segment segment, IRenderer renderer)
            : base(renderer)
        {
            _segment = segment;
        }

        public override void Render()
        {
            if (!NeedsReRender)
                return;

            RobotVisual visual = _visual ?? new RobotVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                Rect frame = Rect.Empty;
                // Positions without an allocation have no size and are left out of the frame.
                foreach (Position position in _segment.Positions.Where(p => p.Allocation != null))
                {
                    double radius = position.Allocation.Diameter / 2;
                    // The frame is the union of each circle's bounding square; for example,
                    // centres (0, 0) and (9000, 0) with diameter 6000 span x from -3000 to 12000
                    // and y from -3000 to 3000.
                    frame.Union(new Rect(position.GlobalCoordinates.X - radius, position.GlobalCoordinates.Y - radius, 2 * radius, 2 * radius));
                }
                // If no position is allocated, the frame stays empty and nothing is drawn, but the
                // empty visual is still shown.
                if (!frame.IsEmpty)
                {
                    // Scaling the union divides both position and size; at a factor of 10, the
                    // example frame starts at x -300 and is 1500 wide.
                    frame.Scale(1 / Renderer.ScalingFactor, 1 / Renderer.ScalingFactor);
                    dc.DrawRoundedRectangle(null, PlateColorManagementRenderer.GetSegmentPen(CurrentLineWidth), frame, Renderer.RectangleRadius, Renderer.RectangleRadius);
                }
            }

            ShowVisual(visual, true);
            base.Render();
        }

        public override ModelBase WrappedObject
        {
            get { return _segment; }
        }
    }
}
