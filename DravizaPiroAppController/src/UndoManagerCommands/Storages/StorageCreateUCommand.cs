/*
 * Undoable command that adds a new storage definition to a content area under a free name and
 * selects it. The constructor finds the area by a type that subclasses override and records the
 * current selection. Execute builds the definition through an overridable factory, copies the
 * area's orientation and directions, picks a name, sorts positions and adds it. Undo removes it
 * and reselects the recorded items; redo adds the same definition object back and selects it
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draviza.Piro.Domain;
using Draviza.Common.UndoManager;
using Draviza.Common.Texts;
using Draviza.Piro.Domain.FunctionalAreas;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController;

namespace Draviza.Piro.AppController.UndoManagerCommands.Storages
{
    public class StorageCreateUCommand : CUndoableCommand
    {
        StorageDefinition _newDefinition;
        
        Guid _myGuid;
        protected readonly IApplicationController AppController;
        protected readonly ContentArea ContentArea;
        /// <summary>
        /// Filled in the constructor, so undo restores the selection from when the command was
        /// created, not from when Execute ran.
        /// </summary>
        protected readonly List<ModelBase> PreviouslySelectedItems = new List<ModelBase>();
        protected readonly ModuleTextsCache ModuleTexts = new ModuleTextsCache("Piro", "ApplicationController");

        public StorageCreateUCommand( IApplicationController appController)
        {
            AppController = appController;
            // FunctionalAreaType is virtual, so a subclass override is called here before the
            // subclass constructor body runs; the as cast yields null if the area found is not a
            // ContentArea.
            ContentArea = appController.GetCurrentProject().FindFunctionalArea(FunctionalAreaType) as ContentArea;

            foreach (ModelBase model in AppController.SelectedItems)
                PreviouslySelectedItems.Add(model);

            _myGuid = Guid.NewGuid();
        }

        protected virtual Type FunctionalAreaType
        {
            get { return typeof(StorageArea); }
        }

        public override void Execute()
        {
            // Each Execute creates a new definition, while RedoExecute reuses the stored one.
            NewDefinition = CreateDefinition();
            NewDefinition.Orientation = ContentArea.Orientation;
            NewDefinition.HorizontalDirection = ContentArea.HorizontalDirection;
            NewDefinition.VerticalDirection = ContentArea.VerticalDirection;

            string newName = string.Empty;
            // The counter starts at the number of existing groups and is raised before the first
            // try. Example: with 3 groups the first name is the base text plus " 4"; if a group
            // already has that name, " 5" is tried next. Once the counter passes 10000 the loop
            // stops even if the name is taken.
            int counter = ContentArea.PositionGroups.Count;
            do
            {
                counter++;
                newName = ModuleTexts.GetText(DefinitionBaseName, DefinitionBaseName) + " " + counter.ToString();
            } while (ContentArea.PositionGroups.Where(positionGroup => positionGroup.DisplayName == newName).FirstOrDefault() != null && counter <= 10000);
            NewDefinition.DisplayName = newName;

            // Now position the wells according to the values of the current conten area.
            NewDefinition.PerformPositionSorting();

            // Positions are sorted before the definition joins the area.
            ContentArea.AddPositionGroup(NewDefinition);

            // Highlighted items are cleared only here, not in undo or redo.
            AppController.ClearSelectedItems();
            AppController.ClearHighlightedItems();

            if(ShouldNotify)
                AppController.NotifyDataChanged(DataChangedEvents.DataChanged, ContentArea, this);
            
            // The select command gets the same ShouldNotify setting as this command.
            new SelectAndDeselectItemCommand(AppController, NewDefinition, false, this){ShouldNotify = ShouldNotify}.Execute();
        }

        public override void UndoExecute()
        {
            AppController.ClearSelectedItems();
            // The selection is cleared before removal, and the recorded previous selection is
            // applied afterwards.
            ContentArea.RemovePositionGroup(NewDefinition);

            if (ShouldNotify)
                AppController.NotifyDataChanged(DataChangedEvents.DataChanged, ContentArea, this);
           
            new SelectAndDeselectItemCommand(AppController, PreviouslySelectedItems, false, this) { ShouldNotify = ShouldNotify }.Execute();
        }

        public override void RedoExecute()
        {
            ContentArea.AddPositionGroup(NewDefinition);
            AppController.ClearSelectedItems();
            
            if (ShouldNotify)
                AppController.NotifyDataChanged(DataChangedEvents.DataChanged, ContentArea, this);

            new SelectAndDeselectItemCommand(AppController, NewDefinition, false, this) { ShouldNotify = ShouldNotify }.Execute();
        }

        /// <summary>
        /// Null until Execute has run.
        /// </summary>
        public StorageDefinition CreatedDefinition
        {
            get { return NewDefinition; }
        }

        protected virtual StorageDefinition CreateDefinition()
        {
            return new StorageDefinition();
        }

        protected virtual string DefinitionBaseName
        {
            get { return "Storage"; }
        }

        protected StorageDefinition NewDefinition
        {
            get { return _newDefinition; }
            set { _newDefinition = value; }
        }
    }
}
