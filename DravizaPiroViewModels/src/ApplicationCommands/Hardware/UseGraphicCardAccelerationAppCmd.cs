/*
 * Switches graphics-card acceleration on the main window view on or off. The new state comes from
 * the boolean command parameter and is written to the IMainWindowView taken from the composition
 * container.
 */
using System;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.Views;

namespace Draviza.Piro.ViewModels.ApplicationCommands.Hardware {
    public class UseGraphicCardAccelerationAppCmd : ApplicationCommandBase {
        public UseGraphicCardAccelerationAppCmd(IApplicationController appCtrl) : base(appCtrl) { }


        /// <summary>For beautiful injection of the dependencies</summary>
        public UseGraphicCardAccelerationAppCmd() {}


        /// <summary>
        /// This parameterless overload only checks whether the controller allows commands in the
        /// current robot state.
        /// </summary>
        public bool CanExecute() {
            if (!_applicationController.IsEnabledForCurrentRobotState) {
                return false;
            }
            return true;
        }

        public override void Execute(object parameter) {
            try {
                CheckCanExecute(parameter);
                ApplicationContext appContext = ApplicationContext.Context();
                IMainWindowView view = appContext.CompositionContainer.GetExportedValue<IMainWindowView>();

                // A parameter that is not a bool throws here. So does a null parameter. The
                // exception is caught below and shown in the error dialog.
                view.UseGraphicCardAcceleration = (bool) parameter;

            }
            catch (Exception ex) {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }
    }
}
