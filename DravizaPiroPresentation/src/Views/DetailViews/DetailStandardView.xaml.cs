/*
 * Two WPF user controls, exported through MEF composition under their view interfaces, manage data
 * grid editing for standard contents and diluents. In the standard view, CanEditCell decides per
 * row and column whether a cell may be edited; it is checked both when an edit begins, to cancel
 * it, and when the current cell changes, to mark the column read-only. Both views commit the whole
 * row as soon as a cell edit ends, using a flag so the nested edit-ending event raised by that
 * commit does nothing. Every handler catches its exceptions and shows them through the application
 * controller's error dialog, resolved from the composition container.
 */
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ViewModels;
using Draviza.Piro.ViewModels.Views;
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;

namespace Draviza.Piro.Presentation.Views.DetailViews
{

    /// <summary>
    /// Interaction logic for DetailStandardView.xaml
    /// </summary>         
    [ExportAttribute(typeof(IDetailStandardView))]
    public partial class DetailStandardView : UserControl, IDetailStandardView
    {
        /// <summary>
        /// These are compared with the column's DisplayIndex, so moving a column on screen changes
        /// which rules apply to it.
        /// </summary>
        private const int COL_DILUTIONRATIO = 1;
        private const int COL_CONCENTRATION = 2;

        public DetailStandardView()
        {
            InitializeComponent();
        }
         /// <summary>
         /// Set only while HandleGridCellEditEnding runs its own row commit, because CommitEdit
         /// raises CellEditEnding again and the nested call must not commit a second time.
         /// </summary>
         private bool _isManualEditCommit;
        /// <summary>
        /// Allow Cells to be Edited Manually
        /// This condition wil disallow the current record from being updated into the BindingList
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GridBeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            try
            {
                //Cell beginning editing
                DetailStandardContentViewModel dvm = e.Row.Item as DetailStandardContentViewModel;
                // A null item gives false from CanEditCell, so editing is cancelled for rows that
                // are not DetailStandardContentViewModel items.
                e.Cancel = !CanEditCell(dvm, e.Column.DisplayIndex);
            }
            catch (Exception exc)
            {
                var container = ApplicationContext.Context().CompositionContainer;
                var controller = container.GetExportedValue<IApplicationController>();
                controller.ShowErrorMessageDialog(exc.Message, exc);
            }
        }

        /// <summary>
        /// Returns true only when RobotStateToUIBehavior is enabled and the item is present.
        /// Dilution ratio is editable on every row except the first content. Concentration is
        /// editable on the first content or on premade ones. For example, a first content that is
        /// not premade gets false for column 1 and true for column 2. Every other column, and any
        /// exception, falls through to false.
        /// </summary>
        private bool CanEditCell(DetailStandardContentViewModel dvm, int columnIndex)
        {
            try
            {
                var container = ApplicationContext.Context().CompositionContainer;
                container.GetExportedValue<IApplicationController>();

                if (RobotStateToUIBehavior.Instance.IsEnabled && dvm != null)
                {
                    switch (columnIndex)
                    {
                        case COL_DILUTIONRATIO:
                            return !dvm.IsFirstContent;
                        case COL_CONCENTRATION:
                            return dvm.IsFirstContent || dvm.IsPremade;
                    }
                }
            }
            catch (Exception exc)
            {
                var container = ApplicationContext.Context().CompositionContainer;
                var controller = container.GetExportedValue<IApplicationController>();
                controller.ShowErrorMessageDialog(exc.Message, exc);
            }
            return false;
        }

        /// <summary>
        /// Force the change to propagate the viewmodel upon value change,
        /// otherwise need to click on some other row to propagate the change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleGridCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            try
            {
                // Edits that are cancelled are skipped, and so is the nested call raised by the
                // commit below.
                if (!_isManualEditCommit && e.EditAction == DataGridEditAction.Commit)
                {
                    _isManualEditCommit = true;
                    DataGrid grid = (DataGrid)sender;
                    // Committing at row level pushes the value into the view model right away
                    // rather than waiting for the user to leave the row.
                    grid.CommitEdit(DataGridEditingUnit.Row, true);
                    _isManualEditCommit = false;
                }
            }
            catch (Exception exc)
            {
                var container = ApplicationContext.Context().CompositionContainer;
                var controller = container.GetExportedValue<IApplicationController>();
                controller.ShowErrorMessageDialog(exc.Message, exc);
            }
        }

        private void GridCurrentCellChanged(object sender, EventArgs e)
        {
            try
            {
                DataGrid grid = sender as DataGrid;
                DetailStandardContentViewModel dvm = grid.CurrentCell.Item as DetailStandardContentViewModel;

                if(dvm != null)
                {
                    // The flag belongs to the whole column, not the cell, so it is recalculated
                    // each time the current cell moves to another row.
                    grid.CurrentCell.Column.IsReadOnly = !CanEditCell(dvm, grid.CurrentCell.Column.DisplayIndex);
                }
            }
            catch (Exception exc)
            {
                var container = ApplicationContext.Context().CompositionContainer;
                var controller = container.GetExportedValue<IApplicationController>();
                controller.ShowErrorMessageDialog(exc.Message, exc);
            }
        }
    }

    [ExportAttribute(typeof(IDetailDiluentsView))]
    /// <summary>
    /// Interaction logic for DetailDiluentsView.xaml
    /// </summary>
    public partial class DetailDiluentsView : UserControl, IDetailDiluentsView
    {
        /// <summary>
        /// Re-entry guard with the same role as _isManualEditCommit in the standard view.
        /// </summary>
        bool isManualEditCommit = false;
        public DetailDiluentsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Force the change to propagate the viewmodel upon value change,
        /// otherwise need to click on some other row to propagate the change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleMainDataGridCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            try
            {
                // Unlike the standard view, EditAction is not checked here, so the row commit runs
                // on cancelled cell edits as well.
                if (!isManualEditCommit)
                {
                    isManualEditCommit = true;
                    DataGrid grid = (DataGrid)sender;
                    grid.CommitEdit(DataGridEditingUnit.Row, true);
                    isManualEditCommit = false;
                }
            }
            catch (Exception exc)
            {
                var container = ApplicationContext.Context().CompositionContainer;
                var controller = container.GetExportedValue<IApplicationController>();
                controller.ShowErrorMessageDialog(exc.Message, exc);
            }
        }

        /// <summary>
        /// Bring row into view to handle virtualization issue
        /// http://social.msdn.microsoft.com/Forums/eu/wpf/thread/78faffca-fc52-41b4-b11c-96d6965d5f79
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void DataGridRowSelectedBringIntoView(object sender, RoutedEventArgs args)
        {
            try
            {
                // Scrolls the row that raised the event into view, so a selected row that
                // virtualization has not realized on screen becomes visible.
                DataGridRow dataGridRow = args.OriginalSource as DataGridRow;
                dataGridRow.BringIntoView();
            }
            catch (Exception exc)
            {
                var container = ApplicationContext.Context().CompositionContainer;
                var controller = container.GetExportedValue<IApplicationController>();
                controller.ShowErrorMessageDialog(exc.Message, exc);
            }
        }
    }
}
