/*
 * Static helpers that search a WPF visual tree and locate DataGrid cells, used together to find
 * and focus the first cell whose TextBlock reports a validation error. FocusErrorCell walks the
 * grid's rows and columns and calls GetCell for each cell. GetCell relies on GetVisualChild to
 * find the row's cells presenter, and GetVisualChild also finds each cell's TextBlock.
 * GetVisualChild and GetCell catch any exception, show it in the application controller's error
 * dialog and return null.
 */
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System;
using Draviza.Piro.Domain;
using Draviza.Piro.AppController.Interfaces;

namespace Draviza.Piro.Presentation.Views
{
    public static class ViewVisualTreeHelper
    {
        /// <summary>
        /// Searches depth first in child index order. Each child is checked for T before its own
        /// subtree is searched, and the first match ends the search. With no children or no match,
        /// the result is null.
        /// </summary>
        public static T GetVisualChild<T>(Visual parent) where T : Visual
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
                IApplicationController appController = ApplicationContext.Context().CompositionContainer.GetExportedValue<IApplicationController>();
                appController.ShowErrorMessageDialog(ex.Message, ex);
                
                return default(T);
            }
        }

        public static DataGridCell GetCell(DataGrid grid, DataGridRow row, int column)
        {
            try
            {
                if (row != null)
                {
                    DataGridCellsPresenter presenter = ViewVisualTreeHelper.GetVisualChild<DataGridCellsPresenter>(row);

                    // try to get the cell but it may possibly be virtualized
                    if (presenter == null)
                    {
                        // now try to bring into view and retreive the 
                        // cell
                        grid.ScrollIntoView(row, grid.Columns[column]);
                        presenter = ViewVisualTreeHelper.GetVisualChild<DataGridCellsPresenter>(row);
                    }
                    if (presenter != null)
                    {
                        // The column argument serves both as an index into grid.Columns for
                        // scrolling and as the container index inside the presenter.
                        // FocusErrorCell passes the column's DisplayIndex.
                        DataGridCell cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
                        return cell;
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                IApplicationController appController = ApplicationContext.Context().CompositionContainer.GetExportedValue<IApplicationController>();
                appController.ShowErrorMessageDialog(ex.Message, ex);
                
                return null;
            }
        }

        public static bool FocusErrorCell(DataGrid dataGrid)
        {
            bool isCellFocused = false;
            foreach (var item in dataGrid.Items)
            {
                if (isCellFocused)
                    break;

                // ContainerFromItem yields null for items without a generated row container, and
                // those items are skipped. The first row found in edit mode ends the whole scan
                // with false.
                DataGridRow row = dataGrid.ItemContainerGenerator.ContainerFromItem(item) as DataGridRow;
                if (row != null)
                {
                    if (row.IsEditing) //stop if row is being edited
                        break;

                    // Only a TextBlock found inside the cell is checked for a validation error.
                    // The first matching cell ends the column loop, and the flag then ends the row
                    // loop.
                    for (int column = 0; column < dataGrid.Columns.Count; column++)
                    {
                        DataGridCellInfo cellInfo = new DataGridCellInfo(item, dataGrid.Columns[column]);
                        DataGridCell cell = ViewVisualTreeHelper.GetCell(dataGrid, row, cellInfo.Column.DisplayIndex);
                        System.Windows.Controls.TextBlock target = cell == null ? null : ViewVisualTreeHelper.GetVisualChild<System.Windows.Controls.TextBlock>(cell);

                        if (target != null && Validation.GetHasError(target))
                        {
                            row.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                            cell.Focus();
                            isCellFocused = true;
                            break;
                        }
                    }
                }
            }
            if (isCellFocused)
            {
                // BeginEdit is called only when an erroring cell was focused. The return value
                // tells the caller whether that happened.
                dataGrid.BeginEdit();
            }
            return isCellFocused;
        }
    }
}
