using System;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.Services.AdvancedEventMessagesToCsvService
{
    /// <summary>
    /// One line of the advanced event log: when it happened, what happened, and optionally the
    /// transport command and a text that go with it.
    /// </summary>
    public class AdvancedEventCsvMessage
    {
        public AdvancedEventCsvMessage(AdvancedEventCsvNotification notification, TransportCommandBase transportCommand = null, string additionalData = null)
        {
            Time = DateTime.Now;
            Notification = notification;
            TransportCommand = transportCommand;
            AdditionalData = additionalData;
        }

        public DateTime Time { get; private set; }

        public AdvancedEventCsvNotification Notification { get; private set; }

        public TransportCommandBase TransportCommand { get; private set; }

        public string AdditionalData { get; private set; }
    }
}
