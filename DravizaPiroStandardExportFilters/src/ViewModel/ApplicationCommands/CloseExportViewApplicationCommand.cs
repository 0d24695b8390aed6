/*
 * A command of the CSV export dialog. On execute it has the dialog's export filter save its
 * settings and then closes the dialog through the view model.
 */
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.ViewModels.ApplicationCommands;

namespace Draviza.Piro.StandardExportFilters.TextExportFilter.ViewModel.ApplicationCommands
{
    /// <summary>
    /// Keeps the dialog's settings and closes it.
    /// </summary>
    public class CloseExportViewApplicationCommand : ApplicationCommandBase
    {
        private readonly CSVExportViewModel _viewModel;

        public CloseExportViewApplicationCommand(IApplicationController appCtrl, CSVExportViewModel viewModel)
            : base(appCtrl)
        {
            _viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            // Saving comes before Close, so the settings are kept even though the dialog goes away
            // right after.
            _viewModel.ReactionExportFilter.SaveSettings();
            _viewModel.Close();
        }
    }
}
