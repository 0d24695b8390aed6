using System;

namespace Draviza.Piro.Domain.ExecutedEvents
{
    /// <summary>
    /// Notifications that are send by already finished robot commands. This way, it is for example possible to react to certain error codes
    /// or keep track of volume levels on tips
    /// </summary>
    [Serializable]
    public class RobotNotificationEvent : RobotExecutionBase
    {
        /// <summary>
        /// Get the notification code of the notification
        /// </summary>
        public RobotNotificationCode RobotNotificationCode
        {
            // Fixed by the constructor; it is never changed after creation.
            get; private set;
        }

        /// <summary>
        /// Gets or sets an optional data string along the notification event. This might be useful in logging
        /// </summary>
        public string OptionalDataString
        {
            get;
            set;
        }

        /// <summary>
        /// Free-form extra data next to OptionalDataString; nothing in this class reads it.
        /// </summary>
        public string AdditionalData
        {
            get;
            set;
        }

        /// <summary>
        /// The execution time is stamped with the local time by the base constructor when this
        /// object is created.
        /// </summary>
        public RobotNotificationEvent(RobotNotificationCode notificationCode)
        {
            RobotNotificationCode = notificationCode;
        }
    }
}
