using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Draviza.Common.Utils;

namespace Draviza.Piro.Domain.TransportCommands
{
    [Serializable]
    public class DispenseAllFluidTCmd : DispenseFluidTCmd
    {
        #region Backing Fields
        private Content _loadedContent;
        private Well _targetWell;
        #endregion
        #region Constructors

        public DispenseAllFluidTCmd(FluidTransport transport) : base(transport) { }

        #endregion

        #region Gui Property Region

        public override string CommandType
        {
            get { return "Dispense All Fluid Left"; }
        }
        public override string CommandData
        {
            get { return "Dispense all fluid into " + TargetContent.DisplayName + " position: " + TargetWell.Position.FullDisplayCoordinate; }
        }
        #endregion

        #region Public Properties

        //Required by Clone()
        public Content LoadedContent
        {
            get
            {
                return _loadedContent;
            }
            set
            {
                _loadedContent = value;
            }
        }

        //Required by Clone()
        public Well TargetWell
        {
            get
            {
                return _targetWell;
            }
            set
            {
                _targetWell = value;
            }
        }

        //Target content has to be settable so it's assigned on th eflow, but we still want to store the real target well.
        public override Content TargetContent
        {
            //get - inherited from DispenseFluidTCmd
            set
            {
                base.TargetContent = value;
                // A null content leaves TargetWell as it is; any assigned content overwrites
                // TargetWell with its own well.
                if (value != null)
                {
                    _targetWell = value.Well;
                }
            }

        }

        #endregion Public Properties

        #region Clone Function Region
        public override TransportCommandBase Clone()
        {
            // TargetWell is set after TargetContent, so the copied well wins over the one taken
            // from the copied content's Well.
            return new DispenseAllFluidTCmd(this.FluidTransport)
            {
                LoadedContent = this.LoadedContent,
                SourceContent = this.SourceContent,
                TargetContent = this.TargetContent,
                TargetWell = this.TargetWell,
                Viscosity = this.Viscosity
            };
        }
        #endregion

        #region Overriden Functions

        public override int GetExecutionTimeMs(bool isGlobalLlsEnabled, SerializableDictionary<string, SerializableDictionary<string, List<int>>> runTimeInfo)
        {
            // Always true, so the branch below reduces to: sensing gives 4300 ms, no sensing gives
            // 4000 ms.
            bool isMultiDispenseEnabled = true;
            string runTimeEstimationKey = this.GetRunTimeEstimationKey(isGlobalLlsEnabled);
            int retVal = 0;
            // The measured average is used only when the key for the current sensing state has an
            // "avg" entry; its first element is taken and must exist.
            if (runTimeInfo.ContainsKey(runTimeEstimationKey) && runTimeInfo[runTimeEstimationKey].ContainsKey("avg"))
            {
                retVal = runTimeInfo[runTimeEstimationKey]["avg"][0];
            }
            else
            {
                //get the default runTime, which is the BD dispense plus the default LLS time.
                bool shouldUseLlsTime = isGlobalLlsEnabled && this.SourceWell.ShouldDoLevelsensing;
                if (!shouldUseLlsTime)
                {
                    // Default without level sensing.
                    retVal = 4000;
                }
                else if(shouldUseLlsTime == isMultiDispenseEnabled)
                {
                    // Default with level sensing, 300 ms more than the plain dispense.
                    retVal = 4300;
                }
            }
            return retVal;
        }

        /// <summary>
        /// GetRunTimeEstimationKey
        /// 
        /// For subclasses of DispenseFluidTCmd, it is necessary to add the LLS affect to affect the key whether or not this 
        /// task performs LLS. Before checking in changes, check to do that this does not break the run queue estimated time use.
        /// </summary>
        /// <param name="isGlobalLlsEnabled"></param>
        public override string GetRunTimeEstimationKey(bool isGlobalLlsEnabled)
        {
            string runTimeEstimationKey = base.GetRunTimeEstimationKey(isGlobalLlsEnabled);
            // Sensing applies only when enabled globally and the source well requests it; e.g.
            // global on but well off gives "_NoLLS_NoMultidispensing".
            if (isGlobalLlsEnabled && this.SourceWell.ShouldDoLevelsensing)
            {
                return runTimeEstimationKey + "_LLS_NoMultidispensing";
            }
            else
            {
                return runTimeEstimationKey + "_NoLLS_NoMultidispensing";
            }
        }
        #endregion Overriden Functions
    }
}
