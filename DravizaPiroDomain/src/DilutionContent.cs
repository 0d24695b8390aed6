using System;
using System.Collections.ObjectModel;
using Draviza.Piro.Domain.Validation;
using System.Collections.Generic;

namespace Draviza.Piro.Domain
{ 
    /// <summary>
    /// Transports component of a dilution that is used for the creation of a new concentration
    /// with an existing content as source.
    /// </summary>
    [Serializable()]
    public class DilutionContent : Sample, ITransportTarget
    {
        private int _sampleVolume;
        private int _diluentVolume;
        private string _name;
        private Sample _sample;
        private bool _concentrationDifferenceTooHigh;
        private bool _useOriginatorSample;
        private DilutionBase _dilutionBase;
        #region Construction
        /// <summary>
        /// Initializes a new instance of the <see cref="DilutionContent"/> class.
        /// </summary>
        public DilutionContent()
        {
            ObjectId = Guid.NewGuid();
        }
        #endregion
        #region ICloneable Members
        public override object Clone()
        {
            var newInstance = new DilutionContent();
            newInstance.IsClone = true;
            CopyTo(newInstance);
            return newInstance;
        }
        #endregion
        #region Properties
        #region Copy
        /// <summary>
        /// Copies to.
        /// </summary>
        /// <param name="target">The target.</param>
        public override void CopyTo(Content target)
        {
            base.CopyTo(target);
            // Here a target of another type is null after the cast, so the assignments below
            // throw.
            var newInstance = target as DilutionContent;
            newInstance.Name = this.Name;
            newInstance.UseOriginatorSample = this.UseOriginatorSample;
            newInstance.DilutionBase = this.DilutionBase;
            newInstance.SampleVolume = this.SampleVolume;
            newInstance.DiluentVolume = this.DiluentVolume;
            newInstance.Sample = this.Sample;
            newInstance.ConcentrationDifferenceTooHigh = this.ConcentrationDifferenceTooHigh;
        }
        #endregion

        public void ClearConcentration()
        {
            // Writes the field directly, skipping the Concentration setter, so no dilution
            // rearrangement is triggered.
            _concentration = 0;
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return _name; }
            set
            {
                value = Validator.RemoveSpecialCharactersFromString(value);
                _name = value;
            }
        }

        /// <summary>
        /// Gets or sets the sample volume.
        /// </summary>
        /// <value>The sample volume.</value>
        public int SampleVolume
        {
            get { return _sampleVolume; }
            set { _sampleVolume = value; }
        }

        /// <summary>
        /// Gets or sets the diluent volume.
        /// </summary>
        /// <value>The diluent volume.</value>
        public int DiluentVolume
        {
            get { return _diluentVolume; }
            set { _diluentVolume = value; }
        }

        /// <summary>
        /// Gets or sets the sample.
        /// </summary>
        /// <value>The sample.</value>
        public Sample Sample
        {
            get { return _sample; }
            set { _sample = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [concentration difference too high].
        /// </summary>
        /// <value>
        /// <c>true</c> if [concentration difference too high]; otherwise, <c>false</c>.
        /// </value>
        public bool ConcentrationDifferenceTooHigh
        {
            get { return _concentrationDifferenceTooHigh; }
            set { _concentrationDifferenceTooHigh = value; }
        }

        #endregion

        #region ITransportTarget Members

        public string TargetName
        {
            get { return DisplayName; }
        }

        #endregion

        public DilutionBase DilutionBase
        {
            get { return _dilutionBase; }
            set
            {
                _dilutionBase = value;
            }
        }

        public bool UseOriginatorSample
        {
            get { return _useOriginatorSample; }
            set { _useOriginatorSample = value; }
        }

        internal override ReadOnlyCollection<ContentTransportInfo> CompositionHelper(int workVolume)
        {
            var list = new List<ContentTransportInfo>();
            var incomingTransports = FindFluidTransports(FluidTransportDirection.Incoming);

            foreach (var transport in incomingTransports)
            {
                var transportInfo = new ContentTransportInfo();
                transportInfo.FluidTransport = transport;
                transportInfo.TotalTransportedVolume = transport.Volume;

                list.Add(transportInfo);

                // The checks below run in order and later ones win, so UseOriginatorSample or a
                // missing Sample always yields zero.
                if (DiluentVolume == 0 && transport.Source is Diluent) transportInfo.TotalTransportedVolume = 0;

                if (DiluentVolume == 0 && Sample != null && transport.Source is SampleGroup && _dilutionBase is DilutionDefinition)
                {
                    // With no diluent, the sample-group part takes the dilution's whole usable
                    // volume.
                    transportInfo.TotalTransportedVolume = (_dilutionBase as DilutionDefinition).TotalUsableVolume;
                }
                if (Sample == null) transportInfo.TotalTransportedVolume = 0;

                if (UseOriginatorSample) transportInfo.TotalTransportedVolume = 0;
            }

            return list.AsReadOnly();
        }

        public override int TotalNecessaryVolume
        {
            get
            {
                // A dilution with no sample, or one using the originator sample, needs no volume
                // of its own.
                if (Sample == null || UseOriginatorSample) return 0;
                return SumSingleIncomingVolumes;
            }
        }

        public override int TotalOutgoingVolume
        {
            get
            {
                if (Sample == null || UseOriginatorSample) return 0;

                var outgoingTransports = FindFluidTransports(FluidTransportDirection.Outgoing);

                // Starts the recursion at full concentration, factor 1.
                double volume = 1;
                double resultVolume = 0;

                SumVolumesRecursive(outgoingTransports, ref resultVolume, volume);

                // Fractional volume is truncated.
                return (int)resultVolume;
            }
        }

        public override ReadOnlyCollection<ContentTransportInfo> Usage
        {
            get
            {
                // Same exclusion as the volume properties: no usage is reported when nothing is
                // prepared.
                if (Sample == null || UseOriginatorSample) return new List<ContentTransportInfo>().AsReadOnly();

                return base.Usage;
            }
        }
    }
}
