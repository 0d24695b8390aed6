/*
 * Holds one aspiration step of a fluid transport: the source content and well, the working and
 * displayed volumes, the viscosity, the mixing count and whether the step belongs to a
 * multidispensing operation. CommandData renders a text line from these values, Clone copies them
 * into a new command for the same transport, and RegisterAsNotExecuted records a skip event whose
 * code depends on the content type. GetExecutionTimeMs estimates the duration from recorded
 * run-time averages looked up under GetRunTimeEstimationKey. It uses fixed fallbacks when no
 * average is recorded and adds a share for each mixing.
 */
using Draviza.Common.Configuration;
using Draviza.Piro.Domain.ExecutedEvents;
using System.Collections.Generic;
using Draviza.Common.Utils;

namespace Draviza.Piro.Domain.TransportCommands
{
    public class AspirateFluidTCmd : TransportCommandBase
    {
        private Content _sourceContent;
        private int _workingVolume;
        private int _humanPresentedVolume;
        /// <summary>
        /// The value -1 marks that no displayed volume has been set yet; the first
        /// HumanPresentedVolume assignment replaces it.
        /// </summary>
        private int _initialHumanPresentedVolume = -1;
        private Viscosity _viscosity;
        private int _countMixingAtAspiration;
        private Well _sourceWell;
        private bool _isMultidispensing;
        private Tip _feasableTip;
        
        private bool _isAberrationMarginActive;

        public AspirateFluidTCmd(FluidTransport transport)
            : base(transport)
        {
        }

        /// <summary>
        /// Tip that has the additional capability to aspirate designated volume from assigned source content.
        /// Only from the context of project can the FeasableTip be set.
        /// </summary>
        public Tip FeasableTip
        {
            get { return _feasableTip; }
            set { _feasableTip = value; }
        }

        /// <summary>
        /// States whether an aberration margin is currently added in the current aspiration.
        /// </summary>
        public bool IsAberrationMarginActive
        {
            get
            {
                return _isAberrationMarginActive;
            }
            set
            {
                _isAberrationMarginActive = value;
            }
        }

        /// <summary>
        /// States whether the aspiration is part of a multidispensing operation.
        /// </summary>
        public bool IsMultidispensing
        {
            get
            {
                return _isMultidispensing;
            }
            set
            {
                _isMultidispensing = value;
            }
        }

        #region TransportCommandBase
        public override string CommandType
        {
            get
            {
                return "Aspirate Fluid";
            }
        }

        public override string CommandData
        {
            get
            {
                // Uses the displayed volume when it is positive and otherwise the first one ever
                // set. For example, with stored and working volume both 0 and an initial value of
                // 50, it prints 50 converted by Project.ProjectVolumeToMicroLiters; if nothing was
                // ever set, the initial value is still -1.
                string data = "Aspirate " + Project.ProjectVolumeToMicroLiters(
                              (HumanPresentedVolume <= 0 ? InitialHumanPresentedVolume : HumanPresentedVolume)) +
                          "ul of " + SourceContent.DisplayName +
                          " at position " + SourceWell.Position.FullDisplayCoordinate;

                if (IsAberrationMarginActive)
                {
                    data += "\nAberration margin is active.";
                }
                return data;
            }
        }
        #endregion

        public Content SourceContent
        {
            get
            {
                return this._sourceContent;
            }
            set
            {
                this._sourceContent = value;
                // The well is taken from the content on every set, so a null content throws here;
                // a later SourceWell assignment overrides the derived well.
                this._sourceWell = this._sourceContent.Well;
            }
        }

        public Well SourceWell
        {
            get
            {
                return _sourceWell;
            }
            set
            {
                _sourceWell = value;
            }
        }

        public int WorkingVolume
        {
            get
            {
                return _workingVolume;
            }
            set
            {
                _workingVolume = value;
            }
        }

        public int HumanPresentedVolume
        {
            get
            {
                // A stored 0 counts as unset while a working volume exists: with a stored 0 and
                // WorkingVolume 30, the getter returns 30.
                if (_humanPresentedVolume == 0 && WorkingVolume > 0)
                {
                    return WorkingVolume;
                }
                else
                {
                    return _humanPresentedVolume;
                }
            }
            set
            {
                _humanPresentedVolume = value;

                // Only the first assignment is remembered as the initial value; later sets,
                // including 0, leave it unchanged.
                if (InitialHumanPresentedVolume == -1)
                {
                    InitialHumanPresentedVolume = _humanPresentedVolume;
                }
            }
        }

        public Viscosity Viscosity
        {
            get
            {
                return _viscosity;
            }
            set
            {
                _viscosity = value;
            }
        }

        public int InitialHumanPresentedVolume
        {
            get { return _initialHumanPresentedVolume; }
            set { _initialHumanPresentedVolume = value; }
        }

        /// <summary>
        /// Gets or sets the number of mixing operations to be done before the aspiration.
        /// </summary>
        public virtual int CountMixingAtAspiration
        {
            get
            {
                return _countMixingAtAspiration;
            }
            set
            {
                _countMixingAtAspiration = value;
            }
        }

        public override TransportCommandBase Clone()
        {
            AspirateFluidTCmd clone = new AspirateFluidTCmd(FluidTransport);
            // SourceContent is assigned first because its setter also sets the well; the explicit
            // SourceWell assignment on the next line then restores this command's well.
            clone.SourceContent = SourceContent;
            clone.SourceWell = SourceWell;
            clone.Viscosity = Viscosity;
            // WorkingVolume is set before HumanPresentedVolume, and the latter copies the getter
            // result, so a stored 0 with a working volume of 30 becomes a stored 30 in the clone.
            clone.WorkingVolume = WorkingVolume;
            clone.HumanPresentedVolume = HumanPresentedVolume;
            clone.CountMixingAtAspiration = CountMixingAtAspiration;
            clone.IsMultidispensing = IsMultidispensing;
            clone.FeasableTip = FeasableTip;
            clone.IsAberrationMarginActive = IsAberrationMarginActive;
            // This is assigned last so that it overwrites the initial value the
            // HumanPresentedVolume setter recorded in the clone a few lines earlier.
            clone.InitialHumanPresentedVolume = InitialHumanPresentedVolume;
            return clone;
        }

        public override void RegisterAsNotExecuted(Project currentProject)
        {
            // This generic code covers every other content type; Mix is tested before Sample.
            RobotNotificationCode keycode = RobotNotificationCode.SkippingTransportCommand_ProjectAborted;

            if (SourceContent is Mix)
            {
                keycode = RobotNotificationCode.SkippingMixAspiration_ProjectAborted;
            }
            else if (SourceContent is Sample)
            {
                keycode = RobotNotificationCode.SkippingSampleAspiration_ProjectAborted;
            }

            // The event carries the chosen code and the source well and is registered with the
            // project passed in.
            RobotNotificationSkipAspirationEvent notEvent = new RobotNotificationSkipAspirationEvent(
                keycode, SourceWell);
            currentProject.RegisterExecutionEvent(notEvent);
        }

        /// <summary>
        /// Gets the estimated execution time of this instance of <see cref="AspirateFluidTCmd"/>.
        /// </summary>
        /// <param name="isGlobalLlsEnabled">If set to <c>true</c> gets the execution time of this 
        /// instance using liquid level sensing, otherwise without liquid level sensing.</param>
        /// <param name="runTimeInfo">The information on the estimated execution time of the project.</param>
        /// <returns>The estimated runtime of this instance.</returns>
        public override int GetExecutionTimeMs(bool isGlobalLlsEnabled,
            SerializableDictionary<string, SerializableDictionary<string, List<int>>> runTimeInfo)
        {
            bool checkLlsSettingsToo = true;

            string runTimeKey = GetRunTimeEstimationKey(isGlobalLlsEnabled);

            int result = 0;

            // A recorded average for this command's key takes precedence, and only the first entry
            // of its list is used.
            if (runTimeInfo.ContainsKey(runTimeKey) && runTimeInfo[runTimeKey].ContainsKey("avg"))
            {
                result = runTimeInfo[runTimeKey]["avg"][0];
            }
            else
            {
                // Without such an average, fixed fallbacks apply. No level sensing gives 2900, or
                // 4600 when multidispensing; level sensing with the global LLS flag on gives 5000,
                // or 7000 when multidispensing.
                bool shouldDoLLSAndGlobalLLSisOn = isGlobalLlsEnabled && SourceWell.ShouldDoLevelsensing;

                if (!shouldDoLLSAndGlobalLLSisOn)
                {
                    if (IsMultidispensing)
                    {
                        result = 4600;
                    }
                    else
                    {
                        result = 2900;
                    }
                }
                else if (shouldDoLLSAndGlobalLLSisOn == checkLlsSettingsToo)
                {
                    if (IsMultidispensing)
                    {
                        result = 7000;
                    }
                    else
                    {
                        result = 5000;
                    }
                }
                else
                {
                    return 0;
                }
            }

            // This takes care of the extra mixing operations a transport command may have
            string mixRunTimeKey = "MixingRunTimeInformationTCmd_NoLLS_NoMultidispensing";
            // Each mixing adds the recorded average under this key, or 1500 if none is recorded.
            // For example, a multidispensing aspiration without level sensing, with no averages
            // and two mixings, gives 4600 + 2 × 1500 = 7600.
            if (runTimeInfo.ContainsKey(mixRunTimeKey) && runTimeInfo[mixRunTimeKey].ContainsKey("avg"))
            {
                return CountMixingAtAspiration * runTimeInfo[mixRunTimeKey]["avg"][0] + result;
            }

            return result + CountMixingAtAspiration * 1500;
        }

        /// <summary>
        /// Extends the base key with two parts, so a multidispensing command with level sensing
        /// active yields the base key plus "_LLS_Multidispensing". LLS requires both the global
        /// flag and the source well's own setting.
        /// </summary>
        public override string GetRunTimeEstimationKey(bool isGlobalLlsEnabled)
        {
            string key = base.GetRunTimeEstimationKey(isGlobalLlsEnabled);
            string lls = "NoLLS";
            string multidisp = "NoMultidispensing";
            if (isGlobalLlsEnabled && SourceWell.ShouldDoLevelsensing)
            {
                lls = "LLS";
            }
            if (IsMultidispensing)
            {
                multidisp = "Multidispensing";
            }

            return key + "_" + lls + "_" + multidisp;
        }
    }
}
