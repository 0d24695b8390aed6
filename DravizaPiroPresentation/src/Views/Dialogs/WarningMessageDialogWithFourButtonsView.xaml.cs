/*
 * A window used as the four-button warning dialog view, exported through MEF as a new instance for
 * each import. It shows itself modally over a given owner and exposes its DataContext through the
 * view interface.
 */
using System.ComponentModel.Composition;
using System.Windows;
using Draviza.Piro.ViewModels.Views;
using System.Windows.Controls;
using System.Waf.Applications;

namespace Draviza.Piro.Presentation.Views.Dialogs
{
    [Export(typeof(IWarningMessageDialogWithFourButtonsView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class WarningMessageDialogWithFourButtonsView : Window, IWarningMessageDialogWithFourButtonsView
    {
        public WarningMessageDialogWithFourButtonsView()
        {
            InitializeComponent();

        }

        public void ShowDialog(object owner)
        {
            // An owner that is not a Window leaves Owner null, so the dialog opens without an
            // owner.
            this.Owner = owner as System.Windows.Window;
            base.ShowDialog();
        }

        void IWarningMessageDialogWithFourButtonsView.Close()
        {
            Close();
        }

        object IView.DataContext
        {
            get { return this.DataContext; }
            set { this.DataContext = value; }
        }
}
}
