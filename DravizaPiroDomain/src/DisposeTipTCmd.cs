using System;
using System.Collections.Generic;
using Draviza.Common.Utils;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// Implements the DisposeTip transport command: the loaded tip is dropped into the waste box.
    /// </summary>
    [Serializable]
    public class DisposeTipTCmd : TransportCommandBase
    {
        #region Constructors
        public DisposeTipTCmd(FluidTransport fluidTransport) : base(fluidTransport) { }
        #endregion

        #region Gui Property Region

        public override string CommandType
        {
            get
            {
                return "Dispose Tip";
            }
        }

        public override string CommandData
        {
            get
            {
                return "";
            }
        }
        #endregion

        #region Clone Function Region
        public override TransportCommandBase Clone()
        {
            return new DisposeTipTCmd(FluidTransport);
        }
        #endregion

        #region Overriden Functions

        /// <summary>
        /// Uses the first entry of the measured "avg" list when present, otherwise a fixed 3000 ms
        /// default.
        /// </summary>
        public override int GetExecutionTimeMs(bool isGlobalLlsEnabled, SerializableDictionary<string, SerializableDictionary<string, List<int>>> runTimeInfo)
        {
            string runTimeEstimationKey = this.GetRunTimeEstimationKey(isGlobalLlsEnabled);
            if (runTimeInfo.ContainsKey(runTimeEstimationKey) &&
                        runTimeInfo[runTimeEstimationKey].ContainsKey("avg"))
            {
                return runTimeInfo[runTimeEstimationKey]["avg"][0];
            }
            return 3000;
        }

        public override string GetRunTimeEstimationKey(bool isGlobalLlsEnabled)
        {
            // Disposing never does level sensing or multidispensing.
            return base.GetRunTimeEstimationKey(isGlobalLlsEnabled) + "_NoLLS_NoMultidispensing";
        }

        #endregion Overriden Functions
    }
}
