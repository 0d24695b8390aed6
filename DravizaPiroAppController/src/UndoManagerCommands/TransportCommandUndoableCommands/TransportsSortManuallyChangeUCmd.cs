/*
 * Undoable switch for manual ordering of the current project's transport list. Execute sets the
 * project flag. Disabling empties ManualFluidTransportRepository, while enabling seeds it from the
 * project's SortedFluidTransports. UndoExecute restores the earlier flag and, when that flag was
 * true, rebuilds the repository from the sorted list. Both methods send OptionsChanged when
 * ShouldNotify is set.
 */
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;

namespace Draviza.Piro.AppController.UndoManagerCommands.TransportCommandUndoableCommands
{
    public class TransportsSortManuallyChangeUCmd : CUndoableCommand
    {
         #region fields
         
        private bool _enabledManualSorting;
        private bool _previousEnabledManualSorting;
        private IApplicationController _applicationController;
        
        #endregion
        
        public TransportsSortManuallyChangeUCmd(IApplicationController appCtrl, bool enabled)
        {
            _enabledManualSorting = enabled;
            _applicationController = appCtrl;
            // The earlier flag is read at construction, so undo restores the value the project had
            // when the command was created, not when it was executed.
            _previousEnabledManualSorting = _applicationController.GetCurrentProject().IsTransportListManuallySorted;
        }

        #region CUndoableCommand Member

        public override void Execute()
        {
            _applicationController.GetCurrentProject().IsTransportListManuallySorted = _enabledManualSorting;
            if (!_enabledManualSorting)
            {
                // Turning manual sorting off discards any stored manual order.
                _applicationController.GetCurrentProject().ManualFluidTransportRepository.Clear();
            }
            else
            {
                // Turning it on starts the manual order from the current automatically sorted
                // list.
                _applicationController.GetCurrentProject().ManualFluidTransportRepository.Init(_applicationController.GetCurrentProject().SortedFluidTransports);   
            }

            if (ShouldNotify)
                _applicationController.NotifyDataChanged(DataChangedEvents.OptionsChanged, DataChangedHint.ManuallySortedTransportsSettingsChanged, null, null, this, false);
            
        }

        public override void UndoExecute()
        {
            _applicationController.GetCurrentProject().IsTransportListManuallySorted = _previousEnabledManualSorting;
            // Returning to enabled discards the manual order made since and rebuilds it from the
            // sorted list. Returning to disabled leaves the repository as it is.
            if (_previousEnabledManualSorting)
            {
                _applicationController.GetCurrentProject().ManualFluidTransportRepository.Clear();
                _applicationController.GetCurrentProject().ManualFluidTransportRepository.Init(_applicationController.GetCurrentProject().SortedFluidTransports);
            }
            if (ShouldNotify)
                _applicationController.NotifyDataChanged(DataChangedEvents.OptionsChanged, DataChangedHint.ManuallySortedTransportsSettingsChanged, null, null, this, false);
        }

        #endregion
    }
}
