/*
 * Undoable change of the highlighted items. The constructor takes a snapshot of the controller's
 * current highlights. Execute replaces them with the given items and UndoExecute restores the
 * snapshot, and both then raise a HighlightedItemSelected notification.
 */
using System.Collections.Generic;
using System.Linq;

using Draviza.Common.UndoManager;
using Draviza.Piro.Domain;
using Draviza.Piro.AppController.Interfaces;

namespace Draviza.Piro.AppController.UndoManagerCommands
{
    public class ItemHighlightCommand : CUndoableCommand
    {
        List<ModelBase> _highlightedItems;
        List<ModelBase> _prevHighlightedItems;
        private IApplicationController _appCtrl;

        public ItemHighlightCommand(IEnumerable<ModelBase> highlightedItems, IApplicationController appCtrl)
        {
            _appCtrl = appCtrl;

            // Copied into a new list, so later changes to the caller's sequence do not alter what
            // Execute applies.
            _highlightedItems = new List<ModelBase>(highlightedItems);

            _prevHighlightedItems = new List<ModelBase>();

            // The snapshot is taken at construction, not at Execute, so it records the highlights
            // that were current when the command was created.
            foreach (ModelBase item in appCtrl.HighlightedItems)
                _prevHighlightedItems.Add(item);
        }

        public override void Execute()
        {
            _appCtrl.ClearHighlightedItems();

            foreach (ModelBase item in _highlightedItems)
            {
                if (item != null)
                {
                    _appCtrl.AddHighlightedItem(item);
                }
            }

            // Passes the first given item, or null when the list is empty.
            _appCtrl.NotifyDataChanged(DataChangedEvents.HighlightedItemSelected, _highlightedItems.AsEnumerable().FirstOrDefault(), this, false);
        }

        public override void UndoExecute()
        {
            _appCtrl.ClearHighlightedItems();

            foreach (ModelBase item in _prevHighlightedItems)
                _appCtrl.AddHighlightedItem(item);

            _appCtrl.NotifyDataChanged(DataChangedEvents.HighlightedItemSelected, _highlightedItems.AsEnumerable().FirstOrDefault(), this, false);
        }
    }
}
