using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.Domain;
using Draviza.Piro.AppController.Interfaces;

namespace Draviza.Piro.AppController.UndoManagerCommands.Plates
{
    /// <summary>
    /// Performs the X offset change undoable command.
    /// </summary>
    public class OffsetXChangeUCmd : CUndoableCommand
    {
        /// <summary>
        /// A reference to the controller.
        /// </summary>
        private IApplicationController _applicationController;

        /// <summary>
        /// The new X offset.
        /// </summary>
        private int _newXOffset;

        /// <summary>
        /// The old X offset.
        /// </summary>
        private int _oldXOffset;

        /// <summary>
        /// The plate.
        /// </summary>
        private Plate _plate;

        /// <summary>
        /// Initializes a new instance of the <see cref="OffsetXChangeUCmd"/> class.
        /// </summary>
        /// <param name="plate">The plate.</param>
        /// <param name="newXOffset">The new X offset.</param>
        /// <param name="oldXOffset">The old X offset.</param>
        /// <param name="appCtrl">The application controller.</param>
        public OffsetXChangeUCmd(Plate plate, int newXOffset, int oldXOffset, IApplicationController appCtrl)
        {
            // The old offset is supplied by the caller rather than read from the plate, so undo
            // restores whatever value was passed in.
            _plate = plate;
            _newXOffset = newXOffset;
            _oldXOffset = oldXOffset;
            _applicationController = appCtrl;
        }
        
        /// <summary>
        /// Executes the command.
        /// </summary>
        public override void Execute()
        {
            // execute command
            _plate.PositionOffset.X = _newXOffset;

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
            _plate.PositionOffset.X = _oldXOffset;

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
