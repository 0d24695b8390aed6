using System.Collections.Generic;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.AppController.UndoManagerCommands.Storages;
using Draviza.Piro.AppController.UndoManagerCommands.FunctionalAreas;
using Draviza.Piro.Domain.FunctionalAreas;
using Draviza.Piro.AppController.UndoManagerCommands.Reactions;

namespace Draviza.Piro.AppController.UndoManagerCommands.Reactions {
	/// <summary>
	/// This class is constructed by primal input, simular to <see cref="ReactionDefinitionAddReactionUCmd"/>.
	/// Typically this comes from pressing the delete key (or right click with mouse) and invoking the cmd.
	/// Then several things are done:
	/// * copy of current reactiondefinitions stored
	/// * reaction area is informed about positions which are to be removed and execute
	/// * carefully deselect/select some data present in the UI
	/// * notify others about this change, so UI elements can react on this
	/// Undo of many things automatically selects positions which participate in the undo.
	/// </summary>
	public class ReactionDefinitionRemoveReactionsUCmd : StorageRemoveStorageContentsUCmd {

		/// <summary>
		/// Takes complete initiative, since this class is instantiated by primary input of user,
		/// e.g. selecting elements and pressing the del-key or right mouse button and invoke remove command.
		/// </summary>
        /// <param name="ctrl">application controller</param>
        /// <param name="storage">reaction definition which has reactions removed</param>
        /// <param name="storageContentsToRemove">reactions which should be removed</param>
        public ReactionDefinitionRemoveReactionsUCmd(IApplicationController ctrl, StorageDefinition storage, IEnumerable<StorageContent> storageContentsToRemove)
            : base(ctrl, storage, storageContentsToRemove) {
		}


        /// <summary>
        /// Stores the reaction definitions in place of the storage definitions before any change is
        /// made.
        /// </summary>
        protected override CUndoableCommand GetDefinitionStoreUCmd() {
            return new ReactionDefinitionsStoreCommand(ApplicationController);
        }

        /// <summary>
        /// The reaction area takes the place of the storage area for position and emptiness checks.
        /// </summary>
        protected override ContentArea GetContentArea() {
            return ApplicationController.GetCurrentProject().FindFunctionalArea<ReactionArea>();
        }

        /// <summary>
        /// Removes an empty reaction definition in place of a storage definition once its last
        /// reaction is gone.
        /// </summary>
        protected override StorageRemoveUCmd GetDefinitionRemoveUCmd() {
            return new ReactionRemoveCommand(Definition, ApplicationController);
        }
	}
}
