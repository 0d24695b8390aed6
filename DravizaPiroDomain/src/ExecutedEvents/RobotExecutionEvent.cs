using System;

namespace Draviza.Piro.Domain.ExecutedEvents
{
    /// <summary>
    /// Records that a transport command was executed by the robot.
    /// </summary>
    [Serializable]
    public class RobotExecutionEvent : RobotExecutionBase
    {
        private TransportCommandBase _transportCommand;

        public RobotExecutionEvent(TransportCommandBase transportCommand)
        {
            _transportCommand = transportCommand;
        }

        /// <summary>
        /// The executed transport command.
        /// </summary>
        public TransportCommandBase TransportCommand
        {
            get { return _transportCommand; }
            set { _transportCommand = value; }
        }
    }
}
