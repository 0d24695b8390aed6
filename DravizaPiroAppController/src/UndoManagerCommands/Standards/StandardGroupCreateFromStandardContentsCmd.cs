/*
 * Execute finds the standard area and builds the new group there; undo takes the group out of the
 * area and the selection, and redo adds the same group object back, so its positions come back
 * unchanged. Notifications carry the group's positions, as added or removed items according to the
 * hint.
 */
using System.Collections.Generic;
using System.Linq;
using Draviza.Common.Texts;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands.Standards
{
    /// <summary>
    /// Makes a new standard group of the positions of the given standards (of one or more standard
    /// definitions) in the standard area; the group gets the first unused numbered name.
    /// </summary>
    public class StandardGroupCreateFromStandardContentsCmd : CUndoableCommand
    {
        private readonly IApplicationController _applicationController;
        private readonly List<StandardContent> _standardContents;
        private StandardGroup _createdStandardGroup;
        private StandardArea _standardArea;
        /// <summary>
        /// Texts are looked up in the Piro ApplicationController module; the second argument to
        /// GetText is used as the fallback text.
        /// </summary>
        private readonly ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "ApplicationController");

        public StandardGroupCreateFromStandardContentsCmd(IApplicationController appCtrl, IEnumerable<StandardContent> standardContents)
        {
            _applicationController = appCtrl;
            // The contents are copied once here, so later changes to the caller's sequence do not
            // change what Execute adds.
            _standardContents = standardContents.ToList();
        }

        public override void Execute()
        {
            // The area found here is kept, and undo and redo work on it rather than looking it up
            // again.
            _standardArea = _applicationController.GetCurrentProject().FindFunctionalArea<StandardArea>();

            _createdStandardGroup = new StandardGroup();
            // Numbering starts after the current count of standard groups. For example, with
            // groups named "Standard group 1" and "Standard group 3", the first try is 3, which is
            // taken, so the name becomes "Standard group 4".
            int counter = _standardArea.StandardGroups.Count;
            string newName;
            do
            {
                counter++;
                newName = _moduleTexts.GetText("StandardGroup", "Standard group") + " " + counter;
            } while (_standardArea.PositionGroups.Any(positionGroup => positionGroup.DisplayName == newName));
            _createdStandardGroup.DisplayName = newName;

            _standardArea.AddPositionGroup(_createdStandardGroup);
            foreach (StandardContent content in _standardContents)
            {
                // A standard chosen alone and again through its definition is taken once.
                if (!_createdStandardGroup.Positions.Contains(content.Well.Position))
                {
                    _createdStandardGroup.AddPosition(content.Well.Position, -1);
                }
            }

            Notify(DataChangedHint.SampleGroupAdded);
        }

        public override void UndoExecute()
        {
            _standardArea.RemovePositionGroup(_createdStandardGroup);
            // The group is also taken out of the application's selected items.
            _applicationController.RemoveSelectedItem(_createdStandardGroup);
            Notify(DataChangedHint.SampleGroupRemoved);
        }

        /// <summary>
        /// The same group, with its positions, goes back into the area.
        /// </summary>
        public override void RedoExecute()
        {
            _standardArea.AddPositionGroup(_createdStandardGroup);
            Notify(DataChangedHint.SampleGroupAdded);
        }

        private void Notify(DataChangedHint hint)
        {
            if (!ShouldNotify)
                return;

            List<Position> positions = _createdStandardGroup.Positions.ToList();
            // For an added group the positions go in the first list; otherwise they go in the
            // second.
            if (hint == DataChangedHint.SampleGroupAdded)
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, hint, positions, null, this);
            else
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, hint, null, positions, this);
        }

        /// <summary>
        /// Null until Execute has run.
        /// </summary>
        public StandardGroup CreatedStandardGroup
        {
            get { return _createdStandardGroup; }
        }
    }
}
