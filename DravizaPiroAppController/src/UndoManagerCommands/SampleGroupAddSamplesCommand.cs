/*
 * Adds positions, samples and whole sample groups to a sample group as one undoable step. Execute
 * sorts the items by kind, places any positions in the sample area through a
 * FunctionalAreaAddPositionsCommand and takes the samples from their wells. It then hands all
 * collected samples to a SampleGroupBatchUpdateCommand. Both sub-commands are kept, so UndoExecute
 * can reverse them in the opposite order and RedoExecute can replay them in the original order.
 * Each of the three paths ends by rearranging whichever dilution, normalization and storage areas
 * exist.
 */
using System.Collections.Generic;

using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Exceptions;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.FunctionalAreas;
using Draviza.Piro.AppController.UndoManagerCommands.Helpers;

namespace Draviza.Piro.AppController.UndoManagerCommands
{
    public class SampleGroupAddSamplesCommand : CUndoableCommand
    {
        private IApplicationController _applicationController;

        private List<ModelBase> _itemsToAdd;
        private List<Sample> _samplesToAdd;

        private FunctionalAreaAddPositionsCommand _funcAreaAddPositionsCommand = null;
        private SampleGroupBatchUpdateCommand _sampleGroupUpdateCommand = null;
        private SampleGroup _sampleGroup;
        private SelectedElementsHelper _selectedElementsHelper;

        /// <summary>
        /// Defaults to true and is passed to the batch update command before it runs.
        /// </summary>
        public bool ShouldShowNotEnoughReactionPositionsLeftWarningMessage { get; set; }
        /// <summary>
        /// Defaults to true and is handed to the area add command when positions are placed.
        /// </summary>
        public bool DoRearrangePositions { get; set; }
        public bool ShouldShowErrorMessages { get; set; }

        public SampleGroupAddSamplesCommand(IApplicationController appCtrl, List<ModelBase> itemsToAdd, SampleGroup sampleGroup)
        {
            this._applicationController = appCtrl;
            this._itemsToAdd = itemsToAdd;
            this._sampleGroup = sampleGroup;
            this._selectedElementsHelper = new SelectedElementsHelper(appCtrl);

            this.ShouldShowNotEnoughReactionPositionsLeftWarningMessage = true;
            this.DoRearrangePositions = true;
        }

        public override void Execute()
        {
            // The selection is stored before any change so that undo can put it back; redo does
            // not store it again.
            _selectedElementsHelper.StoreSelectedElements();

            List<Position> positions = new List<Position>();
            // Rebuilt on each Execute. Direct samples and group contents come first, then the
            // samples from added positions. Example: items [p1, s1, g], with g holding s2 and s3,
            // give s1, s2, s3 and then the sample in p1's well.
            _samplesToAdd = new List<Sample>();
            foreach (ModelBase toAdd in _itemsToAdd)
            {
                if (toAdd is Position)
                {
                    positions.Add(toAdd as Position);
                }
                else if (toAdd is Sample)
                {
                    _samplesToAdd.Add(toAdd as Sample);
                }
                else if (toAdd is SampleGroup)
                {
                    SampleGroup sg = toAdd as SampleGroup;

                    // The group's contents are read through its ITransportSource view, so only its
                    // samples are added, not the group itself.
                    foreach (Sample s in (sg as ITransportSource).ContentList)
                    {
                        _samplesToAdd.Add(s);
                    }
                }
            }

            FunctionalArea fArea = _applicationController.GetCurrentProject().FindFunctionalArea<SampleArea>();
            // Thrown after the selection is stored but before anything in the model changes.
            if (fArea == null)
                throw new FunctionalAreaNotFoundException("No sample area found.");

            if (positions.Count > 0)
            {
                //add positions to the sample area
                _funcAreaAddPositionsCommand = new FunctionalAreaAddPositionsCommand(fArea, positions.AsReadOnly(), this._applicationController, DoRearrangePositions, false) as FunctionalAreaAddPositionsCommand;
                // The sub-command runs now and is kept for undo and redo.
                _funcAreaAddPositionsCommand.Execute();
                foreach (Position p in positions)
                {
                    _samplesToAdd.Add(((p.Allocation as Well).Content as Sample));
                }
            }

            //update sample group
            if (_samplesToAdd.Count > 0)
            {
                _sampleGroupUpdateCommand = new SampleGroupBatchUpdateCommand(_samplesToAdd, _sampleGroup, null, this._applicationController);
                // Silenced so that only this command's own notification is raised.
                _sampleGroupUpdateCommand.ShouldNotify = false;
                _sampleGroupUpdateCommand.ShouldShowNotEnoughReactionPositionsLeftWarningMessage = this.ShouldShowNotEnoughReactionPositionsLeftWarningMessage;
                _sampleGroupUpdateCommand.Execute();
            }

            RearrangeAreas();

            if (this.ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.SamplesAddedToGroup, _samplesToAdd, null, this, false);
            }
        }

        public override void UndoExecute()
        {
            // Undo runs in the reverse order of Execute, undoing the group update first and then
            // the area placement. A null field means that step was skipped.
            if (_sampleGroupUpdateCommand != null)
            {
                _sampleGroupUpdateCommand.UndoExecute();
            }
            if (_funcAreaAddPositionsCommand != null)
            {
                _funcAreaAddPositionsCommand.UndoExecute();
            }

            _selectedElementsHelper.RestoreSelectedElements();

            RearrangeAreas();

            if (this.ShouldNotify)
            {
                // The removed data is reported as the original items given, not the expanded
                // sample list.
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.SamplesRemovedFromGroup, null, _itemsToAdd, this, false);
            }
        }

        public override void RedoExecute()
        {
            if (_funcAreaAddPositionsCommand != null)
            {
                _funcAreaAddPositionsCommand.RedoExecute();
            }
            if (_sampleGroupUpdateCommand != null)
            {
                _sampleGroupUpdateCommand.RedoExecute();
            }

            RearrangeAreas();

            if (this.ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.SamplesAddedToGroup, _samplesToAdd, null, this, false);
            }
        }

        /// <summary>
        /// Each area is rearranged only if the current project has one, and a missing area is
        /// skipped.
        /// </summary>
        private void RearrangeAreas()
        {
            DilutionArea dilutionArea = _applicationController.GetCurrentProject().FindFunctionalArea<DilutionArea>();
            if (dilutionArea != null)
            {
                dilutionArea.RearrangePositions();
            }

            NormalizationArea normalizationArea = _applicationController.GetCurrentProject().FindFunctionalArea<NormalizationArea>();
            if (normalizationArea != null)
            {
                normalizationArea.RearrangePositions();
            }

            Draviza.Piro.Domain.FunctionalAreas.StorageArea storageArea = _applicationController.GetCurrentProject().FindFunctionalArea<Draviza.Piro.Domain.FunctionalAreas.StorageArea>();
            if (storageArea != null)
            {
                storageArea.RearrangePositions(null);
            }
        }
    }
}
