/*
 * Closes the CSV import dialog by calling Close on its view model and shows any exception in an
 * error dialog instead of letting it escape.
 */
using System;

using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.ViewModels.ApplicationCommands;

namespace VolumeImportFilter.ViewModel.ApplicationCommands
{
    public class AbortAppCmd : ApplicationCommandBase
    {
        private CsvVolumeImportViewModel _viewModel;

        public AbortAppCmd(IApplicationController appCtrl, CsvVolumeImportViewModel viewModel)
            : base(appCtrl)
        {
            _viewModel = viewModel;
        }

        public AbortAppCmd(CsvVolumeImportViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                _viewModel.Close();
            }
            catch (Exception ex)
            {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }
    }
}
