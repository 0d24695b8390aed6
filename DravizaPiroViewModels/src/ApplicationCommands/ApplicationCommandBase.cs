using System;
using System.Windows.Input;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.ViewModels.ApplicationCommands
{
    /// <summary>
    /// The base of the application commands that the views bind: a command on the application
    /// controller, given or, with the parameterless constructor, taken from the program's container.
    /// </summary>
    public abstract class ApplicationCommandBase : ICommand, IDisposable
    {
        protected IApplicationController _applicationController;

        protected ApplicationCommandBase()
            : this(ApplicationContext.Context().CompositionContainer.GetExportedValue<IApplicationController>())
        {
        }

        protected ApplicationCommandBase(IApplicationController applicationController)
        {
            _applicationController = applicationController;
        }

        /// <summary>
        /// The views ask CanExecute again whenever WPF suggests a requery.
        /// </summary>
        public virtual event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public virtual void Execute(object parameter)
        {
        }

        public virtual bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Refuses to execute a command whose CanExecute answers false.
        /// </summary>
        protected void CheckCanExecute(object parameter)
        {
            if (!CanExecute(parameter))
            {
                throw new InvalidOperationException("The command " + GetType().Name + " cannot be executed now.");
            }
        }

        public virtual void Dispose()
        {
        }
    }
}
