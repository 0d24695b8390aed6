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
        Idling,
        Closed,
        Running,
        Processing,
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
        SetupModeSw,
        // Other names of the states above, each equal to the state it stands for.
        NotStarted = Unplanned,
        Inactive = Unplanned,
        Ready = Unplanned,
        Idle = Unplanned,
        RobotRun = Running,
        ProjectExecute = Running,
        PipettingInProgress = Running
    }
}
