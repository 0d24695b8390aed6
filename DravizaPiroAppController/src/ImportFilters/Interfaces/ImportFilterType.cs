namespace Draviza.Piro.AppController.ImportFilters.Interfaces
{
    /// <summary>
    /// The kind of data an <see cref="IImportFilter"/> brings into the project; the
    /// <see cref="ImportFilterRegistry"/> groups the filters and picks menu icons by it.
    /// </summary>
    public enum ImportFilterType
    {
        /// <summary>The sample import that comes with the program (CSV sample import).</summary>
        BuiltIn,

        /// <summary>Sample data from an import plug-in.</summary>
        SampleDataImport,

        /// <summary>Volume data from an import plug-in.</summary>
        VolumeDataImport,

        /// <summary>The standard volume import (CSV volume import).</summary>
        StandardVolumeImport
    }
}
