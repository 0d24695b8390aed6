using System.Linq;

namespace Draviza.Piro.Domain.ExecutedEvents
{
    /// <summary>
    /// Notification event which occurs when robot skips dispensing.
    /// </summary>
    public class RobotNotificationSkipDispensionEvent : RobotNotificationEvent
    {
        /// <summary>
        /// Creates a new instance of the event with the given code.
        /// </summary>
        /// <param name="notificationCode">The notification code which describes what this event stands for.</param>
        /// <param name="sourceWell">The well where to aspirate.</param>
        /// <param name="targetWell">The well where to dispense.</param>

        public RobotNotificationSkipDispensionEvent(RobotNotificationCode notificationCode, Well sourceWell, Well targetWell)
            : base(notificationCode)
        {
            // Either well may be null; no check is made here.
            SourceWell = sourceWell;
            TargetWell = targetWell;
        }


        /// <summary>
        /// Gets or sets the source well where the robot aspirated from.
        /// </summary>
        public Well SourceWell { get; set; }

        /// <summary>
        /// Gets or sets the target well where the robot dispensed to.
        /// </summary>
        public Well TargetWell { get; set; }
    }
}
