namespace Draviza.Piro.AppController.ImportFilters.Interfaces
{
    /// <summary>
    /// An import plug-in, exported through MEF and collected by the <see cref="ImportFilterRegistry"/>.
    /// It shows its own dialog, in which the user chooses what to import, and keeps its dialog
    /// settings between uses.
    /// </summary>
    public interface IImportFilter
    {
        /// <summary>The name shown in the menu; the registry finds filters by it.</summary>
        string FilterName { get; }

        /// <summary>The key chord shown for the filter in the menu, or an empty string.</summary>
        string FilterShortcut { get; }

        /// <summary>The kind of data the filter imports.</summary>
        ImportFilterType FilterType { get; }

        /// <summary>The path of the filter's icon.</summary>
        string ImageSource { get; }

        /// <summary>Shows the filter's import dialog.</summary>
        /// <param name="owner">The owner window of the dialog.</param>
        void ShowDialog(object owner);

        /// <summary>Stores the dialog settings.</summary>
        void SaveSettings();

        /// <summary>Restores the stored dialog settings.</summary>
        void LoadSettings();
    }
}
