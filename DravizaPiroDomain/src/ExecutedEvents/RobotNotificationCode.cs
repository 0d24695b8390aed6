namespace Draviza.Piro.Domain.ExecutedEvents
{
    /// <summary>
    /// Codes of the notifications registered during a robot run. The names are saved in the
    /// project file and are the keys of the report texts, so they must not be renamed.
    /// </summary>
    public enum RobotNotificationCode
    {
        // Notifications reported by the robot while a run is executed
        InformationId_SimulationStart,
        InformationId_Wait,
        InformationId_NotEnoughFluid,
        InformationId_SkipAspiration,
        InformationId_SkipDispension,
        InformationId_SkipMixTransport,

        // Reasons for a run that stopped or ended unexpectedly
        RuntimeId_UserAbort,
        RuntimeId_UserError,
        RuntimeId_NoSpaceForPlateToBeRemoved,
        RuntimeId_BarcodeMisread,
        RuntimeId_ErrorParsingDeckLayout,
        RuntimeId_ErrorParsingInformationText,

        // Transport commands that were not executed because the project was aborted
        SkippingTransportCommand_ProjectAborted,
        SkippingMixAspiration_ProjectAborted,
        SkippingSampleAspiration_ProjectAborted,

        // Notifications of the execution workflows
        SKIPPING_ASPIRATION,
        ADDITIONAL_VOLUME_REDUCED,
        NO_ENOUGH_FLUID_FOR_TRANSPORT_PAUSING,
        NO_ENOUGH_FLUID_FOR_TRANSPORT_ABORTING,
        SkippedMissingSampleDispension,
        SkippedZeroVolumeSampleDispension,
        AnzahlMischenAusfuehren,
        WaitToEnd,
        UserConfirmed
    }
}
