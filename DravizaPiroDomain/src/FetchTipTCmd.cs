using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.ComponentModel.Composition;
using Draviza.Common.Texts;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// Implements the FetchTip transport command.
    /// </summary>
    [Serializable]
    public class FetchTipTCmd : TransportCommandBase
    {
        private Int32 _volume;
        private Int32 _humanReadableVolume;
        private Boolean _isTipVolumePredefined;
        /// <summary>
        /// Not copied by the base; the hiding property here is copied explicitly in Clone.
        /// </summary>
        private Boolean _needsOptimization; // For ALR's and 200 tips

        /// <summary>
        /// Instantiates a new <see cref="FetchTipTCmd"/> object which represents a transport command for fetching tips.
        /// </summary>
        /// <param name="fluidTransport"></param>
        public FetchTipTCmd(FluidTransport fluidTransport)
            : base(fluidTransport)
        {
        }

        /// <summary>
        /// Gets or sets the volume of the tip to fetch in μl.
        /// </summary>
        public Int32 Volume
        {
            get
            {
                return _volume;
            }
            set
            {
                _volume = value;
            }
        }

        public Int32 HumanReadableVolume
        {
            get
            {
                return _humanReadableVolume;
            }
            set
            {
                _humanReadableVolume = value;
            }
        }

        public Boolean IsTipVolumePredefined
        {
            get
            {
                return _isTipVolumePredefined;
            }
            set
            {
                _isTipVolumePredefined = value;
            }
        }

        /// <summary>
        /// Gets the transport command type identifier.
        /// </summary>
        public override string CommandType
        {
            get { return "Fetch Tip"; }
        }

        public override string CommandData
        {
            get
            {
                return Project.ProjectVolumeToMicroLiters(HumanReadableVolume) + "μl";
            }
        }

        /// <summary>
        /// Clones a transport command.
        /// </summary>
        /// <returns></returns>
        public override TransportCommandBase Clone()
        {
            // IsTipVolumePredefined is copied by Clone.
            return new FetchTipTCmd(FluidTransport) { Volume = Volume, HumanReadableVolume = HumanReadableVolume, IsTipVolumePredefined = IsTipVolumePredefined, NeedsOptimization = NeedsOptimization };
        }


        /// <summary>
        /// Required only for ALR's.
        /// </summary>
        public new Boolean NeedsOptimization
        {
            get { return _needsOptimization; }
            set { _needsOptimization = value; }
        }

        /// <summary>
        /// Returns the estimated execution time.
        /// </summary>
        /// <param name="isGlobalLlsEnabled"></param>
        /// <param name="runTimeInfo"></param>
        /// <returns></returns>
        public override Int32 GetExecutionTimeMs(
            Boolean isGlobalLlsEnabled,
            Draviza.Common.Utils.SerializableDictionary<string, Draviza.Common.Utils.SerializableDictionary<string, List<int>>> runTimeInfo)
        {
            //Init with default execution time
            string listKey = GetRunTimeEstimationKey(isGlobalLlsEnabled);
            // Uses the measured average for this key when present, otherwise 4000 ms.
            if (runTimeInfo.ContainsKey(listKey) && runTimeInfo[listKey].ContainsKey("avg"))
            {
                return runTimeInfo[listKey]["avg"][0];
            }
            return 4000;
        }

        public override string GetRunTimeEstimationKey(bool isGlobalLlsEnabled)
        {
            return base.GetRunTimeEstimationKey(isGlobalLlsEnabled) + "_NoLLS_NoMultidispensing";
        }

    }
}
