/*
 * Lets the user pick a CSV file through the application's file dialog service and writes the
 * chosen path into the view model. The dialog opens in a folder stored in the registry, under the
 * same key the import filter uses for its settings. After a valid pick, the folder of that file is
 * stored for the next run. Exceptions raised along the way are shown in the controller's error
 * dialog and are not passed on.
 */
using System;
using System.IO;

using Microsoft.Win32;

using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.ViewModels.ApplicationCommands;
using Draviza.Piro.AppController.Services;
using BrandingService = Draviza.Piro.AppController.Services.BrandingService;
using System.Waf.Applications.Services;
using Draviza.Piro.Domain;

namespace VolumeImportFilter.ViewModel.ApplicationCommands
{
    public class SelectImportFileAppCmd : ApplicationCommandBase
    {
        private CsvVolumeImportViewModel _viewModel;

        public SelectImportFileAppCmd(IApplicationController appController, CsvVolumeImportViewModel viewModel)
            : base(appController)
        {
            _viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                // Open file open dialog
                var context = ApplicationContext.Context();
                Draviza.Piro.AppController.Services.IFileDialogService fileDialogService = context.CompositionContainer.GetExportedValue<Draviza.Piro.AppController.Services.IFileDialogService>();
                FileType fileType = new FileType("CSV File", ".csv");

                string lastFolder = _viewModel.ImportFilename;

                RegistryKey rkApp = Registry.CurrentUser.OpenSubKey(BrandingService.Branding.RegistryRoot + @"\Settings\StandardImportFilters\CsvVolumeImportFilter");
                
                if (rkApp != null)
                {
                    // The dialog starts in the last stored import folder. If none is stored, it
                    // starts in the current file's folder, or in My Documents when there is no
                    // folder.
                    var lastFolderTemp = rkApp.GetValue("ImportFolder", Path.GetDirectoryName(_viewModel.ImportFilename));
                    // Path.GetDirectoryName gives null for a null file name, so with no stored
                    // folder and no current file the dialog opens in My Documents.
                    if (lastFolderTemp != null)
                    {
                        lastFolder = lastFolderTemp.ToString();
                    }
                    else
                    {
                        lastFolder = BrandingService.Branding.MyDocumentsDir;
                    }
                }
                else
                {
                    lastFolder = BrandingService.Branding.MyDocumentsDir;
                }

                FileDialogResult fileDialogResult = fileDialogService.ShowOpenFileDialog(fileType, lastFolder);
                // If the dialog does not return a valid, non-empty file name, the view model and
                // the stored folder keep their old values.
                if (fileDialogResult.IsValid && !string.IsNullOrEmpty(fileDialogResult.FileName))
                {
                    _viewModel.ImportFilename = fileDialogResult.FileName;

                    string folder = Path.GetDirectoryName(fileDialogResult.FileName);
                    // The folder of the chosen file is stored for the next time the dialog opens.
                    rkApp = Registry.CurrentUser.CreateSubKey(BrandingService.Branding.RegistryRoot + @"\Settings\StandardImportFilters\CsvVolumeImportFilter");
                    // CreateSubKey opens the key or creates it, so the folder is stored even on
                    // the first run.
                    if (rkApp != null)
                    {
                        rkApp.SetValue("ImportFolder", folder, RegistryValueKind.String);
                    }
                }
            }
            catch (Exception ex)
            {
                // The message text and the exception both go to the controller, so a registry or
                // dialog failure does not end the command with an unhandled error.
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }
    }
}
