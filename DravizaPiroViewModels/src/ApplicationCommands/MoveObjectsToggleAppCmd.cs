/*
 * Switches move-objects mode on or off. Execute reads the new state from the parameter and resets
 * the workspace element through its ResetCommand. It then writes the state to both the application
 * controller and the main window view model, and refreshes every property of that view model.
 * CanExecute allows the toggle only when the current robot state permits it, and, once a project
 * is loaded, only when that project is not password protected. Failures in Execute are shown in an
 * error dialog.
 */
using System;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.ViewModels.ViewModels;
using Draviza.Piro.Domain;

namespace Draviza.Piro.ViewModels.ApplicationCommands
{
    public class MoveObjectsToggleAppCmd : ApplicationCommandBase
    {
        /// <summary> Constructor. </summary>
        public MoveObjectsToggleAppCmd(IApplicationController appCtrl)
            : base(appCtrl)
        {
        }

        public MoveObjectsToggleAppCmd(): base()
        {
        }

        /// <summary>
        /// Execute action defined in this command.
        /// </summary>
        public override void Execute(object parameter)
        {
            CheckCanExecute(parameter);
            try
            {
                ApplicationContext appCtx = ApplicationContext.Context();
                MainWindowViewModel vm = appCtx.CompositionContainer.GetExportedValue<MainWindowViewModel>();
                // The parameter must be a boxed bool, such as a toggle button's IsChecked value;
                // any other value throws here and ends in the error dialog.
                bool isChecked = (bool)parameter;

                WorkspaceFrameworkElement wff = appCtx.CompositionContainer.GetExportedValue<WorkspaceFrameworkElement>();

                // The workspace reset runs before either copy of the flag changes.
                wff.ResetCommand.Execute(null);
                // The flag is kept in two places, the controller and the main window view model,
                // and both are set to the same value.
                _applicationController.IsMoveObjectsToggleButtonChecked = isChecked;
                vm.IsMoveObjectsToggleButtonChecked = isChecked;
                vm.RaiseAllPropertiesChanged();
            }
            catch (Exception exc)
            {
                _applicationController.ShowErrorMessageDialog(exc.Message, exc);
            }
        }

        /// <summary>
        /// Define whether this command can execute the requested action.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            try
            {
                Project currentProject = _applicationController.GetCurrentProject();
                // Without a loaded project only the robot state decides, because the password
                // check needs a project to read.
                if (currentProject == null)
                {
                    return _applicationController.IsEnabledForCurrentRobotState;
                }
                else
                {
                    return _applicationController.IsEnabledForCurrentRobotState &&
                         !_applicationController.GetCurrentProject().IsPasswordProtected;
                }
            }
            catch (Exception exc)
            {
                _applicationController.ShowErrorMessageDialog(exc.Message, exc);
                return true;
            }
        }

    }
}
