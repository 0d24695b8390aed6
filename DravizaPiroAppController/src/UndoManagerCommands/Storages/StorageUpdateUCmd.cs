/*
 * Undoable command for an edit of a storage definition that has already been applied. It holds a
 * snapshot from before the edit and one from after, and undo and redo write the matching one back
 * into the storage. Each step notifies listeners with the storage when ShouldNotify is set.
 */
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.FunctionalAreas;

namespace Draviza.Piro.AppController.UndoManagerCommands.Storages
{
    public class StorageUpdateUCmd : CUndoableCommand
    {
        private readonly StorageDataStore _originalStoredStorage;
        private readonly StorageDataStore _currentStoredStorage;
        private readonly StorageDefinition _currentStorage;
        private readonly IApplicationController _appController;

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="originalStoredStorage"></param>
        /// <param name="currentStorage"></param>
        /// <param name="appController"></param>
        public StorageUpdateUCmd(StorageDataStore originalStoredStorage, StorageDefinition currentStorage, IApplicationController appController) 
        {
            this._originalStoredStorage = originalStoredStorage;
            // Taken at construction, so redo restores the values the storage had when the command
            // was created, even if it changed later.
            this._currentStoredStorage = new StorageDataStore(currentStorage);
            this._currentStorage = currentStorage;
            this._appController = appController;
        }

        public override void Execute()
        {
            // Execute changes nothing, since the new values are already in the storage, and only
            // notifies.
            if (ShouldNotify)
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, _currentStorage, this, shouldNotifyParent: false);
        }

        public override void UndoExecute()
        {
            this._originalStoredStorage.FillTo(this._currentStorage);

            if (ShouldNotify)
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, _currentStorage, this, shouldNotifyParent: false);
        }

        public override void RedoExecute()
        {
            this._currentStoredStorage.FillTo(this._currentStorage);

            if (ShouldNotify)
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, _currentStorage, this, shouldNotifyParent: false);
        }
    }
}
