namespace Draviza.Piro.Domain.RobotControlCommands
{
    /// <summary>
    /// Whether an aspiration uses liquid level sensing (LLS) or not.
    /// </summary>
    public enum AspirationType
    {
        NoLLS,
        LLS
    }
}
