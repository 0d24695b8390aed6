namespace Draviza.Piro.AppController.ExportFilters.Interfaces
{
    /// <summary>
    /// An export plug-in, exported through MEF and collected by the <see cref="ExportFilterRegistry"/>.
    /// It shows its own dialog, in which the user chooses what to export and where, and keeps its
    /// dialog settings between uses.
    /// </summary>
    public interface IExportFilter
    {
        /// <summary>The name shown in the menu; the registry finds filters by it.</summary>
        string FilterName { get; }

        /// <summary>The path of the filter's icon.</summary>
        string ImageSource { get; }

        /// <summary>The kind of export the filter makes.</summary>
        ExportFilterType FilterType { get; }

        /// <summary>Whether the export needs the reaction matrix (the whole plate layout).</summary>
        bool ShouldExportReactionMatrix { get; }

        /// <summary>Shows the filter's export dialog.</summary>
        /// <param name="owner">The owner window of the dialog.</param>
        void ShowDialog(object owner);

        /// <summary>Stores the dialog settings.</summary>
        void SaveSettings();

        /// <summary>Restores the stored dialog settings.</summary>
        void LoadSettings();
    }
}
