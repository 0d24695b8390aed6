using System;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.ViewModels.ViewModels;

namespace Draviza.Piro.ViewModels.ApplicationCommands
{
    /// <summary>
    /// The base of the commands that run one undoable step made from their parameter or the
    /// selection; a failure is shown as an error. By default allowed while editing is
    /// (RobotStateToUIBehavior: no password protection, no run under way).
    /// </summary>
    public abstract class UndoableAppCmdBase : ApplicationCommandBase
    {
        protected UndoableAppCmdBase(IApplicationController appCtrl)
            : base(appCtrl)
        {
        }

        /// <summary>
        /// Returns the step to run, or null when there is nothing to do.
        /// </summary>
        protected abstract CUndoableCommand CreateCommand(object parameter);

        public override bool CanExecute(object parameter)
        {
            return RobotStateToUIBehavior.Instance.IsEnabled;
        }

        public override void Execute(object parameter)
        {
            CheckCanExecute(parameter);
            try
            {
                CUndoableCommand command = CreateCommand(parameter);
                if (command != null)
                    CUndoManager.GetInstance().Execute(command);
            }
            catch (Exception ex)
            {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }
    }
}
