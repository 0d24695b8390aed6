namespace Draviza.Piro.RobotService.RobotExecution.SequentialWorkflows.Params
{
    /// <summary>
    /// What an aspiration takes in addition to the volume of its dispensions, and what of that it
    /// gives back at once after aspirating (both in nl).
    /// </summary>
    public class AspirationWorkflowData
    {
        public AspirationWorkflowData(int additionalAspirationVolume, int dispensingVolumeAfterAspiration)
        {
            AdditionalAspirationVolume = additionalAspirationVolume;
            DispensingVolumeAfterAspiration = dispensingVolumeAfterAspiration;
        }

        public int AdditionalAspirationVolume { get; private set; }

        public int DispensingVolumeAfterAspiration { get; private set; }
    }
}
