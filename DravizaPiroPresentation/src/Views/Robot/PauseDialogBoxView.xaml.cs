/*
 * Modal pause dialog window, exported through MEF with a new instance for each import. Its view
 * interface shows the dialog, closes it and carries its data context.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.RobotService;
using Draviza.Piro.ViewModels;
using Draviza.Piro.ViewModels.Views.Robot;

namespace Draviza.Piro.Presentation.Views.Robot
{
    /// <summary>
    /// Interaction logic for PauseDialogBoxView.xaml
    /// </summary>
    [Export(typeof(IPauseDialogBoxView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class PauseDialogBoxView : Window, IPauseDialogBoxView
    {
        public PauseDialogBoxView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The owner is set only when the argument is a Window; otherwise it is null and the dialog
        /// opens without an owner. The call blocks until the dialog closes.
        /// </summary>
        public void ShowDialog(object owner)
        {
            this.Owner = owner as Window;
            base.ShowDialog();
        }

        #region IPauseDialogBoxView Members

        void IPauseDialogBoxView.Close()
        {
            this.Close();
        }

        #endregion

        #region IView Members

        /// <summary>
        /// This explicit IView property reads and writes the window's own DataContext, so a view
        /// model set through the interface reaches the XAML bindings.
        /// </summary>
        object System.Waf.Applications.IView.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }

        #endregion
    }
}
