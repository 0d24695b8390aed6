/*
 * Selects a set of fluid transports in one undoable step by delegating to a nested
 * SelectTransportCommand with notifications off, so only this command raises the manual-selection
 * notification.
 */
using System.Collections.Generic;
using System.Linq;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands.TransportCommandUndoableCommands
{
    public class MultiSelectionFluidTransportUCmd : TransportBaseCommand
    {
        private List<FluidTransport> _fluidTransports;

        private IApplicationController _applicationController;


        public MultiSelectionFluidTransportUCmd(IApplicationController appCtrl, IEnumerable<FluidTransport> fluidTransports)
        {
            // ToList copies the sequence once, so later changes to the caller's collection do not
            // alter what gets selected.
            _fluidTransports = fluidTransports.ToList();
            _applicationController = appCtrl;
        }

        private SelectTransportCommand _selectTransportCommand;

        public override void Execute()
        {
            _selectTransportCommand = new SelectTransportCommand(_applicationController, _fluidTransports, this);
            _selectTransportCommand.ShouldNotify = false;
            _selectTransportCommand.Execute();

            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.ManualTransportSelectionChanged,
                    DataChangedHint.ManuallySortedFluidTransportSelectionChanged, _fluidTransports, null, this);
            }
        }

        public override void UndoExecute()
        {
            // Requires Execute to have run, since the nested command is created there.
            _selectTransportCommand.UndoExecute();

            if (ShouldNotify)
            {
                // Reports the transports selected after the undo rather than the ones this command
                // selected.
                _applicationController.NotifyDataChanged(DataChangedEvents.ManualTransportSelectionChanged,
                    DataChangedHint.ManuallySortedFluidTransportSelectionChanged, _applicationController.SelectedTransports, null, this);
            }
        }
    }
}
