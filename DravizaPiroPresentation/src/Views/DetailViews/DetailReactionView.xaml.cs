/*
 * Code-behind for a MEF-exported WPF detail view with a tab control (tbcReaction) and two grids,
 * grdComponents and grdPositions. A combo selection in a component row sets that row's Source, and
 * finished cell edits are pushed to the whole row at once. A real tab switch first commits pending
 * row edits and clears the highlight and selection state, then runs a SwitchTabCommand through the
 * undo manager. When grid rows load, the tab handler is detached and FocusCell is queued on the
 * dispatcher; FocusCell moves focus to the first cell showing a validation error, starts editing
 * it and reattaches the tab handler. Every handler catches its exceptions and shows them in the
 * application controller's error dialog instead of letting them escape.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;

using Draviza.Piro.AppController;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.Views;
using Draviza.Piro.ViewModels.ViewModels;
using Draviza.Piro.Presentation.UndoableCommands;
using Draviza.Common.UndoManager;
using System.Windows.Input;
using Draviza.Piro.UIUtils.WPF;

namespace Draviza.Piro.Presentation.Views.DetailViews
{
    /// <summary>
    /// Interaction logic for DetailReactionView.xaml
    /// </summary>
    [Export(typeof(IDetailReactionView))]
    public partial class DetailReactionView : UserControl, IDetailReactionView
    {
        #region Fields
        /// <summary>
        /// Reentrancy guard set around the programmatic CommitEdit calls; that commit raises
        /// CellEditEnding again, and this flag stops the nested event from starting yet another
        /// commit. The cell-edit handler and the tab handler share it.
        /// </summary>
        private bool _isManualEditCommit = false;

        #endregion Fields

        #region Constructor
        public DetailReactionView()
        {
            InitializeComponent();
        }
        #endregion Constructor

        #region EventHandlers

        /// <summary>
        /// Changes the transport source
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GridComboSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // SelectionChanged is a bubbling routed event, so it is handled only when it comes
                // from this combo itself and not from some nested selector.
                if (e.OriginalSource != sender) return;
                var data = (DetailReactionViewModel)this.DataContext; 
                var combo = (ComboBox)sender;
                // The row being edited is the grid's current item; without a component row there
                // is nothing to update.
                var item = grdComponents.CurrentItem as DetailReactionComponentViewModel;
                if (item == null) return;
                var source = (ITransportSource)combo.SelectedItem;
                // A null selection, such as a cleared combo, leaves the row's existing Source
                // unchanged.
                if (source != null)
                {
                    item.Source = source;
                }
             }
            catch (Exception ex)
            {
                // Get a reference to the container
                CompositionContainer container = ApplicationContext.Context().CompositionContainer;

                // Get an instance of the ApplicationController
                IApplicationController applicationController = container.GetExportedValue<IApplicationController>();

                // Errors are resolved to the application controller through the composition
                // container and shown as a dialog, so the WPF event handler never throws.
                applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }

        private void HandleMainDataGridCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            try
            {
                // A cell commit alone updates only that cell, so the whole row is committed as
                // well, pushing the edit into the row's item right away. The flag is raised first
                // because this CommitEdit raises CellEditEnding again on the same grid.
                if (!_isManualEditCommit && e.EditAction == DataGridEditAction.Commit)
                {
                    _isManualEditCommit = true;
                    var myDataGrid = (DataGrid)sender;
                    myDataGrid.CommitEdit(DataGridEditingUnit.Row, true);
                    _isManualEditCommit = false;
                }
             }
            catch (Exception ex)
            {
                // Get a reference to the container
                CompositionContainer container = ApplicationContext.Context().CompositionContainer;

                // Get an instance of the ApplicationController
                IApplicationController applicationController = container.GetExportedValue<IApplicationController>();

                applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }

        private void tbcReaction_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // verify that the user is not switching between tabs due to the execution of an undoable command
                TabItem removedTab = e.RemovedItems.Count > 0 ? e.RemovedItems[0] as TabItem : null;
                // Only a genuine tab switch, with one TabItem removed and one added, is handled.
                // Combos inside the grids also bubble SelectionChanged up to the tab control, but
                // their items are not TabItems, so they give nulls here and are ignored.
                TabItem addedTab = e.AddedItems.Count > 0 ? e.AddedItems[0] as TabItem : null;
                if (removedTab != null && addedTab != null && !CUndoManager.GetInstance().DuringAction)
                {
                    // Any row edit still open in the components grid is committed before the tab
                    // changes, unless a manual commit is already in progress.
                    if (!_isManualEditCommit)
                    {
                        _isManualEditCommit = true;
                        grdComponents.CommitEdit(DataGridEditingUnit.Row, true);
                        _isManualEditCommit = false;
                    }

                    // Get a reference to the container
                    ApplicationContext context = ApplicationContext.Context();
                    var container = context.CompositionContainer;

                    // Get an instance of the ApplicationController
                    IApplicationController applicationController = container.GetExportedValue<IApplicationController>();
                    // Clears highlighted items and the IsSelected flag on every component row
                    // before raising DETAIL_COMPONENT_CHANGED. Each item in the grid must be a
                    // DetailReactionComponentViewModel or the foreach cast throws.
                    applicationController.ClearHighlightedItems();
                    foreach (DetailReactionComponentViewModel item in grdComponents.Items)
                    {
                        item.IsSelected = false;
                    }
                    // Notify major data changed event
                    applicationController.NotifyDataChanged(DataChangedEvents.DETAIL_COMPONENT_CHANGED, false);

                    // Row highlighting in the positions grid is cleared too; the same cast rule
                    // applies with DetailReactionListItemViewModel.
                    foreach (DetailReactionListItemViewModel item in grdPositions.Items)
                    {
                        item.IsHighlighted = false;
                    }

                    // The removed tab, the added tab and the tab control are wrapped in a command
                    // and handed to the undo manager's Execute. The DuringAction check above keeps
                    // the manager's own tab changes from coming back here.
                    SwitchTabCommand command = new SwitchTabCommand(e.RemovedItems[0] as TabItem, e.AddedItems[0] as TabItem, this.tbcReaction);
                    CUndoManager.GetInstance().Execute(command);
                }
            }
            catch (Exception ex)
            {
                // Get a reference to the container
                var container = ApplicationContext.Context().CompositionContainer;

                // Get an instance of the ApplicationController
                IApplicationController applicationController = container.GetExportedValue<IApplicationController>();

                applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }

        /// <summary>
        /// Sets an item to visible
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void DataGridRowSelectedBringIntoView(object sender, RoutedEventArgs args)
        {
            try
            {
                // Scrolls the row that raised the routed event into the visible area of the grid.
                DataGridRow dgr = args.OriginalSource as DataGridRow;
                dgr.BringIntoView();
            }
            catch(Exception ex)
            {
                // Get a reference to the container
                CompositionContainer container = ApplicationContext.Context().CompositionContainer;

                // Get an instance of the ApplicationController
                IApplicationController applicationController = container.GetExportedValue<IApplicationController>();

                applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }

        /// <summary>
        /// Scans grdComponents in item order, looking only at rows that have been generated;
        /// virtualized rows give no container and are skipped. The scan stops at a row that is
        /// already editing. In each row it checks every column's cell for a TextBlock carrying a
        /// validation error. At the first error it moves focus into the row, focuses that cell and
        /// sets nextRow, and the outer loop stops on its next pass. BeginEdit then opens the
        /// current cell for editing.
        /// </summary>
        private void FocusCell()
        {
            try
            {
                Boolean nextRow = false;
                foreach (object cell in this.grdComponents.Items)
                {
                    if (nextRow == true) { break; }
                    var row = this.grdComponents.ItemContainerGenerator.ContainerFromItem(cell) as DataGridRow;
                    if (row != null)
                    {
                        if (row.IsEditing) { break; }
                        for (int i = 0; i < this.grdComponents.Columns.Count; i++)
                        {
                            DataGridCellInfo cellInfo = new DataGridCellInfo(cell, this.grdComponents.Columns[i]);
                            // GetCell locates the cell by the column's display position, which can
                            // differ from i after the user reorders columns.
                            var dgCell = GetCell(grdComponents, row, cellInfo.Column.DisplayIndex);

                            // A cell's displayed value is found as the first TextBlock below it,
                            // and its validation state is read from that TextBlock.
                            var errorChildTest = dgCell == null ? null : GetVisualChild<TextBlock>(dgCell);
                            if (errorChildTest != null)
                            {
                                if (Validation.GetHasError(errorChildTest))
                                {
                                    // moves the focus to the begnining, from where it traverses to the next cell and begins editing
                                    row.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));

                                    // focus on the cellcontent
                                    dgCell.Focus();
                                    nextRow = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                // BeginEdit runs only when an error cell was found, so a grid with no errors is
                // left as it was.
                if (nextRow)
                    grdComponents.BeginEdit();
                // Add event to verify when tab is changed
                tbcReaction.SelectionChanged -= tbcReaction_SelectionChanged;
                // Removing before adding leaves exactly one subscription whether or not the
                // handler was attached. This undoes the detach that grdComponents_LoadingRow did.
                tbcReaction.SelectionChanged += tbcReaction_SelectionChanged;
            }
            catch (Exception ex)
            {
                // Get a reference to the container
                CompositionContainer container = ApplicationContext.Context().CompositionContainer;

                // Get an instance of the ApplicationController
                IApplicationController applicationController = container.GetExportedValue<IApplicationController>();

                applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }

        /// <summary>
        /// Depth-first search through the visual tree that returns the first descendant of type T,
        /// or null; the parent itself is never tested. Each child is checked in order, and its
        /// subtree is searched before the next sibling. For example, a cell holding a
        /// ContentPresenter that wraps a TextBlock gives the TextBlock through the recursive call.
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
                // Get a reference to the container
                CompositionContainer container = ApplicationContext.Context().CompositionContainer;

                // Get an instance of the ApplicationController
                IApplicationController applicationController = container.GetExportedValue<IApplicationController>();

                applicationController.ShowErrorMessageDialog(ex.Message, ex);
                return default(T);
            }
        }


        /// <summary>
        /// Returns the cell at a column index inside a row through the row's
        /// DataGridCellsPresenter. It returns null when the row is null, when the presenter still
        /// cannot be found, or when that cell has no generated container.
        /// </summary>
        private DataGridCell GetCell(DataGrid grid, DataGridRow row, int column)
        {
            try
            {
                // https://msdn.microsoft.com/en-us/library/system.windows.controls.datagridcell(v=vs.110).aspx
                if (row != null)
                {
                    DataGridCellsPresenter presenter = GetVisualChild<DataGridCellsPresenter>(row);

                    // try to get the cell but it may possibly be virtualized
                    if (presenter == null)
                    {
                        // If no presenter exists yet, the row and column are scrolled into view
                        // and the search is tried once more.
                        grid.ScrollIntoView(row, grid.Columns[column]);
                        presenter = GetVisualChild<DataGridCellsPresenter>(row);
                    }
                    if (presenter != null)
                    {
                        // now try to get the cell
                        DataGridCell cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);

                        return cell;
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                // Get a reference to the container
                CompositionContainer container = ApplicationContext.Context().CompositionContainer;

                // Get an instance of the ApplicationController
                IApplicationController applicationController = container.GetExportedValue<IApplicationController>();

                applicationController.ShowErrorMessageDialog(ex.Message, ex);
                return null;
            }
        }


        /// <summary>
        /// This enables the finding of the cell with an error when a user moves to another tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void grdComponents_LoadingRow(object sender, DataGridRowEventArgs e)
        {              
            try
            {
            // LoadingRow fires once for each row being loaded. The tab handler stays detached so
            // tab changes made in this period skip the commit, cleanup and undo command, until the
            // queued FocusCell reattaches it.
            tbcReaction.SelectionChanged -= this.tbcReaction_SelectionChanged;
                // FocusCell is queued at DataBind priority, not run now, because the loading row
                // and its cells are not built yet. Each loaded row queues its own call.
                this.Dispatcher.BeginInvoke((DispatcherOperationCallback)delegate (object param)
                {
                    FocusCell();
                    return true;
                }, DispatcherPriority.DataBind, new object[] { null });
            
            }
            catch (Exception ex)
            {
                // Get a reference to the container
                CompositionContainer container = ApplicationContext.Context().CompositionContainer;

                // Get an instance of the ApplicationController
                IApplicationController applicationController = container.GetExportedValue<IApplicationController>();

                applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }
        #endregion EventHandlers
    }
}
