/*
 * Creates a standard definition from the currently selected positions. A nested command adds those
 * positions to the project's standard area, creating the area when none existed at construction
 * time. The constructor records whether the area exists and which items are selected. Execute
 * builds a uniquely named standard and fills the concentrations of its contents. Undo removes the
 * standard and undoes the nested command; Redo redoes the nested command and re-adds the same
 * standard object.
 */
using System.Collections.Generic;
using System.Linq;
using Draviza.Common.Texts;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.FunctionalAreas;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands.Standards
{
    public class StandardCreateCommand : CUndoableCommand
    {
        private readonly IApplicationController _appController;
        private StandardDefinition _newStandard;
        private readonly bool _isStandardAreaExisting;
        private FunctionalAreaAddPositionsCommand _functionalAreaAddPositionsCommand;
        /// <summary>
        /// Filled in the constructor from the selection; any selected item that is not a Position
        /// is stored as null by the as-cast.
        /// </summary>
        private readonly List<Position> _previouslySelectedPositions = new List<Position>();
        private readonly ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "ApplicationController");

        public StandardCreateCommand(IApplicationController appController)
        {
            _appController = appController;

            StandardArea standardArea = _appController.GetCurrentProject().FindFunctionalArea<StandardArea>();
            // Decided once, when the command is built, so Execute branches on the project state at
            // that moment and not at execution time.
            _isStandardAreaExisting = (standardArea != null);

            foreach (ModelBase selectedItem in _appController.SelectedItems)
            {
                _previouslySelectedPositions.Add(selectedItem as Position);
            }
        }

        public override void Execute()
        {
            StandardArea standardArea;
            if (!_isStandardAreaExisting)
            {
                // The nested command receives a fresh StandardArea, and the area is then fetched
                // from the project rather than using that new instance.
                _functionalAreaAddPositionsCommand = new FunctionalAreaAddPositionsCommand(new StandardArea(), _previouslySelectedPositions.AsReadOnly(), _appController, false, false);
                _functionalAreaAddPositionsCommand.Execute();
                standardArea = _appController.GetCurrentProject().FindFunctionalArea<StandardArea>();
            }
            else
            {
                standardArea = _appController.GetCurrentProject().FindFunctionalArea<StandardArea>();
                _functionalAreaAddPositionsCommand = new FunctionalAreaAddPositionsCommand(standardArea, _previouslySelectedPositions.AsReadOnly(), _appController, false, false);
                _functionalAreaAddPositionsCommand.Execute();
            }

            Diluent diluent = null;
            _newStandard = new StandardDefinition();
            string newName = string.Empty;
            // The counter starts at the number of non-standard groups and is incremented before
            // first use. Example: with 3 position groups of which 2 are standards, the first
            // candidate is "Standard 2" (using the default text). The loop moves on while a group
            // already has that name, and stops once counter exceeds 10000 even if the name is
            // taken.
            int counter = standardArea.PositionGroups.Count - standardArea.StandardGroups.Count;
            do
            {
                counter++;
                newName = _moduleTexts.GetText("Standard", "Standard") + " " + counter;
            } while (standardArea.PositionGroups.Where(positionGroup => positionGroup.DisplayName == newName).FirstOrDefault() != null && counter <= 10000);
            _newStandard.DisplayName = newName;
            _newStandard.Diluent = diluent;
            standardArea.AddPositionGroup(_newStandard);
            // Positions are added only after the group is in the area. The loop below reads
            // ContentList by selection index, relying on one content per selected position in the
            // same order.
            _newStandard.AddPositionRange(_previouslySelectedPositions);
            // Content 0 gets concentration 1. Each later content gets the previous concentration
            // divided by its dilution ratio, which is set to 1 first, so every concentration ends
            // up as 1.
            for (int i = 0; i < _previouslySelectedPositions.Count; i++)
            {
                if (i > 0)
                {
                    (_newStandard.ContentList[i] as StandardContent).DilutionRatio = 1;
                    (_newStandard.ContentList[i] as StandardContent).Concentration = (_newStandard.ContentList[i-1] as StandardContent).Concentration / (_newStandard.ContentList[i] as StandardContent).DilutionRatio;
                }
                else
                {
                    (_newStandard.ContentList[i] as StandardContent).Concentration = 1;
                }
            }

            _appController.ClearSelectedItems();
            _appController.ClearHighlightedItems();
            if (ShouldNotify)
            {
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, standardArea, this, false);
            }
            // ShouldNotify is passed on, so a silent run also selects the new standard silently.
            new SelectAndDeselectItemCommand(_appController, _newStandard, false, this) { ShouldNotify = this.ShouldNotify }.Execute();
        }

        public override void UndoExecute()
        {
            _appController.ClearSelectedItems();
            StandardArea standardArea = _appController.GetCurrentProject().FindFunctionalArea<StandardArea>();
            standardArea.RemovePositionGroup(_newStandard);
            // The standard is removed before the nested command is undone, which reverses the
            // order used in Execute.
            _functionalAreaAddPositionsCommand.UndoExecute();
            if (ShouldNotify)
            {
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, standardArea, this, false);
            }
            new SelectAndDeselectItemCommand(_appController, _previouslySelectedPositions, false, this) { ShouldNotify = this.ShouldNotify }.Execute();
        }

        public override void RedoExecute()
        {
            _functionalAreaAddPositionsCommand.RedoExecute();
            StandardArea standardArea = _appController.GetCurrentProject().FindFunctionalArea<StandardArea>();
            // Re-adds the same _newStandard with its name and contents; naming and concentrations
            // are not recomputed.
            standardArea.AddPositionGroup(_newStandard);
            _appController.ClearSelectedItems();
            if (ShouldNotify)
            {
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, standardArea, this, false);
            }
            new SelectAndDeselectItemCommand(_appController, _newStandard, false, this) { ShouldNotify = this.ShouldNotify }.Execute();
        }

        /// <summary>
        /// Null until Execute has run.
        /// </summary>
        public StandardDefinition CreatedStandard
        {
            get { return _newStandard; }
        }
    }
}
