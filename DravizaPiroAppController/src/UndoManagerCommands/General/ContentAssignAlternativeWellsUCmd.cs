using System.Collections.Generic;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands.General
{
    /// <summary>
    /// Command object for assigning a content to alternative wells.
    /// </summary>
    public class ContentAssignAlternativeWellsUCmd : CUndoableCommand
    {
        private Content _content;
        private IApplicationController _applicationController;

        /// <summary>
        /// The wells are copied at construction, so changes to the caller's sequence do not affect
        /// undo.
        /// </summary>
        private readonly List<Well> _wellsToAdd = new List<Well>();

        /// <summary>
        /// Creates the ContentAssignAlternativeWellsUCmd object.
        /// </summary>
        /// <param name="wells"> The wells. </param>
        /// <param name="content"> The content to assign the wells to. </param>
        /// <param name="appCtrl"> The application controller. </param>
        public ContentAssignAlternativeWellsUCmd(IEnumerable<Well> wells, Content content, IApplicationController appCtrl)
        {
            _content = content;
            _wellsToAdd.AddRange(wells);
            _applicationController = appCtrl;
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        public override void Execute()
        {
            // The content is linked to the wells before the wells are marked, and both sides of
            // the link are set in Execute.
            _content.AddAlternativeWells(_wellsToAdd);

            var allPositions = new List<Position>();
            //add all positions to a PositionsCollection
            foreach (Well alternativeWell in _wellsToAdd)
            {
                alternativeWell.IsAlternativeWell = true;
                alternativeWell.AlternativeWellParentContent = _content;
                // The positions are gathered here, but the notification is sent with the wells,
                // not with these positions.
                allPositions.Add(alternativeWell.Position);
            }

            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.AlternativeWellsAddedToContent, _wellsToAdd, null, this, false);
            }
        }

        /// <summary>
        /// Undoes the command.
        /// </summary>
        public override void UndoExecute()
        {
            foreach (Well w in _wellsToAdd)
            {
                // Each well is unlinked from both sides, so that no well still refers to the
                // content after the undo.
                _content.RemoveAlternativeWell(w, true);
                w.IsAlternativeWell = false;
                w.AlternativeWellParentContent = null;
            }
            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.AlternativeWellsRemovedFromContent, null, _wellsToAdd, this, false);
            }
  
        }
    }
}
