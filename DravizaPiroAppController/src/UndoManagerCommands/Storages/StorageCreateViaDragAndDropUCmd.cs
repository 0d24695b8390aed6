/*
 * Creates a storage in response to objects dropped on a position in a storage area. Execute runs
 * child commands and keeps them in a collection. It first creates the storage definition. It then
 * either uses a single dragged sample group directly as the component source, or builds a sample
 * group from the dropped objects' positions and uses that. Undo and Redo replay the collection as
 * a whole, send a storage removed or added notification, and restore the matching selection.
 */
using System.Collections.Generic;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Common.Utils;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Exceptions;
using Draviza.Piro.Domain.FunctionalAreas;

namespace Draviza.Piro.AppController.UndoManagerCommands.Storages
{
    public class StorageCreateViaDragAndDropUCmd : CUndoableCommand
    {
        /// <summary>
        /// Holds the child commands in execution order; undoing or redoing the whole drop goes only
        /// through this collection.
        /// </summary>
        private readonly CUndoableCommandCollection _commandCollection = new CUndoableCommandCollection();
        private Position _targetPosition;
        private List<ModelBase> _sources;
        private IApplicationController _appController;
        private List<ModelBase> _previouslySelected;
        private StorageDefinition _createdDefinition;

        public StorageCreateViaDragAndDropUCmd(Position targetPosition, IEnumerable<ModelBase> sources, IApplicationController appCtrl)
        {
            _targetPosition = targetPosition;
            _sources = sources.ToList();
            _appController = appCtrl;
        }

        public override void Execute()
        {
            // This guard runs before any child command, so a drop outside a storage area throws
            // and leaves nothing to undo.
            if (!(_targetPosition.FunctionalArea is StorageArea))
            {
                throw new FunctionalAreaNotFoundException("No functional area found on target position.");
            }
            // Selection as it was before any change; UndoExecute restores it.
            _previouslySelected = _appController.SelectedItems.ToList();
            StorageCreateUCommand createStorageCommand = new StorageCreateUCommand(_appController);
            // The child's own notification is turned off, so the whole drop reports a single
            // StorageAdded event below.
            createStorageCommand.ShouldNotify = false;
            createStorageCommand.Execute();
            StorageDefinition definition = createStorageCommand.CreatedDefinition;
            _createdDefinition = definition;
            _commandCollection.AddCommand(createStorageCommand);
            // Only one source that is a SampleGroup is linked directly. Two sample groups, or a
            // sample group mixed with other objects, take the else branch.
            if (_sources.ContainsOnlyExactType(typeof(SampleGroup)) && _sources.Count == 1)
            {
                StorageComponentCreateUCmd createComponentsCommand = new StorageComponentCreateUCmd(_appController, definition, false, _sources[0] as ITransportSource);
                createComponentsCommand.Execute();
                _commandCollection.AddCommand(createComponentsCommand);
            }
            else
            {
                // The dropped objects are turned into positions and gathered into a new sample
                // group; that group becomes the component's source and is undone along with the
                // rest.
                SampleGroupAddCommand addSampleGroupCommand = new SampleGroupAddCommand(_appController.ObjectsToPositions(_sources), false);
                addSampleGroupCommand.Execute();
                _commandCollection.AddCommand(addSampleGroupCommand);
                StorageComponentCreateUCmd createComponentsCommand = new StorageComponentCreateUCmd(_appController, definition, false, addSampleGroupCommand.AddedSampleGroup);
                createComponentsCommand.Execute();
                _commandCollection.AddCommand(createComponentsCommand);
            }
            if (ShouldNotify)
            {
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.StorageAdded, ListHelper.GetList(definition), null, this, false);
            }
            new SelectAndDeselectItemCommand(_appController, definition, false, this) { ShouldNotify = this.ShouldNotify }.Execute();
        }

        public override void UndoExecute()
        {
            _commandCollection.UndoExecute();
            if (ShouldNotify)
            {
                // The created definition goes in the removed-items argument, unlike the
                // added-items argument used by Execute and Redo.
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.StorageRemoved, null, ListHelper.GetList(_createdDefinition), this, false);
            }
            new SelectAndDeselectItemCommand(_appController, _previouslySelected, false, this) { ShouldNotify = this.ShouldNotify }.Execute();
        }

        public override void RedoExecute()
        {
            _commandCollection.RedoExecute();
            if (ShouldNotify)
            {
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.StorageAdded, ListHelper.GetList(_createdDefinition), null, this, false);
            }
            // After redo, the created definition is selected, as after Execute.
            new SelectAndDeselectItemCommand(_appController, _createdDefinition, false, this) { ShouldNotify = this.ShouldNotify }.Execute();
        }
    }
}
