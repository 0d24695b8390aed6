using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Helpers;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.FunctionalAreas;

namespace Draviza.Piro.AppController.UndoManagerCommands.FunctionalAreas
{
    /// <summary>
    /// Adds positions to the project's functional area of the given area's type. The given area may
    /// be a template (e.g. new SampleArea()): when the project has no area of that type yet, one is
    /// created from it and removed again on undo. Positions taken over from another area go back
    /// to it, with their old contents, on undo; redo puts back the contents created the first time.
    /// </summary>
    public class FunctionalAreaAddPositionsCommand : CUndoableCommand
    {
        private class PositionInfo
        {
            public Position Position { get; set; }
            public FunctionalArea PreviousArea { get; set; }
            public Content PreviousContent { get; set; }
            public Content AddedContent { get; set; }
        }

        private readonly IApplicationController _applicationController;
        private readonly FunctionalArea _functionalArea;
        private readonly List<Position> _positions = new List<Position>();
        private readonly bool _doRearrangePositions;
        private readonly bool _shouldSelectAddedItems;
        private readonly SelectedElementsHelper _selectedElementsHelper;

        private FunctionalArea _area;
        private FunctionalArea _createdArea;
        private readonly List<PositionInfo> _addedPositions = new List<PositionInfo>();
        private readonly List<FunctionalArea> _removedPreviousAreas = new List<FunctionalArea>();
        private bool _isExecuted;

        /// <param name="functionalArea">The area (or a template of the area type) to add the positions to.</param>
        /// <param name="positions">The positions, or contents standing for the positions of their wells.</param>
        /// <param name="applicationController">The application controller.</param>
        /// <param name="doRearrangePositions">Rearranges the definitions of the area after the change.</param>
        /// <param name="shouldSelectAddedItems">Selects the added positions (their contents in a content area).</param>
        public FunctionalAreaAddPositionsCommand(FunctionalArea functionalArea, ReadOnlyCollection<ModelBase> positions,
            IApplicationController applicationController, bool doRearrangePositions = false, bool shouldSelectAddedItems = false)
            : this(functionalArea, ToPositions(positions), applicationController, doRearrangePositions, shouldSelectAddedItems)
        {
        }

        /// <param name="functionalArea">The area (or a template of the area type) to add the positions to.</param>
        /// <param name="positions">The positions to add.</param>
        /// <param name="applicationController">The application controller.</param>
        /// <param name="doRearrangePositions">Rearranges the definitions of the area after the change.</param>
        /// <param name="shouldSelectAddedItems">Selects the added positions (their contents in a content area).</param>
        public FunctionalAreaAddPositionsCommand(FunctionalArea functionalArea, ReadOnlyCollection<Position> positions,
            IApplicationController applicationController, bool doRearrangePositions = false, bool shouldSelectAddedItems = false)
        {
            _functionalArea = functionalArea;
            _positions.AddRange(positions);
            _applicationController = applicationController;
            _doRearrangePositions = doRearrangePositions;
            _shouldSelectAddedItems = shouldSelectAddedItems;
            _selectedElementsHelper = new SelectedElementsHelper(applicationController);
        }

        private static ReadOnlyCollection<Position> ToPositions(IEnumerable<ModelBase> items)
        {
            List<Position> positions = new List<Position>();
            foreach (ModelBase item in items)
            {
                if (item is Position)
                    positions.Add(item as Position);
                else if (item is Content)
                    positions.Add((item as Content).Well.Position);
            }
            return positions.AsReadOnly();
        }

        public override void Execute()
        {
            Project project = _applicationController.GetCurrentProject();

            if (!_isExecuted)
            {
                _area = project.FindFunctionalArea(_functionalArea);
                if (_area == null)
                {
                    _area = project.CreateFunctionalArea(_functionalArea);
                    _createdArea = _area;
                }
            }
            else if (_createdArea != null && !project.FunctionalAreas.Contains(_createdArea))
            {
                project.AddFunctionalArea(_createdArea);
            }

            if (_shouldSelectAddedItems)
            {
                _selectedElementsHelper.StoreSelectedElements();
            }

            AddPositions(project);
            _isExecuted = true;

            if (_doRearrangePositions)
            {
                RearrangeArea(_area);
            }

            if (_shouldSelectAddedItems)
            {
                List<ModelBase> itemsToSelect = new List<ModelBase>();
                foreach (PositionInfo info in _addedPositions)
                {
                    Well well = info.Position.Allocation as Well;
                    if (_area is ContentArea && well != null && well.Content != null)
                        itemsToSelect.Add(well.Content);
                    else
                        itemsToSelect.Add(info.Position);
                }
                _applicationController.SetSelectedItems(itemsToSelect);
            }

            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.FunctionalAreaAdded,
                    _addedPositions.Select(info => info.Position).ToList(), null, this);
            }
        }

        /// <summary>
        /// Adds the positions not yet in the area; on a repeated run (redo) the contents created by
        /// the first run are put back into the wells.
        /// </summary>
        private void AddPositions(Project project)
        {
            bool isRedo = _isExecuted;
            List<PositionInfo> firstRun = new List<PositionInfo>(_addedPositions);
            _addedPositions.Clear();
            _removedPreviousAreas.Clear();

            foreach (Position position in _positions)
            {
                if (position.FunctionalArea == _area)
                    continue;

                PositionInfo info = new PositionInfo();
                info.Position = position;
                info.PreviousArea = position.FunctionalArea;
                Well well = position.Allocation as Well;
                info.PreviousContent = well != null ? well.Content : null;

                _area.AddPosition(position);

                if (info.PreviousArea != null && !project.FunctionalAreas.Contains(info.PreviousArea)
                    && !_removedPreviousAreas.Contains(info.PreviousArea))
                {
                    _removedPreviousAreas.Add(info.PreviousArea);
                }

                if (isRedo && well != null && _area is ContentArea)
                {
                    PositionInfo firstInfo = firstRun.FirstOrDefault(i => i.Position == position);
                    if (firstInfo != null && firstInfo.AddedContent != null)
                    {
                        ReplaceContent(_area as ContentArea, well, firstInfo.AddedContent);
                    }
                }
                info.AddedContent = well != null ? well.Content : null;

                _addedPositions.Add(info);
            }

            _area.PerformPositionSorting();
        }

        public override void UndoExecute()
        {
            Project project = _applicationController.GetCurrentProject();

            for (int i = _addedPositions.Count - 1; i >= 0; i--)
            {
                PositionInfo info = _addedPositions[i];
                if (_area.Positions.Contains(info.Position))
                {
                    _area.RemovePosition(info.Position);
                }

                if (info.PreviousArea != null)
                {
                    if (!project.FunctionalAreas.Contains(info.PreviousArea))
                    {
                        project.AddFunctionalArea(info.PreviousArea);
                    }
                    info.PreviousArea.AddPosition(info.Position);

                    Well well = info.Position.Allocation as Well;
                    if (well != null && info.PreviousContent != null && info.PreviousArea is ContentArea)
                    {
                        ReplaceContent(info.PreviousArea as ContentArea, well, info.PreviousContent);
                    }
                    info.PreviousArea.PerformPositionSorting();
                }
            }

            if (_createdArea != null && _createdArea.Positions.Count < 1 && project.FunctionalAreas.Contains(_createdArea))
            {
                project.RemoveFunctionalArea(_createdArea);
            }
            else if (_doRearrangePositions)
            {
                RearrangeArea(_area);
            }

            if (_shouldSelectAddedItems)
            {
                _selectedElementsHelper.RestoreSelectedElements();
            }

            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.FunctionalAreaRemoved,
                    null, _addedPositions.Select(info => info.Position).ToList(), this);
            }
        }

        /// <summary>
        /// Puts the given content into the well in place of the one the area has just created.
        /// </summary>
        private static void ReplaceContent(ContentArea area, Well well, Content content)
        {
            Content current = well.Content;
            if (current == content)
                return;
            if (current != null)
            {
                area.RemoveContent(current);
                current.Well = null;
            }
            well.Content = content;
            content.Well = well;
            if (!area.ContentList.Contains(content))
            {
                area.AddContent(content);
            }
        }

        /// <summary>
        /// Lets the definitions of the area take their positions anew after the area changed.
        /// </summary>
        private static void RearrangeArea(FunctionalArea area)
        {
            if (area is DilutionArea)
                (area as DilutionArea).RearrangePositions();
            else if (area is NormalizationArea)
                (area as NormalizationArea).RearrangePositions();
            else if (area is ReactionArea)
                (area as ReactionArea).RearrangePositions(null);
            else if (area is StorageArea)
                (area as StorageArea).RearrangePositions(null);
        }
    }
}
