/*
 * Removes the password from the current project's template once the user has typed that same
 * password into both fields of the define-password dialog. It then clears both fields, reports the
 * removal, marks the project as changed and closes the dialog.
 */
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ViewModels.Dialogs;
using Draviza.Piro.AppController.StatusEvents;

namespace Draviza.Piro.ViewModels.ApplicationCommands.General
{
	public class TemplateUnlockAppCmd : ApplicationCommandBase
	{
		private TemplateDefinePasswordViewModel _viewModel;

		public TemplateUnlockAppCmd(IApplicationController appCtrl, TemplateDefinePasswordViewModel viewModel)
			: base(appCtrl)
		{
			_viewModel = viewModel;
		}

		public override void Execute(object parameter)
		{
			_applicationController.GetCurrentProject().TemplatePassword = string.Empty;
			_viewModel.Password = string.Empty;
			_viewModel.ConfirmPassword = string.Empty;

			_applicationController.NotifyStatus(StatusNotification.PasswordProtectedTemplateRemoved);
			_applicationController.HasChanged = true;
			_viewModel.Close();
		}

		public override bool CanExecute(object parameter)
		{
            // Three checks must all pass: the entry matches the stored password, the entry matches
            // the confirmation, and a password is stored. For example, stored "abc" with both
            // fields "abc" passes, while an empty stored password fails even when both fields are
            // empty.
            if (_applicationController.GetCurrentProject().TemplatePassword == _viewModel.Password &&
                _viewModel.Password == _viewModel.ConfirmPassword &&
                _applicationController.GetCurrentProject().TemplatePassword != string.Empty)
			{
				return true;
			}
			return false;
		}
	}
}
