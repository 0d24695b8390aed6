using System;
using System.Windows;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.Renderer.Visuals;

namespace Draviza.Piro.ViewModels.Renderer
{
    /// <summary>
    /// The base of the renderers: the redraw flag kept in the renderer's modified list, the
    /// selection and opacity, the main visual and the drag events.
    /// </summary>
    public abstract class ObjectRenderer : IObjectRenderer
    {
        public delegate void VisualTranslationEventHandler(Object sender, VisualTranslationEventArgs e);

        protected RobotVisual _visual;
        protected Guid _guid = Guid.NewGuid();
        protected RendererType _rendererType = RendererType.ModelBase;

        private readonly IRenderer _renderer;
        private bool _needsReRender = true;
        private bool _isSelected;
        private double _opacity = 1.0;

        public event VisualTranslationEventHandler TranslationCompleted;
        public event VisualTranslationEventHandler TranslationMoving;

        protected ObjectRenderer(IRenderer renderer)
        {
            _renderer = renderer;
        }

        protected bool NeedsReRender
        {
            get { return _needsReRender; }
        }

        /// <summary>
        /// Derived renderers draw first and then call this, which takes the renderer off the
        /// modified list.
        /// </summary>
        public virtual void Render()
        {
            _needsReRender = false;
            _renderer.RemoveObjectRendererFromModifiedList(this);
        }

        public virtual void Invalidate()
        {
            _needsReRender = true;
            _renderer.AddObjectRendererToModifiedList(this);
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value) return;
                _isSelected = value;
                Invalidate();
            }
        }

        public IRenderer Renderer
        {
            get { return _renderer; }
        }

        public abstract ModelBase WrappedObject { get; }

        /// <summary>
        /// Takes the renderer out of the renderer's list and its main visual off the drawing
        /// surface; derived renderers remove their other visuals before calling this.
        /// </summary>
        public virtual void DisposeRenderer()
        {
            _renderer.Remove(WrappedObject);
            if (_visual != null)
            {
                (_renderer.RenderTarget as VisualRenderTarget).RemoveVisual(_visual);
                _visual.ObjectRenderer = null;
                _visual = null;
            }
            _renderer.RemoveObjectRendererFromModifiedList(this);
        }

        /// <summary>
        /// A renderer that cannot be dragged ignores the drag.
        /// </summary>
        public virtual void BeginTranslation(FrameworkElement fe, Point targetPosition)
        {
        }

        public virtual void EndTranslation(FrameworkElement fe, Point targetPosition)
        {
        }

        public virtual Point DeltaTranslation
        {
            get { return new Point(0, 0); }
        }

        public virtual double Opacity
        {
            get { return _opacity; }
            set
            {
                _opacity = value;
                if (_visual != null)
                {
                    _visual.Opacity = value;
                }
            }
        }

        public RendererType RendererType
        {
            get { return _rendererType; }
        }

        public RobotVisual Visual
        {
            get { return _visual; }
        }

        public Guid Guid
        {
            get { return _guid; }
        }

        /// <summary>
        /// The line width for the renderer's selection state at the current zoom.
        /// </summary>
        protected double CurrentLineWidth
        {
            get { return IsSelected ? _renderer.SelectedLineWidth / _renderer.SelectedLineScaleFactor : _renderer.LineWidth / _renderer.LineScaleFactor; }
        }

        /// <summary>
        /// Makes a freshly drawn visual the main one and puts it on top; a visual that is not hit
        /// testable lets hit tests look through it.
        /// </summary>
        protected void ShowVisual(RobotVisual visual, bool isHitTestable)
        {
            if (isHitTestable)
                visual.ObjectRenderer = this;
            if (_visual == null)
            {
                (_renderer.RenderTarget as VisualRenderTarget).AddVisual(visual);
                _visual = visual;
            }
        }

        protected void SendTranslationMovingEvent(Object movedObject)
        {
            if (TranslationMoving != null)
            {
                TranslationMoving(this, new VisualTranslationEventArgs(movedObject, null, this));
            }
        }

        protected void SendTranslationCompletedEvent(Object movedObject, Object target, IObjectRenderer renderer)
        {
            if (TranslationCompleted != null)
            {
                TranslationCompleted(this, new VisualTranslationEventArgs(movedObject, target, renderer));
            }
        }
    }
}
