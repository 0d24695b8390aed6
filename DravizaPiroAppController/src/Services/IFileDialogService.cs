using System.Collections.Generic;
using System.Waf.Applications.Services;

namespace Draviza.Piro.AppController.Services
{
    /// <summary>
    /// Shows the open and save file dialogs of the application. The overloads for one file type or
    /// without a default are in System.Waf.Applications.Services.FileDialogServiceExtensions.
    /// </summary>
    public interface IFileDialogService
    {
        /// <summary>
        /// Shows the open file dialog.
        /// </summary>
        /// <param name="fileTypes">The file types offered.</param>
        /// <param name="defaultFileType">The file type chosen at first, or null.</param>
        /// <param name="defaultFileName">The file name (or folder) shown at first, or null.</param>
        /// <param name="isTemplate">Whether a project template is opened.</param>
        /// <returns>The chosen file; not valid when the dialog was cancelled.</returns>
        FileDialogResult ShowOpenFileDialog(IEnumerable<FileType> fileTypes, FileType defaultFileType, string defaultFileName, bool isTemplate);

        /// <summary>
        /// Shows the save file dialog.
        /// </summary>
        /// <param name="fileTypes">The file types offered.</param>
        /// <param name="defaultFileType">The file type chosen at first, or null.</param>
        /// <param name="defaultFileName">The file name (or folder) shown at first, or null.</param>
        /// <param name="isTemplate">Whether a project template is saved.</param>
        /// <param name="shouldShowOverwriteDialog">Whether the user is asked before an existing file is overwritten.</param>
        /// <returns>The chosen file; not valid when the dialog was cancelled.</returns>
        FileDialogResult ShowSaveFileDialog(IEnumerable<FileType> fileTypes, FileType defaultFileType, string defaultFileName, bool isTemplate, bool shouldShowOverwriteDialog);

        /// <summary>
        /// The folder of the file last chosen in a dialog (the documents folder before).
        /// </summary>
        string LastInitialDirectory();
    }
}
