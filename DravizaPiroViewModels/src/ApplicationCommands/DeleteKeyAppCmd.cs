/*
 * Lets the delete key trigger the same deletion as the delete button. Execute forwards to a
 * private DeleteButtonAppCmd built with the same controller and passes it the string "deleteKey".
 * CanExecute enables the key only while both the controller and RobotStateToUIBehavior.Instance
 * report the UI as enabled.
 */
using System;
using Draviza.Piro.ViewModels.ApplicationCommands;
using Draviza.Piro.ViewModels.ViewModels;

namespace Draviza.Piro.ViewModels.ApplicationCommands
{
    internal class DeleteKeyAppCmd : ApplicationCommandBase
    {
        #region fields
        private DeleteButtonAppCmd _deleteCommand;
        #endregion

        #region constructors

        public DeleteKeyAppCmd(Piro.AppController.Interfaces.IApplicationController appCtrl) : base(appCtrl) 
        {
            _deleteCommand = new DeleteButtonAppCmd(appCtrl);
        }

        #endregion

        #region methods
        public override void Execute(object parameter)
        {
            try
            {
                // The button command receives "deleteKey" as its parameter, not this command's own
                // parameter; its errors surface in the error dialog.
                _deleteCommand.Execute("deleteKey");
            }
            catch (Exception ex)
            {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }

        public override Boolean CanExecute(object parameter)
        {
            try
            {
                if (!_applicationController.IsEnabledForCurrentRobotState || !RobotStateToUIBehavior.Instance.IsEnabled)
                    return false;
                return true;
            }
            catch (Exception ex)
            {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
            return false;
        }
        #endregion
    }
}
