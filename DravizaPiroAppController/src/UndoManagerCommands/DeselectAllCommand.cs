/*
 * Undoable command that clears the selected, highlighted and marked items on the application
 * controller and restores them on undo. The constructor copies all three collections into lists at
 * creation time, so the command must be built before anything else changes them. Execute and
 * UndoExecute each end with one SelectionChanged notification that carries the original sender.
 */
using System.Collections.Generic;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands
{
	public class DeselectAllCommand : CUndoableCommand
	{
		IApplicationController _applicationController;
		object _sender;
		List<ModelBase> _oldSelectedItems = new List<ModelBase>();
		List<ModelBase> _oldMarkedItems = new List<ModelBase>();
		List<ModelBase> _oldHighlightedItems = new List<ModelBase>();

		public DeselectAllCommand(IApplicationController applicationController, object sender)
		{
			foreach (var selectedItem in applicationController.SelectedItems)
			{
				_oldSelectedItems.Add(selectedItem);
			}
			_oldMarkedItems = applicationController.MarkedItems.ToList();
			_oldHighlightedItems = applicationController.HighlightedItems.ToList();
			_applicationController = applicationController;
			_sender = sender;
		}

		public override void Execute()
		{
			_applicationController.ClearSelectedItems();
			_applicationController.ClearHighlightedItems();
			_applicationController.ClearMarkedItems();
			_applicationController.NotifyDataChanged(DataChangedEvents.SelectionChanged, null, _sender, false);
		}

		public override void UndoExecute()
		{
			// Only the selected items are cleared before restoring. The marked and highlighted
			// snapshots are added on top of whatever those collections hold at undo time.
			_applicationController.ClearSelectedItems();
			foreach (var selectedItem in _oldSelectedItems)
			{
				_applicationController.AddSelectedItem(selectedItem);
			}
			foreach (var item in _oldMarkedItems)
			{
				_applicationController.AddMarkedItem(item);
			}
			foreach (var item in _oldHighlightedItems)
			{
				_applicationController.AddHighlightedItem(item);
			}
			_applicationController.NotifyDataChanged(DataChangedEvents.SelectionChanged, null, _sender, false);
		}
	}
}
