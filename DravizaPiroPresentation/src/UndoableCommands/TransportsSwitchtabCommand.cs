/*
 * Handles switching tabs in the transports list as an undoable step and carries the selection
 * along with it. Execute first snapshots the current selection, then reads the new tab's Tag. For
 * "Commands", "Transports" or "ManualSorted" it applies the item or items chosen in that tab; if
 * nothing is chosen there, it clears the selection and the marked items. Undo snapshots the
 * selection for redo before restoring the one taken at Execute, and redo restores the undo-time
 * snapshot. Every path ends by scrolling both grids to their selected rows. The selection
 * properties must be set before Execute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands;
using Draviza.Piro.AppController.UndoManagerCommands.Helpers;
using Draviza.Piro.AppController.UndoManagerCommands.TransportCommandUndoableCommands;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ViewModels;
using System.Windows.Controls;
using Draviza.Piro.AppController;
using System.Windows.Threading;
using Draviza.Piro.ViewModels;

namespace Draviza.Piro.Presentation.UndoableCommands
{
    public class TransportsSwitchTabCommand : SwitchTabCommand
    {
        private IApplicationController _applicationController;
        /// <summary>
        /// Selection as it was before Execute; UndoExecute restores it.
        /// </summary>
        private SelectedElementsHelper _selectedElementsHelper;
        /// <summary>
        /// Selection as it was at undo time, captured so RedoExecute can put it back.
        /// </summary>
        private SelectedElementsHelper _selectedElementsHelperForRedo;

        /// <summary>
        /// The two grids are the ones scrolled to their selected rows after Execute, undo and redo.
        /// </summary>
        public TransportsSwitchTabCommand(TabItem deselctedTab, TabItem selectedTab, TabControl tbc, IApplicationController applicationController, DetailTransportsListViewModel viewModel, DataGrid grid1, DataGrid grid2)
            : base(deselctedTab, selectedTab, tbc)
        {
            _selectedElementsHelper = new SelectedElementsHelper(applicationController);
            _selectedElementsHelperForRedo = new SelectedElementsHelper(applicationController);

            _applicationController = applicationController;
            _viewModel = viewModel;
            _grid1 = grid1;
            _grid2 = grid2;
        }

        private DetailTransportsListItemViewModel _selectedTransportViewModel;
        public DetailTransportsListItemViewModel SelectedTransportViewModel
        {
            get { return _selectedTransportViewModel; }
            set { _selectedTransportViewModel = value; }
        }

        private DetailCommandsListItemViewModel _selectedCommandViewModel;
        public DetailCommandsListItemViewModel SelectedCommandViewModel
        {
            get { return _selectedCommandViewModel; }
            set { _selectedCommandViewModel = value; }
        }

        /// <summary>
        /// Used only when the "ManualSorted" tab is selected; a null or empty list clears the
        /// selection.
        /// </summary>
        public List<DetailTransportsListItemViewModel> SelectedManualOrderedFluidTransports { get; set; }

        private DetailTransportsListViewModel _viewModel;
        private DataGrid _grid1;
        private DataGrid _grid2;

        public override void Execute()
        {
            // Taken before any selection change so that UndoExecute has the earlier state to
            // return to.
            _selectedElementsHelper.StoreSelectedElements();

            // Tags are compared as exact strings. A tag matching none of the three leaves the
            // selection untouched, but the grids are still scrolled.
            if (_selectedTab.Tag.ToString() == "Commands")
            {
                if (_selectedCommandViewModel == null)
                {
                    _applicationController.ClearSelectedTransports();
                    _applicationController.ClearMarkedItems();
                }
                else
                {
                    // If the view model yields no undoable command, the selection is left as it
                    // was rather than cleared.
                    CUndoableCommand undoableCommand = _viewModel.GetUndoableCommandForTransportCommand(_selectedCommandViewModel.Command);
                    if (undoableCommand != null)
                        undoableCommand.Execute();
                }
            }
            else if (_selectedTab.Tag.ToString() == "Transports")
            {
                if (_selectedTransportViewModel == null)
                {
                    _applicationController.ClearSelectedTransports();
                    _applicationController.ClearMarkedItems();
                }
                else
                {
                    SelectTransportCommand selectTransportCommand = new SelectTransportCommand(_applicationController, _selectedTransportViewModel.Transport, this);
                    selectTransportCommand.Execute();
                }
            }
            else if (_selectedTab.Tag.ToString() == "ManualSorted")
            {
                if (SelectedManualOrderedFluidTransports == null || SelectedManualOrderedFluidTransports.Count == 0)
                {
                    _applicationController.ClearSelectedTransports();
                    _applicationController.ClearMarkedItems();
                }
                else
                {
                    // The grid items wrap the domain transports, so only the underlying Transport
                    // objects go to the multi-selection command.
                    var fluidTransports = SelectedManualOrderedFluidTransports.Select(item => item.Transport).ToList();
                    MultiSelectionFluidTransportUCmd multiSelectionCmd = new MultiSelectionFluidTransportUCmd(_applicationController, fluidTransports);
                    multiSelectionCmd.Execute();
                }
            }
            BringSelectedGridRowsIntoView();
        }

        /// <summary>
        /// Deferred through the current dispatcher at Render priority, so the scrolling runs after
        /// the current call returns. ContainerFromItem yields null when a row has no generated
        /// container, so each grid is checked separately.
        /// </summary>
        private void BringSelectedGridRowsIntoView()
        {
            //Make sure, the datagrids jump to the selected grid rows
            var dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            var callback = new DispatcherOperationCallback((param) =>
            {
                try
                {
                    var gridrow1 = this._grid1.ItemContainerGenerator.ContainerFromItem(this._grid1.SelectedItem) as DataGridRow;
                    var gridrow2 = this._grid2.ItemContainerGenerator.ContainerFromItem(this._grid2.SelectedItem) as DataGridRow;

                    if (gridrow1 != null)
                        gridrow1.BringIntoView();

                    if (gridrow2 != null)
                        gridrow2.BringIntoView();
                }
                catch (Exception ex)
                {
                    // Errors are shown in a dialog instead of escaping from the queued callback.
                    _applicationController.ShowErrorMessageDialog(ex.Message, ex);
                }
                // The callback type requires a return value; BeginInvoke discards it here.
                return true;
            });
            dispatcher.BeginInvoke(callback, DispatcherPriority.Render, new object[] { null });
        }

        public override void UndoExecute()
        {
            base.UndoExecute();

            // The current selection must be stored before the old one is restored, or redo would
            // have nothing to reapply.
            _selectedElementsHelperForRedo.StoreSelectedElements();
            _selectedElementsHelper.RestoreSelectedElements();
            // Notification is sent only when ShouldNotify is set, using the SwitchTab hint so
            // listeners can tell a tab switch from other changes.
            if (ShouldNotify)
                _applicationController.NotifyDataChanged(DataChangedEvents.ChangedOrderdFluidTransports, DataChangedHint.SwitchTab, null, null, this, false);

            BringSelectedGridRowsIntoView();
        }

        public override void RedoExecute()
        {
            base.RedoExecute();
            // Reapplies the selection captured in UndoExecute rather than rerunning the
            // tab-specific logic of Execute.
            _selectedElementsHelperForRedo.RestoreSelectedElements();
            if (ShouldNotify)
                _applicationController.NotifyDataChanged(DataChangedEvents.ChangedOrderdFluidTransports, DataChangedHint.SwitchTab, null, null, this, false);

            BringSelectedGridRowsIntoView();
        }
    }
}
