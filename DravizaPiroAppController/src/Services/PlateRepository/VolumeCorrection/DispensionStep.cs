namespace Draviza.Piro.AppController.Services.PlateRepository.VolumeCorrection
{
    /// <summary>
    /// Which dispension of one tip filling a pump volume calibration applies to: a single
    /// dispension, or the first or a following dispension of a multidispensing.
    /// </summary>
    public enum DispensionStep
    {
        SingleDispension,
        FirstMultidispension,
        FollowingMultidispension
    }
}
