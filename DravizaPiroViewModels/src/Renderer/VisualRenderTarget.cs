using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Draviza.Piro.ViewModels.Renderer.Visuals;

namespace Draviza.Piro.ViewModels.Renderer
{
    /// <summary>
    /// The visuals of the deck, children of the element that shows them; a later visual is drawn
    /// above an earlier one. Sticky visuals keep their layer: below PlateLayerZIndex above the
    /// plates (transports), from it on beneath them (the calibration base plate), in ZIndex order.
    /// </summary>
    public class VisualRenderTarget : IRenderTarget
    {
        private const int PlateLayerZIndex = 1000;

        private readonly Visual _owner;
        private readonly VisualCollection _visualCollection;

        public VisualRenderTarget(Visual owner)
        {
            _owner = owner;
            _visualCollection = new VisualCollection(owner);
        }

        public VisualCollection VisualCollection
        {
            get { return _visualCollection; }
        }

        public IObjectRenderer LastHittedObjectRenderer { get; set; }

        /// <summary>
        /// The pan of the deck, given to each visual that enters without a transform of its own.
        /// </summary>
        public Transform VisualTransform { get; set; }

        public void AddVisual(Visual visual)
        {
            if (visual != null && !_visualCollection.Contains(visual))
            {
                _visualCollection.Add(Pan(visual));
            }
        }

        public void RemoveVisual(Visual visual)
        {
            if (visual != null)
            {
                _visualCollection.Remove(visual);
            }
        }

        /// <summary>
        /// Puts the new visual in the place of the old one, or on top when there is no old one.
        /// </summary>
        public void ReplaceVisual(Visual oldVisual, Visual newVisual)
        {
            int index = oldVisual == null ? -1 : _visualCollection.IndexOf(oldVisual);
            if (index < 0)
            {
                AddVisual(newVisual);
                return;
            }
            _visualCollection.RemoveAt(index);
            _visualCollection.Insert(index, Pan(newVisual));
        }

        /// <summary>
        /// Inserts the new visual just beneath the given one.
        /// </summary>
        public void InsertVisual(Visual above, Visual newVisual)
        {
            int index = _visualCollection.IndexOf(above);
            if (index < 0)
            {
                AddVisual(newVisual);
                return;
            }
            _visualCollection.Insert(index, Pan(newVisual));
        }

        private Visual Pan(Visual visual)
        {
            ContainerVisual containerVisual = visual as ContainerVisual;
            if (containerVisual != null && containerVisual.Transform == null)
            {
                containerVisual.Transform = VisualTransform;
            }
            return visual;
        }

        public void MoveVisualsToTop(IEnumerable<RobotVisual> visuals)
        {
            foreach (RobotVisual visual in visuals.Where(v => v != null).ToList())
            {
                _visualCollection.Remove(visual);
                _visualCollection.Add(visual);
            }
        }

        public void MoveTransportsToTop()
        {
            MoveVisualsToTop(_visualCollection.OfType<FluidTransportVisual>());
        }

        /// <summary>
        /// Puts the sticky visuals back into their layers after others were added or moved.
        /// </summary>
        public void ArrangeStickyVisuals()
        {
            List<RobotVisual> sticky = _visualCollection.OfType<RobotVisual>().Where(v => v.IsSticky).OrderBy(v => v.ZIndex).ToList();
            foreach (RobotVisual visual in sticky)
            {
                _visualCollection.Remove(visual);
            }
            int bottom = 0;
            foreach (RobotVisual visual in sticky)
            {
                if (visual.ZIndex >= PlateLayerZIndex)
                {
                    _visualCollection.Insert(bottom++, visual);
                }
                else
                {
                    _visualCollection.Add(visual);
                }
            }
        }

        /// <summary>
        /// Returns the topmost visual at the point (in the owner's coordinates) that was drawn by a
        /// renderer.
        /// </summary>
        public RobotVisual HitTest(Point point)
        {
            RobotVisual hit = null;
            VisualTreeHelper.HitTest(_owner, null,
                result =>
                {
                    RobotVisual visual = result.VisualHit as RobotVisual;
                    if (visual != null && visual.ObjectRenderer != null)
                    {
                        hit = visual;
                        return HitTestResultBehavior.Stop;
                    }
                    return HitTestResultBehavior.Continue;
                },
                new PointHitTestParameters(point));
            return hit;
        }

        public void Dispose()
        {
            _visualCollection.Clear();
            LastHittedObjectRenderer = null;
        }
    }
}
