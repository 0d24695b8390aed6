using System;
using Draviza.Piro.AppController.StatusEvents;

namespace Draviza.Piro.AppController
{
    /// <summary>
    /// Payload of the controller's NotifyStatusEvent: which status message, and the object that
    /// carries its data (null when the message has none). A listener may write its answer back
    /// into that object.
    /// </summary>
    public class NotifyStatusEventArgs : EventArgs
    {
        private readonly StatusNotification _statusNotification;
        private readonly StatusNotificationObjectBase _statusNotificationArguments;

        public NotifyStatusEventArgs(StatusNotification statusNotification, StatusNotificationObjectBase statusNotificationArguments)
        {
            _statusNotification = statusNotification;
            _statusNotificationArguments = statusNotificationArguments;
        }

        public StatusNotification StatusNotification
        {
            get { return _statusNotification; }
        }

        public StatusNotificationObjectBase StatusNotificationArguments
        {
            get { return _statusNotificationArguments; }
        }
    }
}
