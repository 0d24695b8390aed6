/*
 * CanExecute and Execute both fetch the workspace from the composition container on each call
 * instead of holding it. CanExecute asks the workspace's mouse-wheel zoom executor, and Execute
 * calls the workspace's ZoomOut.
 */
using System;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.LogicExecutor;
using Draviza.Piro.ViewModels.ViewModels;

namespace Draviza.Piro.ViewModels.ApplicationCommands {
    /// <summary>
    /// Zooms the deck out, while the mouse-wheel zoom executor says that zooming out is possible.
    /// </summary>
    public class ZoomOutApplicationCommand : ApplicationCommandBase {
        public ZoomOutApplicationCommand(IApplicationController ctrl) : base(ctrl) {
        }

        /// <summary>
        /// Static and resolved anew on every access. If no workspace is exported, the container
        /// throws.
        /// </summary>
        private static WorkspaceFrameworkElement Workspace {
            get { return ApplicationContext.Context().CompositionContainer.GetExportedValue<WorkspaceFrameworkElement>(); }
        }

        public override bool CanExecute(object parameter) {
            ZoomInOutMouseWheelLogicExecutor executor
                = Workspace.GetLogicExecutorForType(typeof(ZoomInOutMouseWheelLogicExecutor)) as ZoomInOutMouseWheelLogicExecutor;
            // When no such executor is registered, the command stays disabled.
            return executor != null && executor.CanZoomOut;
        }

        public override void Execute(object parameter) {
            // CheckCanExecute sits outside the try, so whatever it throws does not reach the error
            // dialog.
            CheckCanExecute(parameter);
            try {
                Workspace.ZoomOut();
            }
            catch (Exception ex) {
                // A failure while zooming is shown with the exception's own message.
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }
    }
}
