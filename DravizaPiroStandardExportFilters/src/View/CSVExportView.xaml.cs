/*
 * A WPF window that MEF exports as the CSV export view. It is NonShared, so each request gets a
 * new instance, and it shows itself modally over the given owner.
 */
using System.ComponentModel.Composition;
using System.Windows;
using Draviza.Piro.StandardExportFilters.TextExportFilter.View.Interface;

namespace Draviza.Piro.StandardExportFilters.TextExportFilter.View
{
    [Export(typeof(ICSVExportView)), PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class CSVExportView : Window, ICSVExportView
    {
        public CSVExportView()
        {
            InitializeComponent();
        }

        public bool? ShowDialog(object owner)
        {
            // The cast gives null when the owner is not a Window, and the dialog then opens
            // without an owner.
            Owner = owner as Window;
            // Window's own ShowDialog blocks until the window closes and returns its DialogResult.
            return ShowDialog();
        }
    }
}
