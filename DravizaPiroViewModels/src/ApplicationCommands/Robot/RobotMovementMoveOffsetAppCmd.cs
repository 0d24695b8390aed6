/*
 * Shifts the target coordinates held in the RobotMovementViewModel by its StepSize along one axis.
 * Execute maps "x+", "y-" and so on to adding StepSize to, or subtracting it from, RobotXPos,
 * RobotYPos or RobotZPos. The command itself never calls the robot API; it only changes those view
 * model properties. CanExecute requires a connected robot whose state is Ready.
 */
using System;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.RobotService.RobotAPI.Interface;
using Draviza.Piro.ViewModels.ViewModels.Robot;

namespace Draviza.Piro.ViewModels.ApplicationCommands.Robot {
    public class RobotMovementMoveOffsetAppCmd : ApplicationCommandBase {
        private IRobotAPI _robotApi;
        private RobotMovementViewModel _viewModel;

        public RobotMovementMoveOffsetAppCmd(IApplicationController appCtrl, IRobotAPI robotApi,
                                             RobotMovementViewModel viewModel) : base(appCtrl) {
            _viewModel = viewModel;
            _robotApi = robotApi;
        }

        /// <summary>For beautiful injection of the dependencies</summary>
        public RobotMovementMoveOffsetAppCmd() {
            ApplicationContext appContext = ApplicationContext.Context();
            _robotApi = appContext.CompositionContainer.GetExportedValue<IRobotAPI>();
        }

        public override void Execute(object parameter) {
            try {
                if (parameter == null) {
                    return;
                }
                // Lower-casing makes the direction case-insensitive, and an unrecognised direction
                // leaves every coordinate unchanged.
                string direction = parameter.ToString().ToLower();

                switch (direction) {
                    case "x+":
                        // Example: with RobotXPos 1000 and StepSize 50, "x+" gives 1050 and "x-"
                        // gives 950.
                        _viewModel.RobotXPos += _viewModel.StepSize;
                        break;
                    case "x-":
                        _viewModel.RobotXPos -= _viewModel.StepSize;
                        break;
                    case "y+":
                        _viewModel.RobotYPos += _viewModel.StepSize;
                        break;
                    case "y-":
                        _viewModel.RobotYPos -= _viewModel.StepSize;
                        break;
                    case "z+":
                        _viewModel.RobotZPos += _viewModel.StepSize;
                        break;
                    case "z-":
                        _viewModel.RobotZPos -= _viewModel.StepSize;
                        break;
                    default:
                        return;
                }
            }
            catch (Exception ex) {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }


        public override bool CanExecute(object parameter) {
            try {
                // This requires the Ready state exactly, which is stricter than the calibration
                // jog command; that one only excludes Processing.
                if (_robotApi.IsConnected && _applicationController.RobotState == RobotState.Ready) {
                    return true;
                }
            }
            catch (Exception ex) {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
            return false;
        }
    }
}
