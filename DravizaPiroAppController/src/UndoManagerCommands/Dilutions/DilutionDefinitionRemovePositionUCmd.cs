using System.Collections.Generic;
using System.Linq;

using Draviza.Common.Texts;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.FunctionalAreas;
using Draviza.Piro.AppController.UndoManagerCommands.Reactions;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands.Dilutions {
	/// <summary>
	/// This undoable command handles the operation to remove a position from a definition area.
	/// </summary>
	public class DilutionDefinitionRemovePositionUCmd : CUndoableCommand {
		/// <summary>
		/// Holds the position records to be removed.
		/// </summary>
		private List<Position> _positionsToRemove;

		private IApplicationController _applicationController;

		/// <summary>
		/// The dilution definition.
		/// </summary>
		private DilutionBase _dilution;

		/// <summary>
		/// Holds a mapping of dilution contents which are used during positions which are about to be removed.
		/// This is needed if the source dilution itself uses dilutions at these positions.
		/// Dilutions are removed together with their positions then, and dependent positions as well.
		/// </summary>
		private Dictionary<Position, Content> _positionToContentMapping;

		/// <summary>
		/// The positions index mapping in the list of a dilution positions.
		/// Needed to recover the original index of positions in the case we have some plate rack changes etc...
		/// </summary>
		private Dictionary<Position, int> _positionToIndexMapping;

		/// <summary>
		/// Since position removal could lead to modification of the reaction definitions,
		/// provide stored data and later ability to undo this.
		/// </summary>
        private ReactionDefinitionsStoreCommand _reactionsStoreCommand;
		
		/// <summary>
		/// Removing positions could result in having empty normalization areas, which of course should
		/// be removed as well, if existing.
		/// This list holds all normalization area's positions which are also empty when this is done.
		/// </summary>
        private List<Position> _positionsGotNormalizationAreaRemoved;
		private CUndoableCommandCollection _commandCollection;

		/// <summary>
		/// Texts for the warning shown when the last position used by a transport cannot be
		/// removed.
		/// </summary>
		private ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "DilutionDefinitionRemovePositionUCmd");

		/// <summary>
		/// Initializes a new instance of the <see cref="DilutionDefinitionRemovePositionUCmd"/> class.
		/// </summary>
		/// <param name="appCtrl">A reference to the application controller.</param>
		/// <param name="dilution">The dilution.</param>
		/// <param name="positions">The positions to remove.</param>
		public DilutionDefinitionRemovePositionUCmd(IApplicationController appCtrl,
                                                    DilutionBase dilution,
		                                            IEnumerable<Position> positions) {
			_positionsToRemove = positions.ToList();
			_dilution = dilution;
			_applicationController = appCtrl;
		}

		/// <summary>
		/// Executes this instance.
		/// </summary>
		public override void Execute() {
			// All state is rebuilt on each Execute so that leftovers from an earlier run cannot
			// leak into undo.
			_commandCollection = new CUndoableCommandCollection();
            _positionsGotNormalizationAreaRemoved = new List<Position>();
			_positionToContentMapping = new Dictionary<Position, Content>();
			_positionToIndexMapping = new Dictionary<Position, int>();

			// Reaction definitions are stored before any removal, because removing positions can
			// change them.
			ReactionArea reactionArea = _applicationController.GetCurrentProject().FindFunctionalArea<ReactionArea>();

			if (reactionArea != null) {
				// store original reaction definition state
				_reactionsStoreCommand = new ReactionDefinitionsStoreCommand(_applicationController);
				_reactionsStoreCommand.Execute();
			}

			// Only one position can be refused, since the loop stops at the first refused
			// position.
			Position failedPosition = null;

				// there could be fluid transports defined which have this
				// definition as source....
				// only removal of ALL definitions could cause that these transports become
				// invalid as we need at least 1 row after removing these definitions....
			foreach (Position pos in _positionsToRemove) {
				// This checks the dilution as a whole, not the single position, so the result is
				// the same on every pass.
				bool isUsedInTransports
					= _applicationController.GetCurrentProject()
					.FindFluidTransportsForSource(_dilution).Count > 0;

			// With fewer than 2 positions left, removing this one would leave the dilution empty
			// and any transport using it as source would become invalid.
			if (_dilution.Positions.Count < 2) {
					// there would be nothing left after removal...
				if (isUsedInTransports) {
					// this makes no sense, since the last transport would become invalid...
					_applicationController.ShowWarningMessageDialog(
							_moduleTexts.GetText("UnableToRemoveLastPosition_IsUsedInATransport",
							                     "UnableToRemoveLastPosition_IsUsedInATransport"), false);
							failedPosition = pos;
					break;
				}
			}

				// store mapping of content which is removed with regarding index in positions list
				var content = (pos.Allocation as Well).Content;
				// A position listed twice is mapped only once, keeping the index it had at its
				// first removal.
				if (!_positionToContentMapping.ContainsKey(pos)) {
					_positionToContentMapping.Add(pos, content);
					_positionToIndexMapping.Add(pos, _dilution.Positions.IndexOf(pos));
			}

				_dilution.RemovePosition(pos);

				// A position left in no position group is removed from the normalization area
				// later by a sub-command, so that step can be undone.
				if (pos.PositionGroups.Count < 1) {
				// mark for removal from the normalization area of position group
				// which is done later to have undo/redo facility here
					_positionsGotNormalizationAreaRemoved.Add(pos);
			}
		}

			// eventually some position removal is canceled, then remove this from list...
			if (failedPosition != null)
				_positionsToRemove.Remove(failedPosition);

			// Sorting and rearranging run after all removals so the remaining positions are only
			// placed once.
			_dilution.PerformPositionSorting();

			// rearrange remaining positions
			_dilution.RearrangePositions();

			// remove positions from normalization area
            FunctionalAreaRemovePositionsCommand removePosCmd;
			removePosCmd = new FunctionalAreaRemovePositionsCommand(
                _positionsGotNormalizationAreaRemoved.AsReadOnly(),
				_applicationController);

			removePosCmd.ShouldNotify = false;

			removePosCmd.Execute();
			_commandCollection.AddCommand(removePosCmd);

			// Removing positions can affect reaction positions, so the reaction area is rearranged
			// as well.
			if (reactionArea != null) {
				reactionArea.RearrangePositions(null);
			}

			// update views
			if (ShouldNotify) {
				_applicationController.NotifyDataChanged(
					DataChangedEvents.DataChanged,
					DataChangedHint.PositionGroupUpdatedPositions,
					null,
					_positionsToRemove,
					this);
			}
		}

		/// <summary>
		/// Undoes this instance.
		/// </summary>
		public override void UndoExecute() {
			// The normalization area positions are restored first, before the positions go back
			// into the dilution.
			_commandCollection.UndoExecute();
			
			foreach (Position position in Enumerable.Reverse(_positionsToRemove)) {
				// don't do automatic sorting, since we restore original state
				// sorting would modify positions which normally should not be changed
				int idx = _positionToIndexMapping[position];
				// Each position goes back at the index it had, and its old content is put back
				// into its well.
				_dilution.AddPosition(position, idx);

				(position.Allocation as Well).ReplaceContent(_positionToContentMapping[position]);
			}

            _dilution.PerformPositionSorting();

			// rearrange remaining positions
			_dilution.RearrangePositions();

			// Reaction definitions are restored last, after the dilution positions exist again.
			if (_reactionsStoreCommand != null) {
				_reactionsStoreCommand.UndoExecute();
			}

			// update views
			if (ShouldNotify) {
				_applicationController.NotifyDataChanged(
					DataChangedEvents.DataChanged,
					DataChangedHint.PositionGroupUpdatedPositions,
					_positionsToRemove,
					null,
					this);
			}
		}
	}
}
