/*
 * Turns the samples of a sample group into normalized wells that all reach one target
 * concentration. RearrangePositions clears every normalization well, recomputes the target and
 * assigns samples to wells by index; RecalculateFluidAmounts then computes a sample volume and a
 * diluent volume per well and records them as fluid transports in one sample aggregate and one
 * diluent aggregate, after which reaction definitions fed by this normalization are rearranged.
 * RegisterFluidTransports creates and registers those two aggregates with the project. With the
 * LowestDefinedSampleConcentration type, the target is recomputed from the group whenever the
 * type, the group or the amounts change. Clones skip registration and recalculation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Draviza.Piro.Domain
{
    public class NormalizationDefinition : DilutionBase
    {
        private double _targetConcentration;
        private NormalizationType _normalizationType;
        /// <summary>
        /// Default minimum sample volume; RecalculateFluidAmounts enlarges the usable volume until
        /// the sample share reaches this amount.
        /// </summary>
        private int _minimumSampleVolume = 2000;
        private int _minimumUsableVolume;
        /// <summary>
        /// Defaults to true, so a content whose DilutionBase is this definition adds its well's
        /// dead volume to its Composition unless this is switched off.
        /// </summary>
        private bool _shouldIncludeDeadVolume = true;

        #region Constructors

        public NormalizationDefinition(SampleGroup sampleGroup)
            : base(sampleGroup)
        {
            // The target is derived from the given group right away; the parameterless constructor
            // leaves it at 0.
            this.UpdateTargetConcentrationBasedOnNormalizationType(sampleGroup);
        }

        public NormalizationDefinition()
        {
        }

        #endregion

        public double TargetConcentration
        {
            get
            {
                return _targetConcentration;
            }
            set
            {
                this._targetConcentration = value;
            }
        }

        public NormalizationType NormalizationType
        {
            get
            {
                return this._normalizationType;
            }
            set
            {
                this._normalizationType = value;
                // Changing the type recomputes the target; only the
                // LowestDefinedSampleConcentration type changes it, and other types keep the
                // stored value.
                this.UpdateTargetConcentrationBasedOnNormalizationType(this.SampleGroup);
            }
        }

        public int MinimumSampleVolume
        {
            get
            {
                return _minimumSampleVolume;
            }
            set
            {
                _minimumSampleVolume = value;
            }
        }

        public int MinimumUsableVolume
        {
            get
            {
                return _minimumUsableVolume;
            }
            set
            {
                _minimumUsableVolume = value;
            }
        }

        public override SampleGroup SampleGroup
        {
            get
            {
                return base.SampleGroup;
            }
            set
            {
                base.SampleGroup = value;
                // Assigning a new group recomputes the target from that group's samples.
                this.UpdateTargetConcentrationBasedOnNormalizationType(this.SampleGroup);
            }
        }

        protected override bool ShouldFilterOutSample(Sample sample)
        {
            return this.InternalShouldFilterOutSample(sample);
        }

        /// <summary>
        /// This method is non-virtual, so the target computation uses exactly this rule even if
        /// ShouldFilterOutSample is overridden further down. Besides the base filter, it drops any
        /// sample whose concentration is below the target, because dilution can only lower a
        /// concentration.
        /// </summary>
        private bool InternalShouldFilterOutSample(Sample sample)
        {
            bool shouldBeFilteredOut = base.ShouldFilterOutSample(sample);
            if (!shouldBeFilteredOut)
            {
                if (sample.Concentration < this.TargetConcentration)
                {
                    return true;
                }
            }
            return shouldBeFilteredOut;
        }

        public override object Clone()
        {
            // IsClone is set before CopyTo; for the clone, RegisterFluidTransports and
            // RecalculateFluidAmounts return at once.
            NormalizationDefinition clone = new NormalizationDefinition(this.SampleGroup);
            clone.IsClone = true;
            this.CopyTo(clone);
            return clone;
        }

        public override void CopyTo(PositionGroup clone)
        {
            base.CopyTo(clone);

            NormalizationDefinition cloneND = clone as NormalizationDefinition;
            cloneND.ConcentrationUnits = this.ConcentrationUnits;
            // Setting the type recomputes the target from the group, so the target is copied on
            // the next line, afterwards, to keep this definition's value.
            cloneND.NormalizationType = this.NormalizationType;
            cloneND.TargetConcentration = this.TargetConcentration;
            cloneND.Diluent = this.Diluent;
            cloneND.MinimumSampleVolume = this.MinimumSampleVolume;
            cloneND.MinimumUsableVolume = this.MinimumUsableVolume;
            cloneND.ShouldCreateAliquot = this.ShouldCreateAliquot;
            cloneND.CountMixing = this.CountMixing;
            cloneND.MinimumSampleConcentration = this.MinimumSampleConcentration;
            cloneND.MaximumSampleConcentration = this.MaximumSampleConcentration;
            cloneND.IsManualOrientation = this.IsManualOrientation;
            cloneND.Orientation = this.Orientation;
            cloneND.VerticalOrientation = this.VerticalOrientation;
            cloneND.HorizontalOrientation = this.HorizontalOrientation;
            cloneND.ShouldFilterSamples = this.ShouldFilterSamples;
            cloneND.ShouldIncludeDeadVolume = this.ShouldIncludeDeadVolume;
        }

        public override Boolean RearrangePositions()
        {
            bool result = true;

            int currentPosition = 0;
            foreach (Position position in this.Positions)
            {
                // Every position must hold a well with NormalizationContent. The reset clears the
                // sample link, volumes, concentration, flag and id, so wells that get no matching
                // sample end up empty.
                NormalizationContent content = (position.Allocation as Well).Content as NormalizationContent;

                content.Sample = null;
                content.UseOriginatorSample = false;

                content.SampleVolume = 0;
                content.DiluentVolume = 0;
                content.Concentration = 0;
                content.ConcentrationDifferenceTooHigh = false;
                content.Id = string.Empty;
            }
            // The target is recomputed before the loop, so the filter checks below use the current
            // group's values.
            this.UpdateTargetConcentrationBasedOnNormalizationType(this.SampleGroup);
            // Sample position i fills normalization position i, and a skipped sample still uses up
            // its slot: with samples in slots 0, 1 and 2 and a zero concentration in slot 1, wells
            // 0 and 2 are filled and well 1 stays empty.
            foreach (Position samplePosition in this.SampleGroup.Positions)
            {
                if (currentPosition < this.Positions.Count)
                {
                    Sample sample = null;
                    if ((samplePosition.Allocation is Well) &&
                        ((samplePosition.Allocation as Well).Content is Sample))
                    {
                        sample = (samplePosition.Allocation as Well).Content as Sample;
                    }

                    // Missing samples, and dilution samples without a source sample, are skipped;
                    // each skip branch advances the index itself because continue bypasses the
                    // increment at the end of the loop.
                    if (sample == null || (sample is DilutionContent
                        && (sample as DilutionContent).Sample == null))
                    {
                        currentPosition++;
                        continue;
                    }

                    if (sample.Concentration == 0)
                    {
                        currentPosition++;
                        continue;
                    }

                    if (this.IsTargetConcentrationOutOfIndex(sample) || this.ShouldFilterOutSample(sample))
                    {
                        currentPosition++;
                        continue;
                    }
                    Position normalizationPosition = this.Positions[currentPosition];
                    Well well = normalizationPosition.Allocation as Well;
                    NormalizationContent content = well.Content as NormalizationContent;

                    if (!this.IsTargetConcentrationOutOfIndex(sample) && !this.ShouldFilterOutSample(sample))
                    {
                        content.Sample = sample;
                        content.Id = sample.Id;
                    }
                }
                else
                {
                    // More sample positions than normalization positions make the method return
                    // false, but the remaining sample positions are still walked.
                    result = false;
                }
                currentPosition++;
            }

            this.RecalculateFluidAmounts();

            // rearrange the reactions that are supplied by this normalization
            if (this.ContentArea != null)
            {
                // Only transports whose target is a ReactionDefinition trigger a rearrangement;
                // this step is skipped when the definition has no content area.
                var fluidTransports = this.ContentArea.Project.FindFluidTransportsForSource(this);
                foreach (var transport in fluidTransports)
                {
                    if (transport.Target is ReactionDefinition)
                    {
                        (transport.Target as ReactionDefinition).RearrangePositions();
                    }
                }
            }

            return result;
        }

        public override ReadOnlyCollection<Content> FindContentForSample(Sample sample)
        {
            // ContentList only holds contents that have a sample, so a null sample always gives an
            // empty result.
            var result = new List<Content>();

            foreach (var content in this.ContentList)
            {
                if (content is NormalizationContent)
                {
                    var dilutionContent = content as NormalizationContent;
                    if (dilutionContent.Sample == sample)
                    {
                        result.Add(content);
                    }
                }
            }

            return result.AsReadOnly();
        }

        public override void RegisterFluidTransports()
        {
            // Clones never create or register aggregates.
            if (IsClone)
                return;

            // The sample aggregate is created and registered once; on later calls it is registered
            // again only if the project no longer lists it. Its mixing count is taken only when it
            // is created.
            if (_sampleComponent == null)
            {
                _sampleComponent = new NormalizationDefinitionFluidTransportAggregate();
                _sampleComponent.CountMixingAtDispension = CountMixing;
                _area.Project.RegisterFluidTransport(_sampleComponent);
            }
            else if (!_area.Project.FluidTransports.Contains(_sampleComponent))
                _area.Project.RegisterFluidTransport(_sampleComponent);

            // The diluent aggregate exists only once a diluent is set; without a diluent it stays
            // null and no diluent transports are produced.
            if (_diluentComponent == null && Diluent != null)
            {
                _diluentComponent = new NormalizationDefinitionFluidTransportAggregate();
                _area.Project.RegisterFluidTransport(_diluentComponent);
            }
            else if (_diluentComponent != null && Diluent != null && !_area.Project.FluidTransports.Contains(_diluentComponent))
            {
                _area.Project.RegisterFluidTransport(_diluentComponent);
            }

            // Amounts are filled before Source, Target and DisplayName are set; _sampleComponent
            // is never null at this point, since the code above creates it when it is missing.
            this.RecalculateFluidAmounts(_sampleComponent, _diluentComponent);
            _sampleComponent.Source = SampleGroup;
            _sampleComponent.Target = this;
            _sampleComponent.DisplayName = this.DisplayName;

            if (Diluent != null)
            {
                _diluentComponent.Source = Diluent;
                _diluentComponent.Target = this;
                _diluentComponent.DisplayName = this.DisplayName;
            }
        }

        public override void RecalculateFluidAmounts()
        {
            if (IsClone)
                return;

            if (_area != null)
            {
                // Looks up this definition's existing aggregates in the project: the first
                // transport coming from a SampleGroup and the first coming from a Diluent. Nothing
                // happens when the definition has no area.
                var fluidTransports = _area.Project.FindFluidTransportsForTarget(this);

                var sampleFluidTransport = fluidTransports.Where(t => t.Source is SampleGroup).FirstOrDefault();
                var diluentFluidTransport = fluidTransports.Where(t => t.Source is Diluent).FirstOrDefault();

                this.RecalculateFluidAmounts(sampleFluidTransport as FluidTransportAggregate, diluentFluidTransport as FluidTransportAggregate);
            }
        }

        public bool ShouldIncludeDeadVolume
        {
            get
            {
                return this._shouldIncludeDeadVolume;
            }
            set
            {
                this._shouldIncludeDeadVolume = value;
            }
        }

        public override ReadOnlyCollection<Content> ContentList
        {
            get
            {
                var result = new List<Content>();
                lock (this._positions)
                {
                    foreach (Position position in this._positions)
                    {
                        var well = position.Allocation as Well;
                        if (well == null)
                        {
                            // A non-well allocation throws instead of being skipped.
                            throw new InvalidOperationException("The allocation of a position in a normalization must be a well.");
                        }
                        if (well.Content is NormalizationContent)
                        {
                            var content = well.Content as NormalizationContent;
                            // Both branches add the content, so the list holds every normalization
                            // content that has a sample, whatever UseOriginatorSample says; wells
                            // without a sample are left out.
                            if ((content.Sample != null) && !content.UseOriginatorSample)
                            {
                                result.Add(content);
                            }
                            else if (content.Sample != null
                                && content.UseOriginatorSample)
                            {
                                result.Add(content);
                            }
                        }
                    }
                }
                return result.AsReadOnly();
            }
        }

        private void RecalculateFluidAmounts(FluidTransportAggregate sampleComponent, FluidTransportAggregate diluentComponent)
        {
            // The aggregates are emptied first, so each call rebuilds their transports from
            // scratch; a null diluent aggregate is allowed here.
            sampleComponent.ClearFluidTransportList();

            if (diluentComponent != null)
            {
                diluentComponent.ClearFluidTransportList();
            }

            this.UpdateTargetConcentrationBasedOnNormalizationType(this.SampleGroup);

            double desiredConcentration = this.TargetConcentration;
            int desiredSampleVolume = this.MinimumSampleVolume;

            foreach (Position position in this.Positions)
            {
                Content currentContent = (position.Allocation as Well).Content;
                NormalizationContent normalizationContent = currentContent as NormalizationContent;

                // Wells without a sample, samples with concentration 0 and a target of 0 are
                // skipped, which also keeps the division below from using a zero concentration;
                // the volumes and flags of skipped wells are not touched here.
                if (normalizationContent.Sample != null
                    && normalizationContent.Sample.Concentration != 0
                    && desiredConcentration != 0)
                {
                    int tempMinimumUsableVolume = this.MinimumUsableVolume;
                    int currentSampleVolumeWithFastestConversionRate = 0;
                    int currentDiluentVolumeWithFastestConversionRate = 0;
                    bool concentrationDifferenceTooHigh = false;
                    do
                    {
                        // The sample share is the target divided by the sample concentration,
                        // times the usable volume, truncated. Example: target 10, sample 50,
                        // usable 5000, minimum sample 2000 give 1000, then 1200 to 1800 for usable
                        // 6000 to 9000, and 2000 at 10000, where the loop stops and the diluent
                        // becomes 8000.
                        currentSampleVolumeWithFastestConversionRate = (int)((double)desiredConcentration /
                                (double)normalizationContent.Sample.Concentration * tempMinimumUsableVolume);
                        if (currentSampleVolumeWithFastestConversionRate >= desiredSampleVolume)
                        {
                            break;
                        }
                        // The usable volume grows by 1000 per step; the loop also ends once the
                        // usable volume is negative, and the check below then marks the well
                        // because the share is still below the minimum.
                        tempMinimumUsableVolume += 1000;

                    } while (tempMinimumUsableVolume >= 0);
                    concentrationDifferenceTooHigh = currentSampleVolumeWithFastestConversionRate < desiredSampleVolume;
                    if (concentrationDifferenceTooHigh)
                    {
                        // The flag is only ever set here, and RearrangePositions clears it; a
                        // flagged well gets no volumes and no transports.
                        normalizationContent.ConcentrationDifferenceTooHigh = true;
                    }
                    else
                    {
                        currentDiluentVolumeWithFastestConversionRate = tempMinimumUsableVolume - currentSampleVolumeWithFastestConversionRate;
                        normalizationContent.Concentration = desiredConcentration;
                        normalizationContent.SampleVolume = currentSampleVolumeWithFastestConversionRate;
                        normalizationContent.DiluentVolume = currentDiluentVolumeWithFastestConversionRate;

                        FluidTransport sampleToNormalization = new FluidTransport();
                        sampleToNormalization.Source = normalizationContent.Sample;
                        sampleToNormalization.Target = normalizationContent;
                        sampleToNormalization.Volume = currentSampleVolumeWithFastestConversionRate;
                        sampleToNormalization.CountMixingAtDispension = this.CountMixing;

                        // Sample transports are added only when a diluent is set; without one, the
                        // sample aggregate stays empty.
                        if (this.Diluent != null)
                        {
                            sampleComponent.AddFluidTransport(sampleToNormalization);
                        }

                        // Without diluent volume and without aliquot creation the originator sample is used directly.
                        if (this.Diluent != null && currentDiluentVolumeWithFastestConversionRate == 0 && !this.ShouldCreateAliquot)
                        {
                            normalizationContent.UseOriginatorSample = true;
                        }

                        // A diluent transport is created only for a positive diluent volume and
                        // only when a diluent aggregate exists.
                        if (diluentComponent != null && this.Diluent != null && currentDiluentVolumeWithFastestConversionRate > 0)
                        {
                            FluidTransport DiluentToNormalization = new FluidTransport();
                            DiluentToNormalization.Source = this.Diluent;
                            DiluentToNormalization.Target = normalizationContent;
                            DiluentToNormalization.Volume = currentDiluentVolumeWithFastestConversionRate;

                            diluentComponent.AddFluidTransport(DiluentToNormalization);
                        }
                    }
                }
            }

            // When both aggregates exist, each content's volumes are overwritten with the sums of
            // the transport elements the aggregates report for it, so the stored volumes follow
            // the aggregates rather than the values set in the loop.
            if (sampleComponent != null && diluentComponent != null)
            {
                var sampleTransports = sampleComponent.GetTransportElements();
                var diluentTransports = diluentComponent.GetTransportElements();

                foreach (NormalizationContent content in this.ContentList)
                {
                    var diluentInContent = diluentTransports
                        .Where(el => el.TargetContent == content)
                        .Sum(el => el.Volume);

                    var sampleInContent = sampleTransports
                        .Where(el => el.TargetContent == content)
                        .Sum(el => el.Volume);

                    content.DiluentVolume = diluentInContent;
                    content.SampleVolume = sampleInContent;
                }
            }
        }

        private void UpdateTargetConcentrationBasedOnNormalizationType(SampleGroup sampleGroup)
        {
            // Only this type changes the target; other types keep whatever value was set.
            if (this.NormalizationType == NormalizationType.LowestDefinedSampleConcentration)
            {
                // The target is reset to 0 first, so the filter used in the loop, which drops
                // samples below the target, does not exclude samples that are below a previous
                // target.
                this.TargetConcentration = 0;
                double lowestConcentration = 0;

                bool hasValue = false;

                foreach (Content content in sampleGroup.ContentList)
                {
                    Sample sample = content as Sample;
                    if (!this.InternalShouldFilterOutSample(sample))
                    {
                        // Only positive concentrations count: concentrations 0, 30, 12 and 45 give
                        // a target of 12, and if no sample qualifies, the target stays 0.
                        if (!hasValue && sample.Concentration > 0)
                        {
                            lowestConcentration = sample.Concentration;
                            hasValue = true;
                        }
                        else if (hasValue && sample.Concentration > 0 && sample.Concentration < lowestConcentration)
                        {
                            lowestConcentration = sample.Concentration;
                        }
                    }
                }
                this.TargetConcentration = lowestConcentration;
            }
        }

        private bool IsTargetConcentrationOutOfIndex(Sample sample)
        {
            // True when the target exceeds the sample's concentration; equal values count as in
            // range.
            if (this.TargetConcentration > sample.Concentration)
            {
                return true;
            }

            return false;
        }
    }
}
