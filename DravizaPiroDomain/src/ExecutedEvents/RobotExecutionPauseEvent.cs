using System;

namespace Draviza.Piro.Domain.ExecutedEvents
{
    /// <summary>
    /// Marks the pause of a robot run; carries only its time.
    /// </summary>
    [Serializable]
    public class RobotExecutionPauseEvent : RobotExecutionBase
    {
        public RobotExecutionPauseEvent()
        {
        }
    }
}
