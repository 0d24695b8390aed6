/*
 * View model for one line of the robot start wizard, holding either a domain ValidationMessage or
 * a plain message with its own NotificationType. The line's checkbox state, checkbox enablement,
 * display text and colour are all derived from these inputs. When a validation message is present,
 * its NotificationType takes precedence over the line's own field. Toggling the checkbox raises a
 * change notification and also sends a status notification through the application controller, so
 * other objects can react. Property getters catch exceptions, show them in an error dialog, and
 * return a neutral value instead of throwing.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Media;
using Draviza.Common.Texts;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.StatusEvents;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Validation;
using System.Waf.Foundation;
using Draviza.Piro.RobotService;

namespace Draviza.Piro.ViewModels.ViewModels.Robot
{
    public class RobotStartWizardLineViewModel : Model
    {
        #region Private fields

        /// <summary>
        /// Supplies AppTitle for text prefixes, status notifications and error dialogs.
        /// </summary>
        private IApplicationController _applicationController;

        /// <summary>
        /// May be null, in which case _message and _notificationType drive the line.
        /// </summary>
        private Draviza.Piro.Domain.Validation.ValidationMessage _validationMessage;
        /// <summary>
        /// When non-empty, this text is shown verbatim and replaces everything built from the
        /// validation message.
        /// </summary>
        private string _message;
        private bool _isChecked;
        /// <summary>
        /// Used only when there is no validation message, both for enablement and for colour.
        /// </summary>
        private NotificationType _notificationType;
        private ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "RobotStartWizardLineViewModel");

        #endregion // Private fields

        #region Constructor

        /// <summary>
        /// Initialize instance of RobotStartWizardLineViewModel
        /// </summary>
        public RobotStartWizardLineViewModel(
            IApplicationController appCtrl, 
            ValidationMessage validationMessage = null, 
            string message = null, 
            NotificationType notificationType = NotificationType.Ok)
        {
            _applicationController = appCtrl;
            _validationMessage = validationMessage;
            _message = message;
            _notificationType = notificationType;
        }

        #endregion // Constructor

        #region Public properties

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="RobotStartWizardLineViewModel"/> is checked.
        /// </summary>
        /// <value><c>true</c> if this instance is checked; otherwise, <c>false</c>.</value>
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                try
                {
                    // Returning early avoids raising PropertyChanged and a status notification
                    // when the value does not actually change.
                    if (_isChecked == value) return;

                    _isChecked = value;
                    RaisePropertyChanged("IsChecked");

                    // notify other objects that the status of the validation was changed
                    _applicationController.NotifyStatus(StatusNotification.ValidationMessageCheckboxIsCheckedChanged, new StatusNotificationObjectBase());
                }
                catch (Exception ex)
                {
                    _applicationController.ShowErrorMessageDialog(ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// indicates the state of the checkbox
        /// </summary>
        public bool IsCheckboxEnabled
        {
            get
            {
                try
                {
                    // An Error line cannot be checked. For example, a validation message of type
                    // Error returns false here even if _notificationType is Ok, because the
                    // validation message is checked first.
                    if (_validationMessage != null && _validationMessage.NotificationType == NotificationType.Error)
                        return false;
                    else if (_validationMessage == null && _notificationType == NotificationType.Error)
                        return false;

                    return true;
                }
                catch (Exception ex)
                {
                    _applicationController.ShowErrorMessageDialog(ex.Message, ex);
                    return false;
                }
            }
        }

        /// <summary>
        ///  Gets the message
        /// </summary>
        public string Message
        {
            get
            {
                try
                {
                    // Without an explicit message, _validationMessage must be set; if both are
                    // missing, the accesses below throw and the catch returns an empty string.
                    if (!String.IsNullOrEmpty(_message))
                        return _message;

                    var msg = "";
                    // Component messages are prefixed with "Target - Source: ". For example,
                    // target "T1" and source "S2" give "T1 - S2: ".
                    if (_validationMessage.ModelObject is MixComponent)
                    {
                        msg = (_validationMessage.ModelObject as MixComponent).Target.TargetName + " - " + (_validationMessage.ModelObject as MixComponent).Source.SourceName + ": ";
                    }
                    else if (_validationMessage.ModelObject is ReactionComponent)
                    {
                        msg = (_validationMessage.ModelObject as ReactionComponent).Target.TargetName + " - " + (_validationMessage.ModelObject as ReactionComponent).Source.SourceName + ": ";
                    }
                    else if (_validationMessage.ModelObject != null)
                    {
                        // Project messages are prefixed with the application title, plus the
                        // localized Field text when Field is not an empty string.
                        if (_validationMessage.ModelObject is Project)
                        {
                            msg = _applicationController.AppTitle + ": ";
                            if (_validationMessage.Field != String.Empty)
                            {
                                msg = _applicationController.AppTitle + ", " + _moduleTexts.GetText(_validationMessage.Field, _validationMessage.Field) + ": ";
                            }
                        }
                        else if (_validationMessage.ModelObject.DisplayName != null && _validationMessage.ModelObject.DisplayName != String.Empty)
                        {
                            msg = _validationMessage.ModelObject.DisplayName + ": ";
                        }
                    }

                    // The notification token's name serves as both the text key and the fallback
                    // text.
                    string value = _moduleTexts.GetText(_validationMessage.NotificationToken.ToString(), _validationMessage.NotificationToken.ToString());

                    // Check if message is about tip size
                    if (_validationMessage.NotificationToken == Notification.DefaultTipMoveSizeBeyondTipRange
                        || _validationMessage.NotificationToken == Notification.DefaultTipMoveSpeedBeyondTipRange
                        || _validationMessage.NotificationToken == Notification.DefaultTipAspirateSpeedBeyondTipRange
                        || _validationMessage.NotificationToken == Notification.DefaultTipDispenseSpeedBeyondTipRange
                        || _validationMessage.NotificationToken == Notification.DefaultTipInsideWashCyclesBeyondTipRange)
                    {
                        // The first run of digits in the token's string form replaces the
                        // {$TIP_SIZE} placeholder. For example, a token string "Tip200Range" would
                        // insert "200".
                        string tokenString = _validationMessage.NotificationToken.ToString();
                        Regex regex = new Regex(@"(\d+)");

                        Match match = regex.Match(tokenString);
                        if (match.Success && match.Groups.Count > 0)
                        {
                            value = value.Replace("{$TIP_SIZE}", match.Groups[1].Value);
                        }
                    }

                    // The result is the object prefix (possibly empty) followed by the localized
                    // notification text.
                    return msg + value;
                }
                catch (Exception ex)
                {
                    _applicationController.ShowErrorMessageDialog(ex.Message, ex);
                    return "";
                }
            }
        }

        /// <summary>
        ///  Gets the foreground color
        /// </summary>
        public Brush ForegroundColor
        {
            get
            {
                NotificationType type;

                // Uses the same precedence as IsCheckboxEnabled: the validation message's type
                // first, then the line's own field.
                if (_validationMessage != null)
                    type = _validationMessage.NotificationType;                
                else
                    type = _notificationType;

                switch (type)
                {
                    case NotificationType.Error:
                    {
                        return Brushes.Red;
                    }
                    case NotificationType.Warning:
                    {
                        return Brushes.Orange;
                    }
                    case NotificationType.Message:
                    {
                        return Brushes.Black;
                    }
                    case NotificationType.Ok:
                    {
                        return Brushes.DarkGreen;
                    }
                    // Any type not listed above is shown in black, like Message.
                    default:
                    {
                        return Brushes.Black;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the validation message.
        /// </summary>
        /// <value>The validation message.</value>
        public ValidationMessage ValidationMessage
        {
            get
            {
                return _validationMessage;
            }
        }

        /// <summary>
        /// Gets / sets the notification type.
        /// </summary>
        /// <value>The notification type.</value>
        public NotificationType NotificationType
        {
            get
            {
                return _notificationType;
            }
            set
            {
                // Only NotificationType is announced here; IsCheckboxEnabled and ForegroundColor
                // also depend on this field when no validation message exists, but no change
                // notification is raised for them.
                if (_notificationType == value) return;

                _notificationType = value;
                RaisePropertyChanged("NotificationType");
            }
        }

        #endregion
    }
}
