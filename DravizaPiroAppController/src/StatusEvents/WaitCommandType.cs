namespace Draviza.Piro.AppController.StatusEvents
{
    /// <summary>
    /// Kind of wait a special wait transport puts the run into.
    /// </summary>
    public enum WaitCommandType
    {
        Pausing
    }
}
