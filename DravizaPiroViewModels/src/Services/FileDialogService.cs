using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Waf.Applications.Services;
using Draviza.Piro.AppController.Services;
using BrandingService = Draviza.Piro.AppController.Services.BrandingService;
using Microsoft.Win32;

namespace Draviza.Piro.ViewModels.Services
{
    /// <summary>
    /// The program's open and save file dialogs (WPF's): the file types offered as the dialog's
    /// filter, the default type chosen at first (else the first), the default file name or folder,
    /// and the type of the file chosen in the result; the folder of the last file chosen is kept.
    /// </summary>
    [Export(typeof(IFileDialogService))]
    public class FileDialogService : IFileDialogService
    {
        private string _lastDirectory = BrandingService.Branding.MyDocumentsDir;

        public FileDialogResult ShowOpenFileDialog(IEnumerable<FileType> fileTypes, FileType defaultFileType, string defaultFileName, bool isTemplate)
        {
            return Show(new OpenFileDialog(), fileTypes, defaultFileType, defaultFileName, isTemplate);
        }

        public FileDialogResult ShowSaveFileDialog(IEnumerable<FileType> fileTypes, FileType defaultFileType, string defaultFileName, bool isTemplate, bool shouldShowOverwriteDialog)
        {
            return Show(new SaveFileDialog { OverwritePrompt = shouldShowOverwriteDialog }, fileTypes, defaultFileType, defaultFileName, isTemplate);
        }

        private FileDialogResult Show(FileDialog dialog, IEnumerable<FileType> fileTypes, FileType defaultFileType, string defaultFileName, bool isTemplate)
        {
            List<FileType> types = fileTypes.ToList();
            dialog.Filter = string.Join("|", types.Select(type => type.Description + "|*" + type.FileExtension));
            dialog.FilterIndex = types.Contains(defaultFileType) ? types.IndexOf(defaultFileType) + 1 : 1;
            if (Directory.Exists(defaultFileName))
            {
                dialog.InitialDirectory = defaultFileName;
            }
            else if (!string.IsNullOrEmpty(defaultFileName))
            {
                dialog.InitialDirectory = Path.GetDirectoryName(defaultFileName);
                dialog.FileName = Path.GetFileName(defaultFileName);
            }
            else if (isTemplate)
            {
                dialog.InitialDirectory = BrandingService.Branding.ApplicationDataPath;
            }
            if (dialog.ShowDialog() != true)
            {
                return new FileDialogResult();
            }
            _lastDirectory = Path.GetDirectoryName(dialog.FileName);
            return new FileDialogResult(dialog.FileName, types[dialog.FilterIndex - 1]);
        }

        public string LastInitialDirectory()
        {
            return _lastDirectory;
        }
    }
}
