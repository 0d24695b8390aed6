/*
 * Command that opens a save-file dialog filtered to .smp files and stores the chosen path in the
 * export view model. The dialog starts in the folder of the current filename when that is usable.
 * Otherwise it starts in the ExportFolder value that the filter's SaveSettings wrote to the
 * registry, or in the branding's documents folder when the key is absent.
 */
using System.IO;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.Services;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ApplicationCommands;
using System.IO.Ports;
using System.Waf.Applications.Services;
using Microsoft.Win32;

namespace Draviza.Piro.StandardExportFilters.RotorGeneExportFilter.ViewModel.ApplicationCommands
{
    /// <summary>
    /// Lets the user choose the rotor gene export file.
    /// </summary>
    public class SaveRotorGeneExportFileApplicationCmd : ApplicationCommandBase
    {
        private RotorGeneExportViewModel _viewModel = null;

        /// <summary>
        /// Creates the command for the export dialog's view model.
        /// </summary>
        /// <param name="appCtrl"></param>
        /// <param name="viewModel"></param>
        public SaveRotorGeneExportFileApplicationCmd(IApplicationController appCtrl, RotorGeneExportViewModel viewModel)
            : base(appCtrl)
        {
            _viewModel = viewModel;
        }

        /// <summary>
        /// Select the export file.
        /// </summary>
        /// <param name="parameter">null</param>
        public override void Execute(object parameter)
        {
            ApplicationContext appContext = ApplicationContext.Context();
            var fileDialogService = appContext.CompositionContainer.GetExportedValue<Draviza.Piro.AppController.Services.IFileDialogService>();

            var fileType = new FileType("Rotor Gene File", ".smp");
            string initDir = _viewModel.ExportFilename;
            // The current name is used when it is an existing folder or its parent folder exists.
            // An empty name, or one in a deleted folder, falls through to the registry.
            if (string.IsNullOrEmpty(initDir) || (!Directory.Exists(initDir) && (new FileInfo(initDir) == null || !new FileInfo(initDir).Directory.Exists)))
            {
                RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(Draviza.Piro.AppController.Services.BrandingService.Branding.RegistryRoot + "\\Settings\\StandardExportFilters\\RotorGeneExportFilter", false);
                if (key != null)
                    initDir = key.GetValue("ExportFolder", _viewModel.ExportFilename).ToString();
                else
                    initDir = Draviza.Piro.AppController.Services.BrandingService.Branding.MyDocumentsDir;
            }
            FileDialogResult res = fileDialogService.ShowSaveFileDialog(fileType, initDir, true);
            if (res.IsValid && !string.IsNullOrEmpty(res.FileName))
            {
                _viewModel.ExportFilename = res.FileName;
                // Set after the filename, because assigning ExportFilename resets the validated
                // flag; a validated name skips the overwrite prompt in the export command.
                _viewModel.ExportFilenameValidated = true;
            }
        }
    }
}
