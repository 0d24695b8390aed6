using System;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.MessageDialogInfos;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ViewModels.Dialogs;
using Draviza.Piro.ViewModels.Views;

namespace Draviza.Piro.ViewModels.ApplicationCommands.DialogMessageBox
{
  /// <summary>
  /// Shows the two-button warning dialog described by the info object passed as parameter; the
  /// button clicked is written back to the info.
  /// </summary>
  public class ShowWarningMessageDialogWithTwoButtonsAppCmd : ApplicationCommandBase
  {
    public ShowWarningMessageDialogWithTwoButtonsAppCmd(IApplicationController appCtrl)
      : base(appCtrl)
    {
    }

    public override void Execute(object parameter)
    {
      try
      {
        var view = ApplicationContext.Context().CompositionContainer.GetExportedValue<IWarningMessageDialogWithTwoButtonsView>();
        var viewModel = new WarningMessageDialogWithTwoButtonsViewModel(view, _applicationController)
          { WarningMessageDialogInfo = parameter as WarningMessageDialogWithTwoButtonsInfo };
        viewModel.ShowDialog();
      }
      catch (Exception e)
      {
        _applicationController.ShowErrorMessageDialog(e.Message, e);
      }
    }
  }
}
