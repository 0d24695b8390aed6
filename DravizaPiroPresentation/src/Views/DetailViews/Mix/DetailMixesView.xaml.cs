/*
 * Code-behind for a user control, exported through MEF, that shows mixes. Its public handler
 * scrolls a selected data grid row into view and reports any failure in an error dialog from the
 * application controller.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.Views;

namespace Draviza.Piro.Presentation.Views.DetailViews.Mix
{
    /// <summary>
    /// Interaction logic for DetailMixesView.xaml
    /// </summary>
    [Export(typeof(IDetailMixesView))]
    public partial class DetailMixesView : UserControl, IDetailMixesView
    {
        #region Constructors

        public DetailMixesView()
        {
            this.InitializeComponent();
        }

        #endregion

        public void DataGridRowSelectedBringIntoView(object sender, RoutedEventArgs args)
        {
            try
            {
                // If the event's original source is not a DataGridRow, row is null and
                // BringIntoView throws. The catch below then shows that exception in an error
                // dialog.
                DataGridRow row = args.OriginalSource as DataGridRow;
                row.BringIntoView();
            }
            catch (Exception ex)
            {
                var container = ApplicationContext.Context().CompositionContainer;
                IApplicationController controller = container.GetExportedValue<IApplicationController>();
                controller.ShowErrorMessageDialog(ex.Message, ex);
            }
        }
    }
}
