using Draviza.Piro.AppController;
using Draviza.Piro.AppController.Interfaces;

namespace Draviza.Piro.ViewModels.ApplicationCommands.Robot
{
  /// <summary>
  /// Enabled only while a UV program is running.
  /// </summary>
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
  }
}
