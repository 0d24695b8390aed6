using Draviza.Piro.AppController.Services.AdvancedEventMessagesToCsvService;

namespace Draviza.Piro.Domain.Services
{
    /// <summary>
    /// Writes the events of a robot run that concern the user (waits, pauses) to a CSV file.
    /// </summary>
    public interface IAdvancedEventMessagesToCsvService
    {
        void LogEvent(AdvancedEventCsvMessage message);
    }
}
