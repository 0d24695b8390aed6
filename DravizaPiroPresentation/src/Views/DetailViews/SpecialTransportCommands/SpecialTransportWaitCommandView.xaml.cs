/*
 * Shows or hides the wait-duration controls depending on the user-confirmation check box. The same
 * state logic runs when the check box loads and each time it is clicked, so the initial bound
 * value is shown correctly before any interaction. The view is exported for MEF as a non-shared
 * part, so each import gets its own instance. It unhooks its own handlers when unloaded.
 */
using System.ComponentModel.Composition;
using System.Waf.Applications;
using System.Windows;
using System.Windows.Controls;
using Draviza.Piro.ViewModels.Views.SpecialTransportCommands;

namespace Draviza.Piro.Presentation.Views.DetailViews.SpecialTransportCommands
{
    /// <summary>
    /// Interaction logic for SpecialTransportWaitCommandView.xaml
    /// </summary>
    [Export(typeof(ISpecialTransportWaitCommandView)), PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class SpecialTransportWaitCommandView : UserControl, ISpecialTransportWaitCommandView
    {
        public SpecialTransportWaitCommandView()
        {
            this.InitializeComponent();

            // Loaded runs the state logic against the check box value that came from its binding,
            // before any click.
            shouldWaitForUserConfirmation.Loaded += ShouldWaitForUserConfirmationOnLoaded;
            this.Unloaded += this.OnUnloaded; 
        }

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Both handlers are removed here, so once the view has unloaded, a later Loaded no
            // longer reapplies the visibility.
            this.Unloaded -= this.OnUnloaded; 
            this.shouldWaitForUserConfirmation.Loaded -= ShouldWaitForUserConfirmationOnLoaded; 
        }

        private void ShouldWaitForUserConfirmationOnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            HandleUserConfirmationCheckboxState(shouldWaitForUserConfirmation); 
        }

        /// <summary>
        /// A click has already toggled IsChecked, so the state logic reads the new value.
        /// </summary>
        private void shouldWaitForUserConfirmation_Click(object sender, RoutedEventArgs e)
        {
            HandleUserConfirmationCheckboxState(shouldWaitForUserConfirmation); 
        }

        private void HandleUserConfirmationCheckboxState(CheckBox chkBox)
        {
            // IsChecked is a nullable bool. An indeterminate (null) state falls to the else branch
            // and shows the duration fields.
            if (chkBox.IsChecked == true)
            {
                this.waitLbl.Visibility = Visibility.Collapsed;
                this.waitDuration.Visibility = Visibility.Collapsed;
                this.secondsLbl.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.waitLbl.Visibility = Visibility.Visible;
                this.waitDuration.Visibility = Visibility.Visible;
                this.secondsLbl.Visibility = Visibility.Visible;

                // Selecting the existing text before focusing lets the user type a new duration
                // over it straight away.
                this.waitDuration.SelectAll();
                this.waitDuration.Focus();
            }

        }

        #region IView Members

        /// <summary>
        /// The explicit IView member forwards to the control's own DataContext, so a view model set
        /// through the interface drives the XAML bindings.
        /// </summary>
        object IView.DataContext
        {
            get { return this.DataContext; }
            set { this.DataContext = value; }
        }

        #endregion
    }
}
