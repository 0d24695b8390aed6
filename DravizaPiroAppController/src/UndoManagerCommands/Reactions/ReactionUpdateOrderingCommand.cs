/*
 * Undoable change of a reaction's position ordering, made up of the area orientation and the
 * vertical and horizontal directions. The constructor records the reaction's current three values
 * before anything changes. Execute and UndoExecute each call PerformPositionSorting with the new
 * or recorded values, then rearrange the positions of the reaction's ReactionArea.
 */
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands.Reactions
{
    public class ReactionUpdateOrderingCommand : CUndoableCommand
    {
        IApplicationController _appController;
        ReactionDefinition _reaction;
        AreaOrientation _areaOrientationOrg;
        VerticalOrientation _verticalDirectionOrg;
        HorizontalOrientation _horizontalDirectionOrg;

        AreaOrientation _areaOrientationNew;
        VerticalOrientation _verticalDirectionNew;
        HorizontalOrientation _horizontalDirectionNew;

        public ReactionUpdateOrderingCommand(IApplicationController appController, ReactionDefinition reaction, AreaOrientation areaOrientationNew, VerticalOrientation verticalDirectionNew, HorizontalOrientation horizontalDirectionNew)
        {
            _appController = appController;
            _reaction = reaction;
            _areaOrientationOrg = _reaction.Orientation;
            _verticalDirectionOrg = _reaction.VerticalDirection;
            _horizontalDirectionOrg = _reaction.HorizontalDirection;

            _areaOrientationNew = areaOrientationNew;
            _verticalDirectionNew = verticalDirectionNew;
            _horizontalDirectionNew = horizontalDirectionNew;
        }

        public override void Execute()
        {
            _reaction.PerformPositionSorting(_areaOrientationNew, _verticalDirectionNew, _horizontalDirectionNew);
            // The reaction sorts first and the containing ReactionArea rearranges afterwards;
            // UndoExecute keeps the same order.
            ReactionArea area = (_reaction.ContentArea as ReactionArea);
            area.RearrangePositions();
            // Execute passes null data with the reaction as the third argument, while UndoExecute
            // uses a two-argument overload, so listeners receive different payloads for the two
            // directions.
            if (ShouldNotify)
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, null, _reaction);
        }

        public override void UndoExecute()
        {
            _reaction.PerformPositionSorting(_areaOrientationOrg, _verticalDirectionOrg, _horizontalDirectionOrg);
            ReactionArea area = (_reaction.ContentArea as ReactionArea);
            area.RearrangePositions();
            if (ShouldNotify)
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, false);
        }
    }
}
