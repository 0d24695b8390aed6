/*
 * Code-behind for a MEF-exported user control that shows a sample list grid and restores keyboard
 * focus to a grid cell when asked. The constructor subscribes to the application controller's
 * data-changed event; the handler reacts only to the cell-focus request sent by
 * DetailSampleListViewModel and queues FocusCell on the dispatcher. FocusCell finds the selected
 * row's container, picks the current cell or the first column, and uses GetCell and GetVisualChild
 * to walk the row's visual tree to the cell control. A cell-level commit is widened to a full row
 * commit. Every method catches its own exceptions and shows them through the controller's error
 * dialog.
 */
namespace Draviza.Piro.Presentation.Views.DetailViews
{
    using System;
    using System.ComponentModel.Composition;
    using System.ComponentModel.Composition.Hosting;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;

    using Draviza.Piro.AppController;
    using Draviza.Piro.AppController.Interfaces;
    using Draviza.Piro.Domain;
    using Draviza.Piro.ViewModels.ViewModels;

    using Draviza.Piro.ViewModels.Views;
    using Piro.UIUtils.WPF;

    /// <summary>
    /// Interaction logic for DetailSampleListView.xaml
    /// </summary>
    [Export(typeof(IDetailSampleListView))]
    public partial class DetailSampleListView : UserControl, IDetailSampleListView
    {
        /// <summary>
        /// Set to true only while HandleMainDataGridCellEditEnding commits the whole row.
        /// Committing the row raises CellEditEnding again, and this flag makes that nested call do
        /// nothing instead of committing once more.
        /// </summary>
        private bool isManualEditCommit;

        public DetailSampleListView()
        {
            try
            {
                this.InitializeComponent();

                var context = ApplicationContext.Context();
                var controller = context.CompositionContainer.GetExportedValue<IApplicationController>();
                // The handler filters by sender type and event name, so most notifications from
                // the controller are ignored here.
                controller.NotifyDataChangedEvent += new NotifyDataChangedEventHandler(this.applicationController_NotifyDataChangedEvent);
            }
            catch (Exception ex)
            {
                // The controller variable from the try block is out of scope in the catch, so it
                // is fetched from the container again.
                CompositionContainer container = ApplicationContext.Context().CompositionContainer;

                // Get the ApplicationController part.  Do not add a new one.
                var controller = container.GetExportedValue<IApplicationController>();

                controller.ShowErrorMessageDialog(ex.Message, ex);
            }
        }

        private void applicationController_NotifyDataChangedEvent(object sender, DataChangedEventArgs e)
        {
            // In ItestMode every notification is dropped, so no focus change is ever queued.
            if (ApplicationContext.Context().ItestMode) return;
            try
            {
                if (sender is DetailSampleListViewModel)
                {
                    if (e.EventName == DataChangedEvents.HandlingTabDetailSampleListViewGridCellFocusRequested)
                    {
                        // FocusCell is queued rather than called directly. It runs later on the UI
                        // thread at Render priority, after higher-priority work already in the
                        // queue. The delegate's return value is not used by this code.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Render, (DispatcherOperationCallback)delegate
                        {
                            FocusCell();
                            return true;
                        }, null);
                    }
                }
            }
            catch (Exception ex)
            {
                CompositionContainer container = ApplicationContext.Context().CompositionContainer;

                // Get the ApplicationController part.  Do not add a new one.
                var controller = container.GetExportedValue<IApplicationController>();

                controller.ShowErrorMessageDialog(ex.Message, ex);
            }
        }

        private void HandleMainDataGridCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            try
            {
                // Only a cell Commit starts a row commit; Cancel passes through. Example: a user
                // edits a cell and presses Tab, giving Commit with the flag false. The flag is set
                // to true, and CommitEdit(Row, true) commits the row and leaves edit mode. The
                // nested CellEditEnding sees the flag as true and does nothing, then the flag is
                // reset.
                if (!this.isManualEditCommit && e.EditAction == DataGridEditAction.Commit)
                {
                    this.isManualEditCommit = true;
                    var grid = (DataGrid)sender;
                    grid.CommitEdit(DataGridEditingUnit.Row, true);
                    this.isManualEditCommit = false;
                }
            }
            catch (Exception ex)
            {
                CompositionContainer container = ApplicationContext.Context().CompositionContainer;

                // Get the ApplicationController part.  Do not add a new one.
                var controller = container.GetExportedValue<IApplicationController>();

                controller.ShowErrorMessageDialog(ex.Message, ex);
            }
        }

        /// <summary>
        /// If OriginalSource is not a DataGridRow, row is null, and the exception from
        /// BringIntoView is caught and shown in the error dialog.
        /// </summary>
        public void DataGridRowSelectedBringIntoView(object sender, System.Windows.RoutedEventArgs args)
        {
            try
            {
                DataGridRow row = args.OriginalSource as DataGridRow;
                row.BringIntoView();
            }
            catch (Exception ex)
            {
                CompositionContainer container = ApplicationContext.Context().CompositionContainer;

                // Get the ApplicationController part.  Do not add a new one.
                var controller = container.GetExportedValue<IApplicationController>();

                controller.ShowErrorMessageDialog(ex.Message, ex);
            }
        }

        private void FocusCell()
        {
            try
            {
                // This is null when nothing is selected or when the selected item has no generated
                // row container. In that case nothing is focused.
                var row = sampleListGrid.ItemContainerGenerator.ContainerFromItem(sampleListGrid.SelectedItem) as DataGridRow;

                DataGridCellInfo currentCell = sampleListGrid.CurrentCell;

                if (row != null)
                {
                    // When the grid has no valid current cell, the first column of the selected
                    // item is used. A grid with no columns makes Columns[0] throw, which the catch
                    // below reports.
                    if (!currentCell.IsValid)
                    {
                        currentCell = new DataGridCellInfo(sampleListGrid.SelectedItem, sampleListGrid.Columns[0]);
                    }

                    var cell = GetCell(sampleListGrid, row, currentCell.Column.DisplayIndex);

                    if (cell != null)
                    {
                        // Focus is first moved into the row, then set on the target cell itself.
                        row.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                        cell.Focus();
                    }
                }
            }
            catch (Exception ex)
            {
                CompositionContainer container = ApplicationContext.Context().CompositionContainer;

                // Get the ApplicationController part.  Do not add a new one.
                var controller = container.GetExportedValue<IApplicationController>();

                controller.ShowErrorMessageDialog(ex.Message, ex);
            }
        }

        /// <summary>
        /// Depth-first search that returns the first descendant of type T. Each child is tested
        /// before its own subtree is searched, and the loop stops at the first match. It returns
        /// null when no descendant matches, or when an error occurs after it is reported.
        /// </summary>
        private T GetVisualChild<T>(Visual parent) where T : Visual
        {
            try
            {
                T child = default(T);
                int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
                for (int i = 0; i < numVisuals; i++)
                {
                    Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
                    child = v as T;
                    if (child == null)
                    {
                        child = GetVisualChild<T>(v);
                    }
                    if (child != null)
                    {
                        break;
                    }
                }
                return child;
            }
            catch (Exception ex)
            {
                CompositionContainer container = ApplicationContext.Context().CompositionContainer;

                // Get the ApplicationController part.  Do not add a new one.
                var controller = container.GetExportedValue<IApplicationController>();

                controller.ShowErrorMessageDialog(ex.Message, ex);

                return null;
            }
        }

        /// <summary>
        /// Returns the cell at the given column index of the row, or null. It returns null when row
        /// is null, when no cells presenter can be found, or when that index has no generated cell
        /// container.
        /// </summary>
        private DataGridCell GetCell(DataGrid grid, DataGridRow row, int column)
        {
            try
            {
                if (row != null)
                {
                    DataGridCellsPresenter presenter = GetVisualChild<DataGridCellsPresenter>(row);
                    // The presenter can be missing while the row's visual tree is not yet built.
                    // Scrolling the row and column into view is tried once before searching again.
                    if (presenter == null)
                    {
                        grid.ScrollIntoView(row, grid.Columns[column]);
                        presenter = GetVisualChild<DataGridCellsPresenter>(row);
                    }

                    if (presenter != null)
                    {
                        DataGridCell cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);

                        return cell;
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                CompositionContainer container = ApplicationContext.Context().CompositionContainer;

                // Get the ApplicationController part.  Do not add a new one.
                var controller = container.GetExportedValue<IApplicationController>();

                controller.ShowErrorMessageDialog(ex.Message, ex);

                return null;
            }
        }
    }
}
