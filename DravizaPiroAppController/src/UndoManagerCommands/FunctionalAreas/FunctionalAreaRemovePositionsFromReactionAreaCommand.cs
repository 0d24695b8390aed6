/*
 * Removes the positions of the selected reaction contents from the project's reaction area as an
 * undoable command, and can put them back. The constructor turns the selection into positions.
 * Execute saves each position's current well content in a map, removes the positions, and drops
 * the whole area from the project if none are left. UndoExecute puts the area back if it was
 * dropped, adds the positions again, and returns the saved content to each well. UndoExecute
 * depends on the map filled by Execute, so it must follow an Execute.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands.FunctionalAreas
{
    public class FunctionalAreaRemovePositionsFromReactionAreaCommand : CUndoableCommand
    {
        private readonly IApplicationController _appController;
        /// <summary>
        /// Fixed when the command is built, so Execute and UndoExecute act on the same positions
        /// each time.
        /// </summary>
        private readonly List<Position> _selectedPositions = new List<Position>();

        /// <summary>
        /// Rebuilt on every Execute. UndoExecute looks each position up here, so a position with no
        /// entry would throw.
        /// </summary>
        private Dictionary<Position, Content> _positionToContentMapping;
        /// <summary>
        /// Holds the area only when Execute removed it from the project, so UndoExecute knows to
        /// add it back.
        /// </summary>
        private ReactionArea _reactionArea;

        public FunctionalAreaRemovePositionsFromReactionAreaCommand(ReadOnlyCollection<ModelBase> selectedItems, IApplicationController appController)
        {
            _appController = appController;
            _appController.GetCurrentProject().FindFunctionalArea<ReactionArea>();

            foreach (var selectedItem in selectedItems)
            {
                // Each selected item must be a ReactionContent with a well. Any other item gives
                // null here and fails on the next line.
                var currentContent = selectedItem as ReactionContent;
                Position position = currentContent.Well.Position;
                _selectedPositions.Add(position);
            }
        }

        public override void Execute()
        {
            _positionToContentMapping = new Dictionary<Position, Content>();

            var reactionArea = _appController.GetCurrentProject().FindFunctionalArea<ReactionArea>();
            reactionArea.ClearReactionPositions();

            foreach (var position in _selectedPositions)
            {
                // The content is saved before RemovePosition runs, while the well still holds it.
                _positionToContentMapping.Add(position, ((Well)position.Allocation).Content);
                reactionArea.RemovePosition(position);
            }

            reactionArea.RearrangePositions(null);

            // An area left with no positions is taken out of the project.
            if (reactionArea.Positions.Count < 1)
            {
                _reactionArea = reactionArea;
                _appController.GetCurrentProject().RemoveFunctionalArea(reactionArea);
            }

            if (ShouldNotify)
            {
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.FunctionalAreaRemoved, null, _selectedPositions, this, false);
            }
        }

        public override void UndoExecute()
        {
            if (_reactionArea != null)
            {
                _appController.GetCurrentProject().AddFunctionalArea(_reactionArea);
            }

            var reactionArea = _appController.GetCurrentProject().FindFunctionalArea<ReactionArea>();
            foreach (var position in _selectedPositions)
            {
                reactionArea.AddPosition(position);
                // This is the content in the well now, which is unhooked both ways and dropped
                // from the area before the saved content goes back in.
                var content = ((Well)position.Allocation).Content;
                content.FunctionalArea = null;
                content.Well.Content = null;
                content.Well = null;

                if (reactionArea.ContentList.Contains(content))
                {
                    reactionArea.RemoveContent(content);
                }
                var replacedContent = _positionToContentMapping[position];
                ((Well)position.Allocation).Content = replacedContent;
                replacedContent.Well = position.Allocation as Well;
                replacedContent.FunctionalArea = reactionArea;

                // The check keeps the content from being listed twice.
                if (!reactionArea.ContentList.Contains(replacedContent))
                {
                    reactionArea.AddContent(replacedContent);
                }
            }
            reactionArea.PerformPositionSorting();
            reactionArea.RearrangePositions(null);

            if (ShouldNotify)
            {
                // Gives the positions in the slot that Execute leaves null, the reverse of its
                // removal notice.
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.FunctionalAreaAdded, _selectedPositions, null, this, false);
            }
        }
    }
}
