/*
 * Removes a mix component through the undo manager, so the removal can be undone. The parameter is
 * read as an ISelectable, and only its first selected item is used. It must be a
 * DetailMixComponentViewModel; otherwise nothing happens. Errors during lookup or removal surface
 * in the error dialog. The command is available whenever the robot-state UI behavior is enabled.
 */
using System;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Mixes;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ViewModels;


namespace Draviza.Piro.ViewModels.ApplicationCommands
{
  public class MixComponentRemoveAppCmd : ApplicationCommandBase
  {
    public MixComponentRemoveAppCmd(IApplicationController appCtrl) : base(appCtrl) { }

    public override void Execute(Object parameter)
    {
      CheckCanExecute(parameter);
      if (parameter != null)
      {
        try
        {
          var mComp = parameter as ISelectable;
          var items = mComp.SelectedItems();
          var item = items.FirstOrDefault() as DetailMixComponentViewModel;
          if (item != null)
          {
            MixComponentRemoveCommand cmd = new MixComponentRemoveCommand(_applicationController, 
              item.MixComponent, mComp);
            CUndoManager.GetInstance().Execute(cmd);
          }

        }
        catch (Exception e)
        {
          _applicationController.ShowErrorMessageDialog(e.Message, e);
        }
      }
    }


    public override bool CanExecute(object parameter)
    {
      if (!RobotStateToUIBehavior.Instance.IsEnabled) return false;

      return true;
    }
  }
}
