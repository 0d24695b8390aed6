/*
 * Code-behind for the normalization list view, exported through MEF under its view interface. Its
 * handler scrolls a selected data grid row into view and shows any exception from doing so in the
 * application controller's error dialog, so the exception does not escape the event.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.Views;

namespace Draviza.Piro.Presentation.Views.DetailViews
{
    /// <summary>
    /// The normalizations of the project (the code-behind of DetailNormalizationAreaView.g.cs).
    /// </summary>
    [Export(typeof(IDetailNormalizationAreaView))]
    public partial class DetailNormalizationAreaView : UserControl, IDetailNormalizationAreaView
    {
        public DetailNormalizationAreaView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The row is read from OriginalSource, the element that raised the routed event, not from
        /// sender, the element the handler is attached to.
        /// </summary>
        public void DataGridRowSelectedBringIntoView(object sender, RoutedEventArgs args)
        {
            try
            {
                DataGridRow row = args.OriginalSource as DataGridRow;
                row.BringIntoView();
            }
            catch (Exception ex)
            {
                var container = ApplicationContext.Context().CompositionContainer;
                var appController = container.GetExportedValue<AppController.Interfaces.IApplicationController>();
                appController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }
    }
}
