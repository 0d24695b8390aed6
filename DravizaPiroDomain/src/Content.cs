/*
 * Content is the shared base for anything that sits in a well and takes part in fluid transports.
 * It keeps a well, a functional area, a list of alternative wells and some transfer settings, and
 * it works out volumes from the transports the functional area's project finds for it. Incoming
 * transports give composition and direct volume. Outgoing transports give usage and outgoing
 * volume. SumVolumesRecursive follows outgoing chains downstream and scales by concentration.
 * Alternative wells point back to their content through IsAlternativeWell and
 * AlternativeWellParentContent, but only when the content is not a clone. CopyTo builds a clone by
 * sharing the source's well, area and alternative wells.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Draviza.Piro.Domain.Validation;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// Represents a basic liquid container that is supposed to hold a sample.
    /// </summary>
    [Serializable()]
    public abstract class Content : ModelBase
    {
        private Well _well;
        private FunctionalArea _functionalArea;
        private bool _shouldCarryOverFluidToAlternativeWells;
        private int _aberrationMarginPercentage;
        /// <summary>
        /// The list belongs to this content; callers only get a read-only view of it through
        /// AlternativeWells, and they change it through the add, remove, clear and replace methods.
        /// </summary>
        protected List<Well> _alternativeWells = new List<Well>();
        private Viscosity _viscosity = Viscosity.Viscous;
        /// <summary>
        /// Starts at 100, meaning a full takeover unless set otherwise.
        /// </summary>
        private int _takeoverFluidVolumePercentage = 100;

        #region Construction
        /// <summary>
        /// Initializes a new instance of the <see cref="Content"/> class.
        /// </summary>
        internal Content() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Content" /> class.
        /// </summary>
        /// <param name="well">The well.</param>
        internal Content(Well well)
        {
            _well = well;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the well.
        /// </summary>
        /// <value>The well.</value>
        public Well Well
        {
            get { return _well; }
            set { _well = value; }
        }
        #endregion

        #region Alternative Wells and Content Relationships
        /// <summary>
        /// Sets each alternative well's back-reference to this content again, for example after the
        /// list was assigned through the AlternativeWells setter, which does not touch the wells. A
        /// clone skips this only when shouldUpdateProps is true. Passing false makes a clone link
        /// the wells anyway.
        /// </summary>
        public void RepopulateAlternativeWells(bool shouldUpdateProps = true)
        {
            if (IsClone && shouldUpdateProps)
                return;

            foreach (var well in AlternativeWells)
            {
                well.IsAlternativeWell = true;
                well.AlternativeWellParentContent = this;
            }
        }

        /// <summary>
        /// Alternative wells are wells that can be used in place of the given well for FluidTransport processes.
        /// </summary>
        /// <value>The alternative wells.</value>
        public virtual ReadOnlyCollection<Well> AlternativeWells
        {
            get
            {
                // AsReadOnly wraps the live list without copying it, so later adds and removes
                // show up in a view already handed out.
                return _alternativeWells.AsReadOnly();
            }
            set
            {
                // Replaces the whole list: null leaves it empty, and duplicates in the given
                // sequence are kept. The wells' IsAlternativeWell and parent flags are not changed
                // here; RepopulateAlternativeWells does that.
                _alternativeWells.Clear();

                if (value != null)
                {
                    foreach (var well in value)
                    {
                        _alternativeWells.Add(well);
                    }
                }
            }
        }

        public virtual bool HasAlternativeWells
        {
            get
            {
                return _alternativeWells.Count > 0;
            }
        }

        /// <summary>
        /// Adds the alternative well.
        /// </summary>
        /// <param name="well">The well.</param>
        public virtual void AddAlternativeWell(Well well, bool shouldUpdateProps = true)
        {
            if (well == null)
            {
                throw new ArgumentNullException("well");
            }

            // No duplicate check, so adding the same well twice lists it twice.
            _alternativeWells.Add(well);

            // A clone shares its Well objects with the original, so it must never rewrite their
            // back-references; shouldUpdateProps lets callers such as CopyTo skip the update as
            // well.
            if (!IsClone && shouldUpdateProps)
            {
                well.IsAlternativeWell = true;
                well.AlternativeWellParentContent = this;
            }
        }

        /// <summary>
        /// Removes the alternative well.
        /// </summary>
        /// <param name="well">The well.</param>
        public virtual void RemoveAlternativeWell(Well well, bool shouldUpdateProps = true)
        {
            if (well == null)
            {
                throw new ArgumentNullException("well");
            }

            // List.Remove drops only the first match and does nothing if the well is absent, but
            // the well's flags below are still reset in that case.
            _alternativeWells.Remove(well);

            if (!IsClone && shouldUpdateProps)
            {
                well.IsAlternativeWell = false;
                well.AlternativeWellParentContent = null;
            }
        }

        /// <summary>
        /// Adds the alternative wells.
        /// </summary>
        /// <param name="wells">The wells.</param>
        public virtual void AddAlternativeWells(IEnumerable<Well> wells)
        {
            if (wells == null)
            {
                throw new ArgumentNullException("wells");
            }

            foreach (var well in wells)
            {
                // Always passes true, so each well gets its back-reference unless this content is
                // a clone.
                AddAlternativeWell(well, true);
            }
        }

        /// <summary>
        /// Clears all alternative assignments for this content.
        /// </summary>
        public virtual void ClearAlternativeWells(bool shouldUpdateProps = true)
        {
            // The wells are unlinked before the list is cleared, because after Clear there is
            // nothing left to loop over.
            if (!IsClone && shouldUpdateProps)
            {
                foreach (var well in _alternativeWells)
                {
                    well.IsAlternativeWell = false;
                    well.AlternativeWellParentContent = null;
                }
            }

            _alternativeWells.Clear();
        }

        /// <summary>
        /// Replaces the alternative well.
        /// </summary>
        /// <param name="oldWell">The old well.</param>
        /// <param name="newWell">The new well.</param>
        public virtual void ReplaceAlternativeWell(Well oldWell, Well newWell)
        {
            if (oldWell == null)
            {
                throw new ArgumentNullException("oldWell");
            }

            if (newWell == null)
            {
                throw new ArgumentNullException("newWell");
            }

            // The index is taken before removal, so Insert puts newWell back into the same slot.
            // For example, with [A, B, C], replacing B removes it to give [A, C], then inserts at
            // 1 to give [A, X, C].
            var index = _alternativeWells.IndexOf(oldWell);

            if (index < 0)
                throw new ArgumentException("Old alternative well not found.");

            // Read before RemoveAlternativeWell, because on a non-clone that call sets the old
            // well's parent to null.
            var parentContent = oldWell.AlternativeWellParentContent;

            RemoveAlternativeWell(oldWell);
            _alternativeWells.Insert(index, newWell);

            if (!IsClone)
            {
                newWell.IsAlternativeWell = true;
                // The new well takes over the old well's recorded parent content, which need not
                // be this object.
                newWell.AlternativeWellParentContent = parentContent;

                oldWell.IsAlternativeWell = false;
                oldWell.AlternativeWellParentContent = null;
            }
        }
        #endregion

        #region Relationships

        /// <summary>
        /// Gets or sets the functional area.
        /// </summary>
        /// <value>The functional area.</value>
        public FunctionalArea FunctionalArea
        {
            get { return _functionalArea; }
            set { _functionalArea = value; }
        }
        #endregion

        #region Viscosity
        /// <summary>
        /// Gets or sets the viscosity.
        /// </summary>
        /// <value>The viscosity.</value>
        public virtual Viscosity Viscosity
        {
            get { return _viscosity; }
            set { _viscosity = value; }
        }
        #endregion

        #region Display Information
        /// <summary>
        /// Gets the position coordinates.
        /// </summary>
        /// <value>The position coordinates.</value>
        public string PositionName
        {
            get
            {
                if (Well == null || Well.Position == null)
                {
                    // An empty string, not null, when there is no well or the well has no
                    // position.
                    return "";
                }
                return Well.Position.FullDisplayCoordinate;
            }
        }
        #endregion

        #region Content and FluidTransport Relationship

        #region File Transport Processing
        /// <summary>
        /// Finds the fluid transports.
        /// </summary>
        /// <param name="direction">The transport direction.</param>
        /// <returns></returns>
        public virtual ReadOnlyCollection<FluidTransport> FindFluidTransports(FluidTransportDirection direction)
        {
            if (_functionalArea == null)
            {
                // Without a functional area there is no project to ask, so an empty collection
                // comes back instead of an exception. Every sum built on this then gives zero.
                return new List<FluidTransport>().AsReadOnly();
            }

            return _functionalArea.Project.FindFluidTransportsForContent(this, direction);
        }

        /// <summary>
        /// Sums up the accumulated volumes of all incoming transports.
        /// </summary>
        /// <value>The sum volumes.</value>
        public virtual int SumSingleIncomingVolumes
        {
            get
            {
                return FindFluidTransports(FluidTransportDirection.Incoming).Select(transport => transport.Volume).Sum();
            }
        }

        /// <summary>
        /// Sums up the accumulated volumes of all outgoing transports.
        /// </summary>
        /// <value>The sum volumes.</value>
        public virtual int SumSingleOutgoingVolumes
        {
            get
            {
                return FindFluidTransports(FluidTransportDirection.Outgoing).Select(transport => transport.Volume).Sum();
            }
        }

        #region Composition and Usage
        /// <summary>
        /// Gets the composition.
        /// </summary>
        /// <value>The composition.</value>
        public virtual ReadOnlyCollection<ContentTransportInfo> Composition
        {
            get
            {
                // The outgoing volume, including downstream chains, is the work volume, so the
                // incoming parts are scaled to what this content has to supply.
                return CompositionHelper(TotalOutgoingVolume);
            }
        }

        /// <summary>
        /// Use this for standard contents when measuring "actual" composition.
        /// Use this for mixes when measuring "correct" composition.
        /// </summary>
        /// <param name="workVolume"></param>
        /// <returns></returns>
        internal virtual ReadOnlyCollection<ContentTransportInfo> CompositionHelper(int workVolume)
        {
            var list = new List<ContentTransportInfo>();
            var incomingTransports = FindFluidTransports(FluidTransportDirection.Incoming);

            var usedVolume = incomingTransports.Select(transport => transport.Volume).Sum();

            double volumeFactor = 1;
            // If either value is zero the factor stays 1 and each transport keeps its raw volume.
            if ((workVolume != 0) && (usedVolume != 0))
            {
                // For example, incoming 30 and 70 (used 100) with workVolume 50 give a factor of
                // 0.5, so the parts become 15 and 35.
                volumeFactor = ((double)workVolume / (double)usedVolume);    
            }

            foreach (var transport in incomingTransports)
            {
                var transportInfo = new ContentTransportInfo();
                transportInfo.FluidTransport = transport;

                // The cast truncates. Three parts of 10 scaled to a work volume of 20 each become
                // 6, so they add up to 18, not 20.
                transportInfo.TotalTransportedVolume = (int)(transport.Volume * volumeFactor);

                list.Add(transportInfo);
            }

            return list.AsReadOnly();
        }

        /// <summary>
        /// Gets the usage.
        /// </summary>
        /// <value>The usage.</value>
        public virtual ReadOnlyCollection<ContentTransportInfo> Usage
        {
            get
            {
                var list = new List<ContentTransportInfo>();
                var outgoingTransports = FindFluidTransports(FluidTransportDirection.Outgoing);

                foreach (var transport in outgoingTransports)
                {
                    var transportedVolume = 0;
                    // Adds up every element of the transport, whatever its source content, unlike
                    // TotalOutgoingVolume, which counts only elements sourced from this content.
                    foreach (var transportElement in transport.GetTransportElements())
                    {
                        transportedVolume += transportElement.Volume;
                    }

                    var transportInfo = new ContentTransportInfo();
                    transportInfo.FluidTransport = transport;
                    transportInfo.TotalTransportedVolume = transportedVolume;

                    list.Add(transportInfo);
                }

                return list.AsReadOnly();
            }
        }

        /// <summary>
        /// Gets the total necessary volume based on the composition and the usage of this content.
        /// </summary>
        /// <value>The total necessary volume.</value>
        public virtual int TotalNecessaryVolume
        {
            get
            {
                // Returns MAX(TotalIncomingVolume, TotalOutgoingVolume)
                int maxVolume;

                var totalDirectVolume = SumSingleIncomingVolumes;
                var totalOutgoingVolume = TotalOutgoingVolume;

                // With nothing going out, the requirement is just the incoming sum, and no dead
                // volume is added.
                if (totalOutgoingVolume == 0)
                {
                    maxVolume = SumSingleIncomingVolumes;
                }
                else
                {
                    // For example, incoming 80, outgoing 120 and dead volume 20 give 140. This
                    // branch needs Well to be set.
                    maxVolume = Math.Max(totalDirectVolume, totalOutgoingVolume);

                    // When sample wells are used as source, then comparison vol + dead_vol must be used.
                    maxVolume = maxVolume + Well.DeadVolume;
                }

                return maxVolume;
            }
        }

        /// <summary>
        /// Gets the total outgoing volume including the outgoing chains.
        /// </summary>
        /// <value>The total outgoing volume.</value>
        public virtual int TotalOutgoingVolume
        {
            get
            {
                var volume = 0;
                // Transports are looked up by the well's position rather than by content. The
                // filter below keeps only elements whose source is this object. Both
                // _functionalArea and Well must be set here.
                var outgoingTransports = _functionalArea.Project.FindFluidTransportsForPosition(Well.Position, FluidTransportDirection.Outgoing);

                foreach (var transport in outgoingTransports)
                {
                    foreach (var transportElement in transport.GetTransportElements())
                    {
                        if (transportElement.SourceContent == this)
                        {
                            // Use abs. volume to allow transfers to the bottom of containers
                            volume += transportElement.Volume;
                        }
                    }
                }

                return volume;
            }
        }

        /// <summary>
        /// Gets the total incoming volume.
        /// </summary>
        /// <value>The total incoming volume.</value>
        public virtual int TotalIncomingVolume
        {
            get
            {
                var incomingTransports = FindFluidTransports(FluidTransportDirection.Incoming);
                // Gives the same result as SumSingleIncomingVolumes.
                return incomingTransports.Sum(x => x.Volume);
            }
        }
        #endregion

        #region Volume Sum Helper Method
        /// <summary>
        /// Sums the volumes recursive.
        /// </summary>
        /// <param name="outgoingTransports">The transports.</param>
        /// <param name="volume">The volume.</param>
        protected virtual void SumVolumesRecursive(ReadOnlyCollection<FluidTransport> outgoingTransports, ref double volume, double concentration)
        {
            // Collects this level's contribution; it is added to the caller's running volume only
            // once, at the end, so nested calls each add their subtotal to their own ref.
            double totalVolume = 0.0;

            // Locks the collection object that was passed in, not the content, for the whole loop,
            // recursive calls included.
            lock (outgoingTransports)
            {
                foreach (var transport in outgoingTransports)
                {
                    var incomingTransports = transport.Target.FindFluidTransports(FluidTransportDirection.Incoming);
                    var outgoingTargetTransports = transport.Target.FindFluidTransports(FluidTransportDirection.Outgoing);

                    var measuringVolume = 0.0;
                    var shouldUseIndividualComparisonVolume = false;
                    // These three branches apply only when this content is itself a Mix and the
                    // transport's target is a Mix. For any other pair, measuringVolume stays 0.
                    foreach (var incomingTarget in incomingTransports)
                    {
                        if (incomingTarget.Source is Mix
                            && incomingTarget.Source == this
                            && incomingTarget.Target is Mix
                            && (incomingTarget.Target as Mix).VolumeDetection == MixVolumeDetection.Predefined)
                        {
                            // With a predefined mix volume, the target's composition volumes,
                            // added up, are what must be supplied.
                            var composition = (transport.Target as Mix).Composition;
                            measuringVolume += composition.Select(info => info.TotalTransportedVolume).Sum();
                            shouldUseIndividualComparisonVolume = true;
                        }
                        else if (incomingTarget.Source is Mix 
                                 && incomingTarget.Source == this 
                                 && incomingTarget.Target is Mix 
                                 && (incomingTarget.Target as Mix).VolumeDetection == MixVolumeDetection.Calculated
                                 && (incomingTarget.Target as Mix).ReactionCountDetection == MixReactionCountDetection.Predefined)
                        {
                            // For example, reaction count 8, transport volume 5 and target dead
                            // volume 10 add 50.
                            measuringVolume += ((Mix)incomingTarget.Target).ReactionCount * incomingTarget.Volume;
                            measuringVolume += incomingTarget.Target.ContentList[0].Well.DeadVolume;

                            shouldUseIndividualComparisonVolume = true;
                        } 
                        // This allows to compute concentrations where the composition is kind of fixed (e.g. well plates in tests).
                        else if (incomingTarget.Source is Mix 
                            && incomingTarget.Source == this 
                            && incomingTarget.Target is Mix 
                            && ((Mix)incomingTarget.Target).VolumeDetection == MixVolumeDetection.Calculated 
                            && ((Mix)incomingTarget.Target).ReactionCountDetection == MixReactionCountDetection.Calculated
                            && outgoingTargetTransports.Count > 0)
                        {
                            // Goes straight into totalVolume without setting the flag, so the
                            // proportional path below still runs for this transport as well.
                            totalVolume += incomingTarget.Target.ContentList[0].Well.DeadVolume;
                        }
                    }

                    // The target mix's loss compensation is added on top, whichever path follows.
                    if (transport.Target is Mix && ((Mix)transport.Target).TransportLossCompensation > 0)
                    {
                        totalVolume += ((Mix)transport.Target).TransportLossCompensation;
                    }

                    if (shouldUseIndividualComparisonVolume)
                    {
                        shouldUseIndividualComparisonVolume = false;
                        totalVolume += measuringVolume;
                    }
                    else
                    {
                        // In this path measuringVolume was never raised, so it becomes the sum of
                        // all volumes flowing into the target.
                        if (measuringVolume <= 0)
                        {
                            measuringVolume = incomingTransports.Select(transport2 => transport2.Volume).Sum();
                        }

                        // This transport's share of the target. For example, 20 of 100 incoming
                        // gives 0.2. The division is in double, so a zero sum gives infinity or
                        // NaN instead of throwing.
                        var factor = transport.Volume / measuringVolume;

                        double resultVolume = 0;

                        // The chain ends at a target with no outgoing transports or at a standard
                        // content.
                        if (outgoingTargetTransports.Count == 0 || transport.Target is StandardContent)
                        {
                            if (!(transport.Target is Mix))
                            {
                                // For example, 3 single transports of 10 at concentration 0.5 give
                                // 15. A Mix at the end of a chain adds 0 here.
                                resultVolume = transport.CountSingleTransportsForCurrentVolume * transport.Volume * concentration;
                            }

                            totalVolume += resultVolume;
                        }
                        else
                        {
                            // Goes one level down with the concentration scaled by this share, so
                            // the volumes needed further down are weighted by how much of the
                            // target came from here.
                            SumVolumesRecursive(outgoingTargetTransports, ref resultVolume, concentration * factor);

                            // When sample wells are used as source, then deadvolume must be added if the resuting volume is smaller than the transport's volume.
                            if (!(transport.Target is DilutionBase))
                            {
                                // For example, a dead volume of 50 at concentration 1 and factor
                                // 0.2 adds 10.
                                resultVolume += (transport.Target.ContentList[0].Well.DeadVolume * concentration * factor);
                            }
                            
                            // Never less than the transport's own volume. For example, a
                            // downstream total of 50 against a transport of 20 adds 50.
                            totalVolume += Math.Max(resultVolume, transport.Volume);
                        }
                    }
                }
            }

            volume = volume + totalVolume;
        }
        #endregion

        #endregion
        #endregion

        #region Copy
        /// <summary>
        /// Copies to.
        /// </summary>
        /// <param name="target">The target.</param>
        public virtual void CopyTo(Content target)
        {
            if (target == null) throw new ArgumentNullException("target");

            // Well, functional area and alternative wells are shared by reference, not copied.
            target.DisplayName = this.DisplayName;
            target._well = this._well;
            target._functionalArea = this._functionalArea;
            // Copies the field directly, bypassing the virtual Viscosity property that subclasses
            // may override.
            target._viscosity = _viscosity;
            // The flag comes from the source's IsClone, while the target also checks its own
            // IsClone, so a clone target never rewrites the back-references of shared wells.
            // Clearing first keeps the target from holding stale or duplicated entries before the
            // source's wells are added.
            target.ClearAlternativeWells(!IsClone);
            target.ShouldCarryOverFluidToAlternativeWells = _shouldCarryOverFluidToAlternativeWells;
            target.TakeoverFluidVolumePercentage = _takeoverFluidVolumePercentage;
            target.AberrationMarginPercentage = AberrationMarginPercentage;

            foreach (var well in _alternativeWells)
            {
                target.AddAlternativeWell(well, !IsClone);
            }
        }
        #endregion

        public bool ShouldCarryOverFluidToAlternativeWells
        {
            get { return _shouldCarryOverFluidToAlternativeWells; }
            set { _shouldCarryOverFluidToAlternativeWells = value; }
        }

        public int TakeoverFluidVolumePercentage
        {
            get { return _takeoverFluidVolumePercentage; }
            set { _takeoverFluidVolumePercentage = value; }
        }

        public int AberrationMarginPercentage
        {
            get { return _aberrationMarginPercentage; }
            set { _aberrationMarginPercentage = value; }
        }

        /// <summary>
        /// Always false here, and the setter ignores its value; subclasses can override both.
        /// </summary>
        public virtual bool IsReturnRemainingQuantityEnabled
        {
            get { return false; }
            set { }
        }
    }
}
