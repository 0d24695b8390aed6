/*
 * Carries status notification data for a wait command: its type, fixed when the object is created,
 * and a settable number of seconds to wait.
 */
namespace Draviza.Piro.AppController.StatusEvents
{
    public class WaitCommandNotificationArgs : StatusNotificationObjectBase
    {
        private WaitCommandType _commandType;
        
        public int SecondsToWait { get; set; }
            
        public WaitCommandNotificationArgs(WaitCommandType commandType)
        {
            _commandType = commandType;
        }
        
        public WaitCommandType WaitCommandType
        {
            get
            {
                return _commandType;
            }
        }

    }
}
