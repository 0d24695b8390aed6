/*
 * Appends free positions to an existing standard definition as an undoable step. The constructor
 * refuses a null definition, an empty selection, or any item that is not a position or already
 * belongs to a functional area. Execute first adds the positions to the definition's content area
 * through a child command, then appends them to the series and fills in the new contents. Undo
 * takes them out of the definition before undoing the child command. Each path ends by clearing
 * the selection and, if ShouldNotify is set, reporting the content area as changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.FunctionalAreas;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands.Standards
{
    /// <summary>
    /// Adds the selected free positions to the end of an existing standard series; each new standard
    /// continues the series (dilution ratio 1). Positions that are taken already are refused with an
    /// ArgumentException whose message is the text key.
    /// </summary>
    public class StandardsAddToExistingStandardDefinitionCmd : CUndoableCommand
    {
        private readonly IApplicationController _appController;
        private readonly StandardDefinition _standard;
        private readonly List<Position> _positions;
        private FunctionalAreaAddPositionsCommand _functionalAreaAddPositionsCommand;

        public StandardsAddToExistingStandardDefinitionCmd(IApplicationController appController, List<ModelBase> selectedItems, StandardDefinition standard)
        {
            if (standard == null || selectedItems.Count == 0 || selectedItems.Any(item => !(item is Position) || ((Position)item).FunctionalArea != null))
            {
                throw new ArgumentException("UnableToAddStandardsToExistingDefinition");
            }
            _appController = appController;
            _standard = standard;
            _positions = selectedItems.Cast<Position>().ToList();
        }

        public override void Execute()
        {
            _functionalAreaAddPositionsCommand = new FunctionalAreaAddPositionsCommand(_standard.ContentArea, _positions.AsReadOnly(), _appController, false, false);
            // The positions join the content area before AddToSeries appends them to the
            // definition.
            _functionalAreaAddPositionsCommand.Execute();
            AddToSeries();
        }

        public override void UndoExecute()
        {
            // The positions leave the definition before the child undo takes them out of the area,
            // the reverse of Execute.
            foreach (Position position in _positions)
            {
                _standard.RemovePosition(position);
            }
            _functionalAreaAddPositionsCommand.UndoExecute();
            Notify();
        }

        public override void RedoExecute()
        {
            _functionalAreaAddPositionsCommand.RedoExecute();
            AddToSeries();
        }

        private void AddToSeries()
        {
            // The count before appending is the index of the first new content.
            int first = _standard.ContentList.Count;
            _standard.AddPositionRange(_positions);
            // Starting at 1 at the least leaves the first content of an empty definition alone,
            // since it has no predecessor. With 3 contents and 2 added, i runs over 3 and 4. With
            // none and 2 added, only index 1 is set, from index 0.
            for (int i = Math.Max(first, 1); i < _standard.ContentList.Count; i++)
            {
                var content = (StandardContent)_standard.ContentList[i];
                // With a ratio of 1, the division below keeps the concentration unchanged, so each
                // new content gets the concentration of the one before it.
                content.DilutionRatio = 1;
                content.Concentration = ((StandardContent)_standard.ContentList[i - 1]).Concentration / content.DilutionRatio;
            }
            Notify();
        }

        private void Notify()
        {
            // The selection is cleared even when ShouldNotify is false.
            _appController.ClearSelectedItems();
            if (ShouldNotify)
            {
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, _standard.ContentArea, this, false);
            }
        }
    }
}
