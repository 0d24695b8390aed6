using System;
using System.Collections.Generic;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Exceptions;
using Draviza.Piro.AppController.UndoManagerCommands.Helpers;
using Draviza.Piro.Domain;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.FunctionalAreas;
using Draviza.Piro.Domain.FunctionalAreas;

namespace Draviza.Piro.AppController.UndoManagerCommands.Storages {
    /// <summary>
    /// This undoable command handles creation of new storages.
    /// This includes the following tasks:
    /// - add a storage area to the positions
    /// - create a new storage with given positions
    /// </summary>
    /// <pre>Positions which should be added to storage must NOT belong to any functional area</pre>
    public class StorageCreateOnPositionsUCmd : CUndoableCommand {
        /// <summary>
        /// The app controller.
        /// </summary>
        private IApplicationController _applicationController;

        /// <summary>
        /// A helper class to store and restore selected elements
        /// </summary>
        private SelectedElementsHelper _selectedElementsHelper;
        /// <summary>
        /// The positions which should be added to the newly created storage.
        /// </summary>
        private List<Position> _positionsToCreateStorage;

        /// <summary>
        /// Holds all undoablecommands which were creating during the execution
        /// of this undoablecommand. Then, to undo the command is just a matter
        /// of calling the undo method on all of the undoablecommands in this list.
        /// </summary>
        private CUndoableCommandCollection _undoableCommandCollection = new CUndoableCommandCollection();

        /// <summary>
        /// Kept so undo and redo notifications can name the same definition that Execute created.
        /// </summary>
        private StorageDefinition _createdStorageDefinition;

        /// <summary>
        /// Initializes a new instance of the <see cref="StorageCreateOnPositionsUCmd"/> class.
        /// </summary>
        /// <param name="applicationController">The application controller.</param>
        public StorageCreateOnPositionsUCmd(IApplicationController applicationController) {
            _applicationController = applicationController;
        }

        /// <summary>
        /// An empty or null list here makes Execute fall back to the current selection.
        /// </summary>
        public StorageCreateOnPositionsUCmd(IApplicationController applicationController, List<Position> positionList) {
            _applicationController = applicationController;
            _positionsToCreateStorage = positionList;
        }

        /// <summary>
        /// Executes this instance.
        /// </summary>
        public override void Execute() {
            // store and restore selected elements for Undo/Redo
             _selectedElementsHelper = new SelectedElementsHelper(_applicationController);
            _selectedElementsHelper.StoreSelectedElements();

            // check if positions to create storage have been passed
            if (_positionsToCreateStorage == null || _positionsToCreateStorage.Count == 0) {
                // no positions specified, take selected positions
                _positionsToCreateStorage = _applicationController.SelectedItems.
                    Where(mb => mb is Position).Select(mb => mb as Position).ToList();
            }

            // check if some positions have been specified
            if (_positionsToCreateStorage.Count == 0) {
                throw new UnableToCreateStorageException("NoPositionsSelected");
            }

            // check if these positions are free
            bool noAreaExists = _positionsToCreateStorage.Where(p => p.FunctionalArea != null).Any();

            if (noAreaExists) {
                throw new UnableToCreateStorageException("PositionsMustBeEmpty");
            }

            // assign positions to new storage area
            FunctionalAreaAddPositionsCommand faAddCmd = new FunctionalAreaAddPositionsCommand((Domain.FunctionalArea)new StorageArea(),
                _positionsToCreateStorage.AsReadOnly(), _applicationController, false, false);
            faAddCmd.Execute();
            _undoableCommandCollection.AddCommand(faAddCmd);

            // create new storage for these positions, so wrap positions with content -->  makes StorageDefinition
            StorageCreateUCommand storageCreateUCommand = new StorageCreateUCommand(_applicationController);
            storageCreateUCommand.ShouldNotify = false;
            storageCreateUCommand.Execute();
            _undoableCommandCollection.AddCommand(storageCreateUCommand);
            // The created definition is only known after the create command has run, so it is read
            // from that command here.
            _createdStorageDefinition = storageCreateUCommand.CreatedDefinition;

            // set storage definition to Position
            StorageAddPositionsUCmd storageAddPositionsUCmd = new StorageAddPositionsUCmd(_positionsToCreateStorage, _createdStorageDefinition, _applicationController);
            storageAddPositionsUCmd.ShouldNotify = false;
            storageAddPositionsUCmd.Execute();
            _undoableCommandCollection.AddCommand(storageAddPositionsUCmd);

            // update views
            if (ShouldNotify) {
                _applicationController.NotifyDataChanged(
                    DataChangedEvents.DataChanged,
                    DataChangedHint.StorageAdded,
                    new List<Object> { _createdStorageDefinition },
                    null,
                    this);
            }
        }

        /// <summary>
        /// Undoes this instance.
        /// </summary>
        public override void UndoExecute() {
            _undoableCommandCollection.UndoExecute();

            // restore selected elements for Undo
            _selectedElementsHelper.RestoreSelectedElements();
            
            // update views
            if (ShouldNotify) {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.StorageAdded, null, new List<Object>() { _createdStorageDefinition }, this);
            }
        }

        /// <summary>
        /// Redoes this instance.
        /// </summary>
        public override void RedoExecute() {
            // store current selected elements for Redo
            _selectedElementsHelper.StoreSelectedElements();
            
            _undoableCommandCollection.RedoExecute();
            
            // update views
            if (ShouldNotify) {
                _applicationController.NotifyDataChanged(
                    DataChangedEvents.DataChanged,
                    DataChangedHint.StorageAdded,
                    new List<Object> { _createdStorageDefinition },
                    null,
                    this);
            }
        }
    }
}
