/*
 * Pre-run checklist dialog shown before the robot starts. Each ShowDialog call rebuilds the line
 * list from the project's validation messages, robot checks (open lid, pump dates, device count),
 * the generated transport command list and a set of confirmation prompts. It then flags the
 * controller as showing the popup and opens the view; Close and Cancel clear that flag. The view
 * binds to Messages, while CheckAll, IsWasteholeAvailable and IsFluidVolumeCorrect keep the tick
 * boxes in step with each other. A line whose validation message is an Error disables CheckAll and
 * switches HintText to the error text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Waf.Applications;
using System.Windows.Input;
using Draviza.Common.Texts;
using Draviza.Common.Utils;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.Services;
using BrandingService = Draviza.Piro.AppController.Services.BrandingService;
using Draviza.Piro.AppController.StatusEvents;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.TransportCommands;
using Draviza.Piro.Domain.Validation;
using Draviza.Piro.RobotService.RobotAPI.Interface;
using Draviza.Piro.ViewModels.Views.Robot;
using Draviza.Piro.ViewModels.ApplicationCommands.Robot;

namespace Draviza.Piro.ViewModels.ViewModels.Robot
{
    /// <summary>
    /// Because of the NonShared creation policy, MEF creates a new instance for each import, so
    /// checkbox state does not carry over between separately imported wizards.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class RobotStartWizardViewModel : ViewModel<IRobotStartWizardView>
    {
        #region Members

        /// <summary>
        /// Backing fields for the two confirmation flags and the master tick; all start unticked.
        /// </summary>
        private bool _isWasteholeAvailable = false;
        private bool _isFluidVolumeCorrect = false;
        private bool _checkAll = false;

        IApplicationController _applicationController;
        IRobotAPI _robotApi;

        public ICommand ShowPreRunReportCommand { get; set; }
        public ICommand StartRobotCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        //Collection for the messages which include a checkbox to be ticked by the customer
        //before executing the robot.
        private AsyncObservableCollection<RobotStartWizardLineViewModel> _messages = new AsyncObservableCollection<RobotStartWizardLineViewModel>();

        //List of messages coming form the domain and the validation messages regarding a project (empty TB, duplicated wells...)
        private List<ValidationMessage> _validationMessages = new List<ValidationMessage>();

        readonly ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "RobotStartWizardViewModel");

        #endregion

        #region Constructors

        [ImportingConstructor]
        public RobotStartWizardViewModel(IRobotStartWizardView view, IApplicationController appCtrl, IRobotAPI robotApi)
            : base(view)
        {
            _applicationController = appCtrl;
            _robotApi = robotApi;

            // The cancel and pre-run report commands receive this view model; the start command
            // receives only the controller.
            CancelCommand = new RobotStartWizardCancelAppCmd(_applicationController, this);
            StartRobotCommand = new RobotStartAppCmd(_applicationController);
            ShowPreRunReportCommand = new PreRunReportShowAppCmd(_applicationController, this);
        }

        #endregion

        #region Methods

        /// <summary>
        /// All the messages that later will be shown inside a box include the already validated messages form the project in the DOMAIN,
        /// messages about the robot and pump state, and messages about checking that the wastebox is in place and the fluidvolumes are correct.
        /// </summary>
        /// <param name="owner">The owner of the dialog</param>
        public void ShowDialog(object owner)
        {
            // The domain messages are copied into a new list, so robot and transport errors can be
            // inserted ahead of them without touching the project's own collection.
            var project = _applicationController.GetCurrentProject();
            List<ValidationMessage> _domainMessages = project.GetValidationMessages().ToList();

            // Both collections are cleared first so that, if the same instance is shown again,
            // lines from an earlier run do not pile up.
            _messages.Clear();
            _validationMessages.Clear();

            //Adding the messages from the domain
            bool thereIsAProblemBeforeStart = false;

            //Check whether the robot lid is opened
            if (_robotApi.IsConnected && _robotApi.IsLidOpen())
            {
                // An open lid on a connected robot goes to the very front of the list and
                // suppresses the confirmation prompts further down. With no robot connected this
                // check is skipped.
                thereIsAProblemBeforeStart = true;
                ValidationMessage lidClosedMessage = new ValidationMessage(
                    Notification.RobotLidIsNotClosed,
                    NotificationType.Error,
                    null,
                    "Lid"
                    );
                var closedMessageList = new List<ValidationMessage>();
                closedMessageList.Add(lidClosedMessage);
                closedMessageList.AddRange(_domainMessages);
                _domainMessages = closedMessageList;
            }

            //Sorting transports
            ReadOnlyCollection<FluidTransport> _sortedFluidTransports = _applicationController.GetCurrentProject().SortedFluidTransports;
            TransportCommandGenerator _tcg = new TransportCommandGenerator();
            // The generator is fed the project's automatically sorted transports or, when the list
            // was sorted by hand, only the valid entries of the manual repository. The resulting
            // command list drives the next two checks.
            if (!_applicationController.GetCurrentProject().IsTransportListManuallySorted)
            {
                _tcg.Init(_applicationController.GetCurrentProject(), _applicationController.RobotParam, _sortedFluidTransports);
            }
            else
            {
                _tcg.Init(_applicationController.GetCurrentProject(), _applicationController.RobotParam, _applicationController.GetCurrentProject().ManualFluidTransportRepository.OnlyValidFluidTransports);
            }
            var transporrtList = _tcg.TransportList;


            //Check for empty list of transports
            if (transporrtList.Count < 1)
            {
                thereIsAProblemBeforeStart = true;
                // Inserted at index 0, so it leads the list, even ahead of an open-lid message.
                _domainMessages.Insert(0, new ValidationMessage(Notification.CannotStartEmptyTransportList, NotificationType.Error, null, ""));

            }

            //Check for mandatory use of levelsensing
            if (transporrtList.OfType<PerformUnknownVolumeFluidTransportTCmd>().Any() && !_applicationController.ShouldDoLevelsensing)
            {
                // After the first message, or first where there is none. This message is an
                // error, but it does not set thereIsAProblemBeforeStart, so the confirmation
                // prompts are still added.
                _domainMessages.Insert(Math.Min(1, _domainMessages.Count), new ValidationMessage(Notification.RobotLevelSensingIsNotActiveWarning, NotificationType.Error, null, ""));
            }

            //Adding the checks about the pump expiration dates
            try
            {
                // Any exception thrown inside this block is caught and dropped, so trouble talking
                // to the robot only leaves out the pump lines and the dialog still opens.
                bool isConnected = _robotApi.IsConnected;
                // Pump checks run only for a connected robot with expiration checking enabled.
                // Each expired condition adds an Information line, with ${PUMP_SERIAL} replaced by
                // the serial number read from the robot.
                if (_robotApi.IsConnected && _applicationController.IsCheckPumpExpirationDatesEnabled)
                {
                    _robotApi.GetPumpFirstUsageDate();

                    //The service cycle date is up
                    if (_robotApi.IsPumpServiceCycleDateExpired())
                    {
                        _messages.Add(new RobotStartWizardLineViewModel
                            (_applicationController,
                            null,
                            _moduleTexts.GetText("PumpServiceCycleDateExpired",
                            "The expiration date of the pump with serial number ${PUMP_SERIAL} is expired.").Replace("${PUMP_SERIAL}", _robotApi.GetPumpSerialNumber()),
                            NotificationType.Information));
                    }

                    if (_robotApi.IsPumpMaxUsageTimeExpired())
                    {
                        _messages.Add(new RobotStartWizardLineViewModel
                            (_applicationController,
                            null,
                            _moduleTexts.GetText("PumpMaxUsageTimeExpired",
                            "The maximum usage time of the pump with serial number ${PUMP_SERIAL} is expired.").Replace("${PUMP_SERIAL}", _robotApi.GetPumpSerialNumber()),
                            NotificationType.Information));
                    }
                }
            }
            catch (Exception)
            {
            }


            //Moving forward to adding the messages
            //The first messages of the popup are the ones that really matter in order to start the robot
            //Therefore if the project is not null and has project warnings, we can don't need to be asking the user about the wasteboxcheck or fluidvolumecheck
            if (!project.HasErrors && !thereIsAProblemBeforeStart)
            {
                // More than one connected device adds an Information line, with {$ROBOT_NAME}
                // replaced by the branded product name. It has no validation message, so by itself
                // it does not disable CheckAll.
                if (_robotApi.ConnectedDeviceCount > 1)
                {
                    _messages.Add(new RobotStartWizardLineViewModel
                        (_applicationController,
                        null,
                        _moduleTexts.GetText("MultipleDevicesConnected",
                        "There are more than one robot connected. Please only connect one {$ROBOT_NAME} device. Robot start not possible.").Replace(
                                        "{$ROBOT_NAME}",
                                        BrandingService.Branding.ProductName),
                        NotificationType.Information));

                }

                // The waste box and fluid volume prompts are always added in this branch. The next
                // three appear only when multidispensing, forced tip change or level sensing for
                // defined wells is switched off. Each prompt's key doubles as its default text.
                _messages.Add(new RobotStartWizardLineViewModel
                    (_applicationController,
                    null,
                    _moduleTexts.GetText("ConfirmWasteboxIsOnBaseplate", "ConfirmWasteboxIsOnBaseplate"),
                    NotificationType.Information));

                _messages.Add(new RobotStartWizardLineViewModel
                    (_applicationController,
                    null,
                    _moduleTexts.GetText("ConfirmCorrectFluidVolumeLevels", "ConfirmCorrectFluidVolumeLevels"),
                    NotificationType.Information));
                if (!project.IsMultidispensing)
                {
                    _messages.Add(new RobotStartWizardLineViewModel
                        (_applicationController,
                        null,
                        _moduleTexts.GetText("ConfirmMultidispensingDeactivated", "ConfirmMultidispensingDeactivated"),
                        NotificationType.Information));
                }
                
                if (!project.ShouldForceTipChange)
                {
                    _messages.Add(new RobotStartWizardLineViewModel
                        (_applicationController,
                        null,
                        _moduleTexts.GetText("ConfirmTipChangeDeactivated", "ConfirmTipChangeDeactivated"),
                        NotificationType.Information));
                }

                if (!project.ShouldUseLevelsensingForDefinedWells)
                {
                    _messages.Add(new RobotStartWizardLineViewModel
                        (_applicationController,
                        null,
                        _moduleTexts.GetText("ConfirmLevelsensingDeactivated", "ConfirmLevelsensingDeactivated"),
                        NotificationType.Information));
                }
            }



            //Now adding the messages from the domain
            bool showNoIdSampleExistMessage = false;
            bool showNoIdStandardExistMessage = false;

            // Every domain message becomes a line and is kept in ValidationMessages, except no-ID
            // messages for samples and standards. Those are only flagged, so each kind yields one
            // summary warning after the loop however many objects lack an ID. Lines built here
            // pass Information as their own type, but an Error type on the message itself still
            // disables CheckAll.
            foreach (var message in _domainMessages)
            {
                //Check for SAMPLE with NO ID
                if (message.ModelObject is Sample && message.NotificationToken == Notification.DefinitionHasNoId)
                {
                    showNoIdSampleExistMessage = true;
                    continue;
                }

                //Check for STANDARD with NO ID
                if (message.ModelObject is StandardDefinition && message.NotificationToken == Notification.RunDefinitionHasNoId)
                {
                    showNoIdStandardExistMessage = true;
                    continue;
                }

                //Rest of messages
                _messages.Add(new RobotStartWizardLineViewModel(_applicationController, message, null, NotificationType.Information));
                _validationMessages.Add(message);
            }

            //Showing defined grouped messages
            if (showNoIdSampleExistMessage)
            {
                // The summary warnings come last, after all single messages. They carry no
                // validation message, so they never disable CheckAll and are ticked by it.
                _messages.Add(new RobotStartWizardLineViewModel
                         (_applicationController,
                         null,
                         _moduleTexts.GetText("SamplesWithNoIdExist", "There are samples with no ID ."),
                         NotificationType.Warning));
            }

            if (showNoIdStandardExistMessage)
            {
                _messages.Add(new RobotStartWizardLineViewModel
                         (_applicationController,
                         null,
                         _moduleTexts.GetText("StandardsWithNoIdExist", "There are standards with no ID."),
                         NotificationType.Warning));
            }

            // The controller flag is set before the view opens and stays set until Close clears
            // it.
            _applicationController.IsShowingRobotStartPopUp = true;

            ViewCore.ShowDialog(owner);
        }

        /// <summary>
        /// Cancel also goes through here, so the popup flag is reset before the view closes.
        /// </summary>
        public void Close()
        {
            _applicationController.IsShowingRobotStartPopUp = false;
            ViewCore.Close();
        }

        #endregion

        #region Properties

        public string WindowTitle { get { return "Checklist"; } }

        public bool IsWasteholeAvailable
        {
            get { return _isWasteholeAvailable; }
            set
            {
                if (_isWasteholeAvailable == value)
                    return;

                _isWasteholeAvailable = value;
                // Ticking the second of the two flags pushes CheckAll to true. Clearing a flag
                // never sets CheckAll back to false.
                if (AreAllChecked == true) CheckAll = true;
                RaisePropertyChanged("IsWasteholeAvailable");
            }
        }

        public bool IsFluidVolumeCorrect
        {
            get { return _isFluidVolumeCorrect; }
            set
            {
                if (_isFluidVolumeCorrect == value)
                    return;

                _isFluidVolumeCorrect = value;
                if (AreAllChecked == true) CheckAll = true;
                RaisePropertyChanged("IsFluidVolumeCorrect");
            }
        }

        public bool CheckAll
        {
            get { return _checkAll; }
            set
            {
                if (_checkAll == value)
                    return;

                //Check/uncheck all the messages in the listview that can be cheked
                foreach (var message in Messages)
                    if(message.ValidationMessage != null && message.ValidationMessage.NotificationType != NotificationType.Error) message.IsChecked = value;
                    else if(message.ValidationMessage == null && message.NotificationType != NotificationType.Error) message.IsChecked = value;

                //Check/Uncheck the wastebox & fluidvolume checkboxes
                IsWasteholeAvailable = value;
                // Trace for ticking: IsWasteholeAvailable becomes true while the fluid volume flag
                // is still false, so nothing more happens. IsFluidVolumeCorrect then makes
                // AreAllChecked true and re-enters this setter with _checkAll still false, which
                // repeats the loop and sets _checkAll. This outer call then sets it again and
                // raises CheckAll a second time.
                IsFluidVolumeCorrect = value;

                // _checkAll is assigned last, so a re-entrant call from the flag setters above
                // still sees the old value and does not return early.
                _checkAll = value;
                RaisePropertyChanged("CheckAll");
            }
        }

        /// <summary>
        /// Returns true when there are no lines. Any line carrying a validation message of type
        /// Error returns false, for example an open lid or missing level sensing. Lines without a
        /// validation message never disable it, even when their own type is Error. An exception is
        /// reported through the error dialog and yields false.
        /// </summary>
        public bool IsCheckAllEnabled
        {
            get
            {
                try
                {
                    if (_messages == null || _messages.Count < 1)
                        return true;

                    //Checking if some of the warnings are NON-Skipable
                    foreach (RobotStartWizardLineViewModel message in _messages)
                    {
                        if ((message.ValidationMessage != null) &&
                            (message.ValidationMessage.NotificationType == NotificationType.Error))
                            return false;
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    _applicationController.ShowErrorMessageDialog(ex.Message, ex);
                }

                return false;
            }
        }

        public bool IsCheckAllFocused { get { return true; } }

        /// <summary>
        /// Public passthrough to RaisePropertyChanged for callers outside the class. Computed
        /// properties such as IsCheckAllEnabled and HintText raise no change notification of their
        /// own here.
        /// </summary>
        public void NotifyPropertyChanged(string property)
        {
            RaisePropertyChanged(property);
        }

        #endregion

        #region Commands

        /// <summary>
        /// Reports the cancellation status to the controller before closing, and closing also
        /// clears the popup flag.
        /// </summary>
        public void Cancel()
        {
            _applicationController.NotifyStatus(StatusNotification.RobotStartCancelled);
            Close();
        }

        #endregion

        #region Private properties

        /// <summary>
        /// Returns the same collection instance on every call; ShowDialog refills it in place
        /// rather than replacing it.
        /// </summary>
        public AsyncObservableCollection<RobotStartWizardLineViewModel> Messages { 
            get { 
            try
            {
                return _messages;
            }
            catch (Exception ex)
            {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }

            return null;
            } 
            
        }
        /// <summary>
        /// A new read-only wrapper over the domain messages that became lines in the last
        /// ShowDialog. The lid, empty-list and level-sensing errors are included; the grouped no-ID
        /// messages are not.
        /// </summary>
        public ReadOnlyCollection<ValidationMessage> ValidationMessages { get { return _validationMessages.AsReadOnly(); } }

        public string HintText
        {
            get
            {
                // Follows IsCheckAllEnabled: an Error line replaces the confirmation prompt with
                // the text telling the user to fix errors first.
                if (!IsCheckAllEnabled)
                {
                    return _moduleTexts.GetText("ProjectHasErrors", "There are errors within your project which prevent you from starting the robot. Please fix the errors first before you can continue.");
                }

                return _moduleTexts.GetText("ConfirmMessagesBeforeRobotRun", "Please make sure the points below are fulfilled and confirm by checking them.");

            }
        }

        /// <summary>
        /// True only when both confirmation flags are ticked; the master tick and the individual
        /// lines are not considered.
        /// </summary>
        private bool AreAllChecked
        {
            get
            {
                if (IsWasteholeAvailable == false) return false;
                if (IsFluidVolumeCorrect == false) return false;

                return true;
            }
        }
        #endregion
    }
}
