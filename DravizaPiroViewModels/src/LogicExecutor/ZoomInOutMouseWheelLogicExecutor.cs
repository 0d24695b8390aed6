using System.Windows;
using System.Windows.Input;
using Draviza.Piro.ViewModels.ViewModels;

namespace Draviza.Piro.ViewModels.LogicExecutor
{
    /// <summary>
    /// Zooms the deck with the mouse wheel around the mouse, or with the zoom commands around the
    /// middle of the view, between the fitted view (scale 1) and MaximumScale.
    /// </summary>
    public class ZoomInOutMouseWheelLogicExecutor : WFELogicExecutorBase
    {
        private const double MaximumScale = 16;

        public ZoomInOutMouseWheelLogicExecutor(WorkspaceFrameworkElement wfe)
            : base(wfe)
        {
        }

        public override void Init()
        {
            AttachMouseWheel();
        }

        public bool CanZoomIn
        {
            get { return _owner.ScaleTransform.ScaleX * Renderer.MouseWheelScalingFactor <= MaximumScale; }
        }

        public bool CanZoomOut
        {
            get { return _owner.ScaleTransform.ScaleX > 1; }
        }

        public void ZoomIn()
        {
            Zoom(Renderer.MouseWheelScalingFactor, Center);
        }

        public void ZoomOut()
        {
            Zoom(1 / Renderer.MouseWheelScalingFactor, Center);
        }

        protected override void MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if ((e.Delta > 0 && !CanZoomIn) || (e.Delta < 0 && !CanZoomOut))
                return;
            Zoom(e.Delta > 0 ? Renderer.MouseWheelScalingFactor : 1 / Renderer.MouseWheelScalingFactor, e.GetPosition(_owner));
            e.Handled = true;
        }

        private Point Center
        {
            get { return new Point(_owner.ActualWidth / 2, _owner.ActualHeight / 2); }
        }

        /// <summary>
        /// Scales about the middle of the element and pans the deck so that the given point stays
        /// where it is on the screen; zooming out never goes below the fitted view.
        /// </summary>
        private void Zoom(double factor, Point fixedPoint)
        {
            double oldScale = _owner.ScaleTransform.ScaleX;
            double newScale = oldScale * factor;
            if (newScale <= 1)
            {
                _owner.ZoomFitScreen();
                return;
            }
            double ratio = oldScale / newScale;
            Point center = Center;
            Renderer.TranslateTransformation.X += ratio * (fixedPoint.X - center.X) + center.X - fixedPoint.X;
            Renderer.TranslateTransformation.Y += ratio * (fixedPoint.Y - center.Y) + center.Y - fixedPoint.Y;
            _owner.ScaleTransform.ScaleX = newScale;
            _owner.ScaleTransform.ScaleY = newScale;
            _owner.RedrawForScale();
        }
    }
}
