using System.Collections.Generic;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.FunctionalAreas;
using Draviza.Piro.AppController.UndoManagerCommands.Helpers;
using Draviza.Piro.AppController.UndoManagerCommands.Reactions;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.FunctionalAreas;

namespace Draviza.Piro.AppController.UndoManagerCommands
{
    /// <summary>
    /// Removes samples from a sample group; a group left empty is removed as a whole. When the
    /// functional area is to be removed as well (deleting samples), the positions that are then in
    /// no group leave the sample area too. Undo puts everything back at its old place.
    /// </summary>
    public class SampleGroupRemoveSamplesCommand : CUndoableCommand
    {
        private IApplicationController _applicationController;
        private List<Sample> _samplesToRemove;
        private PositionGroup _group;
        private bool _shouldRemoveFunctionalArea;

        private SelectedElementsHelper _selectedElementsHelper;
        private ReactionDefinitionsStoreCommand _reactionsStoreCommand;
        private SampleGroupRemoveCommand _groupRemoveCommand;
        private FunctionalAreaRemovePositionsCommand _areaRemovePositionsCommand;
        /// <summary>
        /// The positions taken out of the group with the index each had, in removal order.
        /// </summary>
        private List<KeyValuePair<Position, int>> _removedPositions;

        public SampleGroupRemoveSamplesCommand(IEnumerable<Sample> samples, PositionGroup group, IApplicationController appCtrl, bool shouldRemoveFunctionalArea)
        {
            _samplesToRemove = samples.ToList();
            _group = group;
            _applicationController = appCtrl;
            _shouldRemoveFunctionalArea = shouldRemoveFunctionalArea;
            _selectedElementsHelper = new SelectedElementsHelper(appCtrl);
        }

        public override void Execute()
        {
            _selectedElementsHelper.StoreSelectedElements();
            _groupRemoveCommand = null;
            _areaRemovePositionsCommand = null;
            _reactionsStoreCommand = null;
            _removedPositions = new List<KeyValuePair<Position, int>>();

            // The reactions fed by the group change with it, so their state is stored first.
            ReactionArea reactionArea = _applicationController.GetCurrentProject().FindFunctionalArea<ReactionArea>();
            if (reactionArea != null)
            {
                _reactionsStoreCommand = new ReactionDefinitionsStoreCommand(_applicationController);
                _reactionsStoreCommand.ShowErrorMessages = false;
                _reactionsStoreCommand.Execute();
            }

            foreach (Sample sample in _samplesToRemove)
            {
                Position position = sample.Well.Position;
                int index = _group.Positions.IndexOf(position);
                if (index >= 0)
                {
                    _removedPositions.Add(new KeyValuePair<Position, int>(position, index));
                    _group.RemovePosition(position);
                }
            }

            // An empty group is removed (with its place as a source of reactions).
            if (_group.Positions.Count < 1)
            {
                _groupRemoveCommand = new SampleGroupRemoveCommand(_group, _applicationController);
                _groupRemoveCommand.ShouldNotify = false;
                _groupRemoveCommand.Execute();
            }

            if (_shouldRemoveFunctionalArea)
            {
                // Only positions that are in no other group can leave the sample area.
                List<ModelBase> positionsWithoutGroup = _removedPositions.Select(p => p.Key)
                    .Where(p => p.PositionGroups.Count < 1).Cast<ModelBase>().ToList();
                if (positionsWithoutGroup.Count > 0)
                {
                    _areaRemovePositionsCommand = new FunctionalAreaRemovePositionsCommand(positionsWithoutGroup.AsReadOnly(), _applicationController);
                    _areaRemovePositionsCommand.SuppressMessages = true;
                    _areaRemovePositionsCommand.ShouldNotify = false;
                    _areaRemovePositionsCommand.Execute();
                }
            }

            RearrangeAreas();

            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.SamplesRemovedFromGroup, null, _samplesToRemove, this, false);
            }
        }

        /// <summary>
        /// Reverse order of Execute: area, group, positions (at their old indices), selection and
        /// the stored reactions.
        /// </summary>
        public override void UndoExecute()
        {
            if (_areaRemovePositionsCommand != null)
            {
                _areaRemovePositionsCommand.UndoExecute();
            }

            if (_groupRemoveCommand != null)
            {
                _groupRemoveCommand.UndoExecute();
            }

            // Put back from the last removed on, so every position gets the index it had.
            for (int i = _removedPositions.Count - 1; i >= 0; i--)
            {
                _group.AddPosition(_removedPositions[i].Key, _removedPositions[i].Value);
            }

            _selectedElementsHelper.RestoreSelectedElements();

            if (_reactionsStoreCommand != null)
            {
                _reactionsStoreCommand.UndoExecute();
            }

            RearrangeAreas();

            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.SamplesAddedToGroup, _samplesToRemove, null, this, false);
            }
        }

        /// <summary>
        /// The dilutions, normalizations, storages and reactions fed by the group follow its new
        /// samples.
        /// </summary>
        private void RearrangeAreas()
        {
            Project project = _applicationController.GetCurrentProject();

            DilutionArea dilutionArea = project.FindFunctionalArea<DilutionArea>();
            if (dilutionArea != null)
            {
                dilutionArea.RearrangePositions();
            }

            NormalizationArea normalizationArea = project.FindFunctionalArea<NormalizationArea>();
            if (normalizationArea != null)
            {
                normalizationArea.RearrangePositions();
            }

            StorageArea storageArea = project.FindFunctionalArea<StorageArea>();
            if (storageArea != null)
            {
                storageArea.RearrangePositions(null);
            }

            ReactionArea reactionArea = project.FindFunctionalArea<ReactionArea>();
            if (reactionArea != null)
            {
                reactionArea.RearrangePositions(null);
            }
        }
    }
}
