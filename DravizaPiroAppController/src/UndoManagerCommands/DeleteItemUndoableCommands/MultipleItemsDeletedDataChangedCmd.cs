/*
 * Undoable command that announces a batch deletion to the application controller without deleting
 * anything itself. Execute first signals a selection change, then a MultipleItemsDeleted data
 * change with the item list in the later list argument. UndoExecute sends the same pair but moves
 * the list into the earlier list argument.
 */
using System.Collections.Generic;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Common.Utils;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands.DeleteItemUndoableCommands
{
    /// <summary>
    /// Sends the event, that multiple items have been deleted.
    /// </summary>
    public class MultipleItemsDeletedDataChangedCmd : CUndoableCommand
    {
        #region fields

        public List<ModelBase> _deletedItems;
        private IApplicationController _applicationController;
        private static Logger _logger;

        #endregion

        #region constructors

        public MultipleItemsDeletedDataChangedCmd(IApplicationController appCtrl, IEnumerable<ModelBase> deletedItems)
        {
            // The logger is static and created lazily by the first instance, so all instances
            // share it.
            if (_logger == null)
                _logger = new Logger(this, "MultipleItemsDeletedDataChangedCmd");

            // The items are copied at construction, so later changes to the caller's sequence do
            // not alter what is reported.
            _deletedItems = deletedItems.ToList();
            _applicationController = appCtrl;
        }

        #endregion

        #region methods

        public override void Execute()
        {
            // The selection change goes out before the data change in both directions.
            _applicationController.NotifyDataChanged(DataChangedEvents.SelectionChanged, DataChangedHint.Null, null, null, this, false);
            _logger.Debug("Sending out event MultipleItemsDeleted...");
            _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.MultipleItemsDeleted, null, _deletedItems, this, false);
            _logger.Debug("After sending out event MultipleItemsDeleted...");
        }

        public override void UndoExecute()
        {
            _applicationController.NotifyDataChanged(DataChangedEvents.SelectionChanged, DataChangedHint.Null, null, null, this, false);
            _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.MultipleItemsDeleted, _deletedItems, null, this, false);
        }

        #endregion
    }
}
