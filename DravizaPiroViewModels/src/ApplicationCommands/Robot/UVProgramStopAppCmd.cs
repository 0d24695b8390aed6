/*
 * Stops a running UV program and is enabled only in the RunningUV state. It sets the robot state
 * to Stopping and broadcasts a Stop status notification, leaving the final state change to the end
 * of the program's execution. Any exception is shown in the error dialog.
 */
using System;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.StatusEvents;

namespace Draviza.Piro.ViewModels.ApplicationCommands.Robot
{
  public class UVProgramStopAppCmd : ApplicationCommandBase
  {
    public UVProgramStopAppCmd(IApplicationController appCtrl): base(appCtrl)
    {

    }
    public UVProgramStopAppCmd()
    {

    }

    public override bool CanExecute(object parameter)
    {
      if (_applicationController.RobotState == RobotState.RunningUV)
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// The execution handler stops the program; its end gives the robot its state back.
    /// </summary>
    public override void Execute(object parameter)
    {
      try
      {
        CheckCanExecute(parameter);
        _applicationController.RobotState = RobotState.Stopping;
        _applicationController.NotifyStatus(StatusNotification.Stop, new StatusNotificationObjectBase());
      }
      catch (Exception e)
      {
        _applicationController.ShowErrorMessageDialog(e.Message, e);
      }
    }
  }
}
