/*
 * Snapshots the area's current positions and the content held by each position's well, then
 * detaches the area from the project and from the selection. Execute fills _positions,
 * _positionToContentMap and _wasSelected, and UndoExecute reads them, so an undo always needs an
 * earlier Execute. A redo rebuilds the snapshot from whatever the area holds at that moment.
 */
using System.Collections.Generic;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands.FunctionalAreas
{
    /// <summary>
    /// Removes a functional area that is no longer used (no positions, or no groups left) from the
    /// project. Positions still in it leave it with the area; undo adds the same area back with
    /// those positions and the contents their wells held.
    /// </summary>
    public class FunctionalAreaRemoveEmptyFromProject : CUndoableCommand
    {
        private readonly IApplicationController _applicationController;
        private readonly FunctionalArea _functionalArea;
        /// <summary>
        /// Only positions whose allocation is a well holding content get an entry. Undo leaves the
        /// wells of all other positions untouched.
        /// </summary>
        private readonly Dictionary<Position, Content> _positionToContentMap = new Dictionary<Position, Content>();
        private List<Position> _positions = new List<Position>();
        private bool _wasSelected;

        public FunctionalAreaRemoveEmptyFromProject(IApplicationController applicationController, FunctionalArea functionalArea)
        {
            _applicationController = applicationController;
            _functionalArea = functionalArea;
        }

        public override void Execute()
        {
            _positions = _functionalArea.Positions.ToList();
            // Dictionary.Add throws on a key that is already present, so entries left from an
            // earlier run must go before the map is refilled.
            _positionToContentMap.Clear();
            foreach (Position position in _positions)
            {
                Well well = position.Allocation as Well;
                if (well != null && well.Content != null)
                {
                    _positionToContentMap.Add(position, well.Content);
                }
            }

            _applicationController.GetCurrentProject().RemoveFunctionalArea(_functionalArea);

            // Remembered so that undo reselects the area only if it was selected when it was
            // removed.
            _wasSelected = _applicationController.SelectedItems.Contains(_functionalArea);
            if (_wasSelected)
            {
                _applicationController.RemoveSelectedItem(_functionalArea);
            }

            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.FunctionalAreaRemoved,
                    null, new List<object> { _functionalArea }, this);
            }
        }

        public override void UndoExecute()
        {
            Project project = _applicationController.GetCurrentProject();
            project.AddFunctionalArea(_functionalArea);

            ContentArea contentArea = _functionalArea as ContentArea;
            foreach (Position position in _positions)
            {
                _functionalArea.AddPosition(position);

                Content content;
                Well well = position.Allocation as Well;
                // Content is swapped back only for a content area, and only when the well now
                // holds something other than the saved content. A well that already holds the
                // saved content is left alone.
                if (contentArea != null && well != null && _positionToContentMap.TryGetValue(position, out content)
                    && well.Content != content)
                {
                    // The content now in the well is taken out of the area and unlinked from the
                    // well before the saved content takes its place.
                    if (well.Content != null)
                    {
                        contentArea.RemoveContent(well.Content);
                        well.Content.Well = null;
                    }
                    well.Content = content;
                    content.Well = well;
                    // This guard keeps the saved content from being listed twice when the area
                    // still holds it.
                    if (!contentArea.ContentList.Contains(content))
                    {
                        contentArea.AddContent(content);
                    }
                }
            }
            // Sorting runs once, after every position is back.
            _functionalArea.PerformPositionSorting();

            if (_wasSelected)
            {
                _applicationController.AddSelectedItem(_functionalArea);
            }

            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.FunctionalAreaAdded,
                    new List<object> { _functionalArea }, null, this);
            }
        }
    }
}
