using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// Common base of dilutions and normalizations: a group of positions that receives the samples
    /// of a sample group (one sample per position, in order) mixed with a diluent.
    /// </summary>
    [Serializable]
    public abstract class DilutionBase : PositionGroup, ITransportSource, ITransportTarget
    {
        private SampleGroup _sampleGroup;
        private Diluent _diluent;
        private string _concentrationUnits = string.Empty;
        private int _countMixing;
        private double _minimumSampleConcentration;
        private double _maximumSampleConcentration;
        private bool _shouldFilterSamples;
        private bool _shouldCreateAliquot;
        private bool _isManualOrientation;
        private int _dilutionLevel;
        private AreaOrientation _orientation = AreaOrientation.Horizontal;
        private VerticalOrientation _verticalOrientation;
        private HorizontalOrientation _horizontalOrientation;

        /// <summary>
        /// Aggregated transport sample group -> this definition.
        /// </summary>
        protected FluidTransportAggregate _sampleComponent;

        /// <summary>
        /// Aggregated transport diluent -> this definition.
        /// </summary>
        protected FluidTransportAggregate _diluentComponent;

        #region Constructors

        protected DilutionBase()
        {
        }

        protected DilutionBase(SampleGroup sampleGroup)
        {
            _sampleGroup = sampleGroup;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the sample group whose samples are diluted.
        /// </summary>
        public virtual SampleGroup SampleGroup
        {
            get { return _sampleGroup; }
            set { _sampleGroup = value; }
        }

        public Diluent Diluent
        {
            get { return _diluent; }
            set { _diluent = value; }
        }

        public string ConcentrationUnits
        {
            get { return _concentrationUnits; }
            set { _concentrationUnits = value; }
        }

        /// <summary>
        /// Gets or sets how often the fluid is mixed after dispensing into the positions.
        /// </summary>
        public int CountMixing
        {
            get { return _countMixing; }
            set { _countMixing = value; }
        }

        /// <summary>
        /// Samples below this concentration are left out when <see cref="ShouldFilterSamples"/> is set.
        /// </summary>
        public double MinimumSampleConcentration
        {
            get { return _minimumSampleConcentration; }
            set { _minimumSampleConcentration = value; }
        }

        /// <summary>
        /// Samples above this concentration are left out when <see cref="ShouldFilterSamples"/> is set.
        /// </summary>
        public double MaximumSampleConcentration
        {
            get { return _maximumSampleConcentration; }
            set { _maximumSampleConcentration = value; }
        }

        public bool ShouldFilterSamples
        {
            get { return _shouldFilterSamples; }
            set { _shouldFilterSamples = value; }
        }

        /// <summary>
        /// Gets or sets whether a sample that needs no diluent is still copied into the position
        /// instead of being used from its own well.
        /// </summary>
        public bool ShouldCreateAliquot
        {
            get { return _shouldCreateAliquot; }
            set { _shouldCreateAliquot = value; }
        }

        public bool IsManualOrientation
        {
            get { return _isManualOrientation; }
            set { _isManualOrientation = value; }
        }

        /// <summary>
        /// Gets or sets the level of the dilution in a chain of dilutions (a dilution of a dilution).
        /// </summary>
        public int DilutionLevel
        {
            get { return _dilutionLevel; }
            set { _dilutionLevel = value; }
        }

        public AreaOrientation Orientation
        {
            get { return _orientation; }
            set { _orientation = value; }
        }

        public VerticalOrientation VerticalOrientation
        {
            get { return _verticalOrientation; }
            set { _verticalOrientation = value; }
        }

        public HorizontalOrientation HorizontalOrientation
        {
            get { return _horizontalOrientation; }
            set { _horizontalOrientation = value; }
        }

        /// <summary>
        /// True when a sample of the group has no concentration, so it cannot be diluted.
        /// </summary>
        public bool HasSourceSamplesWithoutConcentration
        {
            get
            {
                if (SampleGroup == null)
                {
                    return false;
                }
                return SampleGroup.ContentList.OfType<Sample>().Any(sample => sample.Concentration == 0);
            }
        }

        #endregion

        #region Positions

        /// <summary>
        /// Adds a position and links its dilution content to this definition.
        /// </summary>
        public override void AddPosition(Position position, int insertAt = -1)
        {
            base.AddPosition(position, insertAt);
            var well = position.Allocation as Well;
            if (well != null && well.Content is DilutionContent)
            {
                (well.Content as DilutionContent).DilutionBase = this;
            }
        }

        /// <summary>
        /// Sorts the positions with the definition's own orientation.
        /// </summary>
        public void PerformPositionSorting()
        {
            var comparer = new PositionComparer(_orientation, _verticalOrientation, _horizontalOrientation);
            lock (_positions)
            {
                _positions.Sort(comparer);
            }
        }

        /// <summary>
        /// Assigns the samples of the sample group to the positions and recalculates the volumes.
        /// Returns false when not all samples found a position.
        /// </summary>
        public abstract bool RearrangePositions();

        #endregion

        #region Samples

        /// <summary>
        /// Returns whether the sample is left out of the dilution.
        /// </summary>
        public bool IsSampleFilteredOut(Sample sample)
        {
            return ShouldFilterOutSample(sample);
        }

        /// <summary>
        /// With filtering switched on, a sample is left out when its concentration lies outside
        /// [MinimumSampleConcentration, MaximumSampleConcentration].
        /// </summary>
        protected virtual bool ShouldFilterOutSample(Sample sample)
        {
            if (sample == null)
            {
                return true;
            }
            if (!ShouldFilterSamples)
            {
                return false;
            }
            return sample.Concentration < MinimumSampleConcentration || sample.Concentration > MaximumSampleConcentration;
        }

        /// <summary>
        /// Finds the contents of this definition that were made of the given sample.
        /// </summary>
        public virtual ReadOnlyCollection<Content> FindContentForSample(Sample sample)
        {
            return ContentList.OfType<DilutionContent>()
                .Where(content => content.Sample == sample)
                .Cast<Content>()
                .ToList()
                .AsReadOnly();
        }

        #endregion

        #region Fluid transports

        /// <summary>
        /// A definition registers its fluid transports when it joins its area (the loader and the
        /// create commands rearrange it right after that, which needs the transports), and
        /// unregisters them when it leaves its area.
        /// </summary>
        public override ContentArea ContentArea
        {
            get { return base.ContentArea; }
            set
            {
                if (value == null && _area != null && !IsClone)
                {
                    if (_sampleComponent != null)
                        _area.Project.UnregisterFluidTransport(_sampleComponent);
                    if (_diluentComponent != null)
                        _area.Project.UnregisterFluidTransport(_diluentComponent);
                }
                base.ContentArea = value;
                if (value != null && !IsClone)
                {
                    RegisterFluidTransports();
                }
            }
        }

        /// <summary>
        /// Creates and registers the transports sample group -> definition and diluent -> definition.
        /// </summary>
        public abstract void RegisterFluidTransports();

        /// <summary>
        /// Recalculates the volumes of the registered transports.
        /// </summary>
        public abstract void RecalculateFluidAmounts();

        #endregion

        #region ITransportSource / ITransportTarget Members

        /// <summary>
        /// The dilution contents that received a sample.
        /// </summary>
        public virtual ReadOnlyCollection<Content> ContentList
        {
            get
            {
                var result = new List<Content>();
                lock (_positions)
                {
                    foreach (Position position in _positions)
                    {
                        var well = position.Allocation as Well;
                        var content = well == null ? null : well.Content as DilutionContent;
                        if (content != null && content.Sample != null)
                        {
                            result.Add(content);
                        }
                    }
                }
                return result.AsReadOnly();
            }
        }

        public string TargetName
        {
            get { return DisplayName; }
        }

        public string FunctionName
        {
            get { return ContentArea == null ? string.Empty : ContentArea.DisplayName; }
        }


        #endregion

        #region Copy

        /// <summary>
        /// Copies the sample group and the dilution level; the derived classes copy their settings.
        /// The registered transports stay with the target.
        /// </summary>
        public override void CopyTo(PositionGroup clone)
        {
            base.CopyTo(clone);
            var target = clone as DilutionBase;
            target._sampleGroup = _sampleGroup;
            target.DilutionLevel = DilutionLevel;
        }

        #endregion
    }
}
