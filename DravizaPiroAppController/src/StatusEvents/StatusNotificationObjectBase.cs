namespace Draviza.Piro.AppController.StatusEvents
{
    /// <summary>
    /// Base of the data objects sent with a status message. Used as it is for messages that carry
    /// no data; its other part (ReasonAbbr, NotifierId) is in
    /// NotEnoughFluidShowWarningStatusNotificationArgs.cs.
    /// </summary>
    public partial class StatusNotificationObjectBase
    {
    }
}
