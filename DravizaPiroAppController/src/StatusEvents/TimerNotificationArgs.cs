/*
 * Status notification payload that tells a listener, through Reason, what to do with a timer and,
 * through SecondsToWait, how many seconds it should wait.
 */
namespace Draviza.Piro.AppController.StatusEvents
    {
    public class TimerNotificationArgs : StatusNotificationObjectBase
        {
        #region --------  Public Enums  --------
        public enum Reason { ShowTimerStartImmediately, ShowTimerNoStart, StartTimer, TimerElapsed, StopTimer, DisposeTimer}
        #endregion

        #region --------  Public Properties  --------

        /// <summary>
        /// If never assigned, this defaults to ShowTimerStartImmediately, the first enum member,
        /// and SecondsToWait defaults to 0.
        /// </summary>
        private Reason _reason;
        public Reason ReasonAbbr
            {
            get
                {
                return _reason;
                }

            set
                {
                _reason = value;
                }
            }

        /// <summary>
        /// The interval in seconds to wait for timeout.
        /// </summary>
        public int SecondsToWait
            {
            get;
            set;
            }
        #endregion
        }
    }
