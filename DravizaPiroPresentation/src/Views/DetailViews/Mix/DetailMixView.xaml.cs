/*
 * Code-behind for a mix detail view in WPF, exported through MEF as IDetailMixView. The
 * constructor subscribes to the application controller's data-changed notifications, and the
 * handler moves keyboard focus to whichever field or grid cell holds a validation error once the
 * dispatcher is idle. The grid handlers decide per column whether a component cell may be edited,
 * and a combo box writes the chosen transport source into the current component. The
 * _isManualEditCommit flag is shared by the cell-edit and tab-switch handlers so that a row commit
 * started here does not commit again. A tab switch commits pending edits, clears selection and
 * highlights, and records a SwitchTabCommand with the undo manager.
 */
namespace Draviza.Piro.Presentation.Views.DetailViews.Mix
{
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;
    using Draviza.Common.UndoManager;
    using Draviza.Piro.AppController;
    using Draviza.Piro.AppController.Interfaces;
    using Draviza.Piro.Domain;
    using Draviza.Piro.Presentation.UndoableCommands;
    using Draviza.Piro.ViewModels.Views;
    using Draviza.Piro.ViewModels.ViewModels;

    /// <summary>
    /// Interaction logic for DetailMixView.xaml
    /// </summary>
    [Export(typeof(IDetailMixView))]
    public partial class DetailMixView : IDetailMixView
    {
        #region Constants

        /// <summary>
        /// These are compared against DataGridColumn.DisplayIndex in CanEditCell, so reordering
        /// columns in the XAML changes which columns can be edited. Index 0 is not listed and
        /// always falls to the non-editable default.
        /// </summary>
        private const int COL_NAME = 1;
        private const int COL_VOLUME = 2;
        private const int COL_MIX_ASP = 3;
        private const int COL_MIX_DIS = 4;
        private const int COL_ALLOW_MULTIDISPENSING = 5;

        #endregion

        #region Fields

        /// <summary>
        /// True only while this view calls CommitEdit itself. The CellEditEnding raised by that
        /// nested commit sees the flag and does not start another commit.
        /// </summary>
        private bool _isManualEditCommit;
        
        /// <summary>
        /// Resolved once here for the data-changed subscription and its error dialogs. The other
        /// handlers resolve the controller from the container again on each call.
        /// </summary>
        private IApplicationController _applicationController = null;

        #endregion
        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public DetailMixView()
        {
            InitializeComponent();

            //Register Event
            ApplicationContext context = ApplicationContext.Context();
            
            _applicationController = context.CompositionContainer.GetExportedValue<IApplicationController>();
            // The composition container must already be populated when the view is built, because
            // GetExportedValue throws unless exactly one IApplicationController export exists.
            _applicationController.NotifyDataChangedEvent += NotifyDataChangedEventHappened;
        }

        #endregion

        #region Event Handler IApplicationController

        private void NotifyDataChangedEventHappened(object sender, DataChangedEventArgs e)
        {
            // In test mode nothing happens: no focus moves and no tree items are deselected.
            if (ApplicationContext.Context().ItestMode)
                return;

            // After validation completes, except for a predefined-mix change, grid errors take
            // priority. The volume text box is focused only if FocusErrorCell found no grid cell
            // to focus.
            if (e.EventName == DataChangedEvents.ValidateCompletedEvent && e.Hint != DataChangedHint.PredefinedMixChanged)
            {
                try
                {
                    // ApplicationIdle priority runs the delegate after pending binding, layout and
                    // render work, so Validation.GetHasError sees current results. The catch
                    // covers only scheduling, because the delegate runs later.
                    Dispatcher.BeginInvoke(new DispatcherOperationCallback(delegate
                    {
                        if (grdComponents != null && !ViewVisualTreeHelper.FocusErrorCell(grdComponents) && Validation.GetHasError(txtVolumePerReaction))
                        {
                            txtVolumePerReaction.SelectAll();
                            txtVolumePerReaction.Focus();
                        }
                        return true;
                    }), System.Windows.Threading.DispatcherPriority.ApplicationIdle, new object[] { null });
                }
                catch (System.Exception ex)
                {
                    _applicationController.ShowErrorMessageDialog(ex.Message, ex);  
                }
            }

            // On validation success the order is reversed: the volume text box is checked first,
            // and the grid's error cell is focused only when the text box has no error.
            if (e.EventName == DataChangedEvents.ValidateSuccessEvent)
            {
                try
                {
                    Dispatcher.BeginInvoke(new DispatcherOperationCallback(delegate
                    {
                        if (Validation.GetHasError(txtVolumePerReaction))
                        {
                            txtVolumePerReaction.SelectAll();
                            txtVolumePerReaction.Focus();
                        }
                        else if (grdComponents != null)
                            ViewVisualTreeHelper.FocusErrorCell(grdComponents);

                        return true;
                    }),System.Windows.Threading.DispatcherPriority.ApplicationIdle, new object[] { null });
                }
                catch (System.Exception ex)
                {
                    _applicationController.ShowErrorMessageDialog(ex.Message, ex);  
                }
            }

            //Uncheck all Tree items
            if (e.Hint == DataChangedHint.MediaAssignmentChanged || e.Hint == DataChangedHint.WellUnassignedFromMixAssignment)
            {
                // A media assignment change or a well unassigned from a mix clears any selection
                // left in the unassigned-wells tree.
                unassignedWellsTreeView.UnselectAll();
            }
        }

        #endregion

        #region Event Handler Grid

         private void GridComboSelectionChanged(object sender, SelectionChangedEventArgs e)
         {
             // SelectionChanged is a routed event, so events bubbling up from nested selectors are
             // ignored and only the combo box's own change is handled.
             if (e.OriginalSource != sender)
                 return;

             try
             {
                var mixVm = (DetailMixViewModel) (DataContext);

                ComboBox source = (ComboBox)sender;

                DetailMixComponentViewModel dvm = grdComponents.CurrentItem as DetailMixComponentViewModel;

                if (dvm != null)
                {
                    ITransportSource ets = (ITransportSource)source.SelectedItem;

                    // A null selection, for example when the combo box is cleared, leaves the
                    // component's Source unchanged.
                    if (ets != null)
                    {
                        dvm.Source = ets;
                    }
                }
            }
            catch (System.Exception ex)
            {
                var container = ApplicationContext.Context().CompositionContainer;
                var controller = container.GetExportedValue<IApplicationController>();
                controller.ShowErrorMessageDialog(ex.Message, ex);
            }
        }
         
        private void GridBeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            try
            {
                DetailMixComponentViewModel dvm = e.Row.Item as DetailMixComponentViewModel;
                // The edit is cancelled whenever CanEditCell says no. A row whose item is not a
                // component, so dvm is null, is therefore never editable.
                e.Cancel = !CanEditCell(dvm, e.Column.DisplayIndex);
            }
            catch (System.Exception ex)
            {
                var container = ApplicationContext.Context().CompositionContainer;
                var controller = container.GetExportedValue<IApplicationController>();
                controller.ShowErrorMessageDialog(ex.Message, ex);
            }
        }


        /// <summary>
        /// Returns true only when RobotStateToUIBehavior is enabled and dvm is non-null. The volume
        /// column also requires that the component is not read-only, while name, aspirate-mix,
        /// dispense-mix and multidispensing columns are always editable. Any other index, or an
        /// exception, yields false.
        /// </summary>
        private bool CanEditCell(DetailMixComponentViewModel dvm, int columnIndex)
        {
            try
            {
                var container = ApplicationContext.Context().CompositionContainer;
                var controller = container.GetExportedValue<IApplicationController>();

                if (RobotStateToUIBehavior.Instance.IsEnabled && dvm != null)
                {
                    switch (columnIndex)
                    {
                        case COL_VOLUME:
                            return !dvm.IsReadOnly;
                        case COL_NAME:
                        case COL_MIX_ASP:
                        case COL_MIX_DIS:
                        case COL_ALLOW_MULTIDISPENSING:
                            return true;
                        default:
                            return false;
                    }
                }
            }
            catch (System.Exception ex)
            {
                var container = ApplicationContext.Context().CompositionContainer;
                var controller = container.GetExportedValue<IApplicationController>();
                controller.ShowErrorMessageDialog(ex.Message, ex);
            }

            return false;
        }

        private void GridCurrentCellChanged(object sender, System.EventArgs e)
        {
            DataGrid grid = sender as DataGrid;

            try
            {
                DetailMixComponentViewModel dvm = grid.CurrentCell.Item as DetailMixComponentViewModel;
                if (dvm != null)
                {
                    // IsReadOnly is set on the whole column, not one cell, so the column reflects
                    // the row that was last made current. Entering the volume cell of a read-only
                    // component locks the volume column until the current cell moves to an
                    // editable row.
                    grid.CurrentCell.Column.IsReadOnly = !CanEditCell(dvm, grid.CurrentCell.Column.DisplayIndex);
                }
            }
            catch (System.Exception ex)
            {
                var container = ApplicationContext.Context().CompositionContainer;
                var controller = container.GetExportedValue<IApplicationController>();
                controller.ShowErrorMessageDialog(ex.Message, ex);
            }
        }

        private void GridCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
        }

        /// <summary>
        /// Committing a cell also commits the whole row, so bound values reach the view model as
        /// soon as the cell is left. The flag makes the CellEditEnding raised by this CommitEdit
        /// skip the block instead of recursing.
        /// </summary>
        private void HandleMainDataGridCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            try
            {
                if (!_isManualEditCommit && e.EditAction == DataGridEditAction.Commit)
                {
                    _isManualEditCommit = true;
                    DataGrid dataGrid = (DataGrid)sender;
                    dataGrid.CommitEdit(DataGridEditingUnit.Row, true);
                    _isManualEditCommit = false;
                }
            }
            catch (System.Exception ex)
            {
                var container = ApplicationContext.Context().CompositionContainer;
                var controller = container.GetExportedValue<IApplicationController>();
                controller.ShowErrorMessageDialog(ex.Message, ex);
            }
        }

        #endregion

        private void tbcMix_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                TabItem tiRemoved = (e.RemovedItems.Count > 0) ? e.RemovedItems[0] as TabItem : null;
                TabItem tiAdded = (e.AddedItems.Count > 0) ? e.AddedItems[0] as TabItem : null;

                // Acts only on a real switch between two tabs, and not while CUndoManager reports
                // DuringAction, so tab changes made under an undo-manager action are not recorded
                // again.
                if (tiRemoved != null && tiAdded != null && !CUndoManager.GetInstance().DuringAction)
                {
                    // Pending grid edits are committed before leaving the tab, using the same
                    // re-entrancy flag as the cell-edit handler.
                    if (!_isManualEditCommit)
                    {
                        _isManualEditCommit = true;
                        DataGrid dataGrid = (DataGrid)grdComponents;
                        dataGrid.CommitEdit(DataGridEditingUnit.Row, true);
                        _isManualEditCommit = false;
                    }

                    var applicationContext = ApplicationContext.Context();
                    var controller = applicationContext.CompositionContainer
                        .GetExportedValue<IApplicationController>();

                    // Each grid item is cast to DetailMixComponentViewModel, and any other item
                    // type throws, which the catch reports. Highlights are cleared and
                    // WellAssignedToMix is raised only when the grid has rows.
                    if(grdComponents.Items.Count > 0)
                    {
                        controller.ClearHighlightedItems();

                        foreach (DetailMixComponentViewModel dVm in grdComponents.Items)
                        {
                            dVm.IsSelected = false;
                        }

                        controller.NotifyDataChanged(DataChangedEvents.WellAssignedToMix);
                    }

                    // Publish the tab changed action to the UndoManager
                    var editNameCommand = new SwitchTabCommand(tiRemoved, tiAdded, tbcMix);
                    // The removed tab, the added tab and the tab control go to the undo manager,
                    // so the switch can be undone later.
                    CUndoManager.GetInstance().Execute(editNameCommand);
                }
            }
            catch (System.Exception ex)
            {
                var container = ApplicationContext.Context().CompositionContainer;
                var controller = container.GetExportedValue<IApplicationController>();
                controller.ShowErrorMessageDialog(ex.Message, ex);
            }
        }

        private void unassignedWellsTreeView_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focusing the unassigned-wells tree clears the assigned-wells selection, and clicking
            // the list clears the tree. At most one of the two keeps a selection.
            assignedWellsListBox.SelectedItem = null;
        }

        private void assignedWellsListBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            unassignedWellsTreeView.UnselectAll();
        }
    }
}
