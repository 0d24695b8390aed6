using System.Collections.Generic;
using System.Linq;

namespace System.Waf.Applications.Services
{
    /// <summary>
    /// Convenience overloads for showing the open and save file dialogs of the application's file dialog service.
    /// </summary>
    public static class FileDialogServiceExtensions
    {
        /// <summary>
        /// Shows the open file dialog for a single file type.
        /// </summary>
        public static FileDialogResult ShowOpenFileDialog(this Draviza.Piro.AppController.Services.IFileDialogService service, FileType fileType)
        {
            // Only the null checks are made here; the single file type becomes both the only
            // filter and the default one.
            if (service == null) throw new ArgumentNullException("service");
            if (fileType == null) throw new ArgumentNullException("fileType");
            return service.ShowOpenFileDialog(new FileType[] { fileType }, fileType, null, false);
        }

        /// <summary>
        /// Shows the open file dialog for several file types. The first file type is the default one.
        /// </summary>
        public static FileDialogResult ShowOpenFileDialog(this Draviza.Piro.AppController.Services.IFileDialogService service, IEnumerable<FileType> fileTypes, bool isTemplate)
        {
            if (service == null) throw new ArgumentNullException("service");
            // Any() on a null fileTypes throws ArgumentNullException, not the ArgumentException
            // below, so null and empty fail differently.
            if (!fileTypes.Any()) throw new ArgumentException("The fileTypes collection must contain at least one item.");
            // ElementAt(0) enumerates the sequence again after Any(); a lazy sequence is evaluated
            // twice.
            return service.ShowOpenFileDialog(fileTypes, fileTypes.ElementAt(0), null, isTemplate);
        }

        /// <summary>
        /// Shows the open file dialog for a single file type with a default file name.
        /// </summary>
        public static FileDialogResult ShowOpenFileDialog(this Draviza.Piro.AppController.Services.IFileDialogService service, FileType fileType, string defaultFileName)
        {
            if (service == null) throw new ArgumentNullException("service");
            if (fileType == null) throw new ArgumentNullException("fileType");
            return service.ShowOpenFileDialog(new FileType[] { fileType }, fileType, defaultFileName, false);
        }

        /// <summary>
        /// Shows the open file dialog for several file types with a default file name.
        /// </summary>
        public static FileDialogResult ShowOpenFileDialog(this Draviza.Piro.AppController.Services.IFileDialogService service, IEnumerable<FileType> fileTypes, string defaultFileName, bool isTemplate)
        {
            if (service == null) throw new ArgumentNullException("service");
            // Passing null as the default type leaves the choice of default filter to the service;
            // fileTypes is not checked here, so null or empty reaches the service unchanged.
            return service.ShowOpenFileDialog(fileTypes, null, defaultFileName, isTemplate);
        }

        /// <summary>
        /// Shows the open file dialog for several file types.
        /// </summary>
        public static FileDialogResult ShowOpenFileDialog(this Draviza.Piro.AppController.Services.IFileDialogService service, IEnumerable<FileType> fileTypes)
        {
            if (service == null) throw new ArgumentNullException("service");
            // Neither a default type nor a default file name is given, and the dialog is never
            // opened as a template.
            return service.ShowOpenFileDialog(fileTypes, null, null, false);
        }

        /// <summary>
        /// Shows the save file dialog for a single file type.
        /// </summary>
        public static FileDialogResult ShowSaveFileDialog(this Draviza.Piro.AppController.Services.IFileDialogService service, FileType fileType, bool shouldShowOverwriteDialog = true)
        {
            if (service == null) throw new ArgumentNullException("service");
            if (fileType == null) throw new ArgumentNullException("fileType");
            // The overwrite prompt is shown unless the caller passes false, because the optional
            // parameter defaults to true.
            return service.ShowSaveFileDialog(new FileType[] { fileType }, fileType, null, false, shouldShowOverwriteDialog);
        }

        /// <summary>
        /// Shows the save file dialog for a single file type with a default file name.
        /// </summary>
        public static FileDialogResult ShowSaveFileDialog(this Draviza.Piro.AppController.Services.IFileDialogService service, FileType fileType, string defaultFileName, bool shouldShowOverwriteDialog = true)
        {
            if (service == null) throw new ArgumentNullException("service");
            if (fileType == null) throw new ArgumentNullException("fileType");
            return service.ShowSaveFileDialog(new FileType[] { fileType }, fileType, defaultFileName, false, shouldShowOverwriteDialog);
        }

        /// <summary>
        /// Shows the save file dialog for several file types with a default file name. The first file type is the default one.
        /// </summary>
        public static FileDialogResult ShowSaveFileDialog(this Draviza.Piro.AppController.Services.IFileDialogService service, IEnumerable<FileType> fileTypes, string defaultFileName, bool shouldShowOverwriteDialog = true)
        {
            if (service == null) throw new ArgumentNullException("service");
            // The same rule as the open overload: at least one type is required because the first
            // one becomes the default.
            if (!fileTypes.Any()) throw new ArgumentException("The fileTypes collection must contain at least one item.");
            FileType defaultFileType = fileTypes.ElementAt(0);
            // Template mode is always false in this overload; the overload that takes isTemplate
            // is the only way to save as a template.
            return service.ShowSaveFileDialog(fileTypes, defaultFileType, defaultFileName, false, shouldShowOverwriteDialog);
        }

        /// <summary>
        /// Shows the save file dialog for a single file type with a default file name, optionally as template.
        /// </summary>
        public static FileDialogResult ShowSaveFileDialog(this Draviza.Piro.AppController.Services.IFileDialogService service, FileType fileType, string defaultFileName, bool isTemplate, bool shouldShowOverwriteDialog = true)
        {
            if (service == null) throw new ArgumentNullException("service");
            if (fileType == null) throw new ArgumentNullException("fileType");
            // When only three arguments are given, a bool third argument binds to this overload's
            // isTemplate, not to shouldShowOverwriteDialog of the overload with a default file
            // name.
            return service.ShowSaveFileDialog(new FileType[] { fileType }, fileType, defaultFileName, isTemplate, shouldShowOverwriteDialog);
        }

        /// <summary>
        /// Shows the save file dialog for several file types.
        /// </summary>
        public static FileDialogResult ShowSaveFileDialog(this Draviza.Piro.AppController.Services.IFileDialogService service, IEnumerable<FileType> fileTypes, bool shouldShowOverwriteDialog = true)
        {
            if (service == null) throw new ArgumentNullException("service");
            // No default type is given, unlike the overload with a default file name, which uses
            // the first element of fileTypes.
            return service.ShowSaveFileDialog(fileTypes, null, null, false, shouldShowOverwriteDialog);
        }
    }
}
