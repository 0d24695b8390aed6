/*
 * A WPF window that MEF exports as IRotorGeneExportView, with a new instance for each import, and
 * that shows itself modally over whatever owner the caller passes in.
 */
using System.Waf.Applications;
using Draviza.Piro.StandardExportFilters.RotorGeneExportFilter.View.Interface;
using System.ComponentModel.Composition;
using System.Windows;

namespace Draviza.Piro.StandardExportFilters.RotorGeneExportFilter.View
{
    [Export(typeof(IRotorGeneExportView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class RotorGeneExportView : Window, IRotorGeneExportView
    {
        public RotorGeneExportView()
        {
            InitializeComponent();
        }

        #region IRotorGeneExportView members

        public bool? ShowDialog(object owner)
        {
            // An owner that is null or not a Window leaves Owner null, so the dialog opens without
            // a parent window instead of throwing.
            Owner = owner as Window;
            return base.ShowDialog();
        }

        #endregion
    }
}
