using System.Collections.Generic;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.FunctionalAreas;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands.Dilutions
{
    /// <summary>
    /// Adds positions to a dilution definition. Positions not yet in the dilution area are put
    /// into it first (the area gives each one its dilution content); then the definition's
    /// transports are registered and its samples rearranged over the positions. Undo takes the
    /// positions out again. The normalization variant swaps the area type.
    /// </summary>
    public class DilutionDefinitionAddPositionUCmd : CUndoableCommand
    {
        protected IApplicationController _applicationController;
        protected DilutionBase _definition;
        protected List<Position> _positions;

        /// <summary>
        /// The positions this command added to the definition (those already in it are left
        /// alone), so undo removes only these.
        /// </summary>
        private List<Position> _addedPositions = new List<Position>();
        private FunctionalAreaAddPositionsCommand _addPositionsToAreaCmd;
        private SelectAndDeselectItemCommand _selectCmd;
        private bool _shouldSelectDefinition = true;

        public DilutionDefinitionAddPositionUCmd(IApplicationController appCtrl, DilutionBase definition, IEnumerable<Position> positions)
        {
            _applicationController = appCtrl;
            _definition = definition;
            _positions = positions.ToList();
        }

        /// <summary>
        /// Whether the definition is selected after the positions were added. Default is true;
        /// the create commands turn it off and select the definition themselves.
        /// </summary>
        public bool ShouldSelectDefinition
        {
            get { return _shouldSelectDefinition; }
            set { _shouldSelectDefinition = value; }
        }

        public override void Execute()
        {
            _addedPositions.Clear();
            _addPositionsToAreaCmd = null;
            _selectCmd = null;

            // Positions outside an area of the definition's type get one (and with it their
            // content); the area is created when the project has none yet.
            List<Position> positionsWithoutArea = _positions.Where(p => !IsInMatchingArea(p)).ToList();
            if (positionsWithoutArea.Count > 0)
            {
                ContentArea area = FindFunctionalArea() ?? CreateNewContentArea();
                _addPositionsToAreaCmd = new FunctionalAreaAddPositionsCommand(area, positionsWithoutArea.AsReadOnly(), _applicationController, false, false);
                _addPositionsToAreaCmd.ShouldNotify = false;
                _addPositionsToAreaCmd.Execute();
            }

            foreach (Position position in _positions)
            {
                if (!_definition.Positions.Contains(position))
                {
                    _definition.AddPosition(position);
                    _addedPositions.Add(position);
                }
            }

            // The definition rearranges only with its transports registered.
            _definition.RegisterFluidTransports();
            if (!_definition.IsManualOrientation)
            {
                _definition.PerformPositionSorting();
            }
            _definition.RearrangePositions();

            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.PositionGroupUpdatedPositions,
                    _addedPositions, null, this);
            }

            if (ShouldSelectDefinition)
            {
                _selectCmd = new SelectAndDeselectItemCommand(_applicationController, _definition, false, this) { ShouldNotify = ShouldNotify };
                _selectCmd.Execute();
            }
        }

        /// <summary>
        /// Runs Execute in reverse: positions out of the definition, then out of the area, then the
        /// samples are rearranged over the remaining positions.
        /// </summary>
        public override void UndoExecute()
        {
            foreach (Position position in _addedPositions)
            {
                _definition.RemovePosition(position);
            }

            if (_addPositionsToAreaCmd != null)
            {
                _addPositionsToAreaCmd.UndoExecute();
            }

            if (!_definition.IsManualOrientation)
            {
                _definition.PerformPositionSorting();
            }
            _definition.RearrangePositions();

            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.PositionGroupUpdatedPositions,
                    null, _addedPositions, this);
            }

            if (_selectCmd != null)
            {
                _selectCmd.UndoExecute();
            }
        }

        protected virtual ContentArea FindFunctionalArea()
        {
            return _applicationController.GetCurrentProject().FindFunctionalArea<DilutionArea>();
        }

        protected virtual ContentArea CreateNewContentArea()
        {
            return new DilutionArea();
        }

        protected virtual bool IsInMatchingArea(Position position)
        {
            return position.FunctionalArea is DilutionArea;
        }
    }
}
