/*
 * Declares the robot connection states and the numeric error codes the device reports;
 * DeviceService casts a response's ErrorCode to DeviceErrorCode before building an exception.
 */
namespace Draviza.Piro.RobotService.RobotAPI
{
    public enum RobotConnectionState
    {
        Connected,
        Disconnected
    }

    /// <summary>
    /// A code the device sends that has no member here still casts, giving an unnamed enum value.
    /// </summary>
    public enum DeviceErrorCode
    {
        NoError = 0,

        Disconnected = 10,

        ParamNotFound = 5102,

        // Device specific error codes
        LevelsensingNoFluidDetected = 10301,
        PumpCapacityTooLow = 10201,
        PumpLimitSwitchNotFound = 10102,
        PumpLimitSwitchAlwaysActive = 10101,
        PumpCannotReachAmbientPressure = 10302,
        PumpStandardPressureOutOfRange = 10303,
        PumpShaftEndPositionReachedBeforeLlsFinished = 10304,

        NoTipFoundAtPosition = 11100,
        TipAlreadyAttached = 11101,
        TipLost = 11102,
        NoTipAttached = 11103,
        TipBlocked = 11104,
        UnknownTipType = 11105,

        XAxisPositionNotReached = 12100,
        YAxisPositionNotReached = 13100,
        ZAxisPositionNotReached = 14100,
    }
}
