/*
 * Starts a continuous run that chains two projects on the robot, or resumes one from a pause.
 * Execute gets the robot API from the composition container and refuses to start while a connected
 * robot reports its lid open. Unless the robot is pausing, it discards a loaded tip through
 * DisposeTipJob, then rejects the start if either project has errors. Otherwise it clears the
 * controller's HasChanged flag and hands the run to the main window view model. CanExecute gates
 * the command on robot state and on the project and tip rack selection, and every exception is
 * shown in the error dialog instead of being thrown on.
 */
using System;
using Draviza.Piro.AppController;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ViewModels;
using Draviza.Piro.RobotService.RobotAPI.Interface;
using Draviza.Piro.RobotService.RobotExecution.SequentialWorkflows.Jobs;
using Draviza.Common.Texts;
using Misc = Draviza.Piro.ViewModels.ViewModels.Misc;

namespace Draviza.Piro.ViewModels.ApplicationCommands.ContinuousProjectRun
{
    public class ContinuousProjectRunStartRobotAppCmd : ApplicationCommandBase
    {
        #region fields

        /// <summary>
        /// Main window view model that holds both chained projects and the chosen source and target
        /// tip racks, and performs the actual load-and-run step.
        /// </summary>
        private readonly MainWindowViewModel _viewModel;
        /// <summary>
        /// Texts for this command's warning dialogs; each lookup below passes an English text
        /// alongside its key.
        /// </summary>
        private readonly ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "ContinuousProjectRunStartRobotAppCmd");

        #endregion

        #region constructors

        public ContinuousProjectRunStartRobotAppCmd(MainWindowViewModel viewModel, Piro.AppController.Interfaces.IApplicationController appCtrl)
            : base(appCtrl)
        {
            _viewModel = viewModel;
        }

        #endregion
        #region methods

        public override void Execute(object parameter)
        {
            try
            {
                var context = ApplicationContext.Context();

                var robotAPI = context.CompositionContainer.GetExportedValue<IRobotAPI>();
                // useHome is true for any robot state except Pausing, so a start from Ready gives
                // true and a resume from Pausing gives false. It decides whether a loaded tip is
                // disposed here and is also passed on to LoadNextContinuousProjectAndExecuteIt.
                var useHome = (_applicationController.RobotState != RobotState.Pausing) ? true : false;

                // The lid and tip checks run only while the robot API reports a connection;
                // without one both are skipped and the start goes ahead.
                if (robotAPI.IsConnected && robotAPI.IsLidOpen())
                {
                    _applicationController.ShowWarningMessageDialog(_moduleTexts.GetText("CloseLidBeforeStartMsg", "Please close the robot lid before starting the project."), false);
                    return;
                }

                if (robotAPI.IsConnected && robotAPI.IsTipLoaded())
                {
                    if (useHome)
                    {
                        try
                        {
                            // The tip is disposed synchronously before the run starts; if the job
                            // throws, its error is shown and the command returns without starting
                            // the run.
                            var disposeTipJob = new DisposeTipJob();
                            disposeTipJob.Init(_applicationController, robotAPI);
                            disposeTipJob.Execute();
                        }
                        catch (Exception ex)
                        {
                            _applicationController.ShowErrorMessageDialog(ex.Message, ex);
                            return;
                        }
                    }
                }

                // Both projects are checked together, so errors in either one are enough to block
                // the start.
                if (_viewModel.ContinuousProjectRunProject1.HasErrors || _viewModel.ContinuousProjectRunProject2.HasErrors)
                {
                    _applicationController.ShowWarningMessageDialog(_moduleTexts.GetText("oneOfTheContinuousProjectRunProjectsHasErrors", "At least one of the selected projects has errors. Please check both projects and eliminate any error."), false);
                    return;
                }

                _applicationController.HasChanged = false;
                _viewModel.LoadNextContinuousProjectAndExecuteIt(useHome);
            }
            catch (Exception ex)
            {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }

        /// <summary>
        /// Enabled in two cases: the robot is Ready and both projects and both tip racks are
        /// chosen, or the robot is Pausing during a continuous run, so the same command also serves
        /// as Continue.
        /// </summary>
        public override Boolean CanExecute(object parameter)
        {
            try
            {
                if (_applicationController.RobotState != RobotState.Ready)
                {
                    // Case 1: user interaction: the user is expected to press Continue (Continuous Project Run)
                    if (_applicationController.RobotState == RobotState.Pausing)
                    {
                        var context = ApplicationContext.Context();
                        var robotExecController = context.GetInstance<Misc.RobotExecutionControllerViewModel>();
                        // A pause in any other kind of run leaves this command disabled.
                        if (robotExecController.ControllerState == Misc.RobotExecutionControllerViewModel.RobotControllerState.ExecutingContinuousProjectRun ||
                            robotExecController.ControllerState == Misc.RobotExecutionControllerViewModel.RobotControllerState.PausingContinuousProjectRun)
                            return true;
                    }

                    return false; // disallow execute case
                }

                if (_viewModel.ContinuousProjectRunProject1 != null && _viewModel.ContinuousProjectRunProject2 != null &&
                _viewModel.ContinuousProjectRunSelectedSourceTipRack != null && _viewModel.ContinuousProjectRunSelectedTargetTipRack != null)
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
            // Reached only after an exception, so a check that fails to evaluate disables the
            // command.
            return false;
        }
        #endregion
    }
}
