using System.ComponentModel.Composition;
using System.Waf.Applications;
using System.Windows;
using System.Windows.Input;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.ViewModels.ApplicationCommands.General;
using Draviza.Piro.ViewModels.ApplicationCommands.Robot;
using Draviza.Piro.ViewModels.Views.Password;

namespace Draviza.Piro.ViewModels.ViewModels.Password
{
    /// <summary>
    /// Asks for the password that unlocks a dialog or lets a protected template be overwritten. OK
    /// opens the target dialog where it has a command of its own; otherwise it closes the dialog
    /// once the password is valid and the caller goes on.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class EnterPasswordViewModel : ViewModel<IEnterPasswordView>
    {
        private readonly IApplicationController _applicationController;

        /// <summary>
        /// Kept as a flag, so that the view model does not need PresentationCore until the view
        /// asks for the visibility.
        /// </summary>
        private bool _isOptionalTextVisible;

        [ImportingConstructor]
        public EnterPasswordViewModel(IEnterPasswordView view, IApplicationController appCtrl) : base(view)
        {
            _applicationController = appCtrl;
            CancelCommand = new DelegateCommand(Cancel);
        }

        public ICommand OkCommand { get; private set; }

        public ICommand CancelCommand { get; private set; }

        public string Password { get; set; }

        /// <summary>
        /// The password the entry must match, e.g. the template's own password. No service password
        /// is known to the program, so while none is set every entry is refused.
        /// </summary>
        public string ExpectedPassword { get; set; }

        public bool IsPasswordValid
        {
            get { return !string.IsNullOrEmpty(ExpectedPassword) && Password == ExpectedPassword; }
        }

        public string OptionalInfoText { get; set; }

        public Visibility OptionalTextVisibility
        {
            get { return _isOptionalTextVisible ? Visibility.Visible : Visibility.Collapsed; }
            set { _isOptionalTextVisible = value == Visibility.Visible; }
        }

        public void ShowDialog(object owner, PasswordTargetDialog targetDialog)
        {
            switch (targetDialog)
            {
                case PasswordTargetDialog.PipettingHeadDateDialog:
                    OkCommand = new ShowPipettingHeadDateServiceDialogAppCmd(_applicationController, this);
                    break;
                case PasswordTargetDialog.LoadSavePumpParameters:
                    OkCommand = new RobotPumpParameterServicePopupAppCmd(_applicationController, this);
                    break;
                default:
                    OkCommand = new DelegateCommand(CloseIfPasswordValid);
                    break;
            }
            RaisePropertyChanged("OkCommand");
            ViewCore.ShowDialog(owner);
        }

        public void Close()
        {
            ViewCore.Close();
        }

        /// <summary>
        /// Like the target dialogs' commands, a wrong password leaves the dialog open.
        /// </summary>
        private void CloseIfPasswordValid()
        {
            if (IsPasswordValid)
            {
                Close();
            }
        }

        /// <summary>
        /// A cancelled dialog leaves no password, so the caller refuses.
        /// </summary>
        private void Cancel()
        {
            Password = string.Empty;
            Close();
        }
    }
}
