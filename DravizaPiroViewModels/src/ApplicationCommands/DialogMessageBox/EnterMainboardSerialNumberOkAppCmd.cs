/*
 * Handles confirming the serial number entered in the mainboard-restore dialog. After checking the
 * entered number, it looks for a backup file named after that serial number in a Backup folder
 * under the branding's application data path. If there is no such file and the user confirms with
 * OK, it writes only the upper-cased serial number and device type to the robot, updates the
 * application's robot parameters and raises a data-changed notification. If the file exists and a
 * second confirmation is given, the robot API writes the stored parameters from that file.
 * CanExecute offers the command only for a connected robot while the shared UI enable state allows
 * it.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Draviza.Common.Texts;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.MessageDialogInfos;
using Draviza.Piro.AppController.Services;
using Draviza.Piro.Domain;
using Draviza.Piro.RobotService.RobotAPI.Interface;
using Draviza.Common.Utils;
using Draviza.Piro.ViewModels.ViewModels;
using Draviza.Piro.ViewModels.ViewModels.Dialogs;
using BrandingService = Draviza.Piro.AppController.Services.BrandingService;


namespace Draviza.Piro.ViewModels.ApplicationCommands.DialogMessageBox
{
    public class EnterMainboardSerialNumberOkAppCmd : ApplicationCommandBase
    {
        /// <summary>
        /// Supplies the typed serial number. It is closed after a completed restore or a cancelled
        /// overwrite, but left open when the number is rejected or the no-backup prompt is
        /// cancelled.
        /// </summary>
        RestoreMainboardParametersEnterSerialNumberViewModel _viewModel;
        private readonly IRobotAPI _robotApi;
        /// <summary>
        /// Static and created by whichever constructor runs first, so all instances share one
        /// logger.
        /// </summary>
        private static Logger _logger;
        private ModuleTexts _moduleTexts = new ModuleTexts("Piro", "EnterMainboardSerialNumberOkAppCmd");

        #region construction

        public EnterMainboardSerialNumberOkAppCmd(IRobotAPI robotApi, IApplicationController appCtrl, RestoreMainboardParametersEnterSerialNumberViewModel viewModel)
            : base(appCtrl)
        {
            _viewModel = viewModel;
            _robotApi = robotApi;
            if (null == _logger)
            {
                _logger = new Logger(this, "EnterMainboardSerialNumberOkAppCmd");
            }
        }

        #endregion

        #region ApplicationCommand"

        /// <summary>
        /// Same setup as the constructor above, but no application controller is passed to the base
        /// class.
        /// </summary>
        public EnterMainboardSerialNumberOkAppCmd(IRobotAPI robotApi, RestoreMainboardParametersEnterSerialNumberViewModel viewModel)
        {
            _viewModel = viewModel;
            _robotApi = robotApi;
            if (null == _logger)
            {
                _logger = new Logger(this, "EnterMainboardSerialNumberOkAppCmd");
            }
        }

        #endregion

        public override void Execute(object parameter)
        {
            try
            {
                // Example: with ApplicationDataPath "D:\AppData" on Windows this gives
                // "D:\AppData\Backup\". The trailing separator lets the file name be appended
                // directly.
                string backupFolder = BrandingService.Branding.ApplicationDataPath + Path.DirectorySeparatorChar + "Backup" + Path.DirectorySeparatorChar;
                // The name uses the serial number exactly as typed, so "ab12" gives
                // "ab12_Backup_Parameter.csv", while the robot later receives the upper-cased
                // form.
                string backupFile = _viewModel.SerialNumber + "_Backup_Parameter.csv";

                string fileContent;

                bool serialNumberCorrect = true;
                OemBranding deviceType = OemBranding.Piro;
                if (_viewModel.SerialNumber.StartsWith("es", true, CultureInfo.CurrentCulture))
                {
                    serialNumberCorrect = false;
                }
                deviceType = OemBranding.ES;

                if (!serialNumberCorrect)
                {
                    string errorMessage = _moduleTexts.GetText("InvalidSerialNumberEntered", "The serial number you have entered is invalid. Please check the number for validity and try again.");
                    _applicationController.ShowWarningMessageDialog(errorMessage, false);
                    return;
                }

                // check if backup file exists.
                if (!File.Exists(backupFolder + backupFile))
                {
                    fileContent = _moduleTexts.GetText("MainboardParameterBackupFileDoesNotExist", "No mainboard parameter backup file exists which could be used to restore all parameter settings.Please click on OK if you want to set the serial number and leave other parameters at general default values. If not please click on Cancel.");
                    WarningMessageDialogWithTwoButtonsInfo warningMsgDlgInfo = new WarningMessageDialogWithTwoButtonsInfo(fileContent, _moduleTexts.GetText("OKBtn", "Ok"), _moduleTexts.GetText("CancelBtn", "Cancel"));
                    _applicationController.ShowWarningMessageDialogWithTwoButtons(warningMsgDlgInfo);

                    // Button2 is the Cancel button. Returning here keeps the dialog open so
                    // another serial number can be entered.
                    if (warningMsgDlgInfo.ButtonClicked == ButtonClicked.Button2)
                    {
                        return;
                    }

                    // The upper-cased serial number goes both to the robot and to the cached
                    // RobotParam, so the two match.
                    _robotApi.SetRobotSerialNumber(_viewModel.SerialNumber.ToUpper());
                    _robotApi.SetDeviceType(deviceType);
                    _applicationController.RobotParam.RobotSerialNumber = _viewModel.SerialNumber.ToUpper();
                    _applicationController.NotifyDataChanged(DataChangedEvents.SampleRackDefinitionChanged, DataChangedHint.NewSerialNumberOfRobotManueallyEntered, null, null, this, false);

                    string errorMsg = _moduleTexts.GetText("SuccessfullyWroteDefaultParametersMsg", "All data on the robot mainboard has been successfully set to default values.");
                    _applicationController.ShowInfoMessageDialog(errorMsg);
                    _viewModel.Close();
                    return;
                }

                //ask user if he really wants to perform write actions (input serial number is correct)
                string fileNameConfirmation = _moduleTexts.GetText("MainboardParameterBackupOverwriteConfirmation", "This step will overwrite the mainboard specific parameters and serial number with the last mainboard auto-backup. Do you really want to proceed?");
                WarningMessageDialogWithTwoButtonsInfo warningMessageDialogInfo = new WarningMessageDialogWithTwoButtonsInfo(fileNameConfirmation, _moduleTexts.GetText("OKBtn", "Ok"), _moduleTexts.GetText("CancelBtn", "Cancel"));
                _applicationController.ShowWarningMessageDialogWithTwoButtons(warningMessageDialogInfo);
                // Cancelling the overwrite closes the dialog, unlike cancelling the no-backup
                // prompt above.
                if (warningMessageDialogInfo.ButtonClicked == ButtonClicked.Button2)
                {
                    _viewModel.Close();
                    return;
                }

                // write to robot mainboard
                try
                {
                    //write parameter from backup file
                    _robotApi.SaveMainboardParametersToRobot(backupFolder + backupFile);

                    string dataWrittenMsg = _moduleTexts.GetText("SuccessfullyWroteLastBackupData", "All data has been successfully written to the robot mainboard.");
                    _applicationController.ShowInfoMessageDialog(dataWrittenMsg);
                }
                catch (Exception exception)
                {
                    // A failed write is only logged: no success message appears, and execution
                    // still reaches the Close call below.
                    _logger.ErrorException(exception.Message, exception);
                }

                _viewModel.Close();
            }
            catch (Exception ex)
            {
                // Anything thrown outside the inner write block, such as a dialog or robot API
                // failure in the no-backup path, is shown to the user in an error dialog.
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }

        public override bool CanExecute(object parameter)
        {
            // Requires a connected robot and RobotStateToUIBehavior.IsEnabled, which is false for
            // a password-protected project or a robot state the application controller does not
            // enable.
            if (!(_robotApi.IsConnected && RobotStateToUIBehavior.Instance.IsEnabled))
            {
                return false;
            }
            return true;
        }
    }
}
