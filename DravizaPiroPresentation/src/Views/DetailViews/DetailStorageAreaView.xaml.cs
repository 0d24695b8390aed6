/*
 * Code-behind for a MEF-exported storage-area detail view. Apart from building the XAML, its only
 * behavior is a handler that scrolls a DataGrid row raising a routed event into view. Any failure
 * is shown through the application controller's error dialog.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using System.Windows.Controls;

using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.Views;
using Draviza.Piro.UIUtils.WPF;

namespace Draviza.Piro.Presentation.Views.DetailViews
{
    /// <summary>
    /// Interaction logic for DetailStorageAreaView.xaml
    /// </summary>
    [Export(typeof(IDetailStorageAreaView))]
    public partial class DetailStorageAreaView : UserControl, IDetailStorageAreaView
    {
        #region Constructor

        public DetailStorageAreaView()
        {
            InitializeComponent();
        }
        #endregion Constructor


        /// <summary>
        /// Brings the row that is the original source of the routed event into view. Any exception
        /// is caught and reported rather than thrown from the handler.
        /// </summary>
        public void DataGridRowSelectedBringIntoView(object sender, RoutedEventArgs args)
        {
            try
            {
                DataGridRow dgr = args.OriginalSource as DataGridRow;
                dgr.BringIntoView();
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
    }
}
