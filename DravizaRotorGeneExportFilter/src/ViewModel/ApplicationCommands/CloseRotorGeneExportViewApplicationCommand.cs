using Draviza.Piro.AppController;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.StandardExportFilters.RotorGeneExportFilter.ViewModel;
using Draviza.Piro.ViewModels.ApplicationCommands;

namespace Draviza.Piro.StandardExportFilters.RotorGeneExportFilter.ViewModel.ApplicationCommands
{
    /// <summary>
    /// Close view
    /// </summary>
    public class CloseRotorGeneExportViewApplicationCommand : Draviza.Piro.ViewModels.ApplicationCommands.ApplicationCommandBase
    {
        private RotorGeneExportViewModel _viewModel = null;
        /// <summary>
        /// Creates the command for the export dialog's view model.
        /// </summary>
        /// <param name="appCtrl"></param>
        /// <param name="viewModel"></param>
        public CloseRotorGeneExportViewApplicationCommand(IApplicationController appCtrl, RotorGeneExportViewModel viewModel)
            : base(appCtrl)
        {
            this._viewModel = viewModel;
        }

        /// <summary>
        /// Close view
        /// </summary>
        /// <param name="parameter">null</param>
        public override void Execute(object parameter)
        {
            // Settings are saved before closing, so the chosen encoding and folder persist even
            // when no export ran.
            this._viewModel.ReactionExportFilter.SaveSettings();
            this._viewModel.Close();
        }
    }
}
