/*
 * Moves a plate on the current project's robot base plate to a target arrestor, with undo support.
 * The constructor records the plate's parent arrestor at that moment, and undo sends the plate
 * back there. Execute and UndoExecute each fetch the base plate fresh from the controller and call
 * MovePlate. When ShouldNotify is true, each then raises a PlateMoved notification that names the
 * plate and the arrestor it just left.
 */
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands
{
    public class PlateMoveCommand:CUndoableCommand
    {
        private IApplicationController _applicationController;
        private Plate _plateToMove;
        private Arrestor _targetArrestor;
        private Arrestor _originalArrestor;

        public PlateMoveCommand(Plate plateToMove, Arrestor targetArrestor, IApplicationController applicationController)
        {
            this._applicationController = applicationController;
            this._plateToMove = plateToMove;
            this._targetArrestor = targetArrestor;
            // Captured at construction, not in Execute: if the plate is moved by other means
            // before Execute runs, undo still returns it to this arrestor.
            this._originalArrestor = plateToMove.ParentArrestor;
        }

        public override void Execute()
        {
            _applicationController.GetCurrentProject().Robot.BasePlate.MovePlate(this._plateToMove, this._targetArrestor);
            if (ShouldNotify == true)
            {
                // The second list is the arrestor the plate left, so listeners can refresh both
                // the old and the new location.
                this._applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.PlateMoved, ListHelper.GetList(this._plateToMove),ListHelper.GetList(this._originalArrestor), this);
            }
        }

        public override void UndoExecute()
        {
            _applicationController.GetCurrentProject().Robot.BasePlate.MovePlate(this._plateToMove, this._originalArrestor);
            if (ShouldNotify == true)
            {
                // Mirrors Execute: after undo, the arrestor the plate left is the target one.
                this._applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.PlateMoved, ListHelper.GetList(this._plateToMove),ListHelper.GetList(this._targetArrestor), this);
            }
        }
    }
}
