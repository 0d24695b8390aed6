/*
 * Refreshes the main window's bindings when an import filter menu item is chosen. It fetches
 * MainWindowViewModel from the composition container and raises change notification for all of its
 * properties.
 */
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ViewModels;
using Draviza.Piro.ViewModels.ViewModels.MenuItemViewModels;

namespace Draviza.Piro.ViewModels.ApplicationCommands
{
    public class SampleImportApplicationCommand : ApplicationCommandBase
    {
        public SampleImportApplicationCommand(IApplicationController appCtrl)
            : base(appCtrl)
        {

        }

        public override void Execute(object parameter)
        {
            // Only a parameter whose type is exactly ImportFilterMenuViewModel is handled; a
            // derived type or anything else returns before CheckCanExecute.
            if (parameter.GetType() != typeof(ImportFilterMenuViewModel))
                return;

            CheckCanExecute(parameter);

            // dummy command, this allows the command subscription to work, and all bindings to notify for data chances.
            ApplicationContext CurrentContext = ApplicationContext.Context();
            MainWindowViewModel mainWindowViewModel = CurrentContext.CompositionContainer.GetExportedValue<MainWindowViewModel>();
            mainWindowViewModel.RaiseAllPropertiesChanged();
        }
    }
}
