// Stands in for WAF's System.Waf.Applications.Services.FileType (not served): a file type offered by a file dialog.
namespace System.Waf.Applications.Services
{
    /// <summary>
    /// A file type for the open and save file dialogs: a description shown to the user and the
    /// file extension, e.g. "Piro project" and ".piro".
    /// </summary>
    public class FileType
    {
        private readonly string _description;
        private readonly string _fileExtension;

        /// <summary>
        /// Creates a file type.
        /// </summary>
        /// <param name="description">The text shown for this type in the dialog.</param>
        /// <param name="fileExtension">The extension, starting with a dot (e.g. ".piro").</param>
        public FileType(string description, string fileExtension)
        {
            _description = description;
            _fileExtension = fileExtension;
        }

        /// <summary>
        /// The text shown for this type in the dialog.
        /// </summary>
        public string Description
        {
            get { return _description; }
        }

        /// <summary>
        /// The extension of this type, starting with a dot.
        /// </summary>
        public string FileExtension
        {
            get { return _fileExtension; }
        }
    }
}
