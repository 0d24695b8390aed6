/*
 * Kinds of events an AdvancedEventCsvMessage records in the advanced event log.
 */
namespace Draviza.Piro.AppController.Services.AdvancedEventMessagesToCsvService
{
    public enum AdvancedEventCsvNotification
    {
        WaitForUserConfirmation,
        WaitForSpecificDelay,
        RobotIdleAgainAfterUserPause
    }
}
