using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Waf.Applications;
using System.Windows.Input;
using System.Windows.Threading;
using Draviza.Common.Texts;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ApplicationCommands.General;
using Draviza.Piro.ViewModels.Views.Dialogs;

namespace Draviza.Piro.ViewModels.ViewModels.Dialogs
{
    /// <summary>
    /// Defines the password of the current template, or removes it (Unlock) once the password and
    /// its confirmation both match it. A template that has a password must be unlocked before a new
    /// one can be defined.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class TemplateDefinePasswordViewModel : ViewModel<ITemplateDefinePasswordView>
    {
        private readonly IApplicationController _applicationController;
        private readonly ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "TemplateDefinePasswordViewModel");

        [ImportingConstructor]
        public TemplateDefinePasswordViewModel(ITemplateDefinePasswordView view, IApplicationController appCtrl) : base(view)
        {
            _applicationController = appCtrl;
            OkCommand = new DelegateCommand(DefinePassword);
            UnlockCommand = new TemplateUnlockAppCmd(appCtrl, this);
            CancelCommand = new DelegateCommand(Close);
        }

        public ICommand OkCommand { get; private set; }

        public ICommand UnlockCommand { get; private set; }

        public ICommand CancelCommand { get; private set; }

        public string Password { get; set; }

        public string ConfirmPassword { get; set; }

        /// <summary>
        /// Starts with the template's password, so that unlocking asks only for its confirmation.
        /// Once the window is open the view is told which field and button take the input.
        /// </summary>
        public void ShowDialog(object owner)
        {
            Password = _applicationController.GetCurrentProject().TemplatePassword;
            ConfirmPassword = string.Empty;
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Loaded, new DispatcherOperationCallback(delegate
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.Password_Ok, DataChangedHint.PasswordWindowOpenOk,
                                                         new List<TemplateDefinePasswordViewModel> { this }, null, this, false);
                return null;
            }), null);
            ViewCore.ShowDialog(owner);
        }

        public void Close()
        {
            ViewCore.Close();
        }

        private void DefinePassword()
        {
            Project project = _applicationController.GetCurrentProject();
            if (!string.IsNullOrEmpty(project.TemplatePassword))
            {
                _applicationController.ShowWarningMessageDialog(_moduleTexts.GetText("UnlockTemplateFirst", "The template is protected by a password. Please unlock it before you define a new password."));
                return;
            }
            if (string.IsNullOrEmpty(Password) || Password != ConfirmPassword)
            {
                _applicationController.ShowWarningMessageDialog(_moduleTexts.GetText("PasswordsDoNotMatch", "The password and its confirmation must be equal and not empty."));
                return;
            }
            project.TemplatePassword = Password;
            _applicationController.HasChanged = true;
            Close();
        }
    }
}
