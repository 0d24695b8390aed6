/*
 * A modal dialog for entering a service code. It is exported as non-shared, so each import gets a
 * new window. The password box takes focus on creation, and every keystroke copies its content
 * into the view model's ServiceCode. Callers open it through ShowDialog with an owner.
 */
namespace Draviza.Piro.Presentation.Views.Robot
{
    using System.ComponentModel.Composition;
    using System.Windows;

    using Draviza.Piro.ViewModels.ViewModels.Robot;
    using Draviza.Piro.ViewModels.Views.Robot;

    [Export(typeof(ICalibrationEnterServiceCodeView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class CalibrationEnterServiceCodeView : ICalibrationEnterServiceCodeView
    {
        #region Constructors

        public CalibrationEnterServiceCodeView()
        {
            InitializeComponent();
            passwordBox.Focus();
        }
        #endregion

        /// <summary>
        /// A password box's password cannot be bound, so each change is handed to the view model.
        /// </summary>
        private void PasswordBoxOnPasswordChanged(object sender, RoutedEventArgs e)
        {
            ((CalibrationEnterServiceCodeViewModel)DataContext).ServiceCode = passwordBox.Password;
        }

        #region ICalibrationEnterServiceCodeView Members
        public bool? ShowDialog(object owner)
        {
            // An owner that is not a Window becomes null, leaving the dialog without an owner.
            this.Owner = owner as Window;
            // The parameterless call goes to the window's own ShowDialog, which blocks until the
            // dialog closes and returns its DialogResult.
            return this.ShowDialog();
        }

        #endregion
    }
}
