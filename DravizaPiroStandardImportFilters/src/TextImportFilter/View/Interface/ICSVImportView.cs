namespace Draviza.Piro.StandardImportFilters.TextImportFilter.View.Interface
{
    using System.Waf.Applications;

    /// <summary>
    /// TextImportModule View interface.
    /// </summary>
    public interface ICSVImportView : IView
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
