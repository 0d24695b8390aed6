using System;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.LogicExecutor;
using Draviza.Piro.ViewModels.ViewModels;

namespace Draviza.Piro.ViewModels.ApplicationCommands {
    public class ZoomInApplicationCommand : ApplicationCommandBase {
        /// <summary>
        /// There should be only one WFE in application
        /// </summary>
        private static WorkspaceFrameworkElement _wfe;

        public ZoomInApplicationCommand(IApplicationController ctrl) : base(ctrl) {
            try {
                // The element is taken from the MEF container only once, and only when the
                // container exists; otherwise it stays null until a later instance finds it.
                if (_wfe == null && ApplicationContext.Context().CompositionContainer != null) {
                    _wfe =
                        ApplicationContext.Context().CompositionContainer.GetExportedValue<WorkspaceFrameworkElement>();
                }
            }
            catch (Exception ex) {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }

        public ZoomInApplicationCommand() {
            try {
                if (_wfe == null && ApplicationContext.Context().CompositionContainer != null) {
                    _wfe =
                        ApplicationContext.Context().CompositionContainer.GetExportedValue<WorkspaceFrameworkElement>();
                }
            }
            catch (Exception ex) {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }

        /// <summary>
        /// Determines whether the command can be executed in its current state.
        /// </summary>
        /// <param name="parameter">
        /// Data used by the command. If the command does not require data to be passed, this object can
        /// be set to null.
        /// </param>
        /// <returns> true if this command can be executed; otherwise, false. </returns>
        public override bool CanExecute(object parameter) {
            // Zoom in is enabled only while the mouse-wheel zoom executor says that further
            // zooming is possible.
            ZoomInOutMouseWheelLogicExecutor executor
                = _wfe.GetLogicExecutorForType(
                    typeof (ZoomInOutMouseWheelLogicExecutor)) as ZoomInOutMouseWheelLogicExecutor;
            return executor != null && executor.CanZoomIn;
        }

        /// <summary>
        /// Executes zoom in operation
        /// </summary>
        /// <param name="parameter"></param>
        public override void Execute(object parameter) {
            // The can-execute check runs first, so Execute fails in the same way as CanExecute
            // when the command is disabled.
            CheckCanExecute(parameter);
            try {
                _wfe.ZoomIn();
            }
            catch (Exception ex) {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }
    }
}
