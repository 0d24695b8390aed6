/*
 * Jogs the robot around a fixed calibration point in steps of 100 and keeps the accumulated
 * offset. Execute maps a direction string such as "x+" or "z-" to a change in one offset field. It
 * then waits until the robot has no job running, moves slowly to the calibration point plus all
 * three offsets, and updates the CalibrationViewModel if there is one. The offsets are stored in
 * this instance and exposed through XOffset, YOffset and ZOffset, so they build up across calls
 * for as long as the command object lives. CanExecute allows moves only while the robot is
 * connected and not processing.
 */
using System;
using System.Threading;
using Draviza.Common.Texts;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.RobotService;
using Draviza.Piro.RobotService.Communication;
using Draviza.Piro.RobotService.Exceptions;
using Draviza.Piro.RobotService.RobotAPI.Interface;
using Draviza.Piro.ViewModels.ViewModels.Robot;

namespace Draviza.Piro.ViewModels.ApplicationCommands.Robot {
    public class RobotCalibrationMoveOffsetAppCmd : ApplicationCommandBase {
        private IRobotAPI _robotApi;
        private CalibrationViewModel _viewModel;

        ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "RobotCalibrationMoveOffsetAppCmd");

        // calibration point
        private int _x = 275000;
        private int _y = 95000;
        private int _z = 117000;
        
        /// <summary>
        /// Accumulated offsets from the calibration point. Each call changes one of them by ±100,
        /// and nothing in this class resets them.
        /// </summary>
        private int _xOffset;
        private int _yOffset;
        private int _zOffset;


        public RobotCalibrationMoveOffsetAppCmd(IApplicationController appCtrl, CalibrationViewModel viewModel)
            : base(appCtrl) {
            var appContext = ApplicationContext.Context();
            _robotApi = appContext.CompositionContainer.GetExportedValue<IRobotAPI>();

            _viewModel = viewModel;
        }

        /// <summary>For beautiful injection of the dependencies</summary>
        public RobotCalibrationMoveOffsetAppCmd() {
            ApplicationContext appContext = ApplicationContext.Context();
            _robotApi = appContext.CompositionContainer.GetExportedValue<IRobotAPI>();
        }

        public override void Execute(object parameter) {
            try {
                if (parameter == null) {
                    return;
                }
                // Lower-casing makes the direction case-insensitive, so "X+" works like "x+". An
                // unknown string returns before any offset changes or any movement.
                string direction = parameter.ToString().ToLower();

                PositionXYZ targetPos;
                switch (direction) {
                    case "x+":
                        _xOffset += 100;
                        break;
                    case "x-":
                        _xOffset -= 100;
                        break;
                    case "y+":
                        _yOffset += 100;
                        break;
                    case "y-":
                        _yOffset -= 100;
                        break;
                    case "z+":
                        _zOffset += 100;
                        break;
                    case "z-":
                        _zOffset -= 100;
                        break;
                    default:
                        return;
                }

                // Example: after two "x+" calls and one "z-" call, the target is (275200, 95000,
                // 116900). The offset is changed before the move, so if the move throws, the
                // stored offset still includes the step.
                targetPos = new PositionXYZ(_x + _xOffset, _y + _yOffset, _z + _zOffset);
                // This polls every 50 ms until the current job ends and blocks the calling thread
                // while it waits.
                while (_robotApi.IsProcessingJob) {
                    Thread.Sleep(50);
                }
                _robotApi.MoveToPosition(targetPos, RobotSpeedDef.Slow);


                // The parameterless constructor leaves _viewModel null, so the robot can move with
                // no view to update.
                if(_viewModel != null) {
                    _viewModel.NotifyOffsetPropertiesChanged();
                    _viewModel.IsAtLeastOneAxisChanged = true;
                    _viewModel.IsCalibrationPositionReached = true;
                }
            }
            catch (DeviceServiceDisconnectedException) {
                // A lost connection gets a plain warning without exception details. This catch
                // must stay ahead of the general Exception clause.
                _applicationController.ShowWarningMessageDialog(_moduleTexts.GetText("Disconnected", "Connection to device lost."), false);
            }
            catch (Exception ex) {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }


        public override bool CanExecute(object parameter) {
            // If the connection query throws, the error is reported and the command counts as not
            // executable.
            try {
                if (_robotApi.IsConnected && _applicationController.RobotState != RobotState.Processing) {
                    return true;
                }
            }
            catch (Exception ex) {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
            return false;
        }

        public int XOffset {
            get { return this._xOffset; }
        }

        public int YOffset {
            get { return this._yOffset; }
        }

        public int ZOffset {
            get { return this._zOffset; }
        }
    }
}
