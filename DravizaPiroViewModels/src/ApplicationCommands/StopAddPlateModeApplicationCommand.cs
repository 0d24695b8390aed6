/*
 * Leaves add-plate mode. It clears the plate chosen from the ribbon, unchecks the move-objects
 * toggle, removes the cursor override and tells the main window view model to refresh the
 * dependent bindings. It is available only when the controller is enabled for the current robot
 * state and the project is not password protected.
 */
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.ViewModels.ApplicationCommands
{
    public class StopAddPlateModeApplicationCommand : ApplicationCommandBase
    {

        public StopAddPlateModeApplicationCommand(IApplicationController appCtrl)
            : base(appCtrl)
        {
        }

        public StopAddPlateModeApplicationCommand()
        {
        }

        public override void Execute(object parameter)
        {
            CheckCanExecute(parameter);
            _applicationController.SelectedPlateFromRibbonMenu = null;
            _applicationController.IsMoveObjectsToggleButtonChecked = false;
            // Setting Mouse.OverrideCursor to null removes the application-wide cursor override.
            System.Windows.Input.Mouse.OverrideCursor = null;

            ApplicationContext ac = ApplicationContext.Context();
            var mvm = ac.CompositionContainer.GetExportedValue<ViewModels.MainWindowViewModel>();
            // These are raised by name on the main window view model so that bindings to these
            // three properties read them again after the controller changes above.
            mvm.NotifyPropertyChanged("IsMoveObjectsToggleButtonChecked");
            mvm.NotifyPropertyChanged("CanUserSelectPlate");
            mvm.NotifyPropertyChanged("CanUseFunctionalAreaDropDown");
        }

        public override bool CanExecute(object parameter)
        {
            if (_applicationController.IsEnabledForCurrentRobotState == false)
            {
                return false;
            }
            return _applicationController.GetCurrentProject().IsPasswordProtected == false;
        }
    }
}
