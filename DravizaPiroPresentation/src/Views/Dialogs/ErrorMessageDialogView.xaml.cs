/*
 * Shows an error dialog whose details expander triples the window height when opened and restores
 * it when closed. The first expand records the starting height in a field that both handlers
 * share.
 */
using System.ComponentModel.Composition;
using System.Waf.Applications;
using System.Windows;
using System.Windows.Controls;
using Draviza.Piro.ViewModels.Views;

namespace Draviza.Piro.Presentation.Views.Dialogs
{
    [Export(typeof(IErrorMessageDialogView)), PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ErrorMessageDialogView : Window, IErrorMessageDialogView
    {

        /// <summary>
        /// A value of -1 means the height has not been recorded yet. Recording it only once keeps
        /// repeated expands from compounding: 200 becomes 600 every time, never 1800.
        /// </summary>
        private double _originalHeight = -1;

        public ErrorMessageDialogView()
        {
            this.InitializeComponent();
        }

        public void ShowDialog(object owner)
        {
            // An owner that is not a Window gives null, and the dialog then opens without an
            // owner.
            this.Owner = owner as Window;

            // This blocks until the dialog closes, and the result is discarded.
            this.ShowDialog(); 
        }

        private void expDetails_Expanded(object sender, RoutedEventArgs e)
        {
            try
            {
                var expander = sender as Expander; 

                // Only the expander named expDetails resizes the window.
                if (expander.Name == "expDetails")
                {
                    if (_originalHeight < 0)
                        _originalHeight = this.Height;

                    this.Height = _originalHeight*3; 
                }
            }
            catch (System.Exception exc)
            {
                // Errors are shown to the user with their stack trace instead of being propagated.
                MessageBox.Show(exc.Message + "\n" + exc.StackTrace); 
            }
        }
                
        private void expDetails_Collapsed(object sender, RoutedEventArgs e)
        {
            var expander = sender as Expander;

            if (expander.Name == "expDetails")
            {

                // Collapsing goes back to the height recorded on the first expand.
                this.Height = _originalHeight;
            }
        }

        #region IView Members

        object IView.DataContext
        {
            get { return this.DataContext; }
            set { this.DataContext = value; }
        }

        #endregion
    }
}
