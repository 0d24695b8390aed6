using System.Windows;
using System.Windows.Media;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.Renderer.RendererDomain;
using Draviza.Piro.ViewModels.Renderer.Visuals;

namespace Draviza.Piro.ViewModels.Renderer
{
    /// <summary>
    /// Draws the line of a fluid transport being dragged, from its source position to the mouse.
    /// </summary>
    public class VisualDragDropTransportRenderer : ObjectRenderer
    {
        private readonly DragDropTransport _dragDropTransport;
        private Point _mousePoint;
        private Position _sourcePosition;

        public VisualDragDropTransportRenderer(DragDropTransport dragDropTransport, IRenderer renderer)
            : base(renderer)
        {
            _dragDropTransport = dragDropTransport;
        }

        /// <summary>
        /// The mouse in deck coordinates, without the pan of the view.
        /// </summary>
        public Point MousePoint
        {
            get { return _mousePoint; }
            set
            {
                _mousePoint = value;
                Invalidate();
            }
        }

        public Position SourcePosition
        {
            get { return _sourcePosition; }
            set
            {
                _sourcePosition = value;
                Invalidate();
            }
        }

        public override void Render()
        {
            if (!NeedsReRender || _sourcePosition == null)
                return;

            FluidTransportVisual visual = (_visual as FluidTransportVisual) ?? new FluidTransportVisual { IsSticky = true, ZIndex = 200 };
            using (DrawingContext dc = visual.RenderOpen())
            {
                Pen pen = new Pen(Brushes.Black, CurrentLineWidth);
                Point source = new Point(_sourcePosition.GlobalCoordinates.X / Renderer.ScalingFactor, _sourcePosition.GlobalCoordinates.Y / Renderer.ScalingFactor);
                dc.DrawLine(pen, source, _mousePoint);
                dc.DrawEllipse(Brushes.Black, pen, source, 1000, 1000);
            }

            // Hit tests look through the line to the position under the mouse.
            ShowVisual(visual, false);
            base.Render();
        }

        public override ModelBase WrappedObject
        {
            get { return _dragDropTransport; }
        }
    }
}
