namespace Draviza.Piro.AppController
{
    /// <summary>
    /// State of the robot as the application controller keeps it. Unplanned is the state before
    /// any run; the user interface is enabled only in the states that
    /// IApplicationController.IsEnabledForCurrentRobotState lets through.
    /// </summary>
    public enum RobotState
    {
        Unplanned,
        NotStarted,
        Inactive,
        Ready,
        Idle,
        Idling,
        Closed,
        ProjectExecute,
        RobotRun,
        Running,
        Processing,
        PipettingInProgress,
        RunningUV,
        Pause,
        Pausing,
        Paused,
        ProjectPause,
        RobotPausedWaiting,
        Stopping,
        RobotError,
        UserError,
        HwSet,
        SetupModeHw,
        SetupModeSw
    }
}
