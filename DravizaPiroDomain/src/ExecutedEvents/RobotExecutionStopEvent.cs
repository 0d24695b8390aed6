using System;

namespace Draviza.Piro.Domain.ExecutedEvents
{
    /// <summary>
    /// Marks the stop of a robot run; carries only its time.
    /// </summary>
    [Serializable]
    public class RobotExecutionStopEvent : RobotExecutionBase
    {
        public RobotExecutionStopEvent()
        {
        }
    }
}
