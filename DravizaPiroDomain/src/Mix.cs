/*
 * Models a mix: a well content built from ordered components, each a fluid transport from some
 * source into the mix, which in turn acts as both a transport source and a transport target. The
 * mix and its components point at each other, and component volume and source setters call back
 * into the owning mix. The mix then re-marks the diluent component and resizes it so the
 * per-reaction volume is filled. How total, required and composition volumes are derived depends
 * on the volume and reaction-count detection modes. Components must be attached through
 * CreateComponent or AddComponent so that back-reference, target, name, registration and
 * validation are all set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Draviza.Piro.Domain.Validation;
using System.Diagnostics.CodeAnalysis;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// A transport into one mix; while the Mix back-reference is null the Volume and Source setters
    /// skip every mix recalculation and validation.
    /// </summary>
    [Serializable]
    [SuppressMessage("projectmvc.csharp.codeAnalysis.naming", "CA2243:AttributeStringLiteralsShouldParseCorrectly", Justification = "Not needed for build")]
    public class MixComponent : FluidTransport
    {
        /// <summary>
        /// Set for the component whose volume the owning mix derives to fill the rest of the
        /// per-reaction volume.
        /// </summary>
        private bool _isDiluent;
        private Mix _mix;

        public bool IsMultidispensingEnabled { get; set; }

        public MixComponent()
        {
            // Each new component, including every clone, receives a fresh ObjectId.
            ObjectId = System.Guid.NewGuid();
        }

        public override ITransportSource Source
        {
            set
            {
                base.Source = value;
                // Clearing the source returns early, so removing a Diluent source neither re-marks
                // the diluent nor resizes volumes. Otherwise MarkFirstDiluent must run before
                // RecalculateVolumes, because the latter finds the diluent by its IsDiluent flag;
                // a component that gets a Diluent source becomes the diluent if it is the first
                // such one in list order.
                if (value == null)
                {
                    return;
                }

                if (_mix != null)
                {
                    _mix.MarkFirstDiluent();
                    _mix.RecalculateVolumes();
                    IValidator validator = _mix.FunctionalArea.Project.GetValidationEngine().GetValidator<Mix>();
                    validator.Validate(_mix);
                }
            }
            get
            {
                return base.Source;
            }
        }

        public override int Volume
        {
            set
            {
                base.Volume = value;
                if (_mix != null)
                {
                    // Property validation needs the project reached through the functional area,
                    // so it is skipped for a mix not yet placed in one.
                    if (_mix.FunctionalArea != null)
                    {
                        IValidator validator = _mix.FunctionalArea.Project.GetValidationEngine().GetValidator<MixComponent>();
                        validator.ValidateProperty("Volume", value, this);
                    }
                    // Resizes the diluent after every change; when this component is itself the
                    // diluent, the value just assigned is replaced by the remainder, e.g.
                    // per-reaction 50 with other components totalling 30 gives 20 whatever was
                    // set.
                    _mix.RecalculateVolumes();
                }
            }
            get
            {
                return base.Volume;
            }
        }

        /// <summary>
        /// Sets and validates the volume without calling RecalculateVolumes; RecalculateVolumes
        /// uses this to write the diluent volume, and going through the Volume setter there would
        /// re-enter RecalculateVolumes without end.
        /// </summary>
        internal void SetVolumeDirect(int volume)
        {
            base.Volume = volume;
            if (_mix != null && _mix.FunctionalArea != null)
            {
                IValidator validator = _mix.FunctionalArea.Project.GetValidationEngine().GetValidator<MixComponent>();
                validator.ValidateProperty("Volume", volume, this);
            }
        }

        #region Methods

        public override void CopyTo(FluidTransport target)
        {
            base.CopyTo(target);
            // The target must be a MixComponent: as yields null for any other FluidTransport and
            // the next assignment throws. The Mix back-reference is not copied, so the copy's
            // owner is left as it was.
            MixComponent t = target as MixComponent;
            t.IsDiluent = IsDiluent;
            t.IsMultidispensingEnabled = IsMultidispensingEnabled;
            // A target that already belongs to a mix may have gained or lost the diluent flag or
            // changed volume, so that mix resizes its diluent.
            if (t._mix != null)
            {

                t._mix.RecalculateVolumes();
            }
        }
        #endregion

        #region ICloneable Members

        public override object Clone()
        {
            var c = new MixComponent();

            // The clone has its own ObjectId and no owning mix, so CopyTo skips its recalculation
            // branch.
            c._isClone = true;
            CopyTo(c);
            return c;
        }

        #endregion

        #region Properties

        public bool IsDiluent
        {
            get { return _isDiluent; }
            // Outside the assembly the flag is read-only; Mix.MarkFirstDiluent, Mix.AddComponent
            // and CopyTo assign it.
            internal set { _isDiluent = value; }
        }

        /// <summary>
        /// Owning mix; Mix.AddComponent refuses a component while this is non-null, and
        /// Mix.RemoveComponent resets it to null.
        /// </summary>
        internal Mix Mix
        {
            get { return _mix; }
            set { _mix = value; }
        }

        #endregion
    }

    /// <summary>
    /// Serves as a source for later transports and as the target of its components' transports; the
    /// components list holds the components, which point back through their Mix property.
    /// </summary>
    [Serializable]
    public class Mix : Content, ITransportSource, ITransportTarget
    {
        private readonly List<MixComponent> _components = new List<MixComponent>();
        /// <summary>
        /// Read only in the Predefined branches of the volume calculations; starts at 100000.
        /// </summary>
        private int _volumeTotal = 100000;
        private MixVolumeDetection _volumeDetection = MixVolumeDetection.Calculated;
        private MixReactionCountDetection _reactionCountDetection = MixReactionCountDetection.Calculated;
        /// <summary>
        /// Doubles as a cache: the VolumePerReaction getter overwrites it with the non-diluent
        /// component sum when no Diluent source is present.
        /// </summary>
        private int _volumePerReaction = 0;
        private int _reactionCount = 1;
        private int _countMixingAtEnd;
        private bool _isReturnRemainingQuantity = true;
        private int _transportLossCompensation;
        private string _id;
        private bool _shouldContinueProjectIfEmpty;

        public int ZDispensationDelta { get; set; }

        public int XDispensationDelta { get; set; }

        public int YDispensationDelta { get; set; }

        public Mix()
        {
            ObjectId = System.Guid.NewGuid();
        }

        public override string DisplayName
        {
            set
            {
                // Components take the sanitized mix name, so a rename reaches all of them;
                // components added later pick it up in CreateComponent or AddComponent.
                value = Validator.RemoveSpecialCharactersFromString(value);
                base.DisplayName = value;
                foreach (MixComponent component in Components)
                {
                    component.DisplayName = value;
                }
            }
            get
            {
                return base.DisplayName;
            }
        }

        #region Volume Handling

        public override int SumSingleIncomingVolumes
        {
            get
            {
                // Predefined volume reports VolumeTotal unchanged; Calculated volume with a
                // predefined reaction count reports per-reaction volume times count, e.g. 20 × 5 =
                // 100; every other combination defers to the base calculation.
                if (VolumeDetection == MixVolumeDetection.Predefined)
                {
                    return VolumeTotal;
                }
                else if (VolumeDetection == MixVolumeDetection.Calculated)
                {
                    if (ReactionCountDetection == MixReactionCountDetection.Predefined)
                    {
                        return VolumePerReaction * ReactionCount;
                    }
                    else
                    {
                        return base.SumSingleIncomingVolumes;
                    }
                }
                return base.SumSingleIncomingVolumes;
            }
        }
        public override int TotalNecessaryVolume
        {
            get
            {
                int requiredVolume = 0;
                // Unlike the incoming sum, the Calculated branches add TransportLossCompensation,
                // and the predefined-count branch also adds the well dead volume: 20 × 5 + 15 dead
                // + 10 compensation = 125. A Predefined VolumeTotal is returned without dead
                // volume or compensation.
                if (VolumeDetection == MixVolumeDetection.Predefined)
                {
                    requiredVolume = VolumeTotal;
                }
                else if (VolumeDetection == MixVolumeDetection.Calculated)
                {
                    if (ReactionCountDetection == MixReactionCountDetection.Predefined)
                    {
                        requiredVolume = VolumePerReaction * ReactionCount + Well.DeadVolume + TransportLossCompensation;
                    }
                    else
                    {
                        requiredVolume = base.TotalNecessaryVolume + TransportLossCompensation;
                    }
                }
                else
                {
                    requiredVolume = base.TotalNecessaryVolume;
                }
                return requiredVolume;
            }
        }
        public override ReadOnlyCollection<ContentTransportInfo> Composition
        {
            get
            {
                // Well.DeadVolume is read before any branch, so Well must be set even for
                // Predefined volume, where the dead volume goes unused. In the fully calculated
                // branch the total starts from TotalOutgoingVolume plus dead volume rather than
                // from the base required volume.
                int deadVolume = Well.DeadVolume;
                if (VolumeDetection == MixVolumeDetection.Predefined)
                {
                    return CompositionHelper(VolumeTotal);
                }
                else if (VolumeDetection == MixVolumeDetection.Calculated)
                {
                    if (ReactionCountDetection == MixReactionCountDetection.Predefined)
                    {
                        return CompositionHelper(VolumePerReaction * ReactionCount + deadVolume + TransportLossCompensation);
                    }
                    else
                    {
                        return CompositionHelper(TotalOutgoingVolume + deadVolume + TransportLossCompensation);
                    }
                }
                return CompositionHelper(SumSingleIncomingVolumes);
            }
        }

        public int VolumePerReaction
        {
            get
            {
                if (VolumeDetection == MixVolumeDetection.Predefined && Components.Count < 1)
                {
                    return _volumePerReaction;
                }
                // The value is derived only when no component has a Diluent source, at least one
                // component exists and volume is not Predefined: it becomes the non-diluent
                // component sum (30 + 20 gives 50) and is written back into the field. In every
                // other case the stored value is returned, so a read can change what later reads
                // see.
                if (!(HasDiluent()) && Components.Count > 0 && VolumeDetection != MixVolumeDetection.Predefined)
                {
                    _volumePerReaction = TotalComponentVolumeWithoutDiluent;
                }
                return _volumePerReaction;
            }
            set
            {
                // The value passes through DomainHelpers.SetValueInRange with bounds 0 and
                // Project.MaxVolumeInput and the current value.
                _volumePerReaction = DomainHelpers.SetValueInRange(value, 0, Project.MaxVolumeInput, _volumePerReaction);
                // With one component, no Diluent source and non-Predefined volume, the getter
                // derives the value back from that component, so the component is resized to
                // match; otherwise the next read would return the old component volume.
                if (Components.Count == 1 && !(HasDiluent()) && VolumeDetection != MixVolumeDetection.Predefined)
                {
                    Components[0].Volume = _volumePerReaction;
                }
                // Resizes the diluent, if any, to the new per-reaction volume.
                RecalculateVolumes();
            }
        }

        public int VolumeTotal
        {
            get
            {
                return _volumeTotal;
            }
            set
            {
                // Passed through SetValueInRange with bounds 0 and int.MaxValue; no recalculation
                // follows, since VolumeTotal feeds only the Predefined branches.
                _volumeTotal = DomainHelpers.SetValueInRange(value, 0, int.MaxValue, _volumeTotal);
            }
        }

        public int CountMixingAtEnd
        {
            get
            {
                return _countMixingAtEnd;
            }
            set
            {
                // Passed through SetValueInRange with bounds 0 and Project.MaxMixCount.
                _countMixingAtEnd = DomainHelpers.SetValueInRange(value, 0, Project.MaxMixCount, _countMixingAtEnd);
            }
        }

        public MixVolumeDetection VolumeDetection
        {
            get
            {
                return _volumeDetection;
            }
            set
            {
                // Switching the mode triggers no recalculation; the diluent keeps its volume until
                // the next volume, source or component change.
                _volumeDetection = value;
            }
        }

        public MixReactionCountDetection ReactionCountDetection
        {
            get
            {
                return _reactionCountDetection;
            }
            set
            {
                _reactionCountDetection = value;
            }
        }

        public int ReactionCount
        {
            get
            {
                return _reactionCount;
            }
            set
            {
                // No range check; the value multiplies VolumePerReaction in the predefined-count
                // branches.
                _reactionCount = value;
            }
        }

        public int TransportLossCompensation
        {
            get
            {
                return _transportLossCompensation;
            }
            set
            {
                // Added only in the Calculated branches of TotalNecessaryVolume and Composition.
                _transportLossCompensation = value;
            }
        }
        #endregion

        #region Component Handling

        public ReadOnlyCollection<MixComponent> Components
        {
            get
            {
                // Read-only wrapper over the live list; changes go through CreateComponent,
                // AddComponent and RemoveComponent so back-references, registration and diluent
                // sizing stay in step.
                return _components.AsReadOnly();
            }
        }

        public MixComponent CreateComponent()
        {
            var component = new MixComponent();

            // Only the first component of a non-Predefined mix starts at the per-reaction volume;
            // its Mix is still null here, so the Volume setter does no recalculation. A new
            // component has no source and so is not yet the diluent.
            if (_components.Count < 1 && VolumeDetection != MixVolumeDetection.Predefined)
            {
                component.Volume = VolumePerReaction;
            }

            // Adding the component to the components list.
            _components.Add(component);
            component.Target = this;
            component.Mix = this;
            component.DisplayName = DisplayName;
            RecalculateVolumes();
            // Project registration and validation happen only once the mix sits in a functional
            // area.
            if (FunctionalArea != null)
            {
                FunctionalArea.Project.RegisterFluidTransport(component);

                IValidator validator = FunctionalArea.Project.GetValidationEngine().GetValidator<Mix>();
                validator.Validate(this);
            }
            return component;
        }

        public void AddComponent(MixComponent componentToAdd, int insertAt = -1)
        {
            // A component belongs to one mix at a time; detach it with RemoveComponent before
            // adding it elsewhere.
            if (componentToAdd.Mix != null)
            {
                throw new ArgumentException("The component is already member of another mix!");
            }

            // An incoming diluent takes over the role: the flag is cleared on the existing
            // components, and the incoming one keeps its own flag instead of MarkFirstDiluent
            // choosing by source order.
            if (componentToAdd.IsDiluent)
            {
                foreach (MixComponent component in _components)
                {
                    if (component.IsDiluent)
                    {
                        component.IsDiluent = false;
                    }
                }
            }

            // -1 appends; any other value goes to List.Insert, which throws for an index outside
            // 0..Count.
            if (insertAt == -1)
            {
                _components.Add(componentToAdd);
            }
            else
            {
                _components.Insert(insertAt, componentToAdd);
            }

            componentToAdd.Target = this;
            componentToAdd.Mix = this;
            componentToAdd.DisplayName = DisplayName;
            RecalculateVolumes();

            if (FunctionalArea != null)
            {
                FunctionalArea.Project.RegisterFluidTransport(componentToAdd);

                IValidator validator = FunctionalArea.Project.GetValidationEngine().GetValidator<Mix>();
                validator.Validate(this);
            }
        }

        public void RemoveComponent(MixComponent componentToRemove)
        {
            // List.Remove returns false for a component not in the list, yet the unregistering,
            // detaching and recalculation below still run. Validation runs before MarkFirstDiluent
            // hands the diluent role to the first remaining Diluent-sourced component.
            _components.Remove(componentToRemove);
            if (FunctionalArea != null)
            {
                FunctionalArea.Project.UnregisterFluidTransport(componentToRemove);
                FunctionalArea.Project.UnregisterModelFromValidationMessages(componentToRemove, false);
                IValidator validator = FunctionalArea.Project.GetValidationEngine().GetValidator<Mix>();
                validator.Validate(this);
            }
            componentToRemove.Mix = null;
            MarkFirstDiluent();
            RecalculateVolumes();
        }
        public int TotalComponentVolume
        {
            get
            {
                // Includes the diluent; TotalComponentVolumeWithoutDiluent excludes it by the
                // IsDiluent flag, not by source type.
                return _components.Select(comp => comp.Volume).Sum();
            }
        }

        public int TotalComponentVolumeWithoutDiluent
        {
            get
            {
                return _components.Where(comp => !comp.IsDiluent).Select(comp => comp.Volume).Sum();
            }
        }

        public bool HasDiluent()
        {
            // Matches the exact Diluent type, so a source of a derived type does not count, and
            // ignores the IsDiluent flag: with two Diluent-sourced components only one is flagged,
            // yet this returns true.
            lock (_components)
            {
                foreach (MixComponent component in Components)
                {
                    if (component.Source != null)
                    {
                        if (component.Source.GetType() == typeof(Diluent))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        internal void MarkFirstDiluent()
        {
            // Walks components in list order: for [Reagent, Diluent A, Diluent B] only the second
            // is flagged and the other two cleared, so no flag stays on a component whose source
            // has changed.
            bool firstDiluentFound = false;
            foreach (MixComponent component in Components)
            {
                if (!firstDiluentFound && component.Source != null && component.Source.GetType() == typeof(Diluent))
                {
                    firstDiluentFound = true;
                    component.IsDiluent = true;
                }
                else
                {
                    component.IsDiluent = false;
                }
            }
        }
        internal void RecalculateVolumes()
        {
            // The diluent fills what the other components leave of the per-reaction volume,
            // floored at zero: per-reaction 50 with 30 + 15 gives 5, while 30 + 25 + 10 gives 0
            // rather than -15. Without a flagged diluent nothing changes.
            MixComponent diluent = _components.Where(comp => comp.IsDiluent).FirstOrDefault();
            int reactionComponentVolume = _components.Where(comp => !comp.IsDiluent).Select(comp => comp.Volume).Sum();
            if (diluent != null)
            {
                int diluentVolume = VolumePerReaction - reactionComponentVolume;
                if (diluentVolume < 0)
                {
                    diluent.SetVolumeDirect(0);
                }
                else
                {
                    diluent.SetVolumeDirect(diluentVolume);
                }
            }
        }

        public bool IsMultidispensingEnabledForSource(ITransportSource source)
        {
            // Sources are compared by reference; true if any component drawing from this source
            // has the flag set.
            return Components.Where(c => c.Source == source && c.IsMultidispensingEnabled).Any();
        }
        #endregion

        #region ICloneable Members
        public override object Clone()
        {
            var c = new Mix();

            // The clone receives the same component objects through CopyTo, not copies, and those
            // still name this mix as owner; CreateNew builds independent components.
            c._isClone = true;
            CopyTo(c);

            return c;
        }

        public override object CreateNew()
        {
            // Drops the shared components from the clone and attaches a clone of each, which
            // AddComponent binds to the new mix; IsClone is reset so they count as regular
            // components.
            Mix c = Clone() as Mix;
            c._components.Clear();

            foreach (MixComponent component in Components)
            {
                var clonedComponent = component.Clone() as MixComponent;
                clonedComponent.IsClone = false;
                c.AddComponent(clonedComponent);
            }

            // Reassigned once the components exist: during CopyTo the clone had none, so only now
            // can the setter sync a single component and resize the diluent.
            c.VolumePerReaction = VolumePerReaction;
            c.ClearAlternativeWells(true);

            return c;
        }

        public override void CopyTo(Content target)
        {
            base.CopyTo(target);
            Mix t = target as Mix;
            // The target must be a Mix. Values go through the property setters, so names and Id
            // are sanitized and ranges applied again.
            t.VolumePerReaction = VolumePerReaction;
            t.CountMixingAtEnd = CountMixingAtEnd;
            t.DisplayName = DisplayName;
            t.VolumeTotal = VolumeTotal;
            t.VolumeDetection = VolumeDetection;
            t.ReactionCountDetection = ReactionCountDetection;
            t.ReactionCount = ReactionCount;
            t.TransportLossCompensation = TransportLossCompensation;
            t.Id = Id;
            t.ZDispensationDelta = ZDispensationDelta;
            t.XDispensationDelta = XDispensationDelta;
            t.YDispensationDelta = YDispensationDelta;
            t.IsReturnRemainingQuantityEnabled = IsReturnRemainingQuantityEnabled;
            t.ShouldContinueProjectIfEmpty = ShouldContinueProjectIfEmpty;
            // The list is refilled with references to this mix's own components; their Mix
            // back-reference is left unchanged.
            t._components.Clear();
            foreach (var component in Components)
            {
                t._components.Add(component);
            }
        }
        #endregion

        #region Properties

        public string Id
        {
            get
            {
                return _id;
            }
            set
            {
                value = Validator.RemoveSpecialCharactersFromString(value);
                _id = value;
            }
        }

        /// <summary>
        /// Information Flag indicating whether at least one component has IsMultidispensing enabled.  If all have, '=true', if none have '=false', otherwise '=null'.
        /// On Set() sets all components IsMultidispensingEnabled flag to the assigned value.
        /// </summary>
        public bool? IsComponentMultidispensingEnabled
        {
            get
            {
                // With no components All would be vacuously true, so the empty case is answered as
                // false first.
                if (this.Components.Count == 0)
                    return false;

                bool isEnabled = Components.Select<MixComponent, MixComponent>(c => c).All<MixComponent>(x => x.IsMultidispensingEnabled);
                bool anyEnabled = Components.Where(c => c.IsMultidispensingEnabled).Any();

                if (isEnabled)
                    return true;
                else if (anyEnabled)
                    return null;
                else
                    return false;
            }
            set
            {
                // A null value, the mixed state, leaves every component unchanged.
                if (value != null)
                {
                    foreach (MixComponent component in Components)
                    {
                        component.IsMultidispensingEnabled = ((bool)value == true);
                    }
                }
            }
        }

        public override bool IsReturnRemainingQuantityEnabled
        {
            get
            {
                return _isReturnRemainingQuantity;
            }
            set
            {
                _isReturnRemainingQuantity = value;
            }
        }

        /// <summary>
        /// Indicates whether to continue project execution if the Mix gets empty before all wells are dispensed
        /// </summary>
        public bool ShouldContinueProjectIfEmpty
        {
            get
            {
                return _shouldContinueProjectIfEmpty;
            }
            set
            {
                _shouldContinueProjectIfEmpty = value;
            }
        }
        #endregion

        #region Resource Handling

        public ReadOnlyCollection<Content> ContentList
        {
            get
            {
                // As a source, the mix is its own single content.
                return new List<Content> { this }.AsReadOnly();
            }
        }

        public string SourceName
        {
            get
            {
                return DisplayName;
            }
        }

        public string FunctionName
        {
            get
            {
                // Requires FunctionalArea to be set.
                return FunctionalArea.DisplayName;
            }
        }

        public string StartDisplayCoordinate
        {
            get
            {
                // Plate coordinate and well coordinate joined by a dot; Well and its position must
                // be set.
                return Well.Position.Plate.DisplayCoordinate + "." + Well.Position.DisplayCoordinate;
            }
        }

        public int DefaultVolume
        {
            get
            {
                // A reaction component added at volume 0 takes its source's DefaultVolume, so one
                // drawing from this mix starts at one reaction's worth.
                return VolumePerReaction;
            }
        }

        public string TargetName
        {
            get
            {
                return DisplayName;
            }
        }
        #endregion
    }
}
