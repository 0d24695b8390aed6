/*
 * Selects a transport command in response to a mix content, as an undoable selection change.
 * Execute saves the current selection through SelectedElementsHelper and clears it unless
 * IsMultiSelection is set. It then marks the mix content, adds _transportCommand as a selected
 * transport command and reapplies the helper's selected items. UndoExecute restores the saved
 * selection. With ShouldNotify set, both raise a transport-command selection event.
 */
using System.Collections.Generic;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Helpers;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands.TransportCommandUndoableCommands
{
    public class MixingTransportCommand : TransportBaseCommand
    {
        #region Variables

        private IApplicationController _applicationController = null;
        private Content _mixToMark = null;
        private SelectedElementsHelper _selectedElementsHelper = null;

        #endregion

        #region Constructor and Methods

        public MixingTransportCommand(IApplicationController appCtrl, Content mix, TransportCommandBase transportCommand) 
            : base(transportCommand)
        {
            _applicationController = appCtrl;
            _mixToMark = mix;
            _selectedElementsHelper = new SelectedElementsHelper(_applicationController);
        }

        public override void Execute()
        {
            // The snapshot is taken before anything is cleared, so undo can return to it.
            _selectedElementsHelper.StoreSelectedElements();

            if (!this.IsMultiSelection)
            {
                _selectedElementsHelper.ClearSelectedElements();
            }

            // The check keeps the mix from being marked twice if it is already marked.
            if (!_applicationController.MarkedItems.Contains(_mixToMark))
            {
                _applicationController.AddMarkedItem(_mixToMark);
            }

            _applicationController.AddSelectedTransport(null);
            _applicationController.AddSelectedTransportCommand(_transportCommand);
            // Item selection is reapplied from the helper after the transport command is added.
            _applicationController.SetSelectedItems(_selectedElementsHelper.SelectedItems);

            if (ShouldNotify)
            {
                var list = new List<object>();
                list.Add(_transportCommand);
                _applicationController.NotifyDataChanged(DataChangedEvents.TransportCommandSelectionChanged,
                    DataChangedHint.TransportCommandSelected, list, null, this, false);
            }
        }

        public override void UndoExecute()
        {
            _selectedElementsHelper.RestoreSelectedElements();

            if (ShouldNotify)
            {
                // The undo event carries whatever transport commands are selected after the
                // restore, not only the one from Execute.
                var list = _applicationController.SelectedTransportCommands;
                _applicationController.NotifyDataChanged(DataChangedEvents.TransportCommandSelectionChanged,
                        DataChangedHint.TransportCommandSelected, list, null, this, false);
            }
        }

        #endregion
    }
}
