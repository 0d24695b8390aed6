/*
 * Groups the parameters for switching to a source well: the well itself, an extra aspiration
 * volume, a volume to dispense after aspirating, and a flag for using the configured trigger
 * level.
 */
using Draviza.Piro.Domain;

namespace Draviza.Piro.RobotService.RobotExecution.SequentialWorkflows.Params
{
    public class SwitchWellData
    {
        #region Properties

        public Well SourceWell { get; set; }
        public int AdditionalAspirationVolume { get; set; }
        public int DispensingVolumeAfterAspiration { get; set; }
        public bool ShouldUseConfiguredTriggerLevel { get; set; }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// If shouldUseTriggerLevel is left out, the trigger-level flag is false.
        /// </summary>
        public SwitchWellData(Well sourceWell, int additionalAspirationVolume, int dispensingVolumeAfterAspiration, bool shouldUseTriggerLevel = false)
        {
            SourceWell = sourceWell;
            AdditionalAspirationVolume = additionalAspirationVolume;
            DispensingVolumeAfterAspiration = dispensingVolumeAfterAspiration;
            ShouldUseConfiguredTriggerLevel = shouldUseTriggerLevel;
        }

        /// <summary>
        /// Leaves SourceWell null, both volumes 0 and the flag false until the properties are set.
        /// </summary>
        public SwitchWellData()
        {
            
        }

        #endregion Constructor
    }
}
