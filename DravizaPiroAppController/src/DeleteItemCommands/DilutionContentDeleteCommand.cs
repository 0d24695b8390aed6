/*
 * Deletes the selected dilution contents by collecting the distinct well positions they occupy and
 * returning one dilution-position removal command for them. CanDelete always allows the deletion.
 * Notification is handed to the returned command.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Dilutions;
using Draviza.Piro.AppController.UndoManagerCommands.FunctionalAreas;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.DeleteItemCommands
{
	public class DilutionContentDeleteCommand : DeleteItemBaseCommand
	{
		public DilutionContentDeleteCommand(IApplicationController appCtrl, IEnumerable<ModelBase> allSelected) 
		: base (appCtrl, allSelected) {
		}

		public override bool CanDelete() {
			return true;
		}

		public override CUndoableCommand GetUndoableDeletionCommand() {
			List<Position> positions = new List<Position>();

			foreach (ModelBase model in this.AllSelectedItems) {
				// Items that are not DilutionContent are skipped, and two contents in the same
				// well give one position, so the removal command receives each position once.
				if ((model is DilutionContent) && (!positions.Contains(((model as DilutionContent).Well as Allocation).Position))) {
					positions.Add(((model as DilutionContent).Well as Allocation).Position);
				}
			}

            var dCmd = new DilutionRemoveAnyDilutionPositionUCmd(this.ApplicationController, positions);
		    dCmd.ShouldNotify = true;
		    // The returned command is set to notify views itself, and this command's own
		    // NeedsNotification flag is cleared.
		    NeedsNotification = false;

		    return dCmd;
        }
	}
}
