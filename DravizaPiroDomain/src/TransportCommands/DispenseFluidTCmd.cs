using System;
using System.Collections.Generic;
using Draviza.Common.Utils;
using Draviza.Piro.Domain.ExecutedEvents;

namespace Draviza.Piro.Domain.TransportCommands
{
    /// <summary>
    /// Dispenses a volume of the aspirated source content into a target well.
    /// </summary>
    [Serializable]
    public class DispenseFluidTCmd : TransportCommandBase
    {
        #region Backing Fields
        private Content _sourceContent;
        private Content _targetContent;
        private Well _sourceWell;
        private Well _targetWell;
        private int _volume;
        private Viscosity _viscosity;
        private int _countMixingAtDispension;
        private int _mixingVolume;
        #endregion

        #region Constructors

        public DispenseFluidTCmd(FluidTransport transport) : base(transport) { }

        #endregion

        #region Gui Property Region

        public override string CommandType
        {
            get { return "Dispense Fluid"; }
        }

        public override string CommandData
        {
            get
            {
                return "Dispense " + Project.ProjectVolumeToMicroLiters(Volume) + "ul of " + SourceContent.DisplayName +
                       " into " + TargetContent.DisplayName + " at position " + TargetWell.Position.FullDisplayCoordinate;
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the content that was aspirated; setting a content also sets the source well
        /// to the content's well.
        /// </summary>
        public Content SourceContent
        {
            get
            {
                return _sourceContent;
            }
            set
            {
                _sourceContent = value;
                if (_sourceContent != null)
                {
                    _sourceWell = _sourceContent.Well;
                }
            }
        }

        /// <summary>
        /// Gets or sets the content to dispense into; setting a content also sets the target well to
        /// the content's well.
        /// </summary>
        public virtual Content TargetContent
        {
            get
            {
                return _targetContent;
            }
            set
            {
                _targetContent = value;
                if (_targetContent != null)
                {
                    _targetWell = _targetContent.Well;
                }
            }
        }

        public Well SourceWell
        {
            get { return _sourceWell; }
            set { _sourceWell = value; }
        }

        public Well TargetWell
        {
            get { return _targetWell; }
            set { _targetWell = value; }
        }

        /// <summary>
        /// Gets or sets the volume to dispense, in project volume units (nl).
        /// </summary>
        public int Volume
        {
            get { return _volume; }
            set { _volume = value; }
        }

        public Viscosity Viscosity
        {
            get { return _viscosity; }
            set { _viscosity = value; }
        }

        /// <summary>
        /// Gets or sets the number of mixing operations to be done after the dispension.
        /// </summary>
        public int CountMixingAtDispension
        {
            get { return _countMixingAtDispension; }
            set { _countMixingAtDispension = value; }
        }

        public int MixingVolume
        {
            get { return _mixingVolume; }
            set { _mixingVolume = value; }
        }

        #endregion Public Properties

        /// <summary>
        /// Gets the volume the pump really dispenses: the volume rounded to whole pump steps.
        /// </summary>
        /// <param name="pumpResolution">The pump's volume per motor step, in nl.</param>
        public int GetRealDispenseVolumeBasedOnSteps(int pumpResolution)
        {
            int steps = (int)Math.Round((double)Volume / pumpResolution, MidpointRounding.AwayFromZero);
            return steps * pumpResolution;
        }

        #region Clone Function Region
        public override TransportCommandBase Clone()
        {
            // The wells are set after the contents, so the copied wells win.
            return new DispenseFluidTCmd(FluidTransport)
            {
                SourceContent = SourceContent,
                TargetContent = TargetContent,
                SourceWell = SourceWell,
                TargetWell = TargetWell,
                Volume = Volume,
                Viscosity = Viscosity,
                CountMixingAtDispension = CountMixingAtDispension,
                MixingVolume = MixingVolume
            };
        }
        #endregion

        #region Overriden Functions

        /// <summary>
        /// A dispension that is not executed is recorded with its wells, so that the reports know
        /// the target did not get the source's fluid.
        /// </summary>
        public override void RegisterAsNotExecuted(Project currentProject)
        {
            RobotNotificationSkipDispensionEvent notEvent = new RobotNotificationSkipDispensionEvent(
                RobotNotificationCode.SkippingTransportCommand_ProjectAborted, SourceWell, TargetWell);
            currentProject.RegisterExecutionEvent(notEvent);
        }

        /// <summary>
        /// Uses the measured average for this command's key when present, otherwise 4000 ms; each
        /// mixing after the dispension adds the measured mixing average, or 1500 ms.
        /// </summary>
        public override int GetExecutionTimeMs(bool isGlobalLlsEnabled, SerializableDictionary<string, SerializableDictionary<string, List<int>>> runTimeInfo)
        {
            string runTimeKey = GetRunTimeEstimationKey(isGlobalLlsEnabled);
            int result = 4000;
            if (runTimeInfo.ContainsKey(runTimeKey) && runTimeInfo[runTimeKey].ContainsKey("avg"))
            {
                result = runTimeInfo[runTimeKey]["avg"][0];
            }

            string mixRunTimeKey = "MixingRunTimeInformationTCmd_NoLLS_NoMultidispensing";
            if (runTimeInfo.ContainsKey(mixRunTimeKey) && runTimeInfo[mixRunTimeKey].ContainsKey("avg"))
            {
                return CountMixingAtDispension * runTimeInfo[mixRunTimeKey]["avg"][0] + result;
            }
            return result + CountMixingAtDispension * 1500;
        }

        #endregion Overriden Functions
    }
}
