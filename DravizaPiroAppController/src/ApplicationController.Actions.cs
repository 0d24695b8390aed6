using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Common.Utils;
using Draviza.Piro.AppController.UndoManagerCommands;
using Draviza.Piro.AppController.UndoManagerCommands.Dilutions;
using Draviza.Piro.AppController.UndoManagerCommands.FunctionalAreas;
using Draviza.Piro.AppController.UndoManagerCommands.Mixes;
using Draviza.Piro.AppController.UndoManagerCommands.Normalization;
using Draviza.Piro.AppController.UndoManagerCommands.Reactions;
using Draviza.Piro.AppController.UndoManagerCommands.Storages;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Exceptions;
using Draviza.Piro.Domain.FunctionalAreas;

namespace Draviza.Piro.AppController
{
    /// <summary>
    /// Members of the application controller used by the editing (undoable) commands, and the
    /// user's actions on the deck: selecting, and the changes, each one undoable step.
    /// </summary>
    public partial class ApplicationController
    {
        public void ClearSelectedItems<T>()
        {
            _selectedItems.RemoveAll(item => item is T);
        }

        public void ActionSelectItem(ModelBase item, bool isMultipleSelect, object sender)
        {
            Select(new SelectAndDeselectItemCommand(this, item, isMultipleSelect, sender), sender);
        }

        public void ActionSelectItem(IEnumerable<ModelBase> items, bool isMultipleSelect, object sender)
        {
            Select(new SelectAndDeselectItemCommand(this, items, isMultipleSelect, sender), sender);
        }

        public void ActionSelectAndDeselectItems(List<ModelBase> itemsToSelect, List<ModelBase> itemsToDeselect, bool isMultipleSelect, object sender)
        {
            Select(new SelectAndDeselectItemCommand(this, itemsToSelect, itemsToDeselect, isMultipleSelect, sender), sender);
        }

        public void ActionSelectTransport(IEnumerable<FluidTransport> transports, object sender)
        {
            new SelectTransportCommand(this, transports, sender).Execute();
        }

        public void ActionHighlightItems(List<ModelBase> items)
        {
            new ItemHighlightCommand(items, this).Execute();
        }

        public void ActionDeselectAllItems(object sender)
        {
            Select(new SelectAndDeselectItemCommand(this, new ModelBase[0], false, sender), sender);
        }

        /// <summary>
        /// A selection is not a change of the project, so it is made outside the undo manager; the
        /// views hear of it (the navigation tree by ModelObjectSelected).
        /// </summary>
        private void Select(SelectAndDeselectItemCommand command, object sender)
        {
            command.Execute();
            NotifyDataChanged(DataChangedEvents.ModelObjectSelected, _selectedItems.FirstOrDefault(), sender, false);
        }

        /// <summary>
        /// Selects the positions of one plate from the first to the last, in the plate's order.
        /// </summary>
        public void ActionSelectPositionRange(ModelBase first, ModelBase last, bool isMultipleSelect, object sender)
        {
            Position from = first as Position;
            Position to = last as Position;
            if (from == null || to == null || from.Plate != to.Plate)
            {
                ActionSelectItem(last, isMultipleSelect, sender);
                return;
            }
            List<Position> positions = from.Plate.Positions.ToList();
            int start = positions.IndexOf(from);
            int end = positions.IndexOf(to);
            ActionSelectItem(positions.Skip(System.Math.Min(start, end)).Take(System.Math.Abs(end - start) + 1).Cast<ModelBase>().ToList(), isMultipleSelect, sender);
        }

        public void ActionHighlightItemWithoutUndo(ModelBase item)
        {
            new ItemHighlightCommand(item.GetList(), this).Execute();
        }

        /// <summary>
        /// Puts a new plate like the one given on the arrestor; a plate that does not fit there, or
        /// an arrestor that holds a plate already, is refused with AddPlateException("addNotPossible").
        /// </summary>
        public void AddPlate(Plate plate, Arrestor arrestor)
        {
            BasePlate basePlate = GetCurrentProject().Robot.BasePlate;
            if (plate == null || basePlate.Plates.Any(p => p.ParentArrestor == arrestor)
                || !GetCurrentProject().AddPlateRules.IsAddPlatePossible(basePlate, plate, arrestor))
            {
                throw new AddPlateException("addNotPossible");
            }
            CUndoManager.GetInstance().Execute(new PlateAddCommand(plate, arrestor, this));
        }

        /// <summary>
        /// Removes the selected plates (what no delete command of the contents takes).
        /// </summary>
        public void DeleteItems()
        {
            List<Plate> plates = _selectedItems.OfType<Plate>().ToList();
            if (plates.Count > 0)
            {
                CUndoManager.GetInstance().Execute(new PlateDeleteCommand(plates, this));
            }
        }

        /// <summary>
        /// Gives the selected positions the functional area (the project's own, or a new one of its
        /// kind); a reaction area rearranges its positions.
        /// </summary>
        public void AddSelectedPositionsToFunctionalArea(FunctionalArea functionalArea)
        {
            CUndoManager.GetInstance().Execute(new FunctionalAreaAddPositionsCommand(functionalArea,
                new ReadOnlyCollection<ModelBase>(_selectedItems), this, functionalArea is ReactionArea));
        }

        /// <summary>
        /// A new fixed (sticky) reaction on the position, from the sources dropped there.
        /// </summary>
        public void CreateFixedReactionDirect(Position position, ReadOnlyCollection<ModelBase> sources, bool isManualOrientation)
        {
            CUndoManager.GetInstance().Execute(new ReactionCreateStickyFromReactionSourcesCmd(this, sources, position, isManualOrientation));
        }

        /// <summary>
        /// Adds the sources dropped on a position to what the position holds: a mix, a fixed
        /// reaction or a storage; on a dilution or normalization area a new dilution or
        /// normalization of the sources (a sample group alone as the group) is made from the
        /// position on; on a storage area's free position a new storage is made.
        /// </summary>
        public void ActionAddItemsToTargetItem(ReadOnlyCollection<ModelBase> sources, Position target)
        {
            CUndoableCommand command;
            ContentArea area = target.FunctionalArea as ContentArea;
            PositionGroup group = area == null ? null : area.PositionGroups.FirstOrDefault(g => g.Positions.Contains(target));
            Well well = target.Allocation as Well;
            if (well != null && well.Content is Mix)
            {
                command = new MixAddContentCommand(sources.Select(source => source is Content ? ((Content)source).Well.Position : source as Position), target);
            }
            else if (group is ReactionDefinition)
            {
                command = new ReactionAddSourcesToStickyReactionFromGUICommand((ReactionDefinition)group, sources, this);
            }
            else if (group is StorageDefinition)
            {
                command = new StorageAddSourcesFromGuiUCmd((StorageDefinition)group, sources, this);
            }
            else if (area is DilutionArea)
            {
                command = sources.ContainsOnly(typeof(SampleGroup)) ? new DilutionDefinitionCreateFormCopyUCmd(this, (SampleGroup)sources[0], target)
                    : new DilutionDefinitionCreateFormCopyUCmd(this, sources, target);
            }
            else if (area is NormalizationArea)
            {
                command = sources.ContainsOnly(typeof(SampleGroup)) ? new NormalizationDefinitionCreateFormCopyUCmd(this, (SampleGroup)sources[0], target)
                    : new NormalizationDefinitionCreateFormCopyUCmd(this, sources, target);
            }
            else
            {
                command = new StorageCreateViaDragAndDropUCmd(target, sources, this);
            }
            CUndoManager.GetInstance().Execute(command);
        }
    }
}
