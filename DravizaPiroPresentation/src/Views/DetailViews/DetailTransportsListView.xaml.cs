/*
 * Code-behind for the detail transports list: it keeps the tab control in step with application
 * events and records each user tab switch as an undoable command. On construction it takes the
 * application controller from the shared composition container and subscribes to its data-changed
 * notifications, so that creating a new project brings the transports tab to the front. When the
 * tab selection changes, it gathers the tabs involved and the current selections of the
 * transports, commands and manually sorted grids, and hands them to the undo manager as one
 * command. Any exception raised while doing so is shown in the controller's error dialog.
 */
namespace Draviza.Piro.Presentation.Views.DetailViews
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.ComponentModel.Composition.Hosting;
    using System.Linq;
    using System.Windows.Controls;

    using Draviza.Common.UndoManager;
    using Draviza.Piro.AppController;
    using Draviza.Piro.AppController.Interfaces;
    using Draviza.Piro.Domain;
    using Draviza.Piro.Presentation.UndoableCommands;
    using Draviza.Piro.ViewModels.ViewModels;
    using Draviza.Piro.ViewModels.Views;
    using Draviza.Piro.UIUtils.WPF;

    [Export(typeof (IDetailTransportsListView))]
    public partial class DetailTransportsListView : IDetailTransportsListView
    {
        #region Member Variables
        /// <summary>
        /// Held so the constructor can subscribe to the controller's data-changed event; no other
        /// member reads it.
        /// </summary>
        IApplicationController _applicationController;
        #endregion

        #region Constructors

        public DetailTransportsListView()
        {
            InitializeComponent();

            ApplicationContext applicationContext = ApplicationContext.Context();

            _applicationController = applicationContext.CompositionContainer.GetExportedValue<IApplicationController>();

            // The subscription is never removed here, so the controller's event keeps this view
            // referenced for as long as the controller lives.
            _applicationController.NotifyDataChangedEvent += ApplicationControllerOnNotifyDataChangedEvent;
        }

        #endregion

        #region Methods

        private void ApplicationControllerOnNotifyDataChangedEvent(
            object sender,
            DataChangedEventArgs dataChangedEventArgs)
        {
            // Test mode skips every reaction, so tabs are not changed by background data events.
            if (ApplicationContext.Context().ItestMode)
            {
                return;
            }

            switch (dataChangedEventArgs.EventName)
            {
                case DataChangedEvents.DataNew:
                    // Only a newly created Project switches tabs; new objects of other types fall
                    // through to the break and change nothing.
                    if (dataChangedEventArgs.DataObject is Domain.Project)
                    {
                        // Select Transports Tab
                        tabTransportsList.IsSelected = true;
                    }

                    break;
            }
        }
        #endregion

        private void tbcTransports_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                CompositionContainer container = ApplicationContext.Context().CompositionContainer;
                IApplicationController applicationController = container.GetExportedValue<IApplicationController>();

                // Each of these is null when that side of the change is empty or is not a TabItem,
                // as with the first selection when nothing was selected before.
                TabItem removedTabItem = e.RemovedItems.Count > 0 ? e.RemovedItems[0] as TabItem : null;
                TabItem addedTabItem = e.AddedItems.Count > 0 ? e.AddedItems[0] as TabItem : null;

                DetailTransportsListItemViewModel selectedTransportViewModel = grdTransports.SelectedItem as DetailTransportsListItemViewModel;
                DetailCommandsListItemViewModel selectedCommandViewModel = grdCommands.SelectedItem as DetailCommandsListItemViewModel;

                // Walks every row of the manually sorted grid and keeps the view models whose own
                // IsSelected flag is set, rather than relying on the grid's selection.
                List<DetailTransportsListItemViewModel> selectedManualOrderedFluidTransports = grdManualSortedTransports.Items.Cast<object>()
                        .Where(item => item is DetailTransportsListItemViewModel && (item as DetailTransportsListItemViewModel).IsSelected)
                        .Select(item => item as DetailTransportsListItemViewModel)
                        .ToList();

                DetailTransportsListViewModel vm = DataContext as DetailTransportsListViewModel;

                // A command is built only for a real switch between two tabs, and not while the
                // undo manager is applying an undo or redo. That tab change raises this event
                // again, and recording it would add a second command.
                if (removedTabItem != null && addedTabItem != null && !CUndoManager.GetInstance().DuringAction)
                {
                    TransportsSwitchTabCommand command =
                        new TransportsSwitchTabCommand(
                            removedTabItem,
                            addedTabItem,
                            tbcTransports,
                            applicationController,
                            vm,
                            grdTransports,
                            grdCommands)
                            {
                                SelectedCommandViewModel = selectedCommandViewModel,
                                SelectedTransportViewModel = selectedTransportViewModel,
                                SelectedManualOrderedFluidTransports = selectedManualOrderedFluidTransports,
                                ShouldNotify = true
                            };

                    // The command runs through the undo manager so the switch and the captured
                    // selections can be undone later.
                    CUndoManager.GetInstance().Execute(command);
                }
            }
            catch (Exception exception)
            {
                CompositionContainer container = ApplicationContext.Context().CompositionContainer;
                IApplicationController applicationController = container.GetExportedValue<IApplicationController>();
                applicationController.ShowErrorMessageDialog(exception.Message, exception);
            }
        }
    }
}
