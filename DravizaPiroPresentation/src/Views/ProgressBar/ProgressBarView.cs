/*
 * Modal progress window that the user cannot close until Finished is called. Once the window
 * handle exists, its system menu Close item is greyed through user32. OnClosing cancels every
 * close while _canClose is false, so callers must call Finished before closing it. The progress
 * bar control is exposed so callers can drive it.
 */
using System;
using System.Runtime.InteropServices;
using System.Waf.Applications.Services;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Draviza.Piro.ViewModels.Views.ProgressBar;
using System.ComponentModel.Composition;

namespace Draviza.Piro.Presentation.Views.ProgressBar
{
    [Export(typeof(IProgressBarView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ProgressBarView : Window, IProgressBarView
    {
        private const uint MF_BYCOMMAND = 0x00000000;
        private const uint MF_GRAYED = 0x00000001;
        private const uint SC_CLOSE = 0xF060;
        private bool _canClose;

        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll")]
        private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);


        public ProgressBarView()
        {
            InitializeComponent();
            _canClose = false;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            var hwnd = new WindowInteropHelper(this);
            var hMenu = GetSystemMenu(hwnd.Handle, false);
            // Greying SC_CLOSE disables the title-bar close command but not a programmatic Close,
            // which OnClosing handles.
            EnableMenuItem(hMenu, SC_CLOSE, MF_GRAYED);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            // This is set after base.OnClosing, so it overrides any Cancel value a Closing handler
            // chose.
            e.Cancel = !_canClose;
        }

        public bool? ShowDialog(object owner)
        {
            Owner = owner as Window;
            // An owner that exists but is hidden gets no dialog, and true is returned as though
            // the dialog completed.
            if (Owner == null || Owner.IsVisible)
                return ShowDialog();
            else
                return true;
        }

        public System.Windows.Controls.ProgressBar ProgressBar
        {
            get { return progressBar; }
        }

        public void Finished()
        {
            // Only allows closing; the window still has to be closed separately.
            _canClose = true;
        }
    }
}
