/*
 * A WPF window that MEF exports as the CSV import view. It is NonShared, so each request gets a
 * new instance, and it shows itself modally over the given owner.
 */
using System.ComponentModel.Composition;
using System.Windows;
using Draviza.Piro.StandardImportFilters.TextImportFilter.View.Interface;

namespace Draviza.Piro.StandardImportFilters.TextImportFilter.View
{
    [Export(typeof(ICSVImportView)), PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class CSVImportView : Window, ICSVImportView
    {
        public CSVImportView()
        {
            InitializeComponent();
        }

        public bool? ShowDialog(object owner)
        {
            // A non-Window owner becomes null through the cast, so the dialog then opens unowned.
            Owner = owner as Window;
            return ShowDialog();
        }
    }
}
