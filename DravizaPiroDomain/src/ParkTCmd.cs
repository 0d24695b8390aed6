/*
 * Describes a park step for a fluid transport, with the fixed label "Park" and no command data.
 * Cloning builds a new command on the same transport reference. The execution time comes from
 * recorded runtimes when they exist, and is 2200 ms otherwise.
 */
using System.Collections.Generic;
using Draviza.Common.Utils;

namespace Draviza.Piro.Domain
{
    public class ParkTCmd : TransportCommandBase
    {
        #region Constructors
        public ParkTCmd(FluidTransport fluidTransport) : base(fluidTransport) { }
        #endregion

        #region Gui Property Region

        public override string CommandType
        {
            get
            {
                return "Park";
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
            return new ParkTCmd(FluidTransport);
        }
        #endregion

        #region Overriden Funcitons

        public override int GetExecutionTimeMs(bool isGlobalLlsEnabled, SerializableDictionary<string, SerializableDictionary<string, List<int>>> runTimeInfo)
        {
            string runTimeEstimationKey = this.GetRunTimeEstimationKey(isGlobalLlsEnabled);
            if (runTimeInfo.ContainsKey(runTimeEstimationKey) &&
                        runTimeInfo[runTimeEstimationKey].ContainsKey("avg"))
            {
                // Takes the first entry of the "avg" list stored under this command's key, which
                // is built by GetRunTimeEstimationKey below.
                return runTimeInfo[runTimeEstimationKey]["avg"][0];
            }
            else
            {
                // This default is used when the key or its "avg" entry is missing.
                return 2200;
            }
        }

        public override string GetRunTimeEstimationKey(bool isGlobalLlsEnabled)
        {
            // The suffix is always the no-LLS, no-multidispensing variant, so the key changes with
            // the flag only through the base key. For example, a base key "K" gives
            // "K_NoLLS_NoMultidispensing".
            return base.GetRunTimeEstimationKey(isGlobalLlsEnabled) + "_NoLLS_NoMultidispensing";
        }

        #endregion Overriden Functions
    }
}
