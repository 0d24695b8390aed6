/*
 * Shows a plain information message box owned by the main window. Execute acts only on a string
 * parameter. It resolves the WAF IMessageService and the main window view from the composition
 * container and passes the window as owner. A parameter of any other type does nothing, and
 * exceptions inside the try block go to the error dialog.
 */
using System;
using System.Waf.Applications.Services;
using System.Windows;
using Draviza.Piro.Domain;

namespace Draviza.Piro.ViewModels.ApplicationCommands.DialogMessageBox
{
    public class ShowInfoMessageDialogApplicationCommand : ApplicationCommandBase
    {
        #region public members

        public ShowInfoMessageDialogApplicationCommand(Piro.AppController.Interfaces.IApplicationController appCtrl) : base(appCtrl) { }

        public override void Execute(object parameter)
        {
            // Called outside the try, so anything it throws reaches the caller rather than the
            // error dialog.
            CheckCanExecute(parameter);
            try
            {
                if (parameter is String)
                {
                    var container = ApplicationContext.Context().CompositionContainer;
                    var message = parameter as String;

                    var messageService = container.GetExportedValue<IMessageService>();
                    var mainWindowView = container.GetExportedValue<Draviza.Piro.ViewModels.Views.IMainWindowView>();

                    // The as cast yields a null owner if the main window view is not a Window.
                    Window ownerWindow = mainWindowView as Window; //we show the dialog as a child of the main window
                    messageService.ShowMessage(ownerWindow, message);  //we use the MessageService to show dialogs
                }
            }
            catch (Exception ex)
            {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }
        #endregion
    }
}
