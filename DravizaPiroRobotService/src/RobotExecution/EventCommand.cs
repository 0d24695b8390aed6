/*
 * Pairs a notification event with an optional payload so that both can be handed between workflow
 * processors as one value.
 */
namespace Draviza.Piro.RobotService.RobotExecution
{
  public class EventCommand
  {
    #region Variables
    private NotificationEvent _notificationEvent;
    private object _data;
    #endregion Variables

    #region Constructors
    public EventCommand(NotificationEvent notificationEvent, object data)
    {
      NotificationEvent = notificationEvent;
      Data = data;
    }

    /// <summary>
    /// Use this constructor when the event needs no payload; Data is explicitly left null, so
    /// handlers reading Data must expect null.
    /// </summary>
    public EventCommand(NotificationEvent notificationEvent)
    {
      NotificationEvent = notificationEvent;
      Data = null;
    }
    #endregion Constructors

    #region Properties

    /// <summary>
    /// Additional data attached to a notification event.
    /// </summary>
    public object Data
    {
      get { return _data; }
      set { _data = value; }
    }

    public NotificationEvent NotificationEvent
    {
      get { return _notificationEvent; }
      set { _notificationEvent = value; }
    }
    #endregion Properties
  }
}
