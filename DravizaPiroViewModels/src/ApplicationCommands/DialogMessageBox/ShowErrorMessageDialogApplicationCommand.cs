/*
 * Shows an error to the user, and picks how by the parameter's type. A plain string goes to the
 * message service's error box. An ErrorMessageDialogInfo opens an error dialog that carries its
 * message and exception, created through the workspace element's dispatcher. Services and views
 * are fetched from the application's composition container on every call. Any other parameter type
 * does nothing.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using System.Windows.Threading;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.MessageDialogInfos;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ViewModels;
using Draviza.Piro.ViewModels.Views;
using System.Waf.Applications.Services;

namespace Draviza.Piro.ViewModels.ApplicationCommands.DialogMessageBox
{
    public class ShowErrorMessageDialogApplicationCommand : ApplicationCommandBase
    {
        public ShowErrorMessageDialogApplicationCommand(IApplicationController appCtrl) : base(appCtrl)
        {
        }

        public override void Execute(object parameter)
        {
            try
            {
                CompositionContainer container = ApplicationContext.Context().CompositionContainer;
                // Fetched before branching, but used only as the owner of the dialog in the
                // ErrorMessageDialogInfo branch.
                IMainWindowView mainWindowViewModel = container.GetExportedValue<IMainWindowView>();

                if (parameter is string)
                {
                    string messageTxt = parameter as string;
                    IMessageService messageService = container.GetExportedValue<IMessageService>();
                    messageService.ShowError(messageTxt);
                }
                else if (parameter is ErrorMessageDialogInfo)
                {
                    ErrorMessageDialogInfo info = parameter as ErrorMessageDialogInfo;
                    IErrorMessageDialogView view =
                        container.GetExportedValue<IErrorMessageDialogView>();

                    WorkspaceFrameworkElement workspaceFrameworkElement =
                    container.GetExportedValue
                        <WorkspaceFrameworkElement>();
                    // The workspace element's dispatcher runs the dialog code on the thread that
                    // owns that element, even when Execute is called from another thread.
                    Dispatcher dispatcher = workspaceFrameworkElement.Dispatcher;

                    // Invoke is synchronous, so Execute waits until the delegate returns. The
                    // returned true is discarded, and the one-element null array fills the
                    // callback's single object argument.
                    dispatcher.Invoke(
                        new DispatcherOperationCallback(
                            delegate
                            {
                                new ErrorMessageDialogViewModel(view, _applicationController)
                                {
                                    ErrorMessage = info.Message,
                                    ExceptionToDisplay = info.Exception
                                }.ShowDialog(mainWindowViewModel);
                                return true;
                            }), DispatcherPriority.Render, new object[] { null });
                }
            }
            catch (Exception ex)
            {
                // Only the ErrorMessageDialogInfo case reports a failure, as a simple error box
                // with the exception's own message. A failure in the string case is swallowed
                // silently.
                if (parameter is ErrorMessageDialogInfo)
                {
                    CompositionContainer container = ApplicationContext.Context().CompositionContainer;
                    IMainWindowView mainWindowView = container.GetExportedValue<IMainWindowView>();
                    IMessageService messageService = container.GetExportedValue<IMessageService>();
                    // The "as" cast gives null when the main window view is not a Window, and the
                    // box is then shown without that owner.
                    messageService.ShowError(mainWindowView as Window, ex.Message);
                }
            }
        }
    }
}
