using System.Collections.Generic;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands.Dilutions
{
    /// <summary>
    /// Removes positions that may belong to any dilution definitions: the positions are sorted by
    /// their definition and each definition gets its own remove-position command (which also takes
    /// positions left in no definition out of the area). Undo runs those commands backwards.
    /// </summary>
    public class DilutionRemoveAnyDilutionPositionUCmd : CUndoableCommand
    {
        protected IApplicationController _applicationController;
        protected List<Position> _positions;
        private CUndoableCommandCollection _commandCollection;

        public DilutionRemoveAnyDilutionPositionUCmd(IApplicationController appCtrl, IEnumerable<Position> positions)
        {
            _applicationController = appCtrl;
            // A position given twice is removed once.
            _positions = positions.Distinct().ToList();
        }

        public override void Execute()
        {
            _commandCollection = new CUndoableCommandCollection();

            // Definitions in the order their first position comes in the list.
            var positionsOfDefinition = new Dictionary<DilutionBase, List<Position>>();
            var definitions = new List<DilutionBase>();
            foreach (Position position in _positions)
            {
                foreach (DilutionBase definition in position.PositionGroups.OfType<DilutionBase>().Where(IsMatchingDefinition))
                {
                    if (!positionsOfDefinition.ContainsKey(definition))
                    {
                        positionsOfDefinition.Add(definition, new List<Position>());
                        definitions.Add(definition);
                    }
                    positionsOfDefinition[definition].Add(position);
                }
            }

            foreach (DilutionBase definition in definitions)
            {
                CUndoableCommand removeCmd = CreateRemovePositionCommand(definition, positionsOfDefinition[definition]);
                removeCmd.ShouldNotify = false;
                removeCmd.Execute();
                _commandCollection.AddCommand(removeCmd);
            }

            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.PositionGroupUpdatedPositions,
                    null, _positions, this);
            }
        }

        public override void UndoExecute()
        {
            _commandCollection.UndoExecute();

            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.PositionGroupUpdatedPositions,
                    _positions, null, this);
            }
        }

        /// <summary>
        /// The definitions this command removes positions from.
        /// </summary>
        protected virtual bool IsMatchingDefinition(DilutionBase definition)
        {
            return definition is DilutionDefinition;
        }

        protected virtual CUndoableCommand CreateRemovePositionCommand(DilutionBase definition, List<Position> positions)
        {
            return new DilutionDefinitionRemovePositionUCmd(_applicationController, definition, positions);
        }
    }
}
