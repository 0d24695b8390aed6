using System.Collections.ObjectModel;

namespace Draviza.Piro.AppController.ImportFilters.Interfaces
{
    /// <summary>
    /// Reads the samples to import from a data source.
    /// </summary>
    public interface ISampleImportReader
    {
        /// <summary>
        /// Reads the samples from the data source.
        /// </summary>
        ReadOnlyCollection<SampleImport> Read();

        /// <summary>
        /// The number of entries in the data source.
        /// </summary>
        int NumberOfEntries();
    }
}
