using System.Collections.Generic;

namespace Draviza.Piro.AppController.ImportFilters.Interfaces
{
    /// <summary>
    /// An import filter that reads samples with an <see cref="ISampleImportReader"/> and puts them
    /// into the project.
    /// </summary>
    public interface ISampleImportFilter : IImportFilter
    {
        /// <summary>The reader the samples are read with.</summary>
        ISampleImportReader ImportReader { get; set; }

        /// <summary>
        /// Puts the given samples into the project, as one undoable step.
        /// </summary>
        void Import(IEnumerable<SampleImport> sampleImports);
    }
}
