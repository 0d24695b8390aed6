namespace Draviza.Piro.RobotService.RobotAPI.Interface
{
    /// <summary>
    /// The device type stored on the mainboard; the program only runs the types it was built for.
    /// </summary>
    public enum OemBranding : byte
    {
        Piro = 0,
        ES = 1,
    }
}
