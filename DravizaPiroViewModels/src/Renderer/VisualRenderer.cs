/*
 * Creates and caches the renderers that draw a project's deck, transports and drags, and holds the
 * pan, zoom and line-width settings they read. Renderers are made on demand by GetObjectRenderer,
 * or all at once by Synchronize, which also disposes renderers of deck objects that have left the
 * deck. Renderers that need drawing sit on a modified list, and Render draws them and then
 * restores the sticky layers on the render target. Selection, highlight and mark are kept as item
 * lists. Each assignment switches the old items off and the new ones on, reaching positions
 * through groups, contents and areas. Hit tests go through the VisualRenderTarget and map the
 * visual found back to its renderer or model object.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.Renderer.RendererDomain;
using Draviza.Piro.ViewModels.Renderer.Visuals;

namespace Draviza.Piro.ViewModels.Renderer
{
    /// <summary>
    /// Keeps one renderer per drawn model object of a project (created on first request), the
    /// special renderers, the list of renderers to redraw, and the selected, highlighted and
    /// marked items, which it passes on to the renderers as their state.
    /// </summary>
    public class VisualRenderer : IRenderer
    {
        private readonly Project _project;
        /// <summary>
        /// One renderer per model object, keyed by the object itself.
        /// </summary>
        private readonly Dictionary<ModelBase, IObjectRenderer> _objectRenderers = new Dictionary<ModelBase, IObjectRenderer>();
        /// <summary>
        /// Renderers not tied to a model object; they are found by their RendererType.
        /// </summary>
        private readonly List<IObjectRenderer> _specialRenderers = new List<IObjectRenderer>();
        /// <summary>
        /// The redraw queue; it holds no duplicates, since additions check for them first.
        /// </summary>
        private readonly List<IObjectRenderer> _modifiedRenderers = new List<IObjectRenderer>();
        private List<FluidTransport> _fluidTransports = new List<FluidTransport>();
        /// <summary>
        /// The selection, highlight and mark lists keep the last assigned items so that the next
        /// assignment can switch them off.
        /// </summary>
        private List<ModelBase> _selectedItems = new List<ModelBase>();
        private List<ModelBase> _highlightedItems = new List<ModelBase>();
        private List<ModelBase> _markedItems = new List<ModelBase>();

        public VisualRenderer(Project project, IRenderTarget renderTarget)
        {
            _project = project;
            RenderTarget = renderTarget;
            // Start with no zoom and no pan.
            ScalingFactor = 1;
            LineScaleFactor = 1;
            MouseWheelScalingFactor = 1.1;
            TranslationCoordinates = new Coordinates(0, 0);
            // The target also receives this transform as its VisualTransform, and a moved content
            // copies its values as the start of its own offset.
            TranslateTransformation = new TranslateTransform();
            (renderTarget as VisualRenderTarget).VisualTransform = TranslateTransformation;
        }

        public ReadOnlyCollection<IObjectRenderer> AllObjectRenderers
        {
            // A new list on each call, model renderers first, so callers can dispose renderers
            // while they iterate.
            get { return _objectRenderers.Values.Concat(_specialRenderers).ToList().AsReadOnly(); }
        }

        /// <summary>
        /// Returns the renderer of the object, made on first request; null for a type that is not
        /// drawn.
        /// </summary>
        public IObjectRenderer GetObjectRenderer(ModelBase modelBase)
        {
            IObjectRenderer objectRenderer;
            if (modelBase == null)
                return null;
            if (_objectRenderers.TryGetValue(modelBase, out objectRenderer))
                return objectRenderer;

            // Subclasses take the first branch they match, so the order of these tests decides
            // which renderer a derived type gets.
            if (modelBase is Position)
                objectRenderer = new VisualPositionRenderer((Position)modelBase, this);
            else if (modelBase is Plate)
                objectRenderer = new VisualPlateRenderer((Plate)modelBase, this);
            else if (modelBase is Arrestor)
                objectRenderer = new VisualArrestorRenderer((Arrestor)modelBase, this);
            else if (modelBase is BasePlate)
                objectRenderer = new VisualBasePlateRenderer((BasePlate)modelBase, this);
            else if (modelBase is Segment)
                objectRenderer = new VisualSegmentRenderer((Segment)modelBase, this);
            else if (modelBase is FluidTransport)
                objectRenderer = new VisualFluidTransportRenderer((FluidTransport)modelBase, this);
            else if (modelBase is MovableContent)
                objectRenderer = new VisualMovableContentRenderer((MovableContent)modelBase, this);
            else if (modelBase is DragDropTransport)
                objectRenderer = new VisualDragDropTransportRenderer((DragDropTransport)modelBase, this);
            else
                return null;

            // The new renderer is stored before it is invalidated, and it is invalidated at once
            // because it has drawn nothing yet.
            _objectRenderers.Add(modelBase, objectRenderer);
            objectRenderer.Invalidate();
            return objectRenderer;
        }

        public IObjectRenderer GetObjectRenderer(RendererType rendererType, Boolean forceNew = false)
        {
            // With forceNew the lookup is skipped and another renderer is added beside any
            // existing one, so later lookups return the oldest of that type.
            IObjectRenderer objectRenderer = forceNew ? null : _specialRenderers.FirstOrDefault(r => r.RendererType == rendererType);
            if (objectRenderer != null)
                return objectRenderer;
            // Only the calibration utility can be made here; any other type throws, even with
            // forceNew.
            if (rendererType != RendererType.CalibrationUtility)
                throw new ArgumentException("No special renderer of the type " + rendererType + ".", "rendererType");

            // Each calibration utility renderer gets a fresh identifier.
            objectRenderer = new VisualCalibrationUtilityRenderer(this, Guid.NewGuid());
            _specialRenderers.Add(objectRenderer);
            return objectRenderer;
        }

        public IRenderTarget RenderTarget { get; set; }

        public Coordinates TranslationCoordinates { get; set; }

        public Double ScalingFactor { get; set; }

        public Double Width { get; set; }

        public Double Height { get; set; }

        public Double RectangleRadius
        {
            get { return 2000; }
        }

        public IEnumerable<ModelBase> SelectedItems
        {
            get { return _selectedItems; }
            // ApplyState switches the old selection off before the new one on, and keeps its own
            // copy of the new items.
            set { _selectedItems = ApplyState(_selectedItems, value, SetSelected); }
        }

        public IEnumerable<ModelBase> HighlightedItems
        {
            get { return _highlightedItems; }
            // Only position renderers can show a highlight; other items stay in the list but
            // change nothing on screen.
            set { _highlightedItems = ApplyState(_highlightedItems, value, (r, item, on) => { if (r is VisualPositionRenderer) ((VisualPositionRenderer)r).IsHighlighted = on; }); }
        }

        public IEnumerable<ModelBase> MarkedItems
        {
            get { return _markedItems; }
            set { _markedItems = ApplyState(_markedItems, value, (r, item, on) => { if (r is VisualPositionRenderer) ((VisualPositionRenderer)r).IsMarked = on; }); }
        }

        public TranslateTransform TranslateTransformation { get; set; }

        public Double MouseWheelScalingFactor { get; set; }

        public Double LineWidth
        {
            get { return 300; }
        }

        public Double SelectedLineWidth
        {
            get { return 900; }
        }

        /// <summary>
        /// The zoom of the drawing; line widths are divided by it to keep their width on screen.
        /// </summary>
        public Double LineScaleFactor { get; set; }

        public Double SelectedLineScaleFactor
        {
            get { return LineScaleFactor; }
        }

        public IObjectRenderer GetObjectRendererAtPosition(Point position)
        {
            // The render target's hit test returns only visuals that have a renderer, so null here
            // means nothing drawn by a renderer is under the point.
            RobotVisual visual = (RenderTarget as VisualRenderTarget).HitTest(position);
            return visual == null ? null : visual.ObjectRenderer;
        }

        /// <summary>
        /// Returns the object under the point: the functional area when its area is hit, otherwise
        /// the object of the renderer that drew the visual.
        /// </summary>
        public ModelBase GetModelBaseObjectAtPosition(Point position)
        {
            RobotVisual visual = (RenderTarget as VisualRenderTarget).HitTest(position);
            if (visual == null)
                return null;
            FunctionalAreaVisual areaVisual = visual as FunctionalAreaVisual;
            // An area visual reports its functional area, not the object of the renderer that drew
            // it.
            if (areaVisual != null && areaVisual.FunctionalArea != null)
                return areaVisual.FunctionalArea;
            // ObjectRenderer is not null here because the hit test skips visuals without one.
            return visual.ObjectRenderer.WrappedObject;
        }

        public IEnumerable<IObjectRenderer> GetObjectRenderersForModelBaseType(Type modelBaseType)
        {
            // IsInstanceOfType also matches subclasses; the result is copied, so later changes to
            // the dictionary do not alter it.
            return _objectRenderers.Where(pair => modelBaseType.IsInstanceOfType(pair.Key)).Select(pair => pair.Value).ToList();
        }

        public void Invalidate()
        {
            foreach (IObjectRenderer objectRenderer in AllObjectRenderers)
                objectRenderer.Invalidate();
        }

        public IEnumerable<ModelBase> GetModelBaseObjectsForModelBaseType(Type modelBaseType)
        {
            return _objectRenderers.Keys.Where(modelBaseType.IsInstanceOfType).ToList();
        }

        public void DisposeRendererForModelBaseObject(ModelBase modelBase)
        {
            // Disposing does not take the entry out of the dictionary here; Remove does that.
            if (RendererExists(modelBase))
                _objectRenderers[modelBase].DisposeRenderer();
        }

        public Boolean Remove(ModelBase modelBase)
        {
            // Returns false for null and for objects without a renderer.
            return modelBase != null && _objectRenderers.Remove(modelBase);
        }

        /// <summary>
        /// Makes the renderers match the deck: one for the base plate, each arrestor, plate,
        /// position and segment, none for objects that left it; arrestors learn whether they hold a
        /// plate.
        /// </summary>
        public void Synchronize()
        {
            BasePlate basePlate = _project.Robot.BasePlate;
            // Deck objects are gathered in order: the base plate, its arrestors, then each plate
            // followed by its positions and, for a fluid plate, its segments.
            List<ModelBase> deckObjects = new List<ModelBase> { basePlate };
            deckObjects.AddRange(basePlate.Arrestors);
            foreach (Plate plate in basePlate.Plates)
            {
                deckObjects.Add(plate);
                deckObjects.AddRange(plate.Positions);
                if (plate is FluidPlate)
                    deckObjects.AddRange(((FluidPlate)plate).Segments);
            }

            HashSet<ModelBase> onDeck = new HashSet<ModelBase>(deckObjects);
            // The loop runs over a copy so the dictionary can change while renderers are disposed.
            foreach (KeyValuePair<ModelBase, IObjectRenderer> pair in _objectRenderers.ToList())
            {
                // Only deck types are checked; transports, moved contents and drags keep their
                // renderers whatever the deck holds.
                bool isDeckObject = pair.Key is BasePlate || pair.Key is Arrestor || pair.Key is Plate || pair.Key is Position || pair.Key is Segment;
                if (isDeckObject && !onDeck.Contains(pair.Key) && RendererExists(pair.Key))
                    pair.Value.DisposeRenderer();
            }

            // Existing renderers are returned unchanged; only missing ones are created.
            foreach (ModelBase deckObject in deckObjects)
                GetObjectRenderer(deckObject);
            foreach (Arrestor arrestor in basePlate.Arrestors)
                ((VisualArrestorRenderer)GetObjectRenderer(arrestor)).HasPlate = basePlate.GetPlateOnArrestor(arrestor) != null;
        }

        /// <summary>
        /// Setting the transports replaces the transport renderers by ones for the new transports.
        /// </summary>
        public IEnumerable<FluidTransport> FluidTransports
        {
            get { return _fluidTransports; }
            set
            {
                // The old transport renderers are disposed before the new ones are created;
                // duplicates in the new value are added once.
                ClearFluidTransports();
                foreach (FluidTransport fluidTransport in value)
                    AddFluidTransport(fluidTransport);
            }
        }

        public Project Project
        {
            get { return _project; }
        }

        public void DisposeActiveRenderers()
        {
            // The model and special renderers are disposed and all collections emptied, but the
            // selected, highlighted and marked lists are kept.
            foreach (IObjectRenderer objectRenderer in AllObjectRenderers)
                objectRenderer.DisposeRenderer();
            _objectRenderers.Clear();
            _specialRenderers.Clear();
            _modifiedRenderers.Clear();
            _fluidTransports.Clear();
        }

        public Boolean RendererExists(ModelBase modelBase)
        {
            return modelBase != null && _objectRenderers.ContainsKey(modelBase);
        }

        public Boolean HasFluidTransports
        {
            get { return _fluidTransports.Count > 0; }
        }

        public Boolean IsInRerenderingList(IObjectRenderer objectRenderer)
        {
            return _modifiedRenderers.Contains(objectRenderer);
        }

        public void AddObjectRendererToModifiedList(IObjectRenderer objectRenderer)
        {
            // Adding a renderer that is already queued does nothing.
            if (!_modifiedRenderers.Contains(objectRenderer))
                _modifiedRenderers.Add(objectRenderer);
        }

        public void RemoveObjectRendererFromModifiedList(IObjectRenderer objectRenderer)
        {
            _modifiedRenderers.Remove(objectRenderer);
        }

        public ReadOnlyCollection<IObjectRenderer> GetModifiedObjectRenderers
        {
            get { return _modifiedRenderers.AsReadOnly(); }
        }

        public IEnumerable<IObjectRenderer> GetFluidTransportRenderers()
        {
            return GetObjectRenderersForModelBaseType(typeof(FluidTransport));
        }

        public void ClearModifiedObjects()
        {
            _modifiedRenderers.Clear();
        }

        /// <summary>
        /// Draws every renderer on the modified list; a renderer takes itself off it as it draws.
        /// </summary>
        public void Render()
        {
            // The loop runs over a copy because renderers leave the list as they draw, and the
            // Contains check skips any renderer that left before its turn.
            foreach (IObjectRenderer objectRenderer in _modifiedRenderers.ToList())
            {
                if (_modifiedRenderers.Contains(objectRenderer))
                    objectRenderer.Render();
            }
            (RenderTarget as VisualRenderTarget).ArrangeStickyVisuals();
        }

        public Boolean RemoveSpecialRenderer(IObjectRenderer objectRenderer)
        {
            return _specialRenderers.Remove(objectRenderer);
        }

        public void ClearFluidTransports()
        {
            // The renderers are disposed before the list is emptied, so each transport renderer is
            // disposed once.
            foreach (FluidTransport fluidTransport in _fluidTransports.ToList())
                DisposeRendererForModelBaseObject(fluidTransport);
            _fluidTransports.Clear();
        }

        public void AddFluidTransport(FluidTransport fluidTransport)
        {
            // A transport that is already present is ignored, so it never gets a second renderer.
            if (_fluidTransports.Contains(fluidTransport))
                return;
            _fluidTransports.Add(fluidTransport);
            GetObjectRenderer(fluidTransport);
        }

        /// <summary>
        /// Switches the state off on the renderers of the old items and on for the new ones; a
        /// group, content or area stands for its positions, an area marks its positions as
        /// belonging to a selected area.
        /// </summary>
        private List<ModelBase> ApplyState(IEnumerable<ModelBase> oldItems, IEnumerable<ModelBase> newItems, Action<IObjectRenderer, ModelBase, bool> setState)
        {
            // A null value clears the state; for example, old {A, B} and new {B} switch A off,
            // then B off and on again, so B ends on.
            List<ModelBase> items = newItems == null ? new List<ModelBase>() : newItems.ToList();
            foreach (ModelBase item in oldItems)
                ForEachRenderer(item, r => setState(r, item, false));
            foreach (ModelBase item in items)
                ForEachRenderer(item, r => setState(r, item, true));
            return items;
        }

        private void ForEachRenderer(ModelBase item, Action<IObjectRenderer> action)
        {
            IEnumerable<Position> positions = null;
            // A group stands for its positions, a content for its well's position, and an area for
            // its positions; a content without a well and any other item use their own renderer.
            if (item is PositionGroup)
                positions = ((PositionGroup)item).Positions;
            else if (item is Content && ((Content)item).Well != null)
                positions = new[] { ((Content)item).Well.Position };
            else if (item is FunctionalArea)
                positions = ((FunctionalArea)item).Positions;

            if (positions == null)
            {
                if (RendererExists(item))
                    action(_objectRenderers[item]);
                return;
            }
            // Positions that have no renderer yet are skipped.
            foreach (Position position in positions.Where(RendererExists))
                action(_objectRenderers[position]);
        }

        private static void SetSelected(IObjectRenderer objectRenderer, ModelBase item, bool isSelected)
        {
            // Selecting an area flags its positions as part of a selected area instead of
            // selecting them.
            if (item is FunctionalArea && objectRenderer is VisualPositionRenderer)
                ((VisualPositionRenderer)objectRenderer).IsFunctionalAreaOfPositionSelected = isSelected;
            else
                objectRenderer.IsSelected = isSelected;
        }
    }
}
