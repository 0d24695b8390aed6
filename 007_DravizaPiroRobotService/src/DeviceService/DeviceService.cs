namespace Draviza.Piro.RobotService.DeviceService
{
    /// <summary>
    /// Events that drive the device service state machine through request, response, timeout and
    /// error phases.
    /// </summary>
    public enum DeviceServiceStateEvent
    {
        NotifySetJobState,
        NotifySetParameter,
        NotifySetParameterSent,
        NotifyGetParameter,
        NotifyGetParameterResponseReceived,
        NotifyTimeout,
        NotifySetParameterResponseReceived,
        NotifySetJobStateResponseReceived,
        NotifyJobDone,
        NotifyError,
        NotifyErrorHandled,
        NotifyMessageFromDeviceReceived,
        NotifyProcessDeviceOriginatedRequest,
        NotifyDeviceOriginatedRequestProcessed,
        NotifyWaitForJobFinishedResponse,
    }

    /// <summary>
    /// Job identifiers are sent to the device as numeric codes, so each value must stay fixed;
    /// members are not in numeric order, so append new jobs by explicit value.
    /// </summary>
    public enum Job
    {
        MoveToPosition = 133,
        Calibrate = 134,

        FetchTip = 128,
        LevelSensing = 129,
        AspirateFluid = 130,
        DispenseFluid = 131,
        DisposeTip = 132,
        MoveToReference = 136,
        CleanTip = 139,
        AspirateFluidNoPumpReset = 144,
        Mix = 138,
        DispenseAll = 137,
        PumpReset = 140,
        TipAdjustmentLevelSensing = 141,

        UpdatePumpMemory = 66,

        PumpReference = 142,

        MoveRelative = 143,

        MoveToArrestor = 33,

        SaveCalibrationPosition = 67,

        SaveAllMainboardParameters = 65,
        GetAllMainboardParameters = 81,
    }
}
