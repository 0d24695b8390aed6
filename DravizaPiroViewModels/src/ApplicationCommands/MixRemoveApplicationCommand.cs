using System;
using Draviza.Common.Texts;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Mixes;
using Draviza.Piro.Domain;

namespace Draviza.Piro.ViewModels.ApplicationCommands
{
    /// <summary>
    /// Removes a single Mix passed as the parameter, through the undo manager.
    /// </summary>
    public class MixRemoveApplicationCommand : ApplicationCommandBase
    {
        private EventHandler _canExecuteChangedEventSubscriber;

        public MixRemoveApplicationCommand(IApplicationController appCtrl)
            : base(appCtrl)
        {

        }

        public override bool CanExecute(object parameter)
        {
            try
            {
                // A non-Mix parameter, a Mix already deleted from the project, or a
                // password-protected project all block removal.
                if (!(parameter is Mix) || _applicationController.GetCurrentProject().IsDeleted(parameter as Mix)
                    || _applicationController.GetCurrentProject().IsPasswordProtected)
                    return false;

                Mix mix = parameter as Mix;

                // Can only delete Mix, if it has no FluidTransport as "Destination" left, because otherwise it
                // would not be referenced anymore in INcontainer-collection
                System.Collections.ObjectModel.ReadOnlyCollection<FluidTransport> fluidTransports =
                    mix.FunctionalArea.Project.FindFluidTransportsForContent(mix, FluidTransportDirection.Outgoing);
                // Removal is allowed only when no FluidTransport uses this mix as its source; one
                // such transport is enough to block it.
                if (fluidTransports.Count < 1)
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
                return false;
            }
        }

        public override void Execute(object parameter)
        {
            CheckCanExecute(parameter);

            Mix mix = parameter as Mix;
            try
            {
                // Wrapping the removal in an undo command lets the undo manager restore the mix
                // later.
                MixRemoveCommand removeCommand = new MixRemoveCommand(mix, _applicationController);

                // execute in undo-manager
                CUndoManager.GetInstance().Execute(removeCommand);
            }
            catch (Exception ex)
            {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }

        /// <summary>
        /// These to override CanExecuteChanged handle enabling the command via the subscription
        /// to the automatic requery of WPF. That mechanism will work in every situation. The rule is 
        /// that an command is always asked, wether it is executable under the currently given circumstances
        /// from the view.
        /// </summary>
        public override event EventHandler CanExecuteChanged
        {
            // Every subscriber is remembered and hooked to RequerySuggested, so each handler
            // is requeried.
            add
            {
                System.Windows.Input.CommandManager.RequerySuggested += value;
                _canExecuteChangedEventSubscriber += value;
            }
            remove
            {
                // Removal unhooks the handler from RequerySuggested and drops it from the
                // stored subscribers.
                System.Windows.Input.CommandManager.RequerySuggested -= value;
                _canExecuteChangedEventSubscriber -= value;
            }
        }

        public override void Dispose()
        {
            if (_canExecuteChangedEventSubscriber != null)
            {
                // Unhooks each remembered handler so the static RequerySuggested event no longer
                // holds this command.
                foreach (Delegate subscriber in _canExecuteChangedEventSubscriber.GetInvocationList())
                    System.Windows.Input.CommandManager.RequerySuggested -= (EventHandler)subscriber;
                _canExecuteChangedEventSubscriber = null;
            }

            base.Dispose();
        }
    }
}
