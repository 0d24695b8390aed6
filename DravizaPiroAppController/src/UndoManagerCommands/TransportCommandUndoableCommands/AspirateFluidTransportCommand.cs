/*
 * Selects a single transport command when its source content is aspirated, marking that content
 * and making the command the only selected transport command. The previous selection is stored
 * first so UndoExecute can put it back through the same helper.
 */
using System.Collections.Generic;
using System.Linq;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.AppController.UndoManagerCommands.Helpers;

namespace Draviza.Piro.AppController.UndoManagerCommands.TransportCommandUndoableCommands
{
    public class AspirateFluidTransportCommand : TransportBaseCommand
    {
        private IApplicationController _applicationController;
        private Content _contentToMark;
        private SelectedElementsHelper _selectedElementsHelper;


        public AspirateFluidTransportCommand(IApplicationController appCtrl, Content content, TransportCommandBase transportCommand)
            : base(transportCommand)
        {
            _applicationController = appCtrl;
            _contentToMark = content;
            _selectedElementsHelper = new SelectedElementsHelper(_applicationController);
        }

        public override void Execute()
        {
            _selectedElementsHelper.StoreSelectedElements();

            // IsMultiSelection comes from the base class; when it is false, the helper's selection
            // is cleared before it is reapplied below.
            if ((!IsMultiSelection))
            {
                _selectedElementsHelper.ClearSelectedElements();
            }

            // The Contains check keeps the content from being marked a second time when it is
            // already marked.
            if (!_applicationController.MarkedItems.Contains(_contentToMark))
                _applicationController.AddMarkedItem(_contentToMark);

            _applicationController.ClearSelectedTransportCommands();
            _applicationController.ClearSelectedTransports();
            _applicationController.AddSelectedTransportCommand(_transportCommand);
            _applicationController.SetSelectedItems(_selectedElementsHelper.SelectedItems);


            if (ShouldNotify)
            {
                var list = new List<object>();
                list.Add(_transportCommand);
                _applicationController.NotifyDataChanged(DataChangedEvents.TransportCommandSelectionChanged,
                    DataChangedHint.TransportCommandSelected, list, null, this);
            }

        } // Execute()


        public override void UndoExecute()
        {
            _selectedElementsHelper.RestoreSelectedElements();

            if (ShouldNotify)
            {
                // After restoring, the notification lists the transport commands now selected, not
                // the one Execute selected.
                var list = _applicationController.SelectedTransportCommands.ToList();
                _applicationController.NotifyDataChanged(DataChangedEvents.TransportCommandSelectionChanged,
                    DataChangedHint.TransportCommandSelected, list, null, this);
            }

        } // UndoExecute()

    }
}
