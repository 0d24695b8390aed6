/*
 * Cancel action for the pump warm-up dialog: Execute asks the owning dialog view model to cancel
 * the warm-up cycle and then closes that dialog.
 */
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.ViewModels.ViewModels.Dialogs;

namespace Draviza.Piro.ViewModels.ApplicationCommands.DialogMessageBox
{
    /// <summary_doc src="/Serena/serenaCommandAppCmdSummaryDoc"/>
    public class PumpWarmupDialogCancelAppCmd : ApplicationCommandBase
    {
        /// <summary>
        /// Dialog view model given to the constructor; both Execute steps go to it, with no null
        /// check.
        /// </summary>
        private PumpWarmupDialogViewModel _ownerViewModel;

        /// <constructor_doc src="Serena/serenaCommandAppCmdConstructorDoc"/>
        public PumpWarmupDialogCancelAppCmd(PumpWarmupDialogViewModel owner)
        {
            _ownerViewModel = owner;
        }

        /// <summary_doc src="/Serena/serenaCommandAppCmdExecuteDoc"/>
        public override void Execute(object parameter)
        {
            _ownerViewModel.CancelPumpWarmupCycle();
            _ownerViewModel.Close();
        }

        /// <summary_doc src="/Serena/serenaCommandAppCmdCanExecuteDoc"/>
        public override bool CanExecute(object parameter)
        {
            // Always enabled, so cancel can be used in any dialog state.
            return true;
        }
    }
}
