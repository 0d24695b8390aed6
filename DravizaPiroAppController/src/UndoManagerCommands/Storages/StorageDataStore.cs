/*
 * Holds a copy of a storage definition's display name, taken with FillFrom and written back with
 * FillTo.
 */
using Draviza.Piro.Domain.FunctionalAreas;

namespace Draviza.Piro.AppController.UndoManagerCommands.Storages
{
    public class StorageDataStore
    {
        public string DisplayName { get; set; }

        /// <summary>
        /// Leaves DisplayName null until FillFrom or the setter supplies it.
        /// </summary>
        public StorageDataStore()
        {

        }

        public StorageDataStore(StorageDefinition storage)
        {
            FillFrom(storage);
        }

        public void FillFrom(StorageDefinition storage)
        {
            this.DisplayName = storage.DisplayName;
        }

        public void FillTo(StorageDefinition storage)
        {
            storage.DisplayName = this.DisplayName;
        }
    }
}
