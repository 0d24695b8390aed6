/*
 * Decides which selected samples can be deleted and builds one undoable command that removes them.
 * CanDelete sorts each selected Sample by whether its position belongs to any position group,
 * filling _samplesToDelete and _groupSampleMapping. It trims one sample where a whole group or the
 * whole sample area would be emptied, and records a reason text when it does.
 * GetUndoableDeletionCommand then turns those two collections into a command collection, so
 * CanDelete must be called first on the same instance. ShouldRemoveFunctionalArea is read by both
 * steps and should be set before CanDelete.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Draviza.Common.Texts;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands;
using Draviza.Piro.AppController.UndoManagerCommands.FunctionalAreas;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.DeleteItemCommands
{
    public class SampleContentDeleteCommand : DeleteItemBaseCommand
    {

        #region Variables

        /// <summary>
        /// Selected samples whose positions are in no position group; each later becomes one
        /// area-removal command.
        /// </summary>
        private List<Sample> _samplesToDelete = new List<Sample>();
        /// <summary>
        /// Selected grouped samples keyed by their group; a sample in two groups is listed under
        /// both keys.
        /// </summary>
        private Dictionary<PositionGroup, List<Sample>> _groupSampleMapping = 
            new Dictionary<PositionGroup, List<Sample>>();

        private ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "SampleContentDeleteCommand");

        /// <summary>
        /// Defaults to true; when false, the whole-group check in CanDelete never trims a sample,
        /// and the value is also passed to each group removal command.
        /// </summary>
        private bool _shouldRemoveFunctionalArea = true;

        #endregion

        #region Constructor and Methods

        public SampleContentDeleteCommand(IApplicationController appCtrl, IEnumerable<ModelBase> allSelected)
            : base(appCtrl, allSelected)
        {
        }

        public override bool CanDelete()
        {
            bool ableToDelete = false;
            foreach (ModelBase selected in AllSelectedItems)
            {
                if (selected is Sample)
                {
                    Sample sample = selected as Sample;
                    ReadOnlyCollection<PositionGroup> sampleGroups = sample.Well.Position.PositionGroups;
                    // Only ungrouped samples are queued here and set the result to true; grouped
                    // samples are handled through the mapping below.
                    if (sampleGroups.Count < 1)
                    {
                        _samplesToDelete.Add(sample);
                        ableToDelete = true;
                    }
                    // If sample is a member of a sample group, we'll
                    // also have to remove it from this.
                    foreach (PositionGroup group in sampleGroups)
                    {
                        if (!_groupSampleMapping.ContainsKey(group))
                        {
                            _groupSampleMapping.Add(group, new List<Sample>());
                        }
                        _groupSampleMapping[group].Add(sample);

                        // The guard keeps a sample that sits in several groups from being
                        // registered as deletable more than once.
                        if (!AllDeletableItems.Contains(sample))
                        {
                            AddDeletableItems(sample);
                        }
                    }
                }
            }
            // Check for sample group deletion.
            foreach (PositionGroup group in _groupSampleMapping.Keys)
            {
                ReadOnlyCollection<FluidTransport> ftList = ApplicationController.GetCurrentProject().
                    FindFluidTransportsForPositionGroup(group, FluidTransportDirection.Outgoing);
                // True when at least one outgoing transport from the group leads to something
                // other than a reaction definition.
                bool anyAliquot = ftList.Where(t => !(t.Target is ReactionDefinition)).Any();

                // Example: a group of 3 positions, with all 3 samples selected and such a
                // transport, keeps its first sample and deletes 2; with only 2 of the 3 selected,
                // the else branch allows deleting both.
                if (group.Positions.Count == _groupSampleMapping[group].Count &&
                    group.Positions.Count > 0 && anyAliquot != false && this.ShouldRemoveFunctionalArea)
                {
                    Sample sampleToDelete = _groupSampleMapping[group].FirstOrDefault();
                    if (sampleToDelete != null && AllDeletableItems.Contains(sampleToDelete))
                    {
                        RemoveDeletableItems(sampleToDelete);
                    }
                    // The kept sample is also taken out of the mapping, so the group command built
                    // later does not remove it.
                    _groupSampleMapping[group].RemoveAt(0);

                    if (_unableToDeleteReason == string.Empty)
                    {
                        _unableToDeleteReason = _moduleTexts.GetText("UnableToDeleteAllSamplesFromGroup",
                            "Unable to remove all samples from a sample group. Please remove the reaction first before you can completely remove a sample group itself.");
                    }

                    // For a one-position group the list is now empty, so this group adds nothing
                    // to the result.
                    if (_groupSampleMapping[group].Count > 0)
                    {
                        ableToDelete = true;
                    }
                }
                else
                {
                    ableToDelete = true;
                }
            }

            // Check for the sample area deletion.
            SampleArea sampleArea = ApplicationController.GetCurrentProject().FindFunctionalArea<SampleArea>();
            // Runs only while the reason text is still null or empty. Example: an area with 4
            // positions, all 4 ungrouped samples selected and at least one group present, keeps
            // the last queued sample and deletes 3.
            if (sampleArea != null && string.IsNullOrEmpty(_unableToDeleteReason))
            {
                if (_samplesToDelete.Count > 0)
                {
                    int positions = sampleArea.Positions.Count;
                    if (positions == _samplesToDelete.Count && sampleArea.PositionGroups.Count > 0)
                    {
                        _unableToDeleteReason = _moduleTexts.GetText("UnableToDeleteAllSamplesWithExistingSampleGroups",
                            "Unable to remove all samples from the sample area when there are existing sample groups. Please remove the sample groups first.");
                        _samplesToDelete.RemoveAt(_samplesToDelete.Count - 1);
                    }
                }
            }
            if (_samplesToDelete.Count > 0)
            {
                // Ungrouped samples are registered only now, after the area check may have dropped
                // one.
                AddDeletableItems(_samplesToDelete);
            }

            return ableToDelete;
        }

        public override CUndoableCommand GetUndoableDeletionCommand()
        {
            CUndoableCommandCollection undoableCollection = new CUndoableCommandCollection();

            foreach (Sample sampleToDel in _samplesToDelete)
            {
                FunctionalAreaRemovePositionsCommand cmd = 
                    new FunctionalAreaRemovePositionsCommand(sampleToDel.GetList().AsReadOnly(), ApplicationController);
                undoableCollection.AddCommand(cmd);
                // Notifications are switched off on every child command added to the collection.
                cmd.ShouldNotify = false;
            }

            // Only the first SampleGroup in the current selection is used; it is null when none is
            // selected.
            SampleGroup firstSelectedGroup = ApplicationController.SelectedItems.Where(g => g is SampleGroup).
                Select(g => g as SampleGroup).FirstOrDefault();
            foreach (PositionGroup group in _groupSampleMapping.Keys)
            {
                var cmd = new SampleGroupRemoveSamplesCommand(_groupSampleMapping[group], group, 
                    ApplicationController, this.ShouldRemoveFunctionalArea);
                undoableCollection.AddCommand(cmd);

                if (firstSelectedGroup != null)
                {
                    // When a sample group was selected, a selection command for it follows each
                    // group's removal command.
                    SelectAndDeselectItemCommand selCmdSG = 
                        new SelectAndDeselectItemCommand(ApplicationController, firstSelectedGroup, false, this);
                    selCmdSG.ShouldNotify = false;
                    undoableCollection.AddCommand(selCmdSG);
                }

                cmd.ShouldNotify = false;
            }

            return undoableCollection;
        }

        public bool ShouldRemoveFunctionalArea
        {
            get { return _shouldRemoveFunctionalArea; }
            set { _shouldRemoveFunctionalArea = value; }
        }

        #endregion
    }
}
