/*
 * Adds a reason and a notifier id to the shared status notification base. Also defines the
 * arguments of a not-enough-fluid warning: the affected well, whether resuming is possible, a
 * field for the user's decision, and the move-to-home option with its action.
 */
using System;
using Draviza.Piro.AppController.MessageDialogInfos;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.StatusEvents
{
    public partial class StatusNotificationObjectBase : IStatusNotification
    {
        private Reason _reason;

        public virtual Reason ReasonAbbr
        {
            get { return _reason; }
            set { _reason = value; }
        }

        public Guid NotifierId { get; set; }
    }

    public class NotEnoughFluidShowWarningStatusNotificationArgs : StatusNotificationObjectBase
    {
        /// <summary>
        /// The numeric values are set explicitly, so storing or comparing them as integers keeps
        /// the same meaning.
        /// </summary>
        public enum UserInput
        {
            Ignore = 0,
            Pause = 1,
            Resume = 2,
            Error = 3
        }

        private UserInput _userDecision;
        public UserInput UserDecision
        {
            get { return _userDecision; }
            set { _userDecision = value; }
        }


        private Well _well;
        public Well Well
        {
            get { return _well; }
            set { _well = value; }
        }

        private bool _canResume;
        public bool CanResume
        {
            get { return _canResume; }
            set { _canResume = value; }
        }

        /// <summary>
        /// The move-to-home option is enabled unless a caller turns it off.
        /// </summary>
        private bool _isMoveToHomePositionEnabled = true;
        public bool IsMoveToHomePositionEnabled
        {
            get { return _isMoveToHomePositionEnabled; }
            set { _isMoveToHomePositionEnabled = value; }
        }

        /// <summary>
        /// Has the same delegate type as the dialog's third-button callback, so it can be handed
        /// straight to WarningMessageDialogWithThreeButtonsInfo.Button3Clicked.
        /// </summary>
        public WarningMessageDialogWithThreeButtonsInfo.Button3ClickedDelegate MoveToHomePositionAction { get; set; }
    }
}
