/*
 * Runs an undo step through the application controller and then announces a data model change.
 * Whether undo is offered depends on an open project, the robot state and the shared undo manager.
 */
using System;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.Interfaces;

namespace Draviza.Piro.ViewModels.ApplicationCommands
{
	public class UndoApplicationCommand : ApplicationCommandBase
	{
		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="appCtrl">Zeiger auf den App.-Controller</param>
		public UndoApplicationCommand(IApplicationController appCtrl) : base(appCtrl) 
		{
            // ok
		}

        public UndoApplicationCommand()
            : base()
        {
            //OK
        }

        public override void Execute(object parameter)
        {
            // The base class check runs before the undo is attempted.
            this.CheckCanExecute(parameter);
            try
            {
                // The data-changed notification is sent after the undo has run.
                this._applicationController.ExecuteUndo();
                this._applicationController.NotifyDataChanged(DataChangedEvents.AfterDataModelChanged, DataChangedHint.DataModelChanged, null, null, this, false);
            }
            catch (Exception ex)
            {
                this._applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }

        public override bool CanExecute(object parameter)
        {
            try
            {
                // With no open project, or with a robot state that disables the controller, undo
                // is unavailable before the undo manager is even asked.
                if (this._applicationController.GetCurrentProject() == null || !this._applicationController.IsEnabledForCurrentRobotState)
                    return false;
                return CUndoManager.GetInstance().UndoPossible;
            }
            catch (Exception ex)
            {
                // Any exception from these checks is shown, and the command reports false.
                this._applicationController.ShowErrorMessageDialog(ex.Message, ex);
                return false;
            }
        }
	}
}
