using System;

namespace Draviza.Piro.Domain.Validation
{
    /// <summary>
    /// A validation result for a model object: the token, its severity and the field it concerns.
    /// </summary>
    [Serializable]
    public class ValidationMessage
    {
        private readonly Notification _notificationToken;
        private readonly NotificationType _notificationType;
        private readonly ModelBase _modelObject;
        private readonly string _field;
        private bool _isSticky;

        /// <summary>
        /// Initializes a new instance of the <see cref="ValidationMessage"/> class.
        /// </summary>
        /// <param name="notificationToken">The token of the message.</param>
        /// <param name="notificationType">The severity.</param>
        /// <param name="modelObject">The model object the message is about (may be null).</param>
        /// <param name="field">The property the message is about; empty for the whole object.</param>
        public ValidationMessage(Notification notificationToken, NotificationType notificationType, ModelBase modelObject, string field = "")
        {
            _notificationToken = notificationToken;
            _notificationType = notificationType;
            _modelObject = modelObject;
            _field = field;
        }

        public Notification NotificationToken
        {
            get { return _notificationToken; }
        }

        public NotificationType NotificationType
        {
            get { return _notificationType; }
        }

        public ModelBase ModelObject
        {
            get { return _modelObject; }
        }

        public string Field
        {
            get { return _field; }
        }

        /// <summary>
        /// Gets or sets whether the message stays when the model's messages are unregistered with
        /// leaveSticky set.
        /// </summary>
        public bool IsSticky
        {
            get { return _isSticky; }
            set { _isSticky = value; }
        }

        public override string ToString()
        {
            return _notificationType + ": " + _notificationToken + (string.IsNullOrEmpty(_field) ? string.Empty : " (" + _field + ")");
        }
    }
}
