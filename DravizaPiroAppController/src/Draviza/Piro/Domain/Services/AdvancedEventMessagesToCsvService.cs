using System.ComponentModel.Composition;
using System.Configuration;
using System.IO;
using Draviza.Piro.AppController.Services.AdvancedEventMessagesToCsvService;

namespace Draviza.Piro.Domain.Services
{
    /// <summary>
    /// Appends each event as a line "time;event;command;data" to AdvancedEvents.csv in the folder
    /// that the app config names under AdvancedEventsCsvPath; without that setting nothing is
    /// written.
    /// </summary>
    [Export(typeof(IAdvancedEventMessagesToCsvService))]
    public class AdvancedEventMessagesToCsvService : IAdvancedEventMessagesToCsvService
    {
        private const char Delimiter = ';';

        public void LogEvent(AdvancedEventCsvMessage message)
        {
            var folder = ConfigurationManager.AppSettings["AdvancedEventsCsvPath"];
            if (string.IsNullOrEmpty(folder))
            {
                return;
            }
            var command = message.TransportCommand != null ? message.TransportCommand.CommandType + " " + message.TransportCommand.CommandData : "";
            File.AppendAllText(Path.Combine(folder, "AdvancedEvents.csv"),
                message.Time.ToString("yyyy-MM-dd HH:mm:ss") + Delimiter + message.Notification + Delimiter + command + Delimiter + message.AdditionalData + "\r\n");
        }
    }
}
