/*
 * Opens the pipetting-head service-dates dialog once a password prompt has accepted its input.
 * Execute does nothing while the EnterPasswordViewModel reports an invalid password. Otherwise it
 * closes the prompt, gets the main window and dialog view models from the composition container,
 * and shows the dialog against the main window's view.
 */
using System;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ViewModels;
using Draviza.Piro.ViewModels.ViewModels.General;
using Draviza.Piro.ViewModels.ViewModels.Password;

namespace Draviza.Piro.ViewModels.ApplicationCommands.General {
    public class ShowPipettingHeadDateServiceDialogAppCmd : ApplicationCommandBase {
        private EnterPasswordViewModel _viewModel;


        public ShowPipettingHeadDateServiceDialogAppCmd(IApplicationController appCtrl, EnterPasswordViewModel viewModel)
            : base(appCtrl) {
            _viewModel = viewModel;
        }


        public override void Execute(object parameter) {
            try {

                if (!_viewModel.IsPasswordValid) {
                    return;
                }

                // The prompt is closed before the service dialog opens, so the two are never on
                // screen together.
                _viewModel.Close();
                ApplicationContext appContext = ApplicationContext.Context();
                MainWindowViewModel viewModel = appContext.CompositionContainer.GetExportedValue<MainWindowViewModel>();

                ServicePipettingHeadDatesViewModel dlgViewModel = appContext.CompositionContainer.GetExportedValue<ServicePipettingHeadDatesViewModel>();
                // The main window's view is handed to ShowDialog, which opens the dialog over the
                // main window.
                dlgViewModel.ShowDialog(viewModel.View);
            }
            catch (Exception ex) {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }

        }
    }
}
