/*
 * A WPF window that MEF exports as the import options view. It is NonShared, so there is a new
 * instance per request, and it is shown modally over the given owner.
 */
using System.ComponentModel.Composition;
using System.Windows;
using Draviza.Piro.StandardImportFilters.Common.Interface;

namespace Draviza.Piro.StandardImportFilters.Common.View
{
    [Export(typeof(IImportOptionsView)), PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ImportOptionsView : Window, IImportOptionsView
    {
        public ImportOptionsView()
        {
            InitializeComponent();
        }

        public bool? ShowDialog(object owner)
        {
            // When the argument is not a Window, the cast makes Owner null, so the dialog has no
            // owner.
            Owner = owner as Window;
            return ShowDialog();
        }
    }
}
