namespace Draviza.Piro.StandardImportFilters.Common.Interface
{
    using System.Waf.Applications;

    /// <summary>
    /// Import options View interface.
    /// </summary>
    public interface IImportOptionsView : IView
    {
        /// <summary>
        /// Shows dialog.
        /// </summary>
        /// <param name="owner">Dialog owner.</param>
        /// <returns>Valid value.</returns>
        bool? ShowDialog(object owner);

        /// <summary>
        /// Closes modal/non-modal dialog window.
        /// </summary>
        void Close();
    }
}
