/*
 * A command of the easyMAG import dialog. It takes the import options view model from the
 * program's composition container and shows it as a dialog owned by the import dialog's view,
 * passing the import view model along.
 */
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ApplicationCommands;

namespace Draviza.Piro.StandardImportFilters.Common.ViewModel.ApplicationCommands
{
    /// <summary>
    /// Shows the import options over the import dialog.
    /// </summary>
    public class OptionsEasyMAGCmd : ApplicationCommandBase
    {
        private EasyMAGImportViewModel _viewModel;

        public OptionsEasyMAGCmd(IApplicationController appCtrl, EasyMAGImportViewModel viewModel)
            : base(appCtrl)
        {
            _viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            // There is no CanExecute override, so the base answers true and the options can always
            // be opened.
            ApplicationContext.Context().CompositionContainer.GetExportedValue<ImportOptionsViewModel>().ShowDialog(_viewModel.View, _viewModel);
        }
    }
}
