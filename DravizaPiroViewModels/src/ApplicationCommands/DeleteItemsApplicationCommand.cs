using Draviza.Piro.AppController.Interfaces;

namespace Draviza.Piro.ViewModels.ApplicationCommands
{
    /// <summary>
    /// Application command to delete item.
    /// </summary>
    public class DeleteItemsApplicationCommand : ApplicationCommandBase
    {
        /// <summary>
        /// Creates a new instance of DeleteItemsApplicationCommand.
        /// </summary>
        /// <param name="appCtrl">Associated ApplicationController.</param>
        public DeleteItemsApplicationCommand(IApplicationController appCtrl)
            : base(appCtrl)
        {
        }

        /// <summary>
        /// Method that executes the ApplicationCommand.
        /// </summary>
        /// <param name="parameter">
        /// The data used by the command.If the command does not require data to be passed, this object can be set to null.
        /// </param>
        public override void Execute(object parameter)
        {
            CheckCanExecute(parameter);
            // What is deleted and any confirmation are left to the application controller.
            _applicationController.DeleteItems();
        }
    }
}
