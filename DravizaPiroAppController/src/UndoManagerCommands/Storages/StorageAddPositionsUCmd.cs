/*
 * Adds positions to an existing storage definition as one undoable step, creating or extending the
 * matching functional area on the way. Execute makes sure an area exists and moves positions
 * without a matching area into it. It then adds each position not yet in the definition, re-sorts
 * unless ordering is manual, rearranges the area and finally selects the definition. Undo removes
 * only the positions this command added, clearing their well content's sample, and undoes the area
 * commands in reverse order. The area lookup, creation, rearranging and matching test are virtual,
 * so an override runs the same flow against another area type.
 */
using System;
using System.Collections.Generic;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.FunctionalAreas;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.FunctionalAreas;

namespace Draviza.Piro.AppController.UndoManagerCommands.Storages
{
    public class StorageAddPositionsUCmd : CUndoableCommand
    {
        protected List<Position> Positions;
        protected IApplicationController AppCtrl;
        protected StorageDefinition ExistingDefinition;
        /// <summary>
        /// Holds only positions the last Execute actually added; positions already in the
        /// definition are excluded, so undo never removes them.
        /// </summary>
        private List<Position> _addedPositions = new List<Position>();

        protected SelectAndDeselectItemCommand SelectCommand;
        protected FunctionalAreaAddPositionsCommand AddPositionsFunctionalAreaCommand;
        protected FunctionalAreaAddPositionsCommand AddPositionsPositionsToFunctionalAreaCommand;

        public StorageAddPositionsUCmd(IEnumerable<Position> positions, StorageDefinition existingDefinition, IApplicationController appCtrl)
        {
            ExistingDefinition = existingDefinition;
            Positions = new List<Position>(positions);
            AppCtrl = appCtrl;
        }

        public override void Execute()
        {
            // The select command is built on each Execute and inherits this command's
            // ShouldNotify; UndoExecute calls it, so undo requires a prior Execute.
            SelectCommand = new SelectAndDeselectItemCommand(AppCtrl, ExistingDefinition, false, this);
            SelectCommand.ShouldNotify = ShouldNotify;

            ContentArea area = ContentArea;

            // It might be that there is no functional area yet !
            if (area == null)
            {
                // The new area is created with all requested positions, and ContentArea is read
                // again to pick it up from the project.
                AddPositionsFunctionalAreaCommand = new FunctionalAreaAddPositionsCommand(CreateNewContentArea(), Positions.AsReadOnly(), AppCtrl, false, false);
                AddPositionsFunctionalAreaCommand.Execute();
                area = ContentArea;
            }

            //Not all positions might be within the area yet:
            List<Position> positionsWithoutMatchingContentArea = new List<Position>();
            // Each position with no area, or an area of another type, is collected for a second
            // area command.
            AddNonMatchingContentAreaPositions(positionsWithoutMatchingContentArea);

            if (positionsWithoutMatchingContentArea.Count > 0)
            {
                AddPositionsPositionsToFunctionalAreaCommand = new FunctionalAreaAddPositionsCommand(area, positionsWithoutMatchingContentArea.AsReadOnly(), AppCtrl, false, false);
                AddPositionsPositionsToFunctionalAreaCommand.Execute();
            }

            // Clearing keeps the record limited to the latest run.
            _addedPositions.Clear();
            foreach (Position p in Positions)
            {
                // Example: with positions A, B and C requested and A already in the definition,
                // only B and C are added and recorded for undo.
                if (!(ExistingDefinition.Positions.Contains(p)))
                {
                    ExistingDefinition.AddPosition(p);
                    _addedPositions.Add(p);
                }
            }

            if (ExistingDefinition.IsManualOrientation == false)
                // If added positions are not part of manual orientation need a new sorting
                ExistingDefinition.PerformPositionSorting();

            RearrangePositionsOfArea(area);

            if (ShouldNotify)
            {
                AppCtrl.NotifyDataChanged(DataChangedEvents.DataChanged, ExistingDefinition, this, false);
            }

            // Selection runs last, after the data change notification.
            SelectCommand.Execute();
        }

        public override void UndoExecute()
        {
            ContentArea area = ContentArea;

            foreach (Position p in _addedPositions)
            {
                if (ExistingDefinition.Positions.Contains(p))
                {
                    // Each added position must be allocated to a well holding StorageContent; its
                    // sample content is cleared before the position leaves the definition.
                    Well ofPos = p.Allocation as Well;
                    StorageContent wellContent = ofPos.Content as StorageContent;
                    wellContent.SampleContent = null;

                    ExistingDefinition.RemovePosition(p);
                }
            }

            // The area commands are undone in reverse order of Execute: first the positions added
            // to an existing area, then the created area.
            if (AddPositionsPositionsToFunctionalAreaCommand != null)
            {
                AddPositionsPositionsToFunctionalAreaCommand.UndoExecute();
            }

            if (AddPositionsFunctionalAreaCommand != null)
            {
                AddPositionsFunctionalAreaCommand.UndoExecute();
            }

            RearrangePositionsOfArea(area);

            if(ShouldNotify)
            {
                AppCtrl.NotifyDataChanged(DataChangedEvents.DataChanged, false);
            }

            SelectCommand.UndoExecute();
        }

        protected virtual void RearrangePositionsOfArea(ContentArea area)
        {
            StorageArea sa = area as StorageArea;
            // Requires a StorageArea; any other type leaves sa null and the call throws.
            sa.RearrangePositions();
        }

        protected virtual ContentArea ContentArea
        {
            get { return AppCtrl.GetCurrentProject().FindFunctionalArea<StorageArea>(); }
        }

        protected virtual ContentArea CreateNewContentArea()
        {
            return new StorageArea();
        }

        protected virtual void AddNonMatchingContentAreaPositions(List<Position> positionsWithoutMatchingContentArea)
        {
            foreach (Position p in Positions)
            {
                if ((p.FunctionalArea == null) ||
                    !(p.FunctionalArea is StorageArea))
                {
                    positionsWithoutMatchingContentArea.Add(p);
                }
            }
        }
    }
}
