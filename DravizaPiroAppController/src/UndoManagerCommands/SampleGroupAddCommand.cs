/*
 * Creates a new sample group and adds it to the project's sample area, with undo and redo. Any
 * given positions that belong to no functional area are first assigned to the sample area. If the
 * project has no sample area yet, one is created by a child FunctionalAreaAddPositionsCommand. The
 * group gets the first free name of the form "Sample Group N", receives the positions, sorts them
 * and becomes the selection. Undo removes the group, undoes the area changes and restores the
 * earlier selection. Redo re-adds the same group object, so its name and positions are kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.Domain;
using Draviza.Piro.AppController.UndoManagerCommands.FunctionalAreas;
using Draviza.Common.Texts;
using Draviza.Piro.AppController.Interfaces;

namespace Draviza.Piro.AppController.UndoManagerCommands
{
    public class SampleGroupAddCommand : CUndoableCommand
    {
        private IApplicationController _appCtrl;

        /// <summary>
        /// Null until Execute. After that the same instance is removed by undo and re-added by
        /// redo.
        /// </summary>
        private SampleGroup _addedSampleGroup;
        /// <summary>
        /// Set only when Execute had to create the sample area itself. Undo and redo use its being
        /// non-null to decide whether to reverse or replay that step.
        /// </summary>
        private FunctionalAreaAddPositionsCommand _addPositionsAreaCommand;
        private FunctionalAreaAddPositionsCommand _addPositionsPositionsToAreaCommand;

        /// <summary>
        /// Snapshot of the selection taken in Execute, which undo selects again.
        /// </summary>
        private List<ModelBase> _oldSelectedItems = new List<ModelBase>();
        private List<ModelBase> _positionsToAddToGroup = new List<ModelBase>();

        /// <summary>
        /// A subset of _positionsToAddToGroup: the positions that had no functional area at
        /// construction time.
        /// </summary>
        private List<Position> _positionsNotInSampleArea = new List<Position>();

        private bool _doNotify = true;

        /// <summary>
        /// With this constructor both position lists stay empty, so Execute creates an empty group.
        /// The controller is resolved from the application's composition container rather than
        /// being passed in.
        /// </summary>
        public SampleGroupAddCommand(bool doNotify = true)
        {
            ApplicationContext context = ApplicationContext.Context();
            _appCtrl = context.CompositionContainer.GetExportedValue<IApplicationController>();
            _doNotify = doNotify;
        }

        public SampleGroupAddCommand(IEnumerable<Position> positionsToAddToGroup, bool doNotify = true)
        {
            ApplicationContext context = ApplicationContext.Context();
            _appCtrl = context.CompositionContainer.GetExportedValue<IApplicationController>();

            foreach (Position position in positionsToAddToGroup)
            {
                _positionsToAddToGroup.Add(position);
                // A null FunctionalArea marks a position that must be put into the sample area
                // before it can join a sample group.
                if (position.FunctionalArea == null)
                {
                    _positionsNotInSampleArea.Add(position);
                }
            }
            _doNotify = doNotify;
        }

        public override void Execute()
        {
            Project project = _appCtrl.GetCurrentProject();
            // Items are appended to the snapshot rather than replacing it, so each call to Execute
            // adds the current selection to the list.
            foreach (ModelBase item in _appCtrl.SelectedItems)
            {
                _oldSelectedItems.Add(item);
            }

            SampleArea sampleArea = project.FindFunctionalArea<SampleArea>();
            ModuleTextsCache moduleTexts = new ModuleTextsCache("Piro", "ApplicationController");

            // With no sample area, a new SampleArea is added through a child command together with
            // the unassigned positions. The area is then looked up again, so sampleArea refers to
            // the instance the project now holds.
            if (sampleArea == null)
            {
                _addPositionsAreaCommand = new FunctionalAreaAddPositionsCommand(new SampleArea(), _positionsNotInSampleArea.AsReadOnly(),
                    _appCtrl, false, false);
                _addPositionsAreaCommand.Execute();
                sampleArea = project.FindFunctionalArea<SampleArea>();
            }

            if (_positionsNotInSampleArea.Count > 0)
            {
                _addPositionsPositionsToAreaCommand =
                    new FunctionalAreaAddPositionsCommand(sampleArea, _positionsNotInSampleArea.AsReadOnly(),
                        _appCtrl, false, false);
                _addPositionsPositionsToAreaCommand.Execute();
            }


            _addedSampleGroup = new SampleGroup();
            _addedSampleGroup.ContentArea = sampleArea;
            sampleArea.AddPositionGroup(_addedSampleGroup);

            string newName = String.Empty;
            // Numbering starts one past the group's index in the area. Example: two groups already
            // exist, so the new group sits at index 2 and the first candidate is "Sample Group 3".
            // If a group already has that name, the loop tries 4, then 5, and so on.
            var index = sampleArea.PositionGroups.IndexOf(_addedSampleGroup);
            do
            {
                index++;
                newName = moduleTexts.GetText("SampleGroup", "Sample Group") + " " + index;
            } while ((
                sampleArea.PositionGroups
                .Where(sampleGroup => sampleGroup.DisplayName == newName)
                .Select(sampleGroup => newName)
                .FirstOrDefault() != null)
                || index > 10000
            );
            _addedSampleGroup.DisplayName = newName;

            foreach (Position position in _positionsToAddToGroup)
            {
                // Positions are added one at a time, and PerformPositionSorting then orders the
                // whole group once.
                _addedSampleGroup.AddPosition(position, -1);
            }

            _addedSampleGroup.PerformPositionSorting();
            if (_doNotify)
            {
                _appCtrl.NotifyDataChanged(DataChangedEvents.DataChanged, _addedSampleGroup, this);
            }

            // The selection change notifies only when this command does.
            var changeSelection = new SelectAndDeselectItemCommand(_appCtrl, _addedSampleGroup, false, this);
            changeSelection.ShouldNotify = _doNotify;
            changeSelection.Execute();
        }

        public override void UndoExecute()
        {
            Project project = _appCtrl.GetCurrentProject();
            SampleArea sampleArea = project.FindFunctionalArea<SampleArea>();
            // The group is removed before the area changes are undone, the reverse of the order in
            // Execute.
            sampleArea.RemovePositionGroup(_addedSampleGroup);

            if (_addPositionsPositionsToAreaCommand != null)
            {
                _addPositionsPositionsToAreaCommand.UndoExecute();
            }

            if (_addPositionsAreaCommand != null)
            {
                _addPositionsAreaCommand.UndoExecute();
            }

            if (_doNotify)
            {
                _appCtrl.NotifyDataChanged(DataChangedEvents.DataChanged, _addedSampleGroup, this);
            }

            // Selects the items snapshotted in Execute again.
            var changeSelection = new SelectAndDeselectItemCommand(_appCtrl, _oldSelectedItems, null, false, this);
            changeSelection.Execute();
        }

        public override void RedoExecute()
        {
            Project project = _appCtrl.GetCurrentProject();
            SampleArea sampleArea = project.FindFunctionalArea<SampleArea>();

            // The sample area is recreated by replaying the recorded command only if it is missing
            // now. The area is then looked up again, as in Execute.
            if (sampleArea == null)
            {
                _addPositionsAreaCommand.RedoExecute();
                sampleArea = project.FindFunctionalArea<SampleArea>();
            }

            if (_addPositionsPositionsToAreaCommand != null)
            {
                _addPositionsPositionsToAreaCommand.RedoExecute();
            }

            // The same group object is re-added, so the name picked in Execute is not computed
            // again.
            sampleArea.AddPositionGroup(_addedSampleGroup);


            if (_doNotify)
            {
                _appCtrl.NotifyDataChanged(DataChangedEvents.DataChanged, _addedSampleGroup, this);
            }

            var changeSelection = new SelectAndDeselectItemCommand(_appCtrl, _addedSampleGroup, false, this);
            changeSelection.ShouldNotify = _doNotify;
            changeSelection.Execute();
        }

        /// <summary>
        /// Null until Execute has run. Callers such as the sticky-reaction command read it right
        /// after Execute.
        /// </summary>
        public SampleGroup AddedSampleGroup
        {
            get
            {
                return _addedSampleGroup;
            }
        }
    }
}
