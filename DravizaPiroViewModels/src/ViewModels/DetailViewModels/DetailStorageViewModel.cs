/*
 * Shows one storage definition in the detail pane. Item picks it from the controller's selection,
 * Name renames it through an undoable command after validation, and Refresh mirrors its positions
 * into PositionsList. Reaction definitions and contents are left out of the selection search,
 * since the reaction pane handles them.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Storages;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.FunctionalAreas;
using Draviza.Piro.ViewModels.Views;

namespace Draviza.Piro.ViewModels.ViewModels.DetailViewModels.StorageViewModels
{
    /// <summary>
    /// The selected storage (or the storage of the selected storage content): its name, changed
    /// through StorageUpdateUCmd, and its positions.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class DetailStorageViewModel : DetailItemViewModel<StorageDefinition>
    {
        /// <summary>
        /// Created once and refilled in place, so a bound view keeps the same collection instance.
        /// </summary>
        private readonly ObservableCollection<PositionListItemViewModel> _positionsList = new ObservableCollection<PositionListItemViewModel>();

        [ImportingConstructor]
        public DetailStorageViewModel(IDetailStorageView view, IApplicationController applicationController)
            : base(view, applicationController)
        {
        }

        protected override StorageDefinition Item
        {
            get
            {
                StorageContent content = _applicationController.SelectedItems.OfType<StorageContent>().FirstOrDefault(c => !(c is ReactionContent));
                // A selected definition wins; otherwise the definition of the first selected
                // content is used, and the result is null when neither is selected.
                return _applicationController.SelectedItems.OfType<StorageDefinition>().FirstOrDefault(storage => !(storage is ReactionDefinition)) ??
                       (content == null ? null : content.Definition);
            }
        }

        public string Name
        {
            get { return Item.DisplayName; }
            set
            {
                if (IsRefused(GetValidator<StorageDefinition>().ValidateName(value, Item)))
                {
                    return;
                }
                // The snapshot must be taken before DisplayName changes, so the undo command holds
                // the old name beside the changed item. A refused name returns early and leaves
                // both the item and the undo history untouched.
                var before = new StorageDataStore(Item);
                Item.DisplayName = value;
                Execute(new StorageUpdateUCmd(before, Item, _applicationController));
            }
        }

        public ObservableCollection<PositionListItemViewModel> PositionsList
        {
            get { return _positionsList; }
        }

        protected override void Refresh()
        {
            // Without an item the rows stay as they were.
            if (Item != null)
            {
                PositionListItemViewModel.Refill(_positionsList, Item.Positions, position => new PositionListItemViewModel(position));
            }
            base.Refresh();
        }
    }
}
