namespace Draviza.Piro.Domain.Services
{
    /// <summary>
    /// Collects the transport commands that failed during a robot run because of their sample, and
    /// writes them to a CSV file for debugging.
    /// </summary>
    public interface ISampleErrorsToCsvService
    {
        /// <summary>Forgets all logged commands.</summary>
        void Clear();

        /// <summary>Logs a failed transport command.</summary>
        void Log(TransportCommandBase transportCommand);

        /// <summary>Writes the logged commands to the CSV file.</summary>
        void Write();
    }
}
