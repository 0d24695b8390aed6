/*
 * Undoable command that selects a dispose-tip transport command in the UI. Execute saves the
 * current element selection through SelectedElementsHelper, clears it unless multi-selection is
 * on, and marks the first position of the project's WasteArea. It then registers the transport
 * command as selected and puts back the helper's selected items. UndoExecute lets the helper
 * restore what was saved.
 */
using System.Collections.Generic;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Helpers;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands.TransportCommandUndoableCommands
{
    public class DisposeTipTransportCommand : TransportBaseCommand 
    {
        private SelectedElementsHelper _selectedElementsHelper;
        private IApplicationController _applicationController;

        public DisposeTipTransportCommand(IApplicationController appCtrl, TransportCommandBase transportCommand) : base(transportCommand)
        {
            // The helper shares this command's controller, so it stores and restores that
            // controller's selection.
            _selectedElementsHelper = new SelectedElementsHelper(appCtrl);
            _applicationController = appCtrl;
           
        }

        #region ICommand Member

        public override void Execute()
        {
            // Saved before clearing so that UndoExecute can bring back the pre-command selection.
            _selectedElementsHelper.StoreSelectedElements();
            if (!IsMultiSelection)
                _selectedElementsHelper.ClearSelectedElements();
            var spaArea = _applicationController.GetCurrentProject().FindFunctionalArea<WasteArea>();
            // A project without a WasteArea gets no waste marker.
            if (spaArea != null)
            {
                // The Contains check stops the same waste position from being marked twice.
                if (!_applicationController.MarkedItems.Contains(spaArea.Positions[0]))
                    _applicationController.AddMarkedItem(spaArea.Positions[0]);
            }
            _applicationController.AddSelectedTransport(null);
            _applicationController.AddSelectedTransportCommand(_transportCommand);    
 
            // Reapplies the helper's item list after the transport command is registered.
            _applicationController.SetSelectedItems(_selectedElementsHelper.SelectedItems);

            if (ShouldNotify)
            {
                IList<object> changedElements = new List<object>();
                changedElements.Add(_transportCommand);
                // The change list holds only this transport command.
                _applicationController.NotifyDataChanged(DataChangedEvents.TransportCommandSelectionChanged, DataChangedHint.TransportCommandSelected, changedElements , null, this, false);
            }
        }

        public override void UndoExecute()
        {
            _selectedElementsHelper.RestoreSelectedElements();

            if (ShouldNotify)
            {
                // On undo, it reports every transport command that is still selected after the
                // restore.
                var changedElements = _applicationController.SelectedTransportCommands.ToList();
                _applicationController.NotifyDataChanged(DataChangedEvents.TransportCommandSelectionChanged, DataChangedHint.TransportCommandSelected, changedElements, null, this, false);    
            }
        }
    
        #endregion
    
    }
}
