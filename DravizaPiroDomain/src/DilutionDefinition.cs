using System;
using System.Collections.Generic;
using System.Linq;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// Dilutes each sample of a group by a fixed ratio (sample parts : diluent parts) into a total
    /// usable volume per position.
    /// </summary>
    [Serializable]
    public class DilutionDefinition : DilutionBase
    {
        private string _humanReadableDilutionRatio = "1:1";
        private double _dilutionRatio = 0.5;
        private int _totalUsableVolume = 10000;
        private int _sampleVolume = 5000;
        private int _diluentVolume = 5000;
        private double _triggerConcentrationLevel;

        #region Constructors

        public DilutionDefinition()
        {
        }

        public DilutionDefinition(SampleGroup sampleGroup)
            : base(sampleGroup)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the ratio as the user enters it, 'sample parts:diluent parts' (e.g. "1:4").
        /// A valid ratio also sets <see cref="DilutionRatio"/> and the sample and diluent volumes.
        /// </summary>
        public string HumanReadableDilutionRatio
        {
            get { return _humanReadableDilutionRatio; }
            set
            {
                _humanReadableDilutionRatio = value;
                UpdateVolumesFromRatio();
            }
        }

        /// <summary>
        /// Gets or sets the share of the sample in the diluted fluid (e.g. 0.2 for "1:4"); the
        /// concentration of a diluted sample is the sample's concentration times this value.
        /// </summary>
        public double DilutionRatio
        {
            get { return _dilutionRatio; }
            set { _dilutionRatio = value; }
        }

        /// <summary>
        /// Gets or sets the volume made per position. Changing it recalculates the sample and diluent
        /// volumes from the ratio.
        /// </summary>
        public int TotalUsableVolume
        {
            get { return _totalUsableVolume; }
            set
            {
                _totalUsableVolume = value;
                UpdateVolumesFromRatio();
            }
        }

        public int SampleVolume
        {
            get { return _sampleVolume; }
            set { _sampleVolume = value; }
        }

        public int DiluentVolume
        {
            get { return _diluentVolume; }
            set { _diluentVolume = value; }
        }

        /// <summary>
        /// Gets or sets the concentration from which on a sample is diluted; a sample below it is
        /// used as it is (0: every sample is diluted).
        /// </summary>
        public double TriggerConcentrationLevel
        {
            get { return _triggerConcentrationLevel; }
            set { _triggerConcentrationLevel = value; }
        }

        #endregion

        /// <summary>
        /// Splits the total usable volume by the ratio; a ratio that cannot be read leaves the
        /// volumes unchanged.
        /// </summary>
        private void UpdateVolumesFromRatio()
        {
            if (string.IsNullOrEmpty(_humanReadableDilutionRatio))
            {
                return;
            }
            string[] parts = _humanReadableDilutionRatio.Split(':');
            int sampleParts, diluentParts;
            if (parts.Length != 2 || !int.TryParse(parts[0], out sampleParts) || !int.TryParse(parts[1], out diluentParts)
                || sampleParts <= 0 || diluentParts < 0)
            {
                return;
            }

            long allParts = (long)sampleParts + diluentParts;
            _dilutionRatio = (double)sampleParts / allParts;
            _sampleVolume = (int)((double)_totalUsableVolume / allParts * sampleParts);
            _diluentVolume = _totalUsableVolume - _sampleVolume;
        }

        /// <summary>
        /// A sample below the trigger level is not diluted.
        /// </summary>
        private bool IsBelowTriggerLevel(Sample sample)
        {
            return TriggerConcentrationLevel > 0 && sample.Concentration < TriggerConcentrationLevel;
        }

        public override bool RearrangePositions()
        {
            bool result = true;

            foreach (Position position in Positions)
            {
                var content = (position.Allocation as Well).Content as DilutionContent;
                content.Sample = null;
                content.UseOriginatorSample = false;
                content.SampleVolume = 0;
                content.DiluentVolume = 0;
                content.ClearConcentration();
                content.ConcentrationDifferenceTooHigh = false;
                content.Id = string.Empty;
            }

            if (SampleGroup != null)
            {
                // The n-th sample goes to the n-th position; a left out sample keeps its position empty.
                int currentPosition = 0;
                foreach (Position samplePosition in SampleGroup.Positions)
                {
                    if (currentPosition >= Positions.Count)
                    {
                        result = false;
                        break;
                    }

                    Sample sample = null;
                    if (samplePosition.Allocation is Well)
                    {
                        sample = (samplePosition.Allocation as Well).Content as Sample;
                    }

                    if (sample != null
                        && !(sample is DilutionContent && (sample as DilutionContent).Sample == null)
                        && !ShouldFilterOutSample(sample))
                    {
                        var content = (Positions[currentPosition].Allocation as Well).Content as DilutionContent;
                        content.Sample = sample;
                        content.Id = sample.Id;
                    }
                    currentPosition++;
                }
            }

            RecalculateFluidAmounts();

            // the reactions supplied by this dilution follow its new contents
            if (ContentArea != null)
            {
                foreach (var transport in ContentArea.Project.FindFluidTransportsForSource(this))
                {
                    if (transport.Target is ReactionDefinition)
                    {
                        (transport.Target as ReactionDefinition).RearrangePositions();
                    }
                }
            }

            return result;
        }

        public override void RegisterFluidTransports()
        {
            if (IsClone)
                return;

            if (_sampleComponent == null)
            {
                _sampleComponent = new FluidTransportAggregate();
                _area.Project.RegisterFluidTransport(_sampleComponent);
            }
            else if (!_area.Project.FluidTransports.Contains(_sampleComponent))
            {
                _area.Project.RegisterFluidTransport(_sampleComponent);
            }
            _sampleComponent.CountMixingAtDispension = CountMixing;

            if (_diluentComponent == null && Diluent != null)
            {
                _diluentComponent = new FluidTransportAggregate();
                _area.Project.RegisterFluidTransport(_diluentComponent);
            }
            else if (_diluentComponent != null && Diluent != null && !_area.Project.FluidTransports.Contains(_diluentComponent))
            {
                _area.Project.RegisterFluidTransport(_diluentComponent);
            }

            RecalculateFluidAmounts(_sampleComponent, Diluent != null ? _diluentComponent : null);
            _sampleComponent.Source = SampleGroup;
            _sampleComponent.Target = this;
            _sampleComponent.DisplayName = DisplayName;

            if (Diluent != null)
            {
                _diluentComponent.Source = Diluent;
                _diluentComponent.Target = this;
                _diluentComponent.DisplayName = DisplayName;
            }
        }

        public override void RecalculateFluidAmounts()
        {
            if (IsClone || _area == null)
                return;

            var fluidTransports = _area.Project.FindFluidTransportsForTarget(this);
            var sampleTransport = fluidTransports.Where(t => t.Source is SampleGroup).FirstOrDefault() as FluidTransportAggregate;
            var diluentTransport = fluidTransports.Where(t => t.Source is Diluent).FirstOrDefault() as FluidTransportAggregate;

            if (sampleTransport != null)
            {
                RecalculateFluidAmounts(sampleTransport, diluentTransport);
            }
        }

        /// <summary>
        /// Rebuilds the single transports: SampleVolume of each sample and DiluentVolume of the
        /// diluent into each position that received a sample. A sample below the trigger level is
        /// used from its own well (no transport).
        /// </summary>
        private void RecalculateFluidAmounts(FluidTransportAggregate sampleComponent, FluidTransportAggregate diluentComponent)
        {
            sampleComponent.ClearFluidTransportList();
            if (diluentComponent != null)
            {
                diluentComponent.ClearFluidTransportList();
            }

            foreach (Position position in Positions)
            {
                var content = (position.Allocation as Well).Content as DilutionContent;
                if (content == null || content.Sample == null)
                {
                    continue;
                }

                if (IsBelowTriggerLevel(content.Sample))
                {
                    content.UseOriginatorSample = true;
                    content.Concentration = content.Sample.Concentration;
                    continue;
                }

                content.SampleVolume = SampleVolume;
                content.DiluentVolume = Diluent != null ? DiluentVolume : 0;
                content.Concentration = content.Sample.Concentration * DilutionRatio;

                var sampleTransport = new FluidTransport();
                sampleTransport.Source = content.Sample;
                sampleTransport.Target = content;
                sampleTransport.Volume = SampleVolume;
                sampleTransport.CountMixingAtDispension = CountMixing;
                sampleComponent.AddFluidTransport(sampleTransport);

                if (diluentComponent != null && Diluent != null && DiluentVolume > 0)
                {
                    var diluentTransport = new FluidTransport();
                    diluentTransport.Source = Diluent;
                    diluentTransport.Target = content;
                    diluentTransport.Volume = DiluentVolume;
                    diluentComponent.AddFluidTransport(diluentTransport);
                }
            }
        }

        public override object Clone()
        {
            var clone = new DilutionDefinition(SampleGroup);
            clone.IsClone = true;
            CopyTo(clone);
            return clone;
        }

        public override void CopyTo(PositionGroup clone)
        {
            base.CopyTo(clone);

            var target = clone as DilutionDefinition;
            target.ConcentrationUnits = ConcentrationUnits;
            target.Diluent = Diluent;
            target.CountMixing = CountMixing;
            target.MinimumSampleConcentration = MinimumSampleConcentration;
            target.MaximumSampleConcentration = MaximumSampleConcentration;
            target.ShouldFilterSamples = ShouldFilterSamples;
            target.ShouldCreateAliquot = ShouldCreateAliquot;
            target.IsManualOrientation = IsManualOrientation;
            target.Orientation = Orientation;
            target.VerticalOrientation = VerticalOrientation;
            target.HorizontalOrientation = HorizontalOrientation;
            target._humanReadableDilutionRatio = _humanReadableDilutionRatio;
            target._dilutionRatio = _dilutionRatio;
            target._totalUsableVolume = _totalUsableVolume;
            target._sampleVolume = _sampleVolume;
            target._diluentVolume = _diluentVolume;
            target._triggerConcentrationLevel = _triggerConcentrationLevel;
        }
    }
}
