namespace Draviza.Piro.StandardImportFilters.Common.Interface
{
    using System.Waf.Applications;

    /// <summary>
    /// EasyMAG import View interface.
    /// </summary>
    public interface IEasyMAGImportView : IView
    {
        /// <summary>
        /// Shows dialog.
        /// </summary>
        /// <param name="owner">Dialog owner.</param>
        /// <param name="isStorageImport">Checks if the import EasyMAG import is Storage or not.</param>
        /// <returns>Valid value.</returns>
        bool? ShowDialog(object owner, bool isStorageImport);

        /// <summary>
        /// Closes modal/non-modal dialog window.
        /// </summary>
        void Close();
    }
}
