using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.Domain;
using Draviza.Piro.AppController.Interfaces;

namespace Draviza.Piro.AppController.UndoManagerCommands.Plates
{
    /// <summary>
    /// Performs the Y offset change undoable command.
    /// </summary>
    public class OffsetYChangeUCmd : CUndoableCommand
    {
        /// <summary>
        /// A reference to the controller.
        /// </summary>
        private IApplicationController _applicationController;

        /// <summary>
        /// The new Y offset.
        /// </summary>
        private int _newYOffset;

        /// <summary>
        /// The old Y offset.
        /// </summary>
        private int _oldYOffset;

        /// <summary>
        /// The plate.
        /// </summary>
        private Plate _plate;

        /// <summary>
        /// Initializes a new instance of the <see cref="OffsetYChangeUCmd"/> class.
        /// </summary>
        /// <param name="plate">The plate.</param>
        /// <param name="newYOffset">The new Y offset.</param>
        /// <param name="oldYOffset">The old Y offset.</param>
        /// <param name="appCtrl">The application controller.</param>
        public OffsetYChangeUCmd(Plate plate, int newYOffset, int oldYOffset, IApplicationController appCtrl)
        {
            // The old offset is supplied by the caller rather than read from the plate, so undo
            // restores whatever value was passed in.
            _plate = plate;
            _newYOffset = newYOffset;
            _oldYOffset = oldYOffset;
            _applicationController = appCtrl;
        }
        
        /// <summary>
        /// Executes the command.
        /// </summary>
        public override void Execute()
        {
            // execute command
            _plate.PositionOffset.Y = _newYOffset;

            // The hint alone identifies the change; no changed items are listed in the
            // notification.
            if (ShouldNotify == true)
            {
                // notify changes
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.PlatePositionOffsetModified, null, null, this);
            }
        }

        /// <summary>
        /// Executes the undo command.
        /// </summary>
        public override void UndoExecute()
        {
            // undo from execute
            _plate.PositionOffset.Y = _oldYOffset;

            // Undo only writes the stored old value back; no redo override is shown, so redo
            // follows the base class behaviour.
            if (ShouldNotify == true)
            {
                // notify changes
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.PlatePositionOffsetModified, null, null, this);
            }
        }
    }
}
