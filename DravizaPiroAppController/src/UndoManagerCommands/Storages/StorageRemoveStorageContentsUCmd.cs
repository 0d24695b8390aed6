/*
 * Removes storage contents from a storage definition in a fixed order and keeps each step's
 * sub-command for undo. It first snapshots the definitions when the content area exists. Then it
 * detaches each content's well position from the definition, removes those positions from the
 * functional area, removes the definition if it has no positions left, and removes the area from
 * the project if it has no position groups left. Finally it selects the freed positions. Undo runs
 * the kept sub-commands in reverse order. The three virtual factory methods let a subclass run the
 * same flow with its own area, snapshot command and definition removal.
 */
using System.Collections.Generic;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.FunctionalAreas;
using Draviza.Piro.AppController.UndoManagerCommands.Reactions;
using Draviza.Piro.AppController.UndoManagerCommands.FunctionalAreas;

namespace Draviza.Piro.AppController.UndoManagerCommands.Storages {
    public class StorageRemoveStorageContentsUCmd : CUndoableCommand {
        protected IApplicationController ApplicationController;
        protected List<StorageContent> StorageContentsToRemove;
        protected StorageDefinition Definition;
        /// <summary>
        /// Filled by Execute and reused for the area removal, the selection and the notification.
        /// </summary>
        protected List<Position> RemovedPositions;
        /// <summary>
        /// These four sub-commands are set only when their step runs; UndoExecute skips any that
        /// are still null.
        /// </summary>
        protected CUndoableCommand StorageStoreCommand;
        protected StorageRemoveUCmd StorageRemoveCommand;
        protected FunctionalAreaRemovePositionsCommand FaRemCmd;
        protected FunctionalAreaRemoveEmptyFromProject FaRemEmpty;

        public StorageRemoveStorageContentsUCmd(IApplicationController ctrl, StorageDefinition storage, IEnumerable<StorageContent> storageContentsToRemove) {
            ApplicationController = ctrl;
            // Copied into a new list, so later changes to the caller's sequence do not affect this
            // command.
            StorageContentsToRemove = storageContentsToRemove.ToList();
            Definition = storage;
        }

        protected virtual CUndoableCommand GetDefinitionStoreUCmd() {
            return new StorageDefinitionStoreUCmd(ApplicationController);
        }

        protected virtual Domain.ContentArea GetContentArea() {
            return ApplicationController.GetCurrentProject().FindFunctionalArea<StorageArea>();
        }

        protected virtual StorageRemoveUCmd GetDefinitionRemoveUCmd() {
            return new StorageRemoveUCmd(Definition, ApplicationController);
        }

        public override void Execute() {
            RemovedPositions = new List<Position>();

            Domain.ContentArea contentArea = GetContentArea();

            // Without a content area no snapshot is taken, so undo has no stored definitions to
            // restore.
            if (contentArea != null) {
                StorageStoreCommand = GetDefinitionStoreUCmd();
                StorageStoreCommand.Execute();
            }

            // remove reaction/storageDef from position
            foreach (StorageContent rc in StorageContentsToRemove) {
                Definition.RemovePosition(rc.Well.Position);
                RemovedPositions.Add(rc.Well.Position);
            }

            // remove this positions from functionalarea
            FaRemCmd = new FunctionalAreaRemovePositionsCommand(RemovedPositions.CastList<Position, ModelBase>(new List<ModelBase>()).AsReadOnly(),
                                                ApplicationController);
            // The sub-command notifies only when this command does.
            FaRemCmd.ShouldNotify = ShouldNotify;
            FaRemCmd.Execute();

            // if storagedefinition is now empty, remove it
            if (Definition.Positions.Count < 1) {
                // For example, a definition with three positions that loses all three has a count
                // of zero and is removed here, without its own notification.
                StorageRemoveCommand = GetDefinitionRemoveUCmd();
                StorageRemoveCommand.ShouldNotify = false;
                StorageRemoveCommand.Execute();
            }

            // remove storagearea if this is empty now
            if ((ApplicationController.GetCurrentProject().FindFunctionalArea(contentArea) != null) &&
                contentArea.PositionGroups.Count < 1) {
                // Reached only when the area is still part of the project and no position groups
                // are left in it.
                FaRemEmpty = new FunctionalAreaRemoveEmptyFromProject(ApplicationController, contentArea);
                FaRemEmpty.ShouldNotify = false;
                FaRemEmpty.Execute();
            }

            // select empty position again
            SelectAndDeselectItemCommand selCmd = new SelectAndDeselectItemCommand(ApplicationController, RemovedPositions, false, this);
            selCmd.ShouldNotify = ShouldNotify;
            // The selection command is not kept, so undo does not reverse the selection.
            selCmd.Execute();

            // update views
            if (ShouldNotify) {
                // notification to binding checker is sent within project
                ApplicationController.NotifyDataChanged(
                    DataChangedEvents.DataChanged,
                    DataChangedHint.PositionsRemovedFromReactionDefinition,
                    null,
                    RemovedPositions,
                    this);
            }
        }

        /// <summary>
        /// Undo runs in the reverse order of Execute, so each step is undone on the state it
        /// produced. The area returns before its positions, the definition removal is undone after
        /// that, and the snapshot is restored last.
        /// </summary>
        public override void UndoExecute() {
            if (FaRemEmpty != null) FaRemEmpty.UndoExecute();
            if (FaRemCmd != null) FaRemCmd.UndoExecute();
            if (StorageRemoveCommand != null) StorageRemoveCommand.UndoExecute();
            if (StorageStoreCommand != null) StorageStoreCommand.UndoExecute();
        }
    }
}
