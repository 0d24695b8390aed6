using System;

namespace Draviza.Piro.Domain.ExecutedEvents
{
    /// <summary>
    /// Marks the start of a robot run; carries only its time.
    /// </summary>
    [Serializable]
    public class RobotExecutionStartEvent : RobotExecutionBase
    {
        public RobotExecutionStartEvent()
        {
        }
    }
}
