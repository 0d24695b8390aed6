using System.Linq;
using System.Windows;
using System.Windows.Media;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.FunctionalAreas;
using Draviza.Piro.ViewModels.Renderer.Visuals;

namespace Draviza.Piro.ViewModels.Renderer {
    public class VisualCalibrationUtilityRenderer : ObjectRenderer {
        private BasePlate _basePlate;


        public VisualCalibrationUtilityRenderer(IRenderer renderer, System.Guid guid)
            : base(renderer)
        {
            _guid = guid;
            _rendererType = RendererType.CalibrationUtility;        // No actual ModelBase object to add a type to. Created "in-thin-air"
        }

        /// <summary>
        /// There exists no Domain.ModelBase implementation for this type.
        /// It is used as a dummy for displaying the Visual during Calibration.
        /// </summary>
        public override ModelBase WrappedObject {
            get {
                return null;
            }
        }
        /// <summary>
        /// Work on a clone.
        /// </summary>
        public BasePlate BasePlate {
            get {
                return _basePlate;
            }
            set {

                //remove baseplate and all arrestors from canvas
                if (_basePlate != null) {
                    IObjectRenderer rendererObject;

                    if (Renderer.RendererExists(_basePlate)) {
                        rendererObject = Renderer.GetObjectRenderer(_basePlate);
                        rendererObject.DisposeRenderer();
                    }

                    foreach (var arrestor in _basePlate.Arrestors) {
                        if (Renderer.RendererExists(arrestor)) {
                            rendererObject = Renderer.GetObjectRenderer(arrestor);
                            rendererObject.DisposeRenderer();
                        }
                    }
                }

                // Old renderers are disposed before the clone replaces the field, because
                // afterwards only the new clone is reachable and the old renderers would stay on
                // the canvas.
                _basePlate = value.CloneNoRef();

                // The plates are removed from the clone, so only the base plate and its arrestors
                // are drawn. ToList takes a copy first, because RemovePlate changes the collection
                // being iterated.
                foreach (Plate plate in _basePlate.Plates.ToList()) {
                    _basePlate.RemovePlate(plate);
                }

                // Invalidate comes before Render, because Render returns early unless
                // NeedsReRender is set.
                Invalidate();
                Render();
            }
        }


        /// <summary>
        /// Renders the current piece of Visual.
        /// </summary>
        public override void Render()
        {
            if (! NeedsReRender) {          // No need to re-render?
                return;
            }

            // DoRender runs before base.Render, so the visuals are built before the base class
            // finishes the pass.
            DoRender();
            base.Render();
        }
        /// <summary>
        /// Renders the picture that is to be used during Calibration.
        /// </summary>
        private void DoRender() {
            IObjectRenderer rendererObject;

            if (_basePlate != null) {               //add all other composite objects
                rendererObject = Renderer.GetObjectRenderer(_basePlate);
                rendererObject.Render();
                // This lets the baseplate and Arrestors fall behind placed plates, so are covered by them:
                rendererObject.Visual.ZIndex = 9000;
                rendererObject.Visual.IsSticky = true;
            }
            foreach (var arrestor in _basePlate.Arrestors) {
                if (Renderer.RendererExists(arrestor)) {
                    rendererObject = Renderer.GetObjectRenderer(arrestor);
                    rendererObject.Render();
                    // This lets the Arrestors fall behind placed plates, so are covered by them:
                    rendererObject.Visual.ZIndex = 9001;
                    rendererObject.Visual.IsSticky = true;
                }
            }

            // The target visual is created and added to the render target only once. Later passes
            // just redraw into it through RenderOpen.
            if (_visual == null) {
                _visual = new ArrestorVisual();
                _visual.ZIndex = 9002;
                _visual.IsSticky = true;
                _visual.ObjectRenderer = this;

                VisualRenderTarget visualRenderTarget = Renderer.RenderTarget as VisualRenderTarget;
                visualRenderTarget.AddVisual(_visual);
            }

            // Both ellipses are centred on arrestor index 12's X and index 13's Y. The base plate
            // therefore needs at least 14 arrestors, or the indexer fails.
            using (DrawingContext drawingContext = _visual.RenderOpen()) {
                // Targets to free floating arrestors 13 and 14:
                drawingContext.DrawEllipse(Brushes.Black, new Pen(Brushes.Black, 1d),
                                           new Point(_basePlate.Arrestors[12].Coordinates.X / Renderer.ScalingFactor,
                                           _basePlate.Arrestors[13].Coordinates.Y / Renderer.ScalingFactor), 10000, 10000);

                // The smaller white ellipse (radius 1000) inside the black one (radius 10000)
                // leaves a ring with a visible centre point.
                drawingContext.DrawEllipse(Brushes.White, new Pen(Brushes.White, 1d),
                                           new Point(_basePlate.Arrestors[12].Coordinates.X / Renderer.ScalingFactor,
                                           _basePlate.Arrestors[13].Coordinates.Y / Renderer.ScalingFactor), 1000, 1000);
            }

            // Fool rectangle visual to think there is a plate present:
            VisualArrestorRenderer ar = Renderer.GetObjectRenderer(_basePlate.Arrestors[12]) as VisualArrestorRenderer;
            ar.HasPlate = true;
            ar.LabelOffsetYCorrection = -32000;
            ar.LabelOffsetXCorrection = 1500;
            ar.Render();
        }


        /// <summary>This method is created, because during Calibration
        /// a special Renderer class is used: VisualCalibrationUtilityRenderer.
        /// It encapsulates the Child objects that it Renders (BasePlate and up to 20 Arrestors).
        /// When DisposeRenderer() is called from the Simulation Main screen, besides
        /// Disposing itself, it disposes the encapsulated objects it is using.</summary>
        public override void DisposeRenderer() {
            try {
                if (_basePlate != null) {
                    IObjectRenderer rendererObject;

                    if (Renderer.RendererExists(_basePlate)) {
                        rendererObject = Renderer.GetObjectRenderer(_basePlate);
                        rendererObject.DisposeRenderer();
                    }

                    // Plates are disposed here too, although the BasePlate setter removes them
                    // from the clone.
                    foreach (var plate in _basePlate.Plates) {
                        if (Renderer.RendererExists(plate)) {
                            rendererObject = Renderer.GetObjectRenderer(plate);
                            rendererObject.DisposeRenderer();
                        }
                    }

                    foreach (var arrestor in _basePlate.Arrestors) {
                        if (Renderer.RendererExists(arrestor)) {
                            rendererObject = Renderer.GetObjectRenderer(arrestor);
                            rendererObject.DisposeRenderer();
                        }
                    }
                }

                // The renderer is deregistered before base disposal, and base disposal runs in
                // finally even if a child dispose throws.
                Renderer.RemoveSpecialRenderer(this);
            }
            finally {
                base.DisposeRenderer();
            }
        }
    }
}
