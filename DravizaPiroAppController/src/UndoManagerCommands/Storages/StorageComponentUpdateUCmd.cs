/*
 * Records an edit already made to a live storage component (ModifiedComponent). The caller's
 * unmodified component holds the old values, and a clone taken at construction holds the new ones
 * for redo. Execute, Undo and Redo each refresh highlight and mark when the source differs, then
 * send a change notification. Undo and Redo write values back with CopyTo and pair up store
 * commands from GetStoreUCmd: one created in Execute is undone by Undo, and one created in Undo is
 * undone by Redo. Subclasses override rearranging, notification and the store command.
 */
using System.Collections.Generic;
using Draviza.Common.Texts;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.FunctionalAreas;

namespace Draviza.Piro.AppController.UndoManagerCommands.Storages
{
    public class StorageComponentUpdateUCmd: CUndoableCommand
    {
        private readonly StorageComponent _unmodifiedComponent;
        private readonly StorageComponent _cloneOfModifiedComponent;
        /// <summary>
        /// Created and executed in Execute; UndoExecute calls its UndoExecute, so Execute must have
        /// run before any undo.
        /// </summary>
        private CUndoableCommand _storageStoreCommand;
        /// <summary>
        /// Created and executed at the start of UndoExecute; RedoExecute calls its UndoExecute, so
        /// redo only works after an undo.
        /// </summary>
        private CUndoableCommand _storageStoreCommandForRedo;
        protected readonly StorageComponent ModifiedComponent;
        protected readonly IApplicationController AppController;

        /// <summary>
        /// Gets or sets a value indicating whether the modified source shall be highlighted.
        /// </summary>
        /// <value><c>true</c> if the modified source shall be highlighted; otherwise, <c>false</c>.</value>
        public bool ShouldHighlightComponent { get; set; }

        public StorageComponentUpdateUCmd(StorageComponent unmodifiedComponent, StorageComponent modifiedComponent, IApplicationController appController)
        {
            _unmodifiedComponent = unmodifiedComponent;
            // Cloned at construction, so the component must already hold its edited values when
            // this command is built.
            _cloneOfModifiedComponent = (modifiedComponent.Clone() as StorageComponent);
            ModifiedComponent = modifiedComponent;
            this.AppController = appController;
        }

        #region ICommand Members

        public override void Execute()
        {
            _storageStoreCommand = GetStoreUCmd();
            _storageStoreCommand.Execute();
            // Positions are rearranged only in Execute, after the store command has run; Undo and
            // Redo do not rearrange.
            RearrangePositionsOfArea();
            // Compares source references: highlight and marks change only when the edit moved the
            // component to another source, and then both the source and the target are marked.
            if (_unmodifiedComponent.Source != ModifiedComponent.Source)
            {
                AppController.ClearHighlightedItems();
                if (this.ShouldHighlightComponent)
                {
                    AppController.AddHighlightedItem(ModifiedComponent.Source as Draviza.Piro.Domain.ModelBase);
                }
                AppController.ClearMarkedItems();
                AppController.AddMarkedItem(ModifiedComponent.Source as Draviza.Piro.Domain.ModelBase);
                AppController.AddMarkedItem(ModifiedComponent.Target as Draviza.Piro.Domain.ModelBase);
            }
            SendDataChangedEvent();
        }

        public override void UndoExecute()
        {
            _storageStoreCommandForRedo = GetStoreUCmd();
            // Runs before CopyTo, so the definitions still hold the edited state when this command
            // executes.
            _storageStoreCommandForRedo.Execute();
            if (_unmodifiedComponent.Source != ModifiedComponent.Source)
            {
                AppController.ClearHighlightedItems();
                if (this.ShouldHighlightComponent)
                {
                    AppController.AddHighlightedItem(_unmodifiedComponent.Source as Draviza.Piro.Domain.ModelBase);
                }
                AppController.ClearMarkedItems();
                AppController.AddMarkedItem(_unmodifiedComponent.Source as Draviza.Piro.Domain.ModelBase);
                AppController.AddMarkedItem(_unmodifiedComponent.Target as Draviza.Piro.Domain.ModelBase);
            }
            // Writes the old values into the same live object instead of replacing the reference,
            // so other holders of ModifiedComponent see the revert.
            _unmodifiedComponent.CopyTo(ModifiedComponent);
            _storageStoreCommand.UndoExecute();
            // Re-adds the owning definition to the selection only when it is missing, which avoids
            // a duplicate entry.
            if (!AppController.SelectedItems.Contains(_unmodifiedComponent.Definition))
            {
                AppController.AddSelectedItem(_unmodifiedComponent.Definition);
            }
            SendDataChangedEvent();
        }

        public override void RedoExecute()
        {
            // After an undo the live component holds the old source, so this is true exactly when
            // the edit changed the source.
            if (_cloneOfModifiedComponent.Source != ModifiedComponent.Source)
            {
                AppController.ClearHighlightedItems();
                if (this.ShouldHighlightComponent)
                {
                    AppController.AddHighlightedItem(_cloneOfModifiedComponent.Source as Draviza.Piro.Domain.ModelBase);
                }
                AppController.ClearMarkedItems();
                AppController.AddMarkedItem(_cloneOfModifiedComponent.Source as Draviza.Piro.Domain.ModelBase);
                AppController.AddMarkedItem(_cloneOfModifiedComponent.Target as Draviza.Piro.Domain.ModelBase);
            }
            _cloneOfModifiedComponent.CopyTo(ModifiedComponent);
            _storageStoreCommandForRedo.UndoExecute();
            if (!AppController.SelectedItems.Contains(_unmodifiedComponent.Definition))
            {
                AppController.AddSelectedItem(_unmodifiedComponent.Definition);
            }
            SendDataChangedEvent();
        }

        protected virtual void RearrangePositionsOfArea()
        {
            // A false result means, per the message, that the storage has fewer positions than
            // there are samples; the edit is kept and only a warning is shown. The cast requires a
            // StorageArea.
            if (!((StorageArea)ModifiedComponent.Definition.ContentArea).RearrangePositions(null))
            {
                var moduleTexts = new ModuleTexts("Piro", "StorageComponentUpdateUCmd");
                string message = moduleTexts.GetText("StorageLessPositionsThanSamples", "The number of storage positions is smaller than the number of samples. Please create a bigger storage.");
                // The texts object is local, so its language event handlers are released once the
                // message has been read.
                moduleTexts.m_oTM.ReleaseWeakLanguageEventHandlers();
                AppController.ShowWarningMessageDialog(message, false);
            }
        }

        protected virtual void SendDataChangedEvent()
        {
            if (ShouldNotify)
            {
                AppController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.StorageComponentUpdated, new List<object> { ModifiedComponent }, null, this, false);
            }
        }

        /// <summary>
        /// Virtual so that a subclass can store a different kind of definition;
        /// ReactionComponentUpdateCommand returns a reaction-definitions store command.
        /// </summary>
        protected virtual CUndoableCommand GetStoreUCmd()
        {
            return new StorageDefinitionStoreUCmd(AppController);
        }
        #endregion
    }
}
