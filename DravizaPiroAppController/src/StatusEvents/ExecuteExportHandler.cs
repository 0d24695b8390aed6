/*
 * Defines two payloads based on StatusNotificationObjectBase: one carries status-bar text with an
 * urgency flag, the other carries a Reason for a fluid transport area selection.
 */
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.StatusEvents
{
    public class WriteTextToStatusbarNotificationObjectArgs : StatusNotificationObjectBase
    {
        private string _text;
	    private bool _isUrgent;

        /// <summary>
        /// isUrgent defaults to false. Text can be changed later through its setter, but IsUrgent
        /// is fixed once the object is constructed.
        /// </summary>
        public WriteTextToStatusbarNotificationObjectArgs(string text, bool isUrgent = false)
        {
            _text = text;
            _isUrgent = isUrgent;
        }

        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }

        public bool IsUrgent
        {
            get { return _isUrgent; }
        }
    }

    public class FluidTransportAreaSelectionNotificationObject : StatusNotificationObjectBase
    {
        #region Reason-Enum

        public enum Reason
        {
            /// <summary>
            /// New Samples can't be mixed into new mixs.
            /// </summary>
            UnableToCreateReactionWithSelectedPositions = 0,
        }

        #endregion

        #region eigenschaften

        /// <summary>
        /// The parameterless constructor does not set the backing field, so a new object reports
        /// UnableToCreateReactionWithSelectedPositions (value 0) until this is assigned.
        /// </summary>
        public FluidTransportAreaSelectionNotificationObject.Reason ReasonAbbr
        {
            get { return _reason; }
            set { _reason = value; }
        }
        #endregion

        public FluidTransportAreaSelectionNotificationObject()
        {

        }
        private FluidTransportAreaSelectionNotificationObject.Reason _reason;
    }

}
