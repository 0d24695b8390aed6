/*
 * Builds the storage area's tree node. Its menu has one entry, made afresh on each read, that
 * starts adding a new storage.
 */
using System.Collections.Generic;
using Draviza.Piro.Domain.FunctionalAreas;
using Draviza.Piro.ViewModels.ApplicationCommands.Storage;

namespace Draviza.Piro.ViewModels.ViewModels.WrapperViewModels
{
    /// <summary>
    /// Node of the storage area: its menu adds a storage.
    /// </summary>
    public class StorageAreaTreeNodeContext : CommandTreeNodeContext
    {
        public StorageAreaTreeNodeContext(StorageArea storageArea)
        {
        }

        protected override IEnumerable<TreeNodeContextMenuViewModel> MenuEntries
        {
            // The parameter is the fixed string "fromTree", not the storage area. The constructor
            // keeps no reference to that area.
            get { yield return Entry("AddStorageLabel", "Folder-Add-icon_16x16.png", new StorageDefinitionAddAppCmd(_applicationController), "fromTree"); }
        }
    }
}
