using System.Collections.Generic;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.FunctionalAreas;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.FunctionalAreas;

namespace Draviza.Piro.AppController.UndoManagerCommands.Storages
{
    /// <summary>
    /// Removes a storage definition from its content area: its components (the transports into
    /// it) are unregistered, the definition leaves the area and its remaining positions leave the
    /// functional area. Undo puts everything back, the definition at its former index. Reaction
    /// definitions are removed through the subclass for reactions.
    /// </summary>
    public class StorageRemoveUCmd : CUndoableCommand
    {
        protected readonly IApplicationController ApplicationController;
        protected readonly StorageDefinition Definition;
        protected ContentArea ContentArea;

        private int _definitionIndex;
        private List<StorageComponent> _removedComponents;
        private FunctionalAreaRemovePositionsCommand _functionalAreaRemovePositionsCommand;

        public StorageRemoveUCmd(StorageDefinition definition, IApplicationController applicationController)
        {
            Definition = definition;
            ApplicationController = applicationController;
        }

        public override void Execute()
        {
            ContentArea = Definition.ContentArea;
            _definitionIndex = ContentArea.PositionGroups.IndexOf(Definition);
            _removedComponents = Definition.Components.ToList();

            RemoveDefinition();

            // The positions still held by the definition leave the area; an area left empty is
            // removed from the project by that command.
            List<Position> positions = Definition.Positions.ToList();
            if (positions.Count > 0)
            {
                _functionalAreaRemovePositionsCommand = new FunctionalAreaRemovePositionsCommand(positions.AsReadOnly(), ApplicationController);
                _functionalAreaRemovePositionsCommand.SuppressMessages = true;
                _functionalAreaRemovePositionsCommand.ShouldNotify = false;
                _functionalAreaRemovePositionsCommand.Execute();
            }

            SelectAfterRemoval();
            NotifyRemoved();
        }

        public override void UndoExecute()
        {
            if (_functionalAreaRemovePositionsCommand != null)
            {
                _functionalAreaRemovePositionsCommand.UndoExecute();
            }

            ContentArea.InsertPositionGroup(Definition, _definitionIndex);
            foreach (StorageComponent component in _removedComponents)
            {
                Definition.AddComponent(component);
            }

            ApplicationController.ClearSelectedItems();
            new SelectAndDeselectItemCommand(ApplicationController, Definition, false, this) { ShouldNotify = ShouldNotify }.Execute();

            if (ShouldNotify)
            {
                ApplicationController.NotifyDataChanged(DataChangedEvents.DataChanged, AddedHint,
                    ListHelper.GetList(Definition), null, this, false);
            }
        }

        public override void RedoExecute()
        {
            RemoveDefinition();

            if (_functionalAreaRemovePositionsCommand != null)
            {
                _functionalAreaRemovePositionsCommand.RedoExecute();
            }

            SelectAfterRemoval();
            NotifyRemoved();
        }

        /// <summary>
        /// The hint sent when the definition has been removed.
        /// </summary>
        protected virtual DataChangedHint RemovedHint
        {
            get { return DataChangedHint.StorageRemoved; }
        }

        /// <summary>
        /// The hint sent when undo has put the definition back.
        /// </summary>
        protected virtual DataChangedHint AddedHint
        {
            get { return DataChangedHint.StorageAdded; }
        }

        private void RemoveDefinition()
        {
            // Components are taken out from the last one, so each removal leaves the others in
            // place; undo adds them back in their order.
            for (int i = _removedComponents.Count - 1; i >= 0; i--)
            {
                Definition.RemoveComponent(_removedComponents[i]);
            }

            ContentArea.RemovePositionGroup(Definition);
        }

        /// <summary>
        /// The area is selected, or the project when the area is gone.
        /// </summary>
        private void SelectAfterRemoval()
        {
            ApplicationController.ClearSelectedItems();
            ModelBase elementToSelect = ApplicationController.GetCurrentProject().FindFunctionalArea(ContentArea);
            if (elementToSelect == null)
            {
                elementToSelect = ApplicationController.GetCurrentProject();
            }
            new SelectAndDeselectItemCommand(ApplicationController, elementToSelect, false, this) { ShouldNotify = ShouldNotify }.Execute();
        }

        private void NotifyRemoved()
        {
            if (ShouldNotify)
            {
                ApplicationController.NotifyDataChanged(DataChangedEvents.DataChanged, RemovedHint,
                    null, ListHelper.GetList(Definition), this, false);
            }
        }
    }
}
