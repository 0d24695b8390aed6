/*
 * Modal pump-warmup window that MEF creates anew for each import, shown over an owner and closed
 * through IPumpWarmupDialogView. Whichever way it closes, its closing handler tells the
 * application controller to show a green status.
 */
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Waf.Applications;
using System.Windows;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.StatusEvents;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.Views.Dialogs;

namespace Draviza.Piro.Presentation.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for PumpWarmupDialogView.xaml
    /// </summary>
    [Export(typeof(IPumpWarmupDialogView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class PumpWarmupDialogView : Window, IPumpWarmupDialogView
    {
        public PumpWarmupDialogView()
        {
            this.InitializeComponent();
        }

        #region IPumpWarmupDialogView Members

        object IView.DataContext
        {
            get { return this.DataContext; }
            set { this.DataContext = value; }
        }

        /// <summary>
        /// An owner that is not a Window leaves Owner null, so the dialog opens without a parent
        /// window.
        /// </summary>
        public bool? ShowDialog(object owner)
        {
            this.Owner = owner as Window;
            return this.ShowDialog();
        }

        /// <summary>
        /// The explicit implementation maps the interface's Close onto Window.Close, which raises
        /// the closing handler below.
        /// </summary>
        void IPumpWarmupDialogView.Close()
        {
            this.Close();
        }

        #endregion

        /// <summary>
        /// The close is never cancelled here; the handler only reports the status.
        /// </summary>
        private void WindowClosing(object sender, CancelEventArgs e)
        {
            IApplicationController _applicationController = ApplicationContext.Context().GetInstance<IApplicationController>();
            _applicationController.NotifyStatus(StatusNotification.Green);
        }
    }
}
