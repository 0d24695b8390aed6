using System.ComponentModel.Composition;
using System.Windows;
using Draviza.Piro.ViewModels.ViewModels.Password;
using Draviza.Piro.ViewModels.Views.Password;

namespace Draviza.Piro.Presentation.Views.Password
{
    /// <summary>
    /// Asks for a password (the code-behind of EnterPasswordView.g.cs).
    /// </summary>
    [Export(typeof(IEnterPasswordView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class EnterPasswordView : Window, IEnterPasswordView
    {
        public EnterPasswordView()
        {
            InitializeComponent();
        }

        public bool? ShowDialog(object owner)
        {
            this.Owner = owner as Window;
            return base.ShowDialog();
        }

        /// <summary>
        /// A password box's password cannot be bound, so each change is handed to the view model.
        /// </summary>
        private void PasswordBoxOnPasswordChanged(object sender, RoutedEventArgs e)
        {
            ((EnterPasswordViewModel)DataContext).Password = passwordBox.Password;
        }

        private void CancelButtonOnClick(object sender, RoutedEventArgs e)
        {
            this.passwordBox.Password = string.Empty;
        }
    }
}
