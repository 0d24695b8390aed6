/*
 * Keeps a list of storage components that feed a group of positions, and turns them into the
 * sample contents held by the group's wells. AddComponent and RemoveComponent register or
 * unregister each component's fluid transport with the project and rerun the project's validator
 * for this definition unless a clone is involved. AddComponent also re-marks which component is
 * the sample. Positions come from the base group and are ordered by an orientation comparer or by
 * a saved list. RearrangePositions then writes the sample source's contents into
 * StorageContent.SampleContent of those wells. Every change this class makes to the position list
 * is done under a lock on that list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Draviza.Common.Utils;

namespace Draviza.Piro.Domain.FunctionalAreas
{
    /// <summary>
    /// Through ITransportTarget, transports see this definition by its DisplayName and by the
    /// filled storage contents listed in ContentList.
    /// </summary>
    public class StorageDefinition : PositionGroup, ITransportTarget
    {
        /// <summary>
        /// Order matters: MarkFirstSample flags the first component, in this order, whose source is
        /// one of the area's sample sources.
        /// </summary>
        protected readonly List<StorageComponent> _components = new List<StorageComponent>();

        /// <summary>
        /// Stored, exposed and copied by CopyTo; none of the sorting code in this class reads it.
        /// </summary>
        private bool _isManualOrientation;
        private AreaOrientation _areaOrientation;
        private VerticalOrientation _verticalDirection;
        private HorizontalOrientation _horizontalDirection;

        public AreaOrientation Orientation {
            get { return _areaOrientation; }
            set { _areaOrientation = value; }
        }
        public VerticalOrientation VerticalDirection {
            get { return _verticalDirection; }
            set { _verticalDirection = value; }
        }
        public HorizontalOrientation HorizontalDirection {
            get { return _horizontalDirection; }
            set { _horizontalDirection = value; }
        }

        /// <summary>
        /// Stores the three settings before sorting, so the parameterless overload can later repeat
        /// the same order.
        /// </summary>
        public void PerformPositionSorting(AreaOrientation areaOrientation, VerticalOrientation verticalDirection, HorizontalOrientation horizontalDirection)
        {
            _areaOrientation = areaOrientation;
            _verticalDirection = verticalDirection;
            _horizontalDirection = horizontalDirection;

            PositionComparer comparer = new PositionComparer(areaOrientation, verticalDirection, horizontalDirection);
            lock (_positions)
            {
                _positions.Sort(comparer);
            }
        }
        /// <summary>
        /// Re-sorts with the stored settings; setting Orientation or the direction properties alone
        /// does not reorder anything.
        /// </summary>
        public void PerformPositionSorting()
        {
            PositionComparer comparer = new PositionComparer(_areaOrientation, _verticalDirection, _horizontalDirection);
            lock (_positions) {
                _positions.Sort(comparer);
            }
        }

        #region Properties

        public bool IsManualOrientation
        {
            get { return _isManualOrientation; }
            set { _isManualOrientation = value; }
        }

        public override string DisplayName {
            get {
                return base.DisplayName;
            }
            // Pushes the new name to every component so they keep carrying the definition's name;
            // AddComponent does the same for each new component.
            set {
                base.DisplayName = value;
                foreach(StorageComponent component in Components)
                    component.DisplayName = value;
            }
        }

        /// <summary>
        /// Sum of the component volumes; 0 when there are no components.
        /// </summary>
        public int Volume 
        { 
            get 
            { 
                return _components.Select(component => component.Volume).Sum(); 
            } 
        }

        /// <summary>
        /// Component collection
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<StorageComponent> Components 
        {
            // A read-only wrapper over the live list, so later adds and removes show through it,
            // and changing _components while enumerating it throws.
            get { return _components.AsReadOnly(); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Remove all components of this definition.
        /// </summary>
        public virtual void ClearComponents()
        {
            // Copies the components first because RemoveComponent removes from _components, which
            // would break enumeration over the live wrapper.
            IEnumerable<StorageComponent> positions = Components.Select(component => component);
            var selections = new List<StorageComponent>(positions);
            foreach (StorageComponent storageComponent in selections)
            {
                // Unlike RemoveComponent on its own, this also detaches the component from its
                // source.
                storageComponent.Source = null;
                RemoveComponent(storageComponent);
                if (ContentArea != null)
                    ContentArea.Project.UnregisterModelFromValidationMessages(storageComponent);
            }

            // RemoveComponent validates on each removal; this runs one more validation once the
            // list is empty, skipped for clones or when there is no content area.
            if (ContentArea != null && !IsClone)
            {
                Project project = ContentArea.Project;
                var validator = project.GetValidationEngine().GetValidatorForObject(this);
                validator.Validate(this);
            }
        }

        /// <summary>
        /// Adds a new component to this definition. This function is used by the import logic.
        /// </summary>
        /// <param name="componentToAdd">A <see cref="Draviza.Piro.Domain.FunctionalAreas.StorageComponent"/>.</param>
        /// <param name="insertAt">If not -1 component will be inserted into this position into Components otherwise will be added to the end.</param>
        public virtual void AddComponent(StorageComponent componentToAdd, int insertAt = -1)
        {
            // A component can belong to only one definition; RemoveComponent sets Definition back
            // to null, so a component must be removed before it is added elsewhere.
            if (componentToAdd.Definition != null)
            {
                throw new ArgumentException("The component is already a member of another definition!");
            }

            // -1 appends. Any other value goes to List.Insert, which throws for values below 0 or
            // above Count; with 3 components, 0 to 3 are accepted.
            if (insertAt == -1) {
                _components.Add(componentToAdd);
            }
            else
            {
                _components.Insert(insertAt, componentToAdd);
            }

            // Transport registration checks _area, while validation below checks ContentArea; each
            // is null-checked on its own.
            if (_area!=null)
            {
                _area.Project.RegisterFluidTransport(componentToAdd);
            }

            componentToAdd.Target = this;
            componentToAdd.Definition = this;
            componentToAdd.DisplayName = DisplayName;
            // A volume of 0 means "use the source's default", so the source must already be set in
            // that case.
            if (componentToAdd.Volume == 0)
            {
                componentToAdd.Volume = componentToAdd.Source.DefaultVolume;
            }

            // Re-evaluates the sample flag across all components now that the list has changed;
            // this needs _area to be a StorageArea.
            MarkFirstSample();

            // Validation is skipped when either this definition or the added component is a clone.
            if (ContentArea != null && !IsClone && !componentToAdd.IsClone)
            {
                Project project = ContentArea.Project;
                var validator = project.GetValidationEngine().GetValidatorForObject(this);
                validator.Validate(this);
            }
        }

        /// <summary>
        /// Adds Positions to this definition. This function is used by the import logic.
        /// </summary>
        /// <param name="positionCollection">The positions to add.</param>
        public override void AddPositionRange(IEnumerable<Position> positionCollection)
        {
            // Each position goes through AddPosition one at a time, so any per-position handling
            // in AddPosition applies to every imported position.
            foreach (Position position in positionCollection)
            {
                AddPosition(position);
            }
        }

        /// <summary>
        /// Removes a component from this definition and sets <see cref="StorageComponent"/>Definition to null.
        /// </summary>
        /// <param name="componentToRemove">A <see cref="Draviza.Piro.Domain.FunctionalAreas.StorageComponent"/>.</param>
        public virtual void RemoveComponent(StorageComponent componentToRemove)
        {
            // List.Remove just returns false when the component is not in the list; the steps
            // below still run, so its Definition is cleared anyway.
            _components.Remove(componentToRemove);
            if (_area != null)
            {
                _area.Project.UnregisterFluidTransport(componentToRemove);
            }

            // Clearing Definition lets the component be added to another definition. The IsSample
            // flags of the remaining components are not recomputed here.
            componentToRemove.Definition = null;
            if (ContentArea != null)
                ContentArea.Project.UnregisterModelFromValidationMessages(componentToRemove);

            if (ContentArea != null && !IsClone && !componentToRemove.IsClone)
            {
                Project project = ContentArea.Project;
                var validator = project.GetValidationEngine().GetValidatorForObject(this);
                validator.Validate(this);
            }
        }

         /// <summary>
        /// Remove all components
        /// </summary>
        public virtual void RemoveAllComponents()
        {
            // Works on a copy of _components because RemoveComponent changes the list.
            var elements = new List<StorageComponent>(_components);
            foreach (StorageComponent component in elements)
            {
                RemoveComponent(component);
                component.Definition = null;
                if (ContentArea != null)
                    ContentArea.Project.UnregisterModelFromValidationMessages(component);
            }

            // Runs one final validation after every component is gone, on top of the one
            // RemoveComponent does per component.
            if (ContentArea != null && !IsClone)
            {
                Project project = ContentArea.Project;
                var validator = project.GetValidationEngine().GetValidatorForObject(this);
                validator.Validate(this);
            }
        }

        /// <summary>
        /// Returns the sample component of this definition or null if this definition does not contain any samples.
        /// </summary>
        /// <returns>The sample component or null.</returns>
        public StorageComponent GetSampleComponent()
        {
            // MarkFirstSample leaves at most one component flagged, so this returns that one or
            // null.
            return _components.Where(component => component.IsSample).FirstOrDefault();
        }

        /// <summary>
        /// Returns true when the definition has lower positions than there are samples,
        /// so can't be applied the settings.
        /// </summary>
        public virtual bool HasLowerPositionsThanSamples
        {
            get
            {
                // For example, a sample source that is a position group with 8 positions needs at
                // least 8 positions here, so with 6 this is true. A plain Content source needs one
                // position. Any other source type yields false.
                if (HasSample)
                {
                    StorageComponent sample = Components.Where(c => c.IsSample).FirstOrDefault();
                    // HasSample guarantees a match, so sample is not null here.
                    if (sample.Source is PositionGroup)
                    {
                        int sampleCnt = ((PositionGroup) sample.Source).Positions.Count;
                        if (sampleCnt > Positions.Count)
                        {
                            return true;
                        }
                    }
                    else if ((sample.Source is Domain.Content) && Positions.Count < 1)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Returns true when the definition has samples.
        /// </summary>
        public bool HasSample
        {
            get
            {
                return _components.Where(component => component.IsSample).FirstOrDefault() != null;
            }
        }

        /// <summary>
        /// Returns true when the definition has mixes.
        /// </summary>
        public bool HasMix
        {
            get
            {
                return _components.Where(component => component.Source is Mix).FirstOrDefault() != null;
            }
        }

        /// <summary>
        /// Returns the mix component of the definition.
        /// </summary>
        /// <returns>The mix component.</returns>
        public ReactionComponent MixComponent {
            get {
                if (!HasMix)
                    return null;

                // The as cast gives null when the component whose source is a Mix is not a
                // ReactionComponent.
                return _components.Where(c => c.Source is Mix).Select(c => c as ReactionComponent).FirstOrDefault();
            }
        }

        /// <summary>
        /// Rearranges the position so the samples will ordered.
        /// </summary>
        /// <returns>If true, the operation is successful.</returns>
        public virtual bool RearrangePositions(Position targetPos = null)
        {
            // Stays true when there is no sample component, since there is nothing to place.
            bool success = true;
            ITransportSource transportSource = _components.Where(component => component.IsSample).Select(component => component.Source).FirstOrDefault();
            if (transportSource != null)
            {
                success = RearrangeMovablePositions(transportSource.ContentList, targetPos);
            }

            return success;
        }

        /// <summary>
        /// Rearranges the positions by taking the next free positions of the storage area for the samples.
        /// </summary>
        /// <param name="samples">The sample contents to place.</param>
        /// <param name="targetPos">The target position.</param>
        private bool RearrangeMovablePositions(IEnumerable<Content> samples, Position targetPos)
        {
            
            // Assumes the definition's area is a StorageArea; it is dereferenced for every sample
            // below.
            StorageArea storageArea = _area as StorageArea;
           
            // Clears the old wells first; once the position list is emptied below, those wells are
            // no longer reachable from this group. Each allocation is assumed to be a Well.
            foreach (Position position in Positions) {
                if ((position.Allocation as Well).Content is StorageContent)
                    ((position.Allocation as Well).Content as StorageContent).SampleContent = null;
            }

            lock (_positions) {
                // The list is rebuilt from scratch: one free position per sample, in the order of
                // the samples.
                _positions.Clear();
            }
   
            //change content
            foreach (Content sampleContent in samples)
            {
                Position position = storageArea.GetNextFreePosition(null);
                // Returns false at once when the area has no free position left. The positions
                // already added keep their samples and the remaining samples are not placed.
                if (position == null) {
                    return false;
                }

                lock (_positions) {
                     _positions.Add(position);
                }
                
                Well well = position.Allocation as Well;
                StorageContent storageContent = well.Content as StorageContent;
                storageContent.SampleContent = sampleContent;
            }
           
            return true;
        }

        /// <summary>
        /// Rearranges the positions by replacing s contents from the beginning of the container.
        /// Won't change the position count, so may error occures.
        /// </summary>
        /// <param name="samples">The sample contents to place.</param>
        protected virtual bool RearrangeStickyPositions(IEnumerable<Content> samples)
        {
            // Keeps the current positions and their order, and fills them from index 0.
            bool success = true;
            
            //remove sample content from storage contents
            foreach (StorageContent storageContent in ContentList)
            {
                // ContentList lists only wells whose SampleContent is already set, so only those
                // need clearing.
                storageContent.SampleContent = null;
            }

            //set sample contents
            int pIndex = 0;
            foreach (Content content in samples)
            {
                // A dilution without a Sample is skipped and takes no position. With 3 positions
                // and samples A, D (no sample), B, C, E, the result is A→0, B→1, C→2; E does not
                // fit, so the result is false while the first three stay placed.
                if (!(content is DilutionContent) || (content as DilutionContent).Sample != null)
                {
                    if (pIndex < Positions.Count)
                    {
                        Position position = Positions[pIndex];
                        Well well = position.Allocation as Well;
                        StorageContent storageContent = well.Content as StorageContent;
                        storageContent.SampleContent = content;
                    }
                    else
                    {
                        success = false;
                    }

                    pIndex++;
                }
            }

            return success;
        }

        /// <summary>
        /// Indicates if this position group has the specified transport source as source for one or more components.
        /// </summary>
        /// <param name="source">A <see cref="Draviza.Piro.Domain.FunctionalAreas.ITransportSource"/>.</param>
        /// <returns>True if this source has the specified transport source.</returns>
        public bool HasSource(ITransportSource source)
        {
            foreach(StorageComponent component in Components)
            {
                // On interface types == compares references, so only the same source object
                // matches.
                if (component.Source == source)
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Checks if a source is used by any of the components.
        /// </summary>
        /// <param name="transportSource">A <see cref="Draviza.Piro.Domain.FunctionalAreas.ITransportSource"/>.</param>
        /// <returns>The component which uses this source or null if it is not used any of them.</returns>
        public StorageComponent GetComponentForTransportSource(ITransportSource transportSource) {
                // Returns only the first matching component, in component order.
                return _components.Where(cp => cp.Source == transportSource).FirstOrDefault();
        }

        /// <summary>
        /// Finds the StorageContent assigned to the Sample.
        /// </summary>
        /// <param name="sample">The sample</param>
        public ReadOnlyCollection<Content> FindStorageContentForSample(Sample sample)
        {
            // First pass: storage contents whose SampleContent is this very sample object. Count()
            // and the List copy each run the query again.
            IEnumerable<StorageContent> retVal =
                ((ITransportTarget)this).ContentList.Where(p => p is StorageContent && ((StorageContent)p).SampleContent == sample).Select(p => p as StorageContent);

            if (retVal.Count() > 0)
            {
                return new List<Content>(retVal).AsReadOnly();
            }

            //No direct StorageContent found (for this sample) - check DilutionContents!
            foreach (StorageContent storageContent in this.ContentList)
            {
                Sample originatorSample = FindOriginatorSampleForStorageContent(storageContent);
                if (originatorSample==sample) {
                    return new List<Content> {storageContent}.AsReadOnly();
                }
            }
            // An empty collection, never null, when nothing matches.
            return new List<Content>().AsReadOnly();
        }

        /// <summary>
        /// Iteratively bubbles up the content-tree until a Sample is found.
        /// </summary>
        /// <returns>The Originator Sample which is the source of the contents. Null if not found.</returns>
        private static Sample FindOriginatorSampleForStorageContent(StorageContent storageContent)
        {
            Content content = storageContent.SampleContent;
            // The chain is followed only while each dilution has UseOriginatorSample set. For
            // content → dilution(true) → dilution(false) → sample, the walk stops at the second
            // dilution and the result is null. A dilution with no Sample also ends the walk with
            // null.
            while (content is DilutionContent && ((DilutionContent)content).UseOriginatorSample)
            {
                content = ((DilutionContent)content).Sample;
            }

            if (content is Sample)
                return content as Sample;
            
            return null;
        }

        /// <summary>
        /// Returns all storage content wich has a sample.
        /// </summary>
        public List<StorageContent> StorageContentsWithSample
        {
            get
            {
                // ContentList already holds only StorageContent entries with a sample set, so the
                // cast and filter always succeed.
                return
                    ContentList.Where(content => ((StorageContent) content).SampleContent != null).Select(
                        content => content as StorageContent).ToList();
            }
        }

        public ReadOnlyCollection<Plate> FindPlatesForStorageDefinition
        {
            get
            {
                // The set removes duplicate plates; the result follows the set's enumeration
                // order, not the position order.
                HashSet<Plate> plates = new HashSet<Plate>();
                foreach (Position position in Positions)
                    plates.Add(position.Plate);

                return plates.ToList().AsReadOnly();
            }
        }

        /// <summary>
        /// Replaces the order with the saved list, copied item by item, so later changes to the
        /// argument do not affect this group. The stored orientation settings are left unchanged.
        /// </summary>
        public void SetPositionSorting(List<Position> _positionsSave)
        {
            lock (_positions) {
                _positions.Clear();
                foreach (Position position in _positionsSave)
                    _positions.Add(position);
            }
        }

        public void ClearContent()
        {
            lock (_positions) {
                foreach (Position p in _positions) {
                    // Assumes each allocation is a Well; wells holding some other content type are
                    // skipped.
                    Well well = p.Allocation as Well;
                    StorageContent storageContent = well.Content as StorageContent;
                    if (storageContent != null)
                        storageContent.SampleContent = null;
                }
            }
        }

        public override void ClearPositions()
        {
            // Contents are cleared first, because once the list is emptied this group can no
            // longer reach those wells.
            ClearContent();

            lock (_positions) {
                _positions.Clear();
            }
        }
        #endregion

        public override string ToString()
        {
            return DisplayName;
        }

        public Position StartPosition
        {
            get
            {
                // StartPosition and EndPosition are null when there are no positions.
                return _positions.FirstOrDefault();
            }
        }

        public Position EndPosition
        {
            get
            {
                return _positions.LastOrDefault();
            }
        }

        /// <summary>
        /// For components [A, B, C], where B and C come from sample sources, B is flagged and A and
        /// C are cleared. _area must be a StorageArea whenever there are components.
        /// </summary>
        internal virtual void MarkFirstSample()
        {
            bool markedAsSample = false;
            StorageArea storageArea = _area as StorageArea;
            foreach(StorageComponent component in Components)
            {
                if (!markedAsSample && storageArea.SampleSources.Contains(component.Source))
                {
                    markedAsSample = true;
                    component.IsSample = true;
                }
                else
                {
                    component.IsSample = false;
                }
            }
        }

        #region ITransportTarget Members

        /// <summary>
        /// Builds a new snapshot list on each call, holding only storage contents that have a
        /// sample. It throws if any position is not allocated to a well.
        /// </summary>
        public virtual ReadOnlyCollection<Content> ContentList
        {
            get {
                List<Content> contentList = new List<Content>();
                lock (_positions) {
                    foreach (Position position in _positions) {
                        Well well = position.Allocation as Well;
                        if (well == null) {
                            throw new InvalidOperationException("The allocation of a position in a reaction group must be a well.");
                        }
                        if (well.Content is StorageContent) {
                            StorageContent storageContent = well.Content as StorageContent;
                            if (storageContent.SampleContent != null) {
                                contentList.Add(storageContent);
                            }
                        }
                    }
                }
                return contentList.AsReadOnly();
            } 
        }

        public string TargetName {
            get { return this.DisplayName; }
        }

        public ReadOnlyCollection<FluidTransport> FindFluidTransports(FluidTransportDirection direction)
        {
            // Needs _area to be set; the lookup is delegated to the project.
            return _area.Project.FindFluidTransportsForPositionGroup(this, direction);
        }

        #endregion

        #region IClonable-implementation

        public override object Clone()
        {
            StorageDefinition clone = new StorageDefinition();
            // IsClone is set so later AddComponent, RemoveComponent and ClearComponents calls on
            // the clone skip validation.
            clone.IsClone = true;
            CopyTo(clone);
            return clone;
        }

        public override void CopyTo(PositionGroup clone)
        {
            base.CopyTo(clone);
            StorageDefinition storageDefinition = clone as StorageDefinition;
            // The component objects are shared with the source and added directly, bypassing
            // AddComponent. No transport is registered, and each component's Definition still
            // points at the original.
            storageDefinition._components.Clear();
            foreach (StorageComponent sc in this.Components)
            {
                storageDefinition._components.Add(sc);
            }
            storageDefinition.IsManualOrientation = this.IsManualOrientation;
            storageDefinition.Orientation = this.Orientation;
            storageDefinition.VerticalDirection = this.VerticalDirection;
            storageDefinition.HorizontalDirection = this.HorizontalDirection;
        }
        #endregion

    }
}
