using System;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.Interfaces;

namespace Draviza.Piro.ViewModels.ApplicationCommands
{
    /// <summary>
    /// Shows or hides the transports on the deck: the parameter is the state to switch to.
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
