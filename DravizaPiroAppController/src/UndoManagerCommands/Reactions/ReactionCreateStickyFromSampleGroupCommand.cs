using System.Collections.Generic;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands.Reactions
{
    /// <summary>
    /// Creates a sticky reaction on target positions and adds the sample group as a component.
    /// Positions are chosen once in the constructor, so redo reuses the same ones.
    /// </summary>
    public class ReactionCreateStickyFromSampleGroupCommand: CUndoableCommand
    {
        #region privates
        private IApplicationController _appController;
        private PositionGroup _sampleGroup;
        private Position _targetPosition;
        private ReactionCreateStickyCommand _createStickyCommand;
        private ReactionComponentCreateCommand _createComponentCommand;
        private List<Position> _freePositions = new List<Position>();
        private ReactionDefinition _createdReaction;
        private bool _doNotify = true;
        #endregion

        #region initialization etc.
        /// <summary>
        /// Initializes a new instance of the <see cref="ReactionCreateStickyFromSampleGroupCommand"/> class.
        /// </summary>
        /// <param name="appController">The app controller.</param>
        /// <param name="sampleGroup">The sample group.</param>
        /// <param name="targetPosition">The target position.</param>
        public ReactionCreateStickyFromSampleGroupCommand(IApplicationController appController, PositionGroup sampleGroup, Position targetPosition, bool doNotify=true)
        {
            _appController = appController;
            _sampleGroup = sampleGroup;
            _targetPosition = targetPosition;
            _doNotify = doNotify;

            // Stays null when the group spans several plates, when it is empty, or when the first
            // plate is not a FluidPlate; only a single fluid plate allows copying the layout.
            FluidPlate fluidPlateOfSampleGroupPositions = null;
            foreach (Position p in _sampleGroup.Positions)
            {
                if (fluidPlateOfSampleGroupPositions == null)
                {
                    fluidPlateOfSampleGroupPositions = p.Plate as FluidPlate;
                    if (fluidPlateOfSampleGroupPositions == null)
                    {
                        break;
                    }
                }
                else if (p.Plate != fluidPlateOfSampleGroupPositions)
                {
                    //if more than one plate is involved, just set positions as they come
                    fluidPlateOfSampleGroupPositions = null;
                    break;
                }
            }
            // The target plate is assumed to be a FluidPlate; otherwise the regularity check and
            // GetNextFreePositions fail with a null reference.
            FluidPlate targetPlate = _targetPosition.Plate as FluidPlate;
            //whether we should simply take the edge format as-is, even if the positions there are taken
            bool takeEdgeFormatAsIs = false;

            //if specified target position's plate is fluid and the sample group positions are contained on exactly one edge-based format...
            if (fluidPlateOfSampleGroupPositions != null && fluidPlateOfSampleGroupPositions.Regularity == RegularityType.Regular && targetPlate.Regularity == RegularityType.Regular)
            {
                // The layout is copied only if every shifted position exists and is empty; any
                // failure falls back to the next free positions.
                takeEdgeFormatAsIs = true;
                //take rows/columns difference between the target position
                //and the first position in the sample group on the fluid plate...
                int rowDifference = targetPlate.GetRowOf(_targetPosition) - fluidPlateOfSampleGroupPositions.GetRowOf(_sampleGroup.Positions[0]);
                int columnDifference = targetPlate.GetColumnOf(_targetPosition) - fluidPlateOfSampleGroupPositions.GetColumnOf(_sampleGroup.Positions[0]);
                //...and shift each position belonging to the sample group by the above differences...
                foreach (Position p in _sampleGroup.Positions)
                {
                    Position newPos = targetPlate.GetPositionAt(fluidPlateOfSampleGroupPositions.GetRowOf(p) + rowDifference,
                        fluidPlateOfSampleGroupPositions.GetColumnOf(p) + columnDifference);
                    if (newPos == null)
                    {
                        //if a position doesn't exist on target plate, stop takeover proceedings
                        takeEdgeFormatAsIs = false;
                        //clear list just in case
                        _freePositions.Clear();
                        break;
                    }
                    if (((Well)newPos.Allocation).Content == null)
                    {
                        _freePositions.Add(newPos);
                    }
                    else
                    {
                        //if a position is not free, we can't simply take over the positions as is: we need to get next free ones
                        _freePositions.Clear();
                        takeEdgeFormatAsIs = false;
                        break;
                    }
                }
            }
            //...otherwise (i.e. if target position's plate isn't fluid or the sample group positions aren't contained on exactly one edge-based format),
            //collect free positions staring from target position
            if (!takeEdgeFormatAsIs)
            {
                _freePositions.Add(_targetPosition);
                // The target position is always used, plus one more free position per remaining
                // sample, for example four more for a group of five.
                if (_sampleGroup.Positions.Count > 1)
                {
                    _freePositions.AddRange(targetPlate.GetNextFreePositions(_targetPosition, _sampleGroup.Positions.Count - 1));
                }
            }
            _createStickyCommand = new ReactionCreateStickyCommand(_appController, _freePositions, false);
        }
        #endregion

        #region execution
        public override void Execute()
        {
            _createStickyCommand.Execute();
            ReactionDefinition createdReaction = _createStickyCommand.CreatedReaction;
            _createdReaction = createdReaction;
            _createComponentCommand = new ReactionComponentCreateCommand(_appController, createdReaction, false, _sampleGroup as ITransportSource);
            _createComponentCommand.Execute();
            if(_doNotify)
            {
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged);
            }
        }

        public override void UndoExecute()
        {
            // Undo runs in the reverse order of Execute: the component first, then the reaction
            // that holds it.
            _createComponentCommand.UndoExecute();
            _createStickyCommand.UndoExecute();
            _appController.ClearSelectedItems();
            // After undo the sample group is selected again, replacing any previous selection.
            _appController.AddSelectedItem(this._sampleGroup);
            if(_doNotify)
            {
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged);
                _appController.NotifyDataChanged(DataChangedEvents.SelectionChanged);
            }
        }

        public override void RedoExecute()
        {
            _createStickyCommand.RedoExecute();
            _createComponentCommand.RedoExecute();
            if(_doNotify)
            {
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged);
            }
        }
        #endregion


        public ReactionDefinition CreatedReaction
        {
            get
            {
                return _createdReaction;
            }
        }
    }
}
