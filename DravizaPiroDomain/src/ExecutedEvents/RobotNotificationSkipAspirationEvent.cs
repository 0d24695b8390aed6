namespace Draviza.Piro.Domain.ExecutedEvents
{
    /// <summary>
    /// Notification of a skipped pipetting operation because of an empty tip.
    /// </summary>
    public class RobotNotificationSkipAspirationEvent : RobotNotificationEvent
    {
        /// <summary>
        /// The well that supplied the skipped aspiration; the value is stored as passed, even if
        /// null.
        /// </summary>
        public RobotNotificationSkipAspirationEvent(RobotNotificationCode notificationCode, Well sourceWell)
            : base(notificationCode)
        {
            SourceWell = sourceWell;
        }

        public Well SourceWell { get; set; }
    }
}
