/*
 * Drives the checklist dialog shown before a UV radiation run. It builds the checklist lines,
 * tracks whether the user has confirmed them, and reacts to robot lid events and application
 * status notifications while the dialog is open. ShowDialog rebuilds the lines, attaches both
 * handlers and then blocks in the view. Close, or the UVRadiationRunNotificationClosed status,
 * detaches the handlers again. The view binds to IsAdviceRead, IsAdviceCheckboxEnabled, Messages
 * and the text properties, whose placeholders are filled with the product name and the UV run
 * duration.
 */
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Waf.Applications;
using Draviza.Common;
using Draviza.Common.Texts;
using Draviza.Common.Utils;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.Services;
using Draviza.Piro.AppController.StatusEvents;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Services;
using Draviza.Piro.Domain.Validation;
using Draviza.Piro.RobotService.DeviceObjects;
using Draviza.Piro.RobotService.RobotAPI;
using Draviza.Piro.RobotService.RobotAPI.Interface;
using Draviza.Piro.ViewModels.ApplicationCommands.Robot;
using Draviza.Piro.ViewModels.Views.Robot;
using BrandingService = Draviza.Piro.AppController.Services.BrandingService;

namespace Draviza.Piro.ViewModels.ViewModels.Robot {
    /// <summary>
    /// NonShared, so each request gets a new dialog model with its own messages and subscriptions.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(RobotUVProgramPreStartDialogViewModel))]
    public class RobotUVProgramPreStartDialogViewModel : ViewModel<IRobotUVProgramPreStartDialogView> {
        #region "Fields"

        /// <summary>
        /// Backing field for IsAdviceRead. The status handler sets it to true directly, and a lid
        /// change resets it to false through the property.
        /// </summary>
        private bool _isAdviceRead;
        private IApplicationController _applicationController;
        private IRobotAPI _robotApi;
        private Dispatcher _staDispatcher;
        
        #endregion // "Fields"

        #region Commands

        /// <summary>
        /// The app commands get this model, so they can call back into it, for example to close it.
        /// </summary>
        public ICommand StartUVProgramCommand { get; set; }
        public ICommand CancelUVProgramCommand { get; set; }
        /// <summary>
        /// Bound to window closing, so closing the window by any route runs Close and detaches the
        /// event handlers.
        /// </summary>
        public DelegateCommand OnWindowClosingCommand { get; set; }

        #endregion // "Commands"
        
        #region Stuff

        /// <summary>
        /// One collection for the model's whole lifetime; RecreateMessages clears and refills it
        /// rather than replacing it. Index 0 holds the lid warning whenever it is present, and the
        /// lid handler relies on that position.
        /// </summary>
        private AsyncObservableCollection<RobotStartWizardLineViewModel> _messages = new AsyncObservableCollection<RobotStartWizardLineViewModel>();

        private ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "RobotUVProgramPreStartDialogViewModel");

        #endregion // "Stuff"

        [ImportingConstructor]
        public RobotUVProgramPreStartDialogViewModel(IRobotUVProgramPreStartDialogView view, IApplicationController appCtrl, IRobotAPI robotAPI)
            : base(view) {

            _applicationController = appCtrl;
            _robotApi = robotAPI;
            // Captures the dispatcher of the constructing thread; robot events are marshalled back
            // onto it.
            _staDispatcher = Dispatcher.CurrentDispatcher;
            
            StartUVProgramCommand = new RobotStartUVProgramAppCmd(_applicationController, this);
            CancelUVProgramCommand = new RobotCancelUVProgramAppCmd(_applicationController, this);
            OnWindowClosingCommand = new DelegateCommand(CloseWindowAction);
        }

        private void CloseWindowAction() {
            Close();
        }

        /// <summary>
        /// Only subscribed while the dialog is shown; see ShowDialog and Close.
        /// </summary>
        private void ApplicationControllerOnNotifyStatusEvent(object sender, NotifyStatusEventArgs notifyStatusEventArgs) {
            // Any other status notification is ignored.
            switch (notifyStatusEventArgs.StatusNotification) {

                case StatusNotification.NotifyUVRadiationWarnings:

                    // The advice counts as read only when every checklist line is checked.
                    var isAllDone = true;
                    // An empty Messages list leaves isAllDone true, so the advice is marked read
                    // at once.
                    foreach (var msg in Messages) {
                        if (!msg.IsChecked) {
                            isAllDone = false;
                            break;
                        }
                    }
                    if (isAllDone) {
                        // The field is written directly and the change is raised explicitly, so
                        // the notification fires even when the value was already true.
                        _isAdviceRead = true;
                        RaisePropertyChanged("IsAdviceRead");
                    }
                    break;

                case StatusNotification.UVRadiationRunNotificationClosed:
                    // On this notification the handlers are detached and the robot end-handled
                    // events are released.
                    _applicationController.NotifyStatusEvent -= ApplicationControllerOnNotifyStatusEvent;
                    _robotApi.RobotEventNotification -= RobotHandleEventNotification;
                    // Sent with an empty StatusNotificationObjectBase as payload.
                    _applicationController.NotifyStatus(StatusNotification.RobotRemoveEndHandledEvents, new StatusNotificationObjectBase());
                    break;

            }
        }

        private void RobotHandleEventNotification(object sender, RobotEventNotificationEventArgs e) {

            try {
                
                // Only parameter 16 of the lid is handled; other robot events are ignored.
                if ((e.DeviceObject is RobotLid) && (e.ParameterId == 16)) {

                    // The first value must be a non-null bool; bool.Parse then reads its string
                    // form, so true gives "True" and parses back to true.
                    if (e.Values.FirstOrDefault() != null
                        && e.Values.First() is bool) {

                        // The value is a bool; true means the lid is open.
                        if (bool.Parse(e.Values.First().ToString())) {
                            
                            // lid open, add validation message
                            if ((Messages.Count > 0)
                                && (Messages[0].ValidationMessage == null
                                    || (Messages[0].ValidationMessage != null
                                        && Messages[0].ValidationMessage.NotificationToken != Notification.AdviceRobotLidIsOpen))) {

                                Messages.Insert(0, RobotLidOpenViewModel);
                            }

                        } else {
                            
                            // lid close, clear validation message
                            if ((Messages.Count > 0)
                                && (Messages[0].ValidationMessage != null
                                    && Messages[0].ValidationMessage.NotificationToken == Notification.AdviceRobotLidIsOpen)) {

                                // Removes only a lid warning at index 0; any other first line is
                                // left in place.
                                Messages.RemoveAt(0);
                            }

                        }

                        // Any lid change clears the read state, so the user has to confirm the
                        // checklist again.
                        _staDispatcher.Invoke(DispatcherPriority.Normal, new DispatcherOperationCallback(delegate {
                            ResetAdviceReadState();
                            return true;
                        }));

                    }

                }

            }  catch (System.Exception ex) {
                // Failures while handling a robot event are reported in an error dialog and not
                // rethrown.
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }

        }

        private void ResetAdviceReadState() {
            // Raises IsAdviceRead only if it was true. The checkbox state is always re-raised,
            // because adding or removing the lid line changes whether a warning is present.
            IsAdviceRead = false;
            RaisePropertyChanged("IsAdviceCheckboxEnabled");
        }

        #region "Properties + Methods"

        /// <summary>
        /// Messages are rebuilt before subscribing so events cannot edit the old list; ShowDialog
        /// blocks until the window closes.
        /// </summary>
        public void ShowDialog(object owner) {
            RecreateMessages();

            _applicationController.NotifyStatusEvent += ApplicationControllerOnNotifyStatusEvent;
            _robotApi.RobotEventNotification += RobotHandleEventNotification;

            ViewCore.ShowDialog(owner);
        }

        private void RecreateMessages() {
            Messages.Clear();
            // The lid is only queried while connected; otherwise the lid line starts out absent.
            if (_robotApi.IsConnected && _robotApi.IsLidOpen()) {
                // Added before the deck line, which puts it at index 0, where the lid handler
                // looks for it.
                Messages.Add(RobotLidOpenViewModel);
            }
            // This line has no validation message, so it never disables the advice checkbox.
            Messages.Add(new RobotStartWizardLineViewModel(_applicationController, null, _moduleTexts.GetText("AllPlatesAndRacksRemoved", "Before starting the UV radiation procedure make sure the deck is completely empty. Remove all reagents and tubes, racks and adaptors, so the UV radiation procedure can be performed efficiently."), NotificationType.Important));
            RaisePropertyChanged("Messages");
                                            
        }

        #region "Generate Messages"

        private RobotStartWizardLineViewModel RobotLidOpenViewModel {
            get {
                // Returns a new instance on every read. The Warning type is what disables the
                // checkbox, and the AdviceRobotLidIsOpen token is what the lid handler matches on.
                return new RobotStartWizardLineViewModel(_applicationController, new ValidationMessage(Notification.AdviceRobotLidIsOpen, NotificationType.Warning, null, "Lid"), null, NotificationType.Important);
            }
        }

        #endregion // "Generate Messages"

        /// <summary>
        /// Unsubscribes before closing so no further robot events reach this model.
        /// </summary>
        public void Close() {
            _applicationController.NotifyStatusEvent -= ApplicationControllerOnNotifyStatusEvent;
            _robotApi.RobotEventNotification -= RobotHandleEventNotification;
            ViewCore.Close();
        }

        public string WindowTitle {
            get { return "Checklist"; }
        }

        public bool IsAdviceRead {
            get {
                return _isAdviceRead;
            }
            set {
                // Raises a change only when the value actually differs.
                if (_isAdviceRead != value) {
                    _isAdviceRead = value;
                    RaisePropertyChanged("IsAdviceRead");
                }                
            }
        }

        /// <summary>
        /// Disabled while any line carries a warning, such as the open lid; an empty list enables
        /// it, and an exception disables it.
        /// </summary>
        public bool IsAdviceCheckboxEnabled {
            get {

                try {

                    if (Messages==null || Messages.Count<1)
                        return true;

                    // For example, the lid line plus the deck line gives false, while the deck
                    // line alone gives true.
                    foreach (var p in Messages) {
                        if ((p.ValidationMessage!=null) && (p.ValidationMessage.NotificationType == NotificationType.Warning)) 
                            return false;
                    }

                    return true;

                } catch (System.Exception ex) {
                    _applicationController.ShowErrorMessageDialog(ex.Message, ex);
                }

                return false;
            }
        }

        public bool IsCheckAllFocused {
            get {
                // Always true.
                return true;          
            }
        }

        public void NotifyPropertyChanged(string property)
        {
            // Lets code outside this class raise change notifications for any property name.
            RaisePropertyChanged(property);
        }

        public void Cancel() {
            // Cancel closes the dialog exactly as Close does.
            Close();
        }

        public AsyncObservableCollection<RobotStartWizardLineViewModel> Messages {
            get {
                try {
                    // Returns the single backing collection that RecreateMessages and the lid
                    // handler edit.
                    return _messages;
                } catch (System.Exception ex) {
                    _applicationController.ShowErrorMessageDialog(ex.Message, ex);
                }
                return null;
            }
        }

        #region "Texts"

        public string HintText {
            get {
                return _moduleTexts.GetText("ConfirmMessagesBeforeRobotRun", "Please make sure the points below are fulfilled and confirm by checking them.");
            }
        }

        public string UVProcedureWarningHeader {
            get {
                // Replaces every {$ROBOT_NAME} in the header text with the branding's product
                // name.
                return _moduleTexts.GetText("UVRadiationHeader", "UVRadiationHeader").Replace("{$ROBOT_NAME}", AppController.Services.BrandingService.Branding.ProductName);
            }
        }

        public string UVProcedureWarningMessage {
            get {
                // Two texts are joined by a blank line (CRLF twice), and each has {$ROBOT_NAME}
                // replaced by the product name.
                var message = _moduleTexts.GetText("UVRadiationText_1", "UVRadiationText_1").Replace("{$ROBOT_NAME}", AppController.Services.BrandingService.Branding.ProductName) + "\r\n\r\n" + 
                                _moduleTexts.GetText("UVRadiationText_2", "UVRadiationText_2").Replace("{$ROBOT_NAME}", AppController.Services.BrandingService.Branding.ProductName);

                // Fills in the UV run time in minutes; a duration of exactly 1 uses the singular
                // label, so 1 gives "1 minute" and 5 gives "5 minutes".
                message = message.Replace("${RUNTIME}", _applicationController.GetCurrentProject().Robot.UVProgramDuration + "");
                if(_applicationController.GetCurrentProject().Robot.UVProgramDuration == 1) {
                    message = message.Replace("${MINUTES_TEXT}", _moduleTexts.GetText("MinuteLbl", "minute"));
                }
                else{
                    message = message.Replace("${MINUTES_TEXT}", _moduleTexts.GetText("MinutesLbl", "minutes"));
                }

                return message;
            }
        }

        #endregion // "Texts"

        #endregion // "Properties + Methods"

    }
}
