/*
 * Shows the template-password dialog, owned by the main window, and is offered only while the
 * current project is a template. Execute asks the application context for a dialog view model on
 * every run and shows it over the owner view model's window. CanExecute asks the application
 * controller for the current project's template flag.
 */
using Draviza.Common.Texts;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain.Services;
using Draviza.Piro.ViewModels.ViewModels;
using Draviza.Piro.ViewModels.ViewModels.Dialogs;

namespace Draviza.Piro.ViewModels.ApplicationCommands.DialogMessageBox
{
    public class TemplateOpenDefinePasswordAppCmd : ApplicationCommandBase
    {
        /// <summary>
        /// Overwritten on each Execute with the view model just shown.
        /// </summary>
        private TemplateDefinePasswordViewModel _viewModel;
        private MainWindowViewModel _ownerViewModel;

        public TemplateOpenDefinePasswordAppCmd(IApplicationController applicationController, MainWindowViewModel ownerVm)
            : base(applicationController)
        {
            _ownerViewModel = ownerVm;
        }

        public override void Execute(object parameter)
        {
            var currentContext = Domain.ApplicationContext.Context();
            _viewModel = currentContext.GetInstance<TemplateDefinePasswordViewModel>();
            _viewModel.ShowDialog(_ownerViewModel.View);
        }

        public override bool CanExecute(object parameter)
        {
            // The answer follows whichever project the controller returns when this is queried.
            if (_applicationController.GetCurrentProject().IsTemplate)
            {
                return true;
            }
            return false;
        }
    }
}
