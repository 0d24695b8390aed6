using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.Views;
using Draviza.Piro.AppController.Interfaces;

namespace Draviza.Piro.Presentation.Views.DetailViews
{
    /// <summary>
    /// Interaction logic for DetailStandardAreaView.xaml
    /// </summary>
    [Export(typeof(IDetailStandardAreaView))]
    public partial class DetailStandardAreaView : UserControl, IDetailStandardAreaView
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="DetailStandardAreaView"/> class.
        /// </summary>
        public DetailStandardAreaView()
        {
            // The implicit DataGridRow style in the resources wires every row of reactionsDataGrid
            // to the handler below.
            this.InitializeComponent();
        }
        #endregion
        /// <summary>
        /// Data_grid_rows the selected bring into view.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        public void DataGridRowSelectedBringIntoView(object sender, RoutedEventArgs args)
        {
            // Scrolls a newly selected row into view, including rows selected from code.
            try
            {
                DataGridRow row = args.OriginalSource as DataGridRow;
                row.BringIntoView();
            }
            catch (Exception ex)
            {
                // Errors are shown to the user instead of escaping the Selected event; the
                // controller is resolved from the container only here.
                var container = ApplicationContext.Context().CompositionContainer;
                IApplicationController controller = container.GetExportedValue<IApplicationController>();
                controller.ShowErrorMessageDialog(ex.Message, ex);
            }
        }
    }
}
