/*
 * Removes a standard definition from the project's standard area as one undoable step. Execute
 * detaches the standard as a transport source from the reactions, unregisters its creation
 * transports unless it is premade, takes it out of the area and removes its positions through a
 * nested command; nested commands run with notifications off, so only this command notifies.
 * UndoExecute replays the nested undos and reinserts the standard at its former index, and
 * RedoExecute reuses the stored nested commands instead of building new ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.AppController.UndoManagerCommands.FunctionalAreas;
using Draviza.Piro.AppController.UndoManagerCommands.Reactions;

namespace Draviza.Piro.AppController.UndoManagerCommands.Standards
{
    public class StandardRemoveCommand : CUndoableCommand
    {
		#region Fields

		private readonly IApplicationController _appController;
		private readonly StandardDefinition _standardToRemove;
		private FunctionalAreaRemovePositionsCommand _functionalAreaRemovePositionsCommand;
		private StandardDefinition _standardToSelect;
		private int _standardIndex;
		/// <summary>
		/// Copied in the constructor, so notifications report the positions the standard had when
		/// the command was created, even after they are removed.
		/// </summary>
		private List<Position> _positionsOfStandard;
        private ReactionDefinitionRemoveITransportSourceFromAllReactionsUCmd _removeSourceFromAllReactionsUCmd;

		#endregion

		#region CTor

		/// <summary>
		/// Initializes a new instance of the <see cref="StandardRemoveCommand"/> class.
		/// </summary>
		/// <param name="standardToRemove">The standardToRemove.</param>
		public StandardRemoveCommand(StandardDefinition standardToRemove, IApplicationController appController)
		{
			_standardToRemove = standardToRemove;
			_appController = appController;
			_positionsOfStandard = new List<Position>(standardToRemove.Positions);
		}

		#endregion

		#region Public Methods

        public override void Execute()
        {
            var standardArea = _appController.GetCurrentProject().FindFunctionalArea<StandardArea>();
            // Checked before removal: a count of one means the standard being removed is the only
            // one, and then nothing is selected afterwards.
            var wasTheOnlyOneStandard = IsLastStandard;

            _removeSourceFromAllReactionsUCmd = new ReactionDefinitionRemoveITransportSourceFromAllReactionsUCmd(_standardToRemove, _appController);
            _removeSourceFromAllReactionsUCmd.ShouldNotify = false;
            _removeSourceFromAllReactionsUCmd.IsSampleGroup = false; // Hardcoded, can only be a standard here.
            _removeSourceFromAllReactionsUCmd.Execute();

            if (!_standardToRemove.IsPremade)
            {
                _standardToRemove.UnregisterStandardCreationTransports();
            }
            // Recorded before removal so UndoExecute can reinsert the standard at the same place;
            // for example, index 2 in a list of four puts it back as the third item.
            _standardIndex = standardArea.PositionGroups.IndexOf(_standardToRemove);
            _standardToSelect = standardArea.PositionGroups.ToList().SelectedIndexOfNextItemInList(_standardToRemove) as StandardDefinition;
            standardArea.RemovePositionGroup(_standardToRemove);

            // Positions are still read from the standard after it has left the area; with no
            // positions, no nested command is built and undo and redo skip that step.
            var list = (from p in _standardToRemove.Positions select (ModelBase)p).ToList();
            if (list.Count > 0)
            {
                _functionalAreaRemovePositionsCommand = new FunctionalAreaRemovePositionsCommand(list.AsReadOnly(), _appController);
                _functionalAreaRemovePositionsCommand.ShouldNotify = false;
                _functionalAreaRemovePositionsCommand.Execute();
            }

            _appController.ClearSelectedItems();
            _appController.ClearHighlightedItems();
            if (!wasTheOnlyOneStandard)
            {
                _appController.AddSelectedItem(_standardToSelect);
            }

            if (ShouldNotify)
            {
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.SampleGroupRemoved, null, _positionsOfStandard, this);
            }
        }

		public override void UndoExecute()
		{
            // Undo runs in reverse order of Execute: positions first, then the standard back into
            // the area, its transports, and finally the reaction sources.
            if (_functionalAreaRemovePositionsCommand != null)
            {
                _functionalAreaRemovePositionsCommand.UndoExecute();
            }
            var contentArea = _appController.GetCurrentProject().FindFunctionalArea<StandardArea>();
            contentArea.InsertPositionGroup(_standardToRemove, _standardIndex);
            if (!_standardToRemove.IsPremade)
            {
                _standardToRemove.RegisterStandardCreationTransports();
            }
            if(_removeSourceFromAllReactionsUCmd != null)
                _removeSourceFromAllReactionsUCmd.UndoExecute();
            _appController.ClearSelectedItems();
            // After undo the restored standard is selected, replacing whatever selection the
            // removal left.
            _appController.AddSelectedItem(_standardToRemove);

			if (ShouldNotify)
			{
				_appController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.SampleGroupAdded, _positionsOfStandard, null, this);
			}
		}

		/// <summary>
		/// Redoes this instance.
		/// </summary>
		public override void RedoExecute()
		{
			var contentArea = _appController.GetCurrentProject().FindFunctionalArea<StandardArea>();
			// Evaluated while the standard is still in the area, as in Execute.
			var wasTheOnlyOneStandard = IsLastStandard;

            // Redo reuses the nested commands from Execute, so Execute must have run first; a null
            // field means that step was skipped there.
            if (_removeSourceFromAllReactionsUCmd != null)
                _removeSourceFromAllReactionsUCmd.RedoExecute();
            if (!_standardToRemove.IsPremade)
            {
                _standardToRemove.UnregisterStandardCreationTransports();
            }
            contentArea.RemovePositionGroup(_standardToRemove);
			if (_functionalAreaRemovePositionsCommand != null)
			{
				_functionalAreaRemovePositionsCommand.RedoExecute();
			}
			_appController.ClearSelectedItems();
			_appController.ClearHighlightedItems();
			if (!wasTheOnlyOneStandard)
			{
				_appController.AddSelectedItem(_standardToSelect);
			}
			if (ShouldNotify)
			{
				_appController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.SampleGroupRemoved, null, _positionsOfStandard, this);
			}
		}

		#endregion

        private bool IsLastStandard
        {
            get
            {
                var standardArea = _appController.GetCurrentProject().FindFunctionalArea<StandardArea>();
                // Returns false when the project has no standard area, so callers then treat the
                // standard as not the last one and select the next item.
                return standardArea != null && standardArea.PositionGroups.Count == 1;
            }
        }
    } // public class StandardRemoveCommand 
}
