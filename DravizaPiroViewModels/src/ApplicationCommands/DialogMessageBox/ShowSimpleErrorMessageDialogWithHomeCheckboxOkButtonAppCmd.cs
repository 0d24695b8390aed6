/*
 * Closes a simple error dialog with a move-home checkbox. The parameter must be that dialog's view
 * model, whose View is cast to the dialog view interface and closed. A parameter of another type
 * leaves vm null, and the resulting exception is shown in the error dialog.
 */
using System;
using Draviza.Piro.ViewModels.ViewModels.Dialogs;

namespace Draviza.Piro.ViewModels.ApplicationCommands.DialogMessageBox
{
    public class ShowSimpleErrorMessageDialogWithHomeCheckboxOkButtonAppCmd : ApplicationCommandBase
    {
        #region Methods

        public override void Execute(object parameter)
        {
            try
            {
                var vm = parameter as SimpleErrorMessageDialogWithMoveHomeCheckboxViewModel;
                var myView = vm.View as Draviza.Piro.ViewModels.Views.ISimpleErrorMessageDialogWithMoveHomeCheckboxView;
                myView.Close();
            }
            catch (Exception ex)
            {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }
        #endregion
    }
}
