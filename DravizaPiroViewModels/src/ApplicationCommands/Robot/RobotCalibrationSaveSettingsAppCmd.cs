/*
 * Writes a new calibration position to the robot after the user confirms. On OK with a connected
 * robot, Execute converts the view model's millimetre offsets, adds them to the robot's current
 * calibration position and calls CalibrateAtPosition, then closes the calibration view. OK without
 * a connection, or a disconnect exception during the call, shows a disconnection message box
 * instead. The finally block always disposes the calibration-utility renderer in the workspace, so
 * the example baseplate is removed from the drawing on every path. CanExecute requires a
 * connection, a robot that is not processing, and the view model's CanSaveCalibrationPosition.
 */
using System;
using System.Waf.Applications;
using System.Windows;
using Draviza.Common.Texts;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.RobotService;
using Draviza.Piro.RobotService.Exceptions;
using Draviza.Piro.RobotService.RobotAPI.Interface;
using Draviza.Piro.ViewModels.Renderer;
using Draviza.Piro.ViewModels.ViewModels;
using Draviza.Piro.ViewModels.ViewModels.Robot;

namespace Draviza.Piro.ViewModels.ApplicationCommands.Robot {
    public class RobotCalibrationSaveSettingsAppCmd : ApplicationCommandBase {
        private CalibrationViewModel _calibrationViewModel;
        private IRobotAPI _robotApi;

        ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "RobotCalibrationSaveSettingsAppCmd");
        /// <summary>
        /// Scales the view model's millimetre offsets into the integer units of CalibrationPosition
        /// before the two are added.
        /// </summary>
        private static readonly int MmToUmFactor = 1000;


        public RobotCalibrationSaveSettingsAppCmd(IApplicationController appCtrl, CalibrationViewModel viewModel)
            : base(appCtrl) {
            _calibrationViewModel = viewModel;
            _robotApi =
                ApplicationContext.Context().CompositionContainer.GetExportedValue<IRobotAPI>();
        }

        ///<summary>For exception handling when not initializing via Constructors, like in unit tests.</summary>
        public RobotCalibrationSaveSettingsAppCmd(CalibrationViewModel viewModel) {
            _calibrationViewModel = viewModel;
            _robotApi =
                ApplicationContext.Context().CompositionContainer.GetExportedValue<IRobotAPI>();
        }

        public override void Execute(object parameter) {
            try {

                string confirmationMessage = _moduleTexts.GetText("ConfirmSavingCalibrationPosition",
                                                                          "You are going to overwrite the current calibration values. Please click Ok to continue or Cancel to abort.");
                MessageBoxResult result = MessageBox.Show(confirmationMessage, ApplicationInfo.ProductName,
                                                          MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);

                // Cancel, or closing the box, changes nothing; only the cleanup in finally runs.
                if (result == MessageBoxResult.OK && _robotApi.IsConnected) {
                   
                    // Example: an XOffsetMm of 0.25 gives 250, which is added to
                    // CalibrationPosition.X. The int cast truncates toward zero, so a product of
                    // -1.7 becomes -1.
                    int x = (int)(_calibrationViewModel.XOffsetMm*MmToUmFactor) + _robotApi.CalibrationPosition.X;
                    int y = (int)(_calibrationViewModel.YOffsetMm*MmToUmFactor) + _robotApi.CalibrationPosition.Y;
                    int z = (int) (_calibrationViewModel.ZOffsetMm*MmToUmFactor) + _robotApi.CalibrationPosition.Z;

                    _robotApi.CalibrateAtPosition(new PositionXYZ(x, y, z));
                    // The view closes only after CalibrateAtPosition returns; if it throws, the
                    // view stays open.
                    _calibrationViewModel.Close();
                }
                else if (result == MessageBoxResult.OK && !_robotApi.IsConnected) {
                    ShowDisconnectionErrorMessage();
                }

            }
            catch (DeviceServiceDisconnectedException) {
                ShowDisconnectionErrorMessage();
            }
            catch (Exception ex) {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
            finally {
                // deselect the example baseplate:
                ApplicationContext appContext = ApplicationContext.Context();
                WorkspaceFrameworkElement workspaceFrameworkElement = appContext.CompositionContainer.GetExportedValue<WorkspaceFrameworkElement>();

                IObjectRenderer renderObject = workspaceFrameworkElement.Renderer.GetObjectRenderer(RendererType.CalibrationUtility, false);
                // This runs on every path, including Cancel and errors, so the calibration
                // graphics are removed even when nothing was saved.
                renderObject.DisposeRenderer();
            }
        }

        /// <summary>
        /// Shared by the no-connection branch and the disconnect exception, so both cases show the
        /// same text.
        /// </summary>
        private void ShowDisconnectionErrorMessage() {
            string messageText = _moduleTexts.GetText("UnableToSaveCalibrationPosition_ConnectionLost",
                                                                 "The calibration operation cannot be completed because no device is connected.");
            MessageBox.Show(messageText, ApplicationInfo.ProductName, MessageBoxButton.OK, MessageBoxImage.Error);
        }


        public override bool CanExecute(object parameter) {
            try {
                // All three conditions must hold. Any exception is reported and leaves the command
                // disabled.
                if (_robotApi.IsConnected && _applicationController.RobotState != RobotState.Processing &&
                    _calibrationViewModel.CanSaveCalibrationPosition) {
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
