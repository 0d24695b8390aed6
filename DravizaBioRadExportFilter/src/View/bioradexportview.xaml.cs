/*
 * A WPF window exported through MEF as IBioRadExportView, non-shared so each import gets a new
 * instance; it forwards modal display, closing and DataContext to the Window.
 */
using Draviza.BioRadExportFilter.View.Interface;
using System.ComponentModel.Composition;
using System.Waf.Applications;
using System.Windows;

namespace Draviza.BioRadExportFilter.View
{
    [Export(typeof(IBioRadExportView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class BioRadExportView : Window, IBioRadExportView
    {
        public BioRadExportView()
        {
            InitializeComponent();
        }


        public bool? ShowDialog(object owner)
        {
            // Any owner that is not a Window leaves the dialog unowned.
            Owner = owner as Window;
            return ShowDialog();
        }

        /// <summary>
        /// Explicit interface member, forwarding to Window.Close.
        /// </summary>
        void Piro.StandardExportFilters.TextExportFilter.View.Interface.ICSVExportView.Close()
        {
            Close();
        }

        object IView.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }
    }
}
