/*
 * Contract for the renderer of one drawn object. It wraps a ModelBase, belongs to an IRenderer and
 * exposes its RobotVisual, RendererType, identifying Guid, opacity and selection state. It can
 * render, invalidate and dispose itself. A drag is framed by BeginTranslation and EndTranslation,
 * each taking a framework element and a target point. DeltaTranslation gives the offset, and the
 * TranslationMoving and TranslationCompleted events report the drag as it moves and when it ends.
 */
using System.Windows;
using System.Windows.Media;
using Draviza.Piro.ViewModels.Renderer;
using Draviza.Piro.ViewModels.Renderer.Visuals;
using Draviza.Piro.Domain;
using System;
using System.Windows.Media.Effects;

namespace Draviza.Piro.ViewModels.Renderer
{
    public interface IObjectRenderer
    {
        void Render();
        Boolean IsSelected
        {
            get;
            set;
        }
        IRenderer Renderer
        {
            get;
        }
        void DisposeRenderer();
        void Invalidate();
        ModelBase WrappedObject
        {
            get;
        }
        void BeginTranslation(FrameworkElement fe, Point targetPosition);
        void EndTranslation(FrameworkElement fe, Point targetPosition);
        Point DeltaTranslation
        {
            get;
        }
        event ObjectRenderer.VisualTranslationEventHandler TranslationCompleted;
        event ObjectRenderer.VisualTranslationEventHandler TranslationMoving;
        Double Opacity
        {
            get;
            set;
        }
        RendererType RendererType
        {
            get;
        }
        RobotVisual Visual
        {
            get;
        }
        Guid Guid
        {
            get;
        }
    }
}
