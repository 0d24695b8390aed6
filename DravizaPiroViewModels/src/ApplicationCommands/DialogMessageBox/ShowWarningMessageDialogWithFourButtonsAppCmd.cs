/*
 * Shows a modal warning dialog with four buttons for the info object passed as the command
 * parameter. The view comes from the composition container and is wrapped in a new view model that
 * receives the info, so each call builds a fresh view model around that view. Any exception while
 * resolving or showing the dialog is reported through the application controller's error dialog.
 */
using System;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.MessageDialogInfos;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ViewModels.Dialogs;
using Draviza.Piro.ViewModels.Views;

namespace Draviza.Piro.ViewModels.ApplicationCommands.DialogMessageBox
{
  public class ShowWarningMessageDialogWithFourButtonsAppCmd : ApplicationCommandBase
  {
    public ShowWarningMessageDialogWithFourButtonsAppCmd(IApplicationController appCtrl)
      : base(appCtrl)
    {
    }
    public ShowWarningMessageDialogWithFourButtonsAppCmd()
    {
    }

    public override void Execute(object parameter)
    {
      try
      {
        WarningMessageDialogWithFourButtonsInfo parms = parameter as WarningMessageDialogWithFourButtonsInfo;
        var compContainer = ApplicationContext.Context().CompositionContainer;
        IWarningMessageDialogWithFourButtonsView view =
          compContainer.GetExportedValue<IWarningMessageDialogWithFourButtonsView>();
        var viewModel =
          new WarningMessageDialogWithFourButtonsViewModel(view, _applicationController)
            { WarningMessageDialogInfo = parms };
        viewModel.ShowDialog();
      }
      catch (Exception e)
      {
        _applicationController.ShowErrorMessageDialog(e.Message, e);
      }
    }
  }
}
