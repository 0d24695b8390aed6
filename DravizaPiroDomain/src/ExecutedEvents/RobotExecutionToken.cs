namespace Draviza.Piro.Domain.ExecutedEvents
{
    /// <summary>
    /// Identifies the error of a <see cref="RobotExecutionError"/>. The names are saved in the
    /// project file and are the keys of the report texts; a saved name that is not known any more
    /// is read back as <see cref="Unknown"/>.
    /// </summary>
    public enum RobotExecutionToken
    {
        Unknown = 0,

        // The run as a whole
        Failure_ExecutionAbortedByOperator,
        Failure_AbortDueToErrorWhileAProcessWasRunning,
        DeviceConnectionLostError,
        Timeout,
        ParamNotFound,

        // Pump
        PumpCapacityTooLow,
        PumpLimitSwitchAlwaysActive,
        PumpLimitSwitchNotFound,
        PumpCannotReachAmbientPressure,

        // Tip
        NoTipAttached,
        TipHasAlreadyBeenAttached,
        TipLost,
        UnknownTipType,

        // Axes
        XAxisPositionNotReached,
        YAxisPositionNotReached,
        ZAxisPositionNotReached,

        // Fluid
        NOT_ENOUGH_FLUID_FOR_TRANSPORT
    }
}
