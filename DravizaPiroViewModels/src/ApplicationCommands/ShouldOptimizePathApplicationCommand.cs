using System;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.Interfaces;

namespace Draviza.Piro.ViewModels.ApplicationCommands
{
    /// <summary>
    /// ApplicationCommand which updates the ShouldOptimizePath state in the ApplicationController
    /// which is used in global modules like the fluid service mechanism.
    /// </summary>
    public class ShouldOptimizePathApplicationCommand : ApplicationCommandBase
    {
        /// <summary>
        /// Creates a new instance of ShouldOptimizePathApplicationCommand.
        /// </summary>
        /// <param name="appCtrl">Associated ApplicationController.</param>
        public ShouldOptimizePathApplicationCommand(IApplicationController appCtrl)
            : base(appCtrl)
        {
        }

        /// <summary>
        /// Executes the ApplicationCommand.
        /// </summary>
        /// <param name="o">
        ///	The data used by the command. 
        /// If the command does not require data to be passed, this object can be set to null.
        ///</param>
        public override void Execute(object o)
        {
            CheckCanExecute(o);

            try
            {
                // The parameter must be a boxed bool; null or another type throws and ends in the
                // error dialog.
                bool shouldOpimtimizePath = (bool)o;

                _applicationController.ShouldOptimizePath = shouldOpimtimizePath;

                // Views are notified so modules reading ShouldOptimizePath pick up the new value.
                _applicationController.NotifyDataChanged(DataChangedEvents.Update, false);
            }
            catch (Exception ex)
            {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }
    }
}
