/*
 * Collects a serial number in a dialog. The OK command receives the robot API, the controller and
 * this view model, and Cancel just closes the dialog.
 */
using System.ComponentModel.Composition;
using System.Waf.Applications;
using System.Windows.Input;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.RobotService.RobotAPI.Interface;
using Draviza.Piro.ViewModels.ApplicationCommands.DialogMessageBox;
using Draviza.Piro.ViewModels.Views.Dialogs;

namespace Draviza.Piro.ViewModels.ViewModels.Dialogs
{
    /// <summary>
    /// Asks for the serial number of the robot whose mainboard parameters are restored; OK restores
    /// them from that robot's backup.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class RestoreMainboardParametersEnterSerialNumberViewModel : ViewModel<IRestoreMainboardParametersEnterSerialNumberView>
    {
        [ImportingConstructor]
        public RestoreMainboardParametersEnterSerialNumberViewModel(IRestoreMainboardParametersEnterSerialNumberView view, IApplicationController appCtrl, IRobotAPI robotApi)
            : base(view)
        {
            // Starts as an empty string rather than null.
            SerialNumber = string.Empty;
            OkCommand = new EnterMainboardSerialNumberOkAppCmd(robotApi, appCtrl, this);
            CancelCommand = new DelegateCommand(Close);
        }

        public ICommand OkCommand { get; private set; }

        public ICommand CancelCommand { get; private set; }

        public string SerialNumber { get; set; }

        public void ShowDialog(object owner)
        {
            ViewCore.ShowDialog(owner);
        }

        public void Close()
        {
            // Used by Cancel, and reachable by the OK command, which holds this view model.
            ViewCore.Close();
        }
    }
}
