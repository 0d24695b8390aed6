using System.Collections.Generic;
using System.Linq;

using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Helpers;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands {
	/// <summary>
	/// This class wraps the whole operations to replace a list of tip plates.
	/// So replacing more than one tip plate is possible.
	/// New tip plates are automatically selected after they got added.
	/// </summary>
	public class TipRackChangeCommand : CUndoableCommand {
		private IApplicationController _applicationController;
		private List<TipPlate> _tipPlatesToReplace;
		private TipPlate _newTipPlate;
		private List<TipPlate> _addedTipPlates;
		private PlateDeleteCommand _plateDeleteCommand;
		private List<PlateAddCommand> _plateAddCommands;
		private SelectedElementsHelper _selectedElementsHelper;

		/// <summary>
		/// Initializes a new instance of the <see cref="TipRackChangeCommand"/> class.
		/// </summary>
		/// <param name="applicationController">The app controller.</param>
		/// <param name="tipPlatesToReplace">The list of tipplates to replace.</param>
		/// <param name="newTipPlate">The new tipplate.</param>
		public TipRackChangeCommand(IApplicationController applicationController, List<TipPlate> tipPlatesToReplace, TipPlate newTipPlate) {
			_applicationController = applicationController;
			_tipPlatesToReplace = tipPlatesToReplace;
			_newTipPlate = newTipPlate;
		}

		/// <summary>
		/// Executes this instance.
		/// </summary>
		public override void Execute() {
			_plateAddCommands = new List<PlateAddCommand>();
			_addedTipPlates = new List<TipPlate>();

            // store selection state, so it can be restored after Redo
		    _selectedElementsHelper = new SelectedElementsHelper(_applicationController);
            _selectedElementsHelper.StoreSelectedElements();
		
			// list of all racks which should be changed
			List<Arrestor> theArrestors = new List<Arrestor>();
			foreach (TipPlate tipPlate in _tipPlatesToReplace) {
				theArrestors.Add(tipPlate.ParentArrestor);
			}

		    // Deleting first empties the racks; adding to the same rack afterwards would target a
		    // slot that no longer holds the old plate.
		    _plateDeleteCommand = new PlateDeleteCommand(_tipPlatesToReplace, _applicationController);
		    _plateDeleteCommand.ShouldNotify = false;
			_plateDeleteCommand.Execute();

			// One new plate is added per replaced plate, so N replaced plates give N added copies,
			// each placed under the arrestor of the plate it replaces.
			foreach (Arrestor arrestor in theArrestors) {
				// can not put plate in the same rack where originaly came from (which was just deleted)
				// instead, we add the plate to the parent arrestor, which is always one level higher than the actual rack.
				// The rack will be determined internaly automatically on add.
				PlateAddCommand plateAddCommand = new PlateAddCommand(_newTipPlate, arrestor, _applicationController);
			    plateAddCommand.ShouldNotify = false;
				plateAddCommand.Execute();

				_addedTipPlates.Add(plateAddCommand.AddedPlate as TipPlate);

				// store command for undo
				_plateAddCommands.Add(plateAddCommand);
			}

			// select new tip rack
            SelectAndDeselectItemCommand selCmd = new SelectAndDeselectItemCommand(_applicationController, _addedTipPlates, false, this);
            selCmd.ShouldNotify = false;
			selCmd.Execute();

			// update views
			if (this.ShouldNotify) {
				_applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.PlateChanged, _addedTipPlates, _tipPlatesToReplace, this, false);
			}
		}

		/// <summary>
		/// Undoes the execute.
		/// </summary>
		public override void UndoExecute() {
			// Undo runs in reverse of Execute: the added plates are removed before the deleted
			// plates come back, so each rack is empty again when its old plate returns.
			foreach (PlateAddCommand addCmd in _plateAddCommands) {
				addCmd.UndoExecute();
			}

			_plateDeleteCommand.UndoExecute();

            _selectedElementsHelper.RestoreSelectedElements();

            // update views
			if (this.ShouldNotify) {
				// Added and removed lists are swapped compared with Execute, since undo removes
				// the new plates and brings back the old ones.
				_applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.PlateChanged, _tipPlatesToReplace, _addedTipPlates, this, false);
			}
		}

		/// <summary>
		/// Redoes the execute.
		/// </summary>
		public override void RedoExecute() {
			// Redo replays the stored sub-commands instead of creating new ones, so the same plate
			// objects return and earlier references to them stay valid.
			_plateDeleteCommand.RedoExecute();

			foreach (PlateAddCommand plateAddCommand in _plateAddCommands) {
				plateAddCommand.RedoExecute();
			}

            // select new tip rack
            SelectAndDeselectItemCommand selCmd = new SelectAndDeselectItemCommand(_applicationController, _addedTipPlates, false, this);
            selCmd.ShouldNotify = false;
            selCmd.Execute();

			// update views
			if (this.ShouldNotify) {
				_applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.PlateChanged, _addedTipPlates, _tipPlatesToReplace, this, false);
			}
		}
	}
}
