// Stands in for WAF's System.Waf.Applications.Services.FileDialogResult (not served): what a file dialog returns.
namespace System.Waf.Applications.Services
{
    /// <summary>
    /// The outcome of an open or save file dialog: the chosen file name and file type. A result
    /// made with the parameterless constructor stands for a cancelled dialog and is not valid.
    /// </summary>
    public class FileDialogResult
    {
        private readonly string _fileName;
        private readonly FileType _selectedFileType;

        /// <summary>
        /// The result of a cancelled dialog.
        /// </summary>
        public FileDialogResult()
        {
        }

        /// <summary>
        /// The result of a dialog in which the user chose a file.
        /// </summary>
        public FileDialogResult(string fileName, FileType selectedFileType)
        {
            _fileName = fileName;
            _selectedFileType = selectedFileType;
        }

        /// <summary>
        /// The chosen file name, or null when the dialog was cancelled.
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
        }

        /// <summary>
        /// True when the user chose a file, i.e. both a file name and a file type are set.
        /// </summary>
        public bool IsValid
        {
            get { return _fileName != null && _selectedFileType != null; }
        }
    }
}
