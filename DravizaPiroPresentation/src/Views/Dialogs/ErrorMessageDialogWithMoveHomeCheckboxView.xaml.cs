/*
 * A WPF dialog window, exported through MEF as a new instance for each import, that shows an error
 * modally over a caller-supplied owner window. The view model reaches the window's own DataContext
 * through the IView interface. Expanding the details expander triples the window height, based on
 * the first height captured; collapsing it restores that height.
 */
namespace Draviza.Piro.Presentation.Views.Dialogs
{
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Controls;

    using Draviza.Piro.ViewModels.Views;

    /// <summary>
    /// Provides the user interface to show an error message.
    /// </summary>
    [Export(typeof(IErrorMessageDialogWithMoveHomeCheckboxView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ErrorMessageDialogWithMoveHomeCheckboxView : Window, IErrorMessageDialogWithMoveHomeCheckboxView
    {
        /// <summary>
        /// The value -1 means no height has been captured yet, since a real height is not negative.
        /// </summary>
        private double _originalHeight = -1f; // not inicialized
    
        /// <summary>
        /// Initializes a new instance of the ErrorMessageDialogWithMoveHomeCheckboxView class.
        /// </summary>
        public ErrorMessageDialogWithMoveHomeCheckboxView()
        {
            this.InitializeComponent();
        }

        #region IErrorMessageDialogView Members

        /// <summary>
        /// Shows the Error Message Dialog with the specified owner.
        /// </summary>
        /// <param name="owner">The owner object.</param>
        public void ShowDialog(object owner)
        {
            // If the owner is not a Window, the cast yields null and the dialog shows without an
            // owner.
            this.Owner = owner as Window;
            this.ShowDialog();
        }

        object System.Waf.Applications.IView.DataContext
        {
            get { return this.DataContext; }
            set { this.DataContext = value; }
        }

        #endregion

        private void expDetails_Expanded(object sender, RoutedEventArgs e)
        {
            try
            {
                Expander expander = sender as Expander;
                if (expander.Name == "expDetails")
                {
                    if (this._originalHeight < 0)
                    {
                        this._originalHeight = this.Height;
                    }
                    
                    // Scaling from the stored height rather than the current one keeps repeated
                    // expands from compounding: a height of 200 becomes 600 every time, not 1800.
                    this.Height = this._originalHeight * 3;
                }                
            }
            catch(System.Exception ex)
            {

                System.Windows.MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
            }
        }

        private void expDetails_Collapsed(object sender, RoutedEventArgs e)
        {
            Expander expander = sender as Expander;
            if (expander.Name == "expDetails")
            {
                // Restores the height captured on the first expand.
                this.Height = this._originalHeight;
            }
        }
    }
}
