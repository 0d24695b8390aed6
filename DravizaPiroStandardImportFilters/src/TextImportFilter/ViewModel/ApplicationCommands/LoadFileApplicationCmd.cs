/*
 * A command of the CSV sample import dialog. It reads the last import folder from the current
 * user's registry, opens a CSV open-file dialog there and stores the chosen file in the view
 * model. Cancelling leaves the file name as it was, and any exception, including a failing
 * registry read or dialog, is shown as an error message.
 */
using System;
using System.Waf.Applications.Services;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.Services;
using BrandingService = Draviza.Piro.AppController.Services.BrandingService;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ApplicationCommands;
using Microsoft.Win32;

namespace Draviza.Piro.StandardImportFilters.TextImportFilter.ViewModel.ApplicationCommands
{
    /// <summary>
    /// Lets the user choose the file to import, starting in the folder of the last import.
    /// </summary>
    public class LoadFileApplicationCmd : ApplicationCommandBase
    {
        private CSVSampleImportViewModel _viewModel;

        public LoadFileApplicationCmd(IApplicationController appCtrl, CSVSampleImportViewModel viewModel)
            : base(appCtrl)
        {
            _viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                // The file dialog service is taken from the composition container anew on each
                // execute.
                IFileDialogService fileDialogService = ApplicationContext.Context().CompositionContainer.GetExportedValue<IFileDialogService>();
                // The folder is the one SaveSettings keeps.
                RegistryKey key = Registry.CurrentUser.OpenSubKey(BrandingService.Branding.RegistryRoot + @"\Settings\StandardImportFilters\CSVImportFilter");
                // Without the settings key, or without an ImportFolder value in it, the dialog
                // starts in the branding's My Documents folder.
                string folder = key == null ? BrandingService.Branding.MyDocumentsDir : key.GetValue("ImportFolder", BrandingService.Branding.MyDocumentsDir).ToString();

                FileDialogResult result = fileDialogService.ShowOpenFileDialog(new FileType("CSV", ".csv"), folder);
                // The result is invalid when the user cancels, so the previous ImportFilename
                // stays.
                if (result.IsValid)
                {
                    _viewModel.ImportFilename = result.FileName;
                }
            }
            catch (Exception ex)
            {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }
    }
}
