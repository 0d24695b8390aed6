/*
 * Code-behind for a modal dialog window that MEF exports under its view interface, with NonShared
 * creation so every import gets a new window. Callers open it through ShowDialog(object), which
 * accepts an untyped owner.
 */
namespace Draviza.Piro.Presentation.Views.Dialogs
{
    using System.Windows;
    using System.Waf.Applications;
    using Draviza.Piro.Domain;
    using Draviza.Piro.AppController.Interfaces;

    using Piro.ViewModels.Views;
    using System.ComponentModel.Composition;
    /// <summary>
    /// Interaction logic for SimpleErrorMessageDialogWithMoveHomeCheckboxView.xaml
    /// </summary>
    [Export(typeof(ISimpleErrorMessageDialogWithMoveHomeCheckboxView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class SimpleErrorMessageDialogWithMoveHomeCheckboxView : Window, ISimpleErrorMessageDialogWithMoveHomeCheckboxView
    {
        public SimpleErrorMessageDialogWithMoveHomeCheckboxView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        /// <param name="owner">The owner.</param>
        public void ShowDialog(object owner)
        {
            // An owner that is null or not a Window leaves Owner null, so the dialog opens with no
            // owner. The WPF ShowDialog call blocks until the window closes.
            this.Owner = owner as Window;
            this.ShowDialog();
        }
    }
}
