/*
 * Runs the import from the dialog: it reads the chosen file through the filter, applies the result
 * as an undoable command and closes the dialog.
 */
using System;
using System.Windows.Input;

using Draviza.Common.Texts;

using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.ViewModels.ApplicationCommands;

namespace VolumeImportFilter.ViewModel.ApplicationCommands
{
    public class ImportAppCmd : ApplicationCommandBase
    {
        private CsvVolumeImportViewModel _viewModel;

        public ImportAppCmd(IApplicationController appCtrl, CsvVolumeImportViewModel viewModel)
            : base(appCtrl)
        {
            _viewModel = viewModel;
        }

        public ImportAppCmd(CsvVolumeImportViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                // The wait cursor is reset in finally, whether the import succeeds or fails.
                Mouse.OverrideCursor = Cursors.Wait;

                VolumeImportResult result = _viewModel.ImportFilter.ReadFile(_viewModel.ImportFilename);
                _viewModel.ImportFilter.Import(result);

                _viewModel.Close();
            }
            catch (VolumeImportException vie)
            {
                // A VolumeImportException's message is used as a text key, with the message itself
                // as fallback, and is shown as a warning instead of an error.
                ModuleTextsCache moduleTexts = new ModuleTextsCache("Piro", "ImportAppCmd");
                string error = moduleTexts.GetText(vie.Message, vie.Message);
                _applicationController.ShowWarningMessageDialog(error, false);
            }
            catch (Exception ex)
            {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        public override bool CanExecute(object parameter)
        {
            // The command is enabled only when a file name has been chosen and the view model
            // reports no validation errors.
            if (string.IsNullOrEmpty(_viewModel.ImportFilename))
                return false;

            if (_viewModel.HasErrors)
                return false;

            return true;
        }
    }
}
