/*
 * Code-behind for a MEF-exported user control that loads its XAML. When a grid row raises the
 * event wired to it, that row is scrolled into view, and errors are shown through the application
 * controller's error dialog.
 */
namespace Draviza.Piro.Presentation.Views.DetailViews
{
    using System;
    using System.ComponentModel.Composition;
    using System.ComponentModel.Composition.Hosting;
    using System.Windows.Controls;

    using Draviza.Piro.AppController.Interfaces;
    using Draviza.Piro.Domain;
    using Draviza.Piro.UIUtils.WPF;
    using Draviza.Piro.ViewModels.Views;

    /// <summary>
    /// Interaction logic for DetailStandardGroupView.xaml
    /// </summary>
    [Export(typeof(IDetailStandardGroupView))]
    public partial class DetailStandardGroupView : UserControl, IDetailStandardGroupView
    {
        public DetailStandardGroupView()
        {
            this.InitializeComponent();
        }

        public void DataGridRowSelectedBringIntoView(object sender, System.Windows.RoutedEventArgs args)
        {
            try
            {
                // A source that is not a DataGridRow gives null here, and the resulting exception
                // is caught and reported below.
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
    }
}
