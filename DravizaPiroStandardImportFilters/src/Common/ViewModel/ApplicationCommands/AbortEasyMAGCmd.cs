/*
 * A command of the easyMAG import dialog whose execute only closes the dialog through its view
 * model. It keeps the base CanExecute, which always answers true.
 */
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.ViewModels.ApplicationCommands;

namespace Draviza.Piro.StandardImportFilters.Common.ViewModel.ApplicationCommands
{
    /// <summary>
    /// Closes the import dialog without importing.
    /// </summary>
    public class AbortEasyMAGCmd : ApplicationCommandBase
    {
        private EasyMAGImportViewModel _viewModel;

        public AbortEasyMAGCmd(IApplicationController appCtrl, EasyMAGImportViewModel viewModel)
            : base(appCtrl)
        {
            _viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            // Nothing is imported and no settings are saved before closing.
            _viewModel.Close();
        }
    }
}
