/*
 * Draws a moved content as a circle at its well's position and moves that circle in three steps.
 * BeginTranslation gives the visual its own TranslateTransform, starting at the renderer's pan,
 * and glides it by the given vector over 300 ms. When that glide completes, the offset is frozen
 * and mouse deltas on the owner element move the visual on. EndTranslation stops the mouse
 * following and glides the visual to the pan plus the target vector. The end glide then clears the
 * transform, which the other steps test to see whether a translation is running. Render must have
 * run first, since BeginTranslation sets the transform on the existing visual.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.Renderer.ColorManagement;
using Draviza.Piro.ViewModels.Renderer.RendererDomain;
using Draviza.Piro.ViewModels.Renderer.Visuals;

namespace Draviza.Piro.ViewModels.Renderer
{
    /// <summary>
    /// Draws a content being moved as a copy of its well: BeginTranslation glides it by the given
    /// vector and then lets it follow the mouse, EndTranslation glides it to the target offset;
    /// each glide ends with TranslationCompleted.
    /// </summary>
    public class VisualMovableContentRenderer : ObjectRenderer
    {
        private readonly MovableContent _movableContent;
        private bool _hasFluidTransport;
        /// <summary>
        /// Null when no translation is running; it is set by BeginTranslation and cleared when the
        /// end glide completes or the renderer is disposed.
        /// </summary>
        private TranslateTransform _translateTransformation;
        /// <summary>
        /// The element whose MouseMove drives the drag, and in whose coordinates every mouse
        /// position is measured.
        /// </summary>
        private FrameworkElement _ownerFrameworkElement;
        /// <summary>
        /// The mouse position of the previous move, so each move adds only its delta.
        /// </summary>
        private Point _oldMousePosition;

        public VisualMovableContentRenderer(MovableContent movableContent, IRenderer renderer)
            : base(renderer)
        {
            _movableContent = movableContent;
        }

        public bool HasFluidTransport
        {
            get { return _hasFluidTransport; }
            set
            {
                // An unchanged value does not cause a redraw.
                if (_hasFluidTransport == value) return;
                _hasFluidTransport = value;
                Invalidate();
            }
        }

        public override void Render()
        {
            if (!NeedsReRender)
                return;

            Position position = _movableContent.Content.Well.Position;
            // The opacity is applied only when the visual is first created; later redraws reuse
            // the same visual.
            RobotVisual visual = _visual ?? new PositionVisual { Opacity = Opacity };
            using (DrawingContext dc = visual.RenderOpen())
            {
                // The fill shows whether the content already takes part in a fluid transport.
                Brush brush = HasFluidTransport ? PositionColorManagementRenderer.GetBrushForUsedInTransport() : PositionColorManagementRenderer.GetBrushForEmptyPosition();
                Pen pen = IsSelected ? PositionColorManagementRenderer.GetPenForSelectedPosition(CurrentLineWidth) : PositionColorManagementRenderer.GetPenForPosition(CurrentLineWidth);
                // Both the radius and the centre are divided by the scaling factor; for example, a
                // diameter of 9000 at a scaling factor of 10 gives a radius of 450.
                double radius = position.Allocation.Diameter / 2 / Renderer.ScalingFactor;
                dc.DrawEllipse(brush, pen, new Point(position.GlobalCoordinates.X / Renderer.ScalingFactor, position.GlobalCoordinates.Y / Renderer.ScalingFactor), radius, radius);
            }

            ShowVisual(visual, true);
            base.Render();
        }

        public override void BeginTranslation(FrameworkElement fe, Point targetPosition)
        {
            _ownerFrameworkElement = fe;
            // Starting from the current pan keeps the visual where it was when its shared pan
            // transform is replaced, and a private transform lets the visual move without panning
            // the whole deck.
            _translateTransformation = new TranslateTransform(Renderer.TranslateTransformation.X, Renderer.TranslateTransformation.Y);
            _visual.Transform = _translateTransformation;
            // The target is taken relative to the current pan; for example, pan (100, 50) and
            // target (20, -10) glide to (120, 40).
            Glide(_translateTransformation.X + targetPosition.X, _translateTransformation.Y + targetPosition.Y, BeginTranslationCompleted);
        }

        public override void EndTranslation(FrameworkElement fe, Point targetPosition)
        {
            // The handler comes off first so the mouse cannot fight the end glide; removing a
            // handler that was never added does nothing.
            fe.MouseMove -= MouseMoveEventListener;
            if (_translateTransformation == null)
            {
                // With no translation running, completion is reported at once so the caller is not
                // left waiting.
                SendTranslationCompletedEvent(_movableContent, null, this);
                return;
            }
            // Measured from the renderer's pan rather than the current offset, so a zero target
            // returns the content to its undragged place.
            Glide(Renderer.TranslateTransformation.X + targetPosition.X, Renderer.TranslateTransformation.Y + targetPosition.Y, EndTranslationCompleted);
        }

        private void Glide(double x, double y, EventHandler completed)
        {
            Duration duration = new Duration(TimeSpan.FromMilliseconds(300));
            DoubleAnimation animX = new DoubleAnimation(_translateTransformation.X, x, duration);
            // Only the X animation reports completion; both animations share the same duration, so
            // this marks the end of both.
            animX.Completed += completed;
            _translateTransformation.BeginAnimation(TranslateTransform.XProperty, animX);
            _translateTransformation.BeginAnimation(TranslateTransform.YProperty, new DoubleAnimation(_translateTransformation.Y, y, duration));
        }

        /// <summary>
        /// Keeps the animated offset as a plain value, so the mouse can move the visual on.
        /// </summary>
        private void StopGlide()
        {
            double x = _translateTransformation.X;
            double y = _translateTransformation.Y;
            // An animation that holds its end value hides local values, so the offset is read
            // first, the animation is removed, and the offset is written back.
            _translateTransformation.BeginAnimation(TranslateTransform.XProperty, null);
            _translateTransformation.BeginAnimation(TranslateTransform.YProperty, null);
            _translateTransformation.X = x;
            _translateTransformation.Y = y;
        }

        private void BeginTranslationCompleted(object sender, EventArgs e)
        {
            // The transform is gone if the renderer was disposed or an end glide finished before
            // this begin glide completed.
            if (_translateTransformation == null)
                return;
            StopGlide();
            // The starting mouse position is taken now, so the first move is measured from where
            // the glide ended.
            _oldMousePosition = Mouse.GetPosition(_ownerFrameworkElement);
            _ownerFrameworkElement.MouseMove += MouseMoveEventListener;
            SendTranslationCompletedEvent(_movableContent, null, this);
        }

        private void EndTranslationCompleted(object sender, EventArgs e)
        {
            // A later EndTranslation without a new BeginTranslation then reports completion at
            // once.
            _translateTransformation = null;
            SendTranslationCompletedEvent(_movableContent, null, this);
        }

        private void MouseMoveEventListener(object sender, MouseEventArgs e)
        {
            Point mousePosition = e.GetPosition(_ownerFrameworkElement);
            // For example, a mouse moving from (10, 10) to (13, 8) shifts the visual by +3 and -2.
            _translateTransformation.X += mousePosition.X - _oldMousePosition.X;
            _translateTransformation.Y += mousePosition.Y - _oldMousePosition.Y;
            _oldMousePosition = mousePosition;
        }

        public override ModelBase WrappedObject
        {
            get { return _movableContent; }
        }

        public override void DisposeRenderer()
        {
            // Detaching stops the element from calling a disposed renderer; clearing the transform
            // makes any pending begin glide completion return early.
            if (_ownerFrameworkElement != null)
                _ownerFrameworkElement.MouseMove -= MouseMoveEventListener;
            _translateTransformation = null;
            base.DisposeRenderer();
        }
    }
}
