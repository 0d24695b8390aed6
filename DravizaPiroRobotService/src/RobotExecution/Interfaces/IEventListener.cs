/*
 * Receives event commands, notification events with or without data, synchronous event commands
 * and disposal notices.
 */
namespace Draviza.Piro.RobotService.RobotExecution.Interfaces
{
    public interface IEventListener
    {
        void NotifyEvent(EventCommand eventCommand);

        void NotifyEvent(NotificationEvent notificationEvent, object data);

        void NotifyEvent(NotificationEvent notificationEvent);

        void NotifySyncEvent(EventCommand eventCommand);

        void NotifyDispose();

        void IsDispenseAllAndMoveToHomePosition();
    }
}
