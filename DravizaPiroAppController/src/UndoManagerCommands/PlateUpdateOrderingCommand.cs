/*
 * Re-sorts a plate's positions by orientation and by vertical and horizontal direction as an
 * undoable step. The constructor snapshots the plate's current three settings as the undo target,
 * so the originals are those at construction time, not at Execute. Execute sorts with the new
 * values, UndoExecute with the snapshot, and both raise a DataChanged notification afterwards.
 */
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands
{
    public class PlateUpdateOrderingCommand : CUndoableCommand
    {
        #region Variables

        private IApplicationController _appController;
        private Plate _plate;

        private AreaOrientation _plateOrientationOrg;
        private VerticalOrientation _verticalDirectionOrg;
        private HorizontalOrientation _horizontalDirectionOrg;

        private AreaOrientation _plateOrientationNew;
        private VerticalOrientation _verticalDirectionNew;
        private HorizontalOrientation _horizontalDirectionNew;

        #endregion

        #region Constructor and Methods

        public PlateUpdateOrderingCommand(IApplicationController appController, Plate plate,
            AreaOrientation plateOrientationNew, VerticalOrientation verticalDirectionNew,
            HorizontalOrientation horizontalDirectionNew)
        {
            _appController = appController;
            _plate = plate;
            _plateOrientationOrg = _plate.PlateOrientation;
            _verticalDirectionOrg = _plate.VerticalDirection;
            _horizontalDirectionOrg = _plate.HorizontalDirection;

            _plateOrientationNew = plateOrientationNew;
            _verticalDirectionNew = verticalDirectionNew;
            _horizontalDirectionNew = horizontalDirectionNew;
        }

        public override void Execute()
        {
            _plate.PerformPositionSorting(_plateOrientationNew, _verticalDirectionNew, _horizontalDirectionNew);
            // The notification follows the sort, so listeners see the reordered positions.
            _appController.NotifyDataChanged(DataChangedEvents.DataChanged, false);
        }

        public override void UndoExecute()
        {
            // Undo sorts again with the snapshot settings; it does not restore a saved order of
            // positions.
            _plate.PerformPositionSorting(_plateOrientationOrg, _verticalDirectionOrg, _horizontalDirectionOrg);
            _appController.NotifyDataChanged(DataChangedEvents.DataChanged, false);
        }

        #endregion
    }
}
