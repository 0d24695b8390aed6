/*
 * Stops a running robot project. Execute records a stop event in the project when a real robot is
 * connected, and refuses to stop a running project while the robot lid is open. Otherwise it sets
 * the state to Stopping, broadcasts a Stop status notification, writes to the robot session log
 * and clears the selection. CanExecute rules out continuous project runs and a fixed list of
 * states, including Stopping itself, Paused, and the UV and setup states.
 */
using System;
using Draviza.Common.Texts;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.StatusEvents;
using Draviza.Piro.AppController.UndoManagerCommands;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.ExecutedEvents;
using Draviza.Piro.RobotService.PathFinder;
using Draviza.Piro.RobotService.RobotAPI.Interface;
using Draviza.Piro.RobotService.RobotSessionLogging;

namespace Draviza.Piro.ViewModels.ApplicationCommands.Robot
{
  public class RobotStopAppCmd : ApplicationCommandBase
  {
    /// <summary>
    /// Warning text shown when a stop is requested while the project is running and the lid is
    /// open; it is resolved once per instance from the module texts.
    /// </summary>
    private string _closeLidMessage;
    private ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "RobotStopAppCmd");

    public RobotStopAppCmd(IApplicationController appCtrl): base(appCtrl)
    {
      _closeLidMessage = _moduleTexts.GetText("CloseLidBeforeStartMsg", "Please close the robot lid before starting the project.");
    }

    public RobotStopAppCmd()
    {
      _closeLidMessage = _moduleTexts.GetText("CloseLidBeforeStartMsg", "Please close the robot lid before starting the project.");
    }

    /// <summary>
    /// Ties the command to WPF's CommandManager.RequerySuggested, so bound controls re-evaluate
    /// CanExecute whenever WPF suggests a requery, for example after user input, rather than
    /// waiting for an explicit event.
    /// </summary>
    public override event EventHandler CanExecuteChanged
    {
      add { System.Windows.Input.CommandManager.RequerySuggested += value; }
      remove { System.Windows.Input.CommandManager.RequerySuggested -= value; }
    }

    public override void Execute(object parameter)
    {
      CheckCanExecute(parameter);
      try
      {
        ApplicationContext applicationContext =
          ApplicationContext.Context();

        var robotAPI = 
          applicationContext.CompositionContainer.GetExportedValue<IRobotAPI>();
        
        // The stop event is recorded only outside virtual mode and only while connected. It is
        // registered before the lid check below, so it is also recorded when the stop is then
        // refused.
        if(!ExecutionParamHolder.GetInstance().IsVirtualMode)
        if (robotAPI.IsConnected)
        {
          RobotExecutionStopEvent stopEvent = new RobotExecutionStopEvent();
          _applicationController.GetCurrentProject().RegisterExecutionEvent(stopEvent);
        }

        if (_applicationController.RobotState == Draviza.Piro.AppController.RobotState.Running && robotAPI.IsConnected && robotAPI.IsLidOpen())
        {
          _applicationController.ShowWarningMessageDialog(_closeLidMessage, noCancelButton: false);
          return;
        }

        // The state is set before the notification, so handlers of the Stop notification already
        // see Stopping.
        _applicationController.RobotState = RobotState.Stopping;
        _applicationController.NotifyStatus(StatusNotification.Stop,
                                            new StatusNotificationObjectBase());

        //Log stop on robot execution
        var sessionLogger = RobotSessionLogger.GetLogger();
        sessionLogger.LogInfo("Stop button pressed...");

        //Deselect items
        var removeSelectionCmd = new SelectAndDeselectItemCommand(_applicationController, 
          _applicationController.GetCurrentProject(), false, this);
        removeSelectionCmd.Execute();
      }
      catch (Exception e)
      {
        _applicationController.ShowErrorMessageDialog(e.Message, e);
      }
    }

    public override Boolean CanExecute(object parameter)
    {
      try
      {
        ApplicationContext applicationContext =
        ApplicationContext.Context();

        // Continuous project runs cannot be stopped by this command, whatever the robot state.
        if (_applicationController.IsContinuousProjectRun) return false;

        // Any state not listed here, such as Running, enables the command.
        if ((_applicationController.RobotState == Draviza.Piro.AppController.RobotState.Stopping) ||
            (_applicationController.RobotState == RobotState.Closed) 
            || _applicationController.RobotState == RobotState.Paused 
            || _applicationController.RobotState == RobotState.RunningUV
            || _applicationController.RobotState == RobotState.RobotError
            || _applicationController.RobotState == RobotState.UserError 
            || _applicationController.RobotState == RobotState.HwSet
            || _applicationController.RobotState == RobotState.SetupModeHw 
            || _applicationController.RobotState == RobotState.SetupModeSw)
        {
          return false;
        }
        return true;
      }
      catch (Exception e)
      {
        _applicationController.ShowErrorMessageDialog(e.Message, e);
        return false;
      }
    }
  }
}
