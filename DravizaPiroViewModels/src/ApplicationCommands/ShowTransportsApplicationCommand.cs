using System;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ViewModels;

namespace Draviza.Piro.ViewModels.ApplicationCommands
{
    /// <summary>
    /// Shows or hides the transports on the deck: the parameter is the state to switch to. Showing
    /// them selects the project's transports list (the navigation tree's Transports node), so the
    /// deck draws all transports and the detail pane lists them.
    /// </summary>
    public class ShowTransportsApplicationCommand : ApplicationCommandBase
    {
        public ShowTransportsApplicationCommand(IApplicationController appCtrl)
            : base(appCtrl)
        {
        }

        public override void Execute(object parameter)
        {
            CheckCanExecute(parameter);
            try
            {
                _applicationController.IsShowTransportsChecked = (bool)parameter;
                if ((bool)parameter)
                {
                    _applicationController.ActionSelectItem(ApplicationContext.Context().GetInstance<NavigationViewModel>().TransportsList, false, this);
                }
                _applicationController.NotifyDataChanged(DataChangedEvents.OptionsChanged, DataChangedHint.Undefined, null, null, this, false);
            }
            catch (Exception ex)
            {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }

        public override bool CanExecute(object parameter)
        {
            return parameter is bool;
        }
    }
}
