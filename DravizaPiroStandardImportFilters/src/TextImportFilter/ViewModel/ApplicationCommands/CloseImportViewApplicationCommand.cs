/*
 * A command of the CSV sample import dialog whose execute only closes the dialog. Unlike the
 * import command, it neither imports nor saves the filter's settings.
 */
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.ViewModels.ApplicationCommands;

namespace Draviza.Piro.StandardImportFilters.TextImportFilter.ViewModel.ApplicationCommands
{
    /// <summary>
    /// Closes the import dialog without importing.
    /// </summary>
    public class CloseImportViewApplicationCommand : ApplicationCommandBase
    {
        private CSVSampleImportViewModel _viewModel;

        public CloseImportViewApplicationCommand(IApplicationController appCtrl, CSVSampleImportViewModel viewModel)
            : base(appCtrl)
        {
            _viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            _viewModel.Close();
        }
    }
}
