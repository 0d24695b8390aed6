/*
 * A WPF view, exported through MEF as IDetailReservedView, whose data grid commits edits a whole
 * row at a time and scrolls selected rows into view. Both handlers report any exception by
 * resolving IApplicationController from the application's composition container and showing its
 * error dialog.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.Views;

namespace Draviza.Piro.Presentation.Views.DetailViews
{
    /// <summary>
    /// Interaction logic for DetailReservedView.xaml
    /// </summary>
    [Export(typeof(IDetailReservedView))]
    public partial class DetailReservedView : IDetailReservedView
    {
        /// <summary>
        /// Re-entry guard, because committing the row from inside CellEditEnding raises
        /// CellEditEnding again; the nested call sees true and does nothing.
        /// </summary>
        private bool isManualEditCommit;
        
        #region Constructors

        public DetailReservedView()
        {
            this.InitializeComponent();
        }
        #endregion

        #region Private Methods

        private void HandleMainDataGridCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            try
            {
                if (!this.isManualEditCommit)
                {

                    this.isManualEditCommit = true;
                    DataGrid dataGrid = (DataGrid)sender;
                    // Committing the whole row when a cell edit ends pushes the edited values into
                    // the bound item right away, instead of waiting for the user to leave the row.
                    dataGrid.CommitEdit(DataGridEditingUnit.Row, true);
                    this.isManualEditCommit = false;
                    
                }
            }
            catch (Exception e1)
            {
                var container = ApplicationContext.Context().CompositionContainer;
                var applicationController = container.GetExportedValue<IApplicationController>();
                applicationController.ShowErrorMessageDialog(e1.Message, e1);
            }
        }


        public void DataGridRowSelectedBringIntoView(object sender, RoutedEventArgs args)
        {
            try
            {
                DataGridRow dataGridRow = args.OriginalSource as DataGridRow;
                dataGridRow.BringIntoView();
            }
            catch (Exception e1)
            {
                var container = ApplicationContext.Context().CompositionContainer;
                var applicationController = container.GetExportedValue<IApplicationController>();
                applicationController.ShowErrorMessageDialog(e1.Message, e1);
            }
        }
        #endregion

    }
}
