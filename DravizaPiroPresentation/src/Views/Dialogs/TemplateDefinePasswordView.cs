/*
 * Dialog window for setting a template password. It subscribes to the application controller's
 * data-changed notifications in its constructor and unsubscribes in WindowClosing, so those two
 * must stay paired. When the window-opened notification arrives, it picks which box gets focus and
 * which button answers Enter, depending on whether a password already exists. Password box
 * contents are copied into the view model by hand.
 */
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ViewModels.Dialogs;
using Draviza.Piro.ViewModels.Views.Dialogs;
using System.Collections.Generic;

namespace Draviza.Piro.Presentation.Views.Dialogs
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(ITemplateDefinePasswordView))]
    public partial class TemplateDefinePasswordView : Window, ITemplateDefinePasswordView
    {
        public TemplateDefinePasswordView()
        {
            IApplicationController _applicationController = ApplicationContext.Context().GetInstance<IApplicationController>();
            _applicationController.NotifyDataChangedEvent += AppCtrlNotifyDataChangedEvent;
            InitializeComponent();
        }

        public bool? ShowDialog(object owner)
        {
            Owner = owner as Window;
            return ShowDialog();
        }

        void AppCtrlNotifyDataChangedEvent(object sender, DataChangedEventArgs e)
        {

            // When ItestMode is set, the focus and default-button logic is skipped.
            if (ApplicationContext.Context().ItestMode) return;

            switch (e.EventName)
            {
                case DataChangedEvents.Password_Ok:         // La clave es correcta
                    if (e.Hint == DataChangedHint.PasswordWindowOpenOk)     // Ventana cargada
                    {
                        // Only the first view model in the added elements is read. If the elements
                        // are not this list type, the cast yields null and the empty-password
                        // branch runs.
                        var tdpw = e.AddedElements as List<TemplateDefinePasswordViewModel>;
                        if (tdpw != null && !string.IsNullOrEmpty(tdpw[0].Password))
                        {
                            // An existing password sends focus to the confirmation box and makes
                            // unlock the Enter button.
                            confirmPasswordTxt.Focus();
                            okBtn.IsDefault = false;
                            unlockBtn.IsDefault = true;
                        }
                        else
                        {
                            // With no password yet, the user starts in the password box and Enter
                            // triggers OK.
                            passwordTxt.Focus();
                            unlockBtn.IsDefault = false;
                            okBtn.IsDefault = true;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// A password box's password cannot be bound, so each change is handed to the view model.
        /// </summary>
        private void PasswordChanged(object sender, RoutedEventArgs e)
        {
            // DataContext must be the password view model; any other type makes this cast throw.
            var viewModel = (TemplateDefinePasswordViewModel)DataContext;
            // Any sender other than passwordTxt is treated as the confirmation box.
            if (sender == passwordTxt)
                viewModel.Password = passwordTxt.Password;
            else
                viewModel.ConfirmPassword = confirmPasswordTxt.Password;
        }

        private void WindowClosing(object sender, CancelEventArgs e)
        {
            IApplicationController _applicationController = ApplicationContext.Context().GetInstance<IApplicationController>();
            // Detaching here stops the controller's event from keeping a reference to the closed
            // window and calling into it.
            _applicationController.NotifyDataChangedEvent -= AppCtrlNotifyDataChangedEvent;
        }
    }
}
