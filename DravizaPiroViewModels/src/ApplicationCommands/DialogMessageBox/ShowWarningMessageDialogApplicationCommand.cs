/*
 * Resolves the message service and the main window view from the composition container on each
 * call and passes the info's message to the service's ShowWarning. Anything thrown after the
 * parameter check goes to the controller's error dialog instead.
 */
using System;
using System.Waf.Applications.Services;
using System.Windows;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.MessageDialogInfos;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.Views;

namespace Draviza.Piro.ViewModels.ApplicationCommands.DialogMessageBox
{
    /// <summary>
    /// Shows the warning of a WarningMessageDialogInfo over the main window (with its OK button
    /// only); the controller's ShowWarningMessageDialog comes here.
    /// </summary>
    public class ShowWarningMessageDialogApplicationCommand : ApplicationCommandBase
    {
        public ShowWarningMessageDialogApplicationCommand(IApplicationController appCtrl) : base(appCtrl)
        {
        }

        public override void Execute(object parameter)
        {
            CheckCanExecute(parameter);
            try
            {
                var info = parameter as WarningMessageDialogInfo;
                // A null parameter, or one of another type, shows nothing and raises no error.
                if (info == null)
                {
                    return;
                }
                var container = ApplicationContext.Context().CompositionContainer;
                var messageService = container.GetExportedValue<IMessageService>();
                // The view is cast with as, so a main window view that is not a WPF Window gives a
                // null owner.
                Window ownerWindow = container.GetExportedValue<IMainWindowView>() as Window;
                messageService.ShowWarning(ownerWindow, info.Message);
            }
            catch (Exception ex)
            {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }
    }
}
