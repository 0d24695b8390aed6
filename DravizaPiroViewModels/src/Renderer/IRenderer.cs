/*
 * Contract for the renderer of a whole project scene. It keeps object renderers for the drawn
 * objects and finds them by model object, by RendererType, by model type or by a point on the
 * surface. It draws them into an IRenderTarget using translation coordinates, a scaling factor, a
 * size and line widths. Selected, highlighted and marked items are set as sequences of model
 * objects, and fluid transports form a separate group with their own renderers. Changed renderers
 * are tracked in a modified list that can be read back and cleared.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using Draviza.Piro.Domain;

namespace Draviza.Piro.ViewModels.Renderer
{
    public interface IRenderer
    {
        ReadOnlyCollection<IObjectRenderer> AllObjectRenderers
        {
            get;
        }
        IObjectRenderer GetObjectRenderer(ModelBase modelBase);
        /// <summary>
        /// forceNew is false when the caller omits it.
        /// </summary>
        IObjectRenderer GetObjectRenderer(RendererType rendererType, Boolean forceNew = false);
        IRenderTarget RenderTarget
        {
            get;
            set;
        }
        /// <summary>
        /// Translation coordinates, scaling factor, width, height and the translate transform
        /// together describe how the scene is placed and scaled on the render target.
        /// </summary>
        Coordinates TranslationCoordinates
        {
            get;
            set;
        }
        Double ScalingFactor
        {
            get;
            set;
        }
        Double Width
        {
            get;
            set;
        }
        Double Height
        {
            get;
            set;
        }
        Double RectangleRadius
        {
            get;
        }
        IEnumerable<ModelBase> SelectedItems
        {
            get;
            set;
        }
        IEnumerable<ModelBase> HighlightedItems
        {
            get;
            set;
        }
        IEnumerable<ModelBase> MarkedItems
        {
            get;
            set;
        }
        TranslateTransform TranslateTransformation
        {
            get;
            set;
        }
        /// <summary>
        /// Separate scaling factor settable for mouse wheel zoom, alongside the general
        /// ScalingFactor.
        /// </summary>
        Double MouseWheelScalingFactor
        {
            get;
            set;
        }
        Double LineWidth
        {
            get;
        }
        Double SelectedLineWidth
        {
            get;
        }
        Double LineScaleFactor
        {
            get;
        }
        Double SelectedLineScaleFactor
        {
            get;
        }
        /// <summary>
        /// Hit test that returns the object renderer found at a point on the drawing surface.
        /// </summary>
        IObjectRenderer GetObjectRendererAtPosition(Point position);
        IEnumerable<IObjectRenderer> GetObjectRenderersForModelBaseType(Type modelBaseType);
        void Invalidate();
        IEnumerable<ModelBase> GetModelBaseObjectsForModelBaseType(Type modelBaseType);
        void DisposeRendererForModelBaseObject(ModelBase modelBase);
        Boolean Remove(ModelBase modelBase);
        void Synchronize();

        /// <summary>
        /// Fluid transports can be replaced as a whole through this property, added one by one with
        /// AddFluidTransport, or removed with ClearFluidTransports.
        /// </summary>
        IEnumerable<FluidTransport> FluidTransports
        {
            get;
            set;
        }
        Project Project
        {
            get;
        }
        void DisposeActiveRenderers();
        Boolean RendererExists(ModelBase modelBase);
        Boolean HasFluidTransports
        {
            get;
        }
        Boolean IsInRerenderingList(IObjectRenderer objectRenderer);
        /// <summary>
        /// Adding to and removing from the modified list changes what GetModifiedObjectRenderers
        /// returns until ClearModifiedObjects empties it.
        /// </summary>
        void AddObjectRendererToModifiedList(IObjectRenderer objectRenderer);
        void RemoveObjectRendererFromModifiedList(IObjectRenderer objectRenderer);
        ReadOnlyCollection<IObjectRenderer> GetModifiedObjectRenderers
        {
            get;
        }
        IEnumerable<IObjectRenderer> GetFluidTransportRenderers();
        void ClearModifiedObjects();
        void Render();
        Boolean RemoveSpecialRenderer(IObjectRenderer objectRenderer);
        void ClearFluidTransports();
        void AddFluidTransport(FluidTransport fluidTransport);
    }
}
