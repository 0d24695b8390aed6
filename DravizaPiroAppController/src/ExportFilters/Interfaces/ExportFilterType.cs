namespace Draviza.Piro.AppController.ExportFilters.Interfaces
{
    /// <summary>
    /// The kind of export an <see cref="IExportFilter"/> makes; the <see cref="ExportFilterRegistry"/>
    /// groups the filters and picks icons by it.
    /// </summary>
    public enum ExportFilterType
    {
        /// <summary>Exports the reactions with their samples.</summary>
        ReactionExport,

        /// <summary>Exports where the contents are stored.</summary>
        StorageInfoExport,

        /// <summary>Exports a copy of a plate layout for another program (e.g. Rotor-Gene).</summary>
        Copy
    }
}
