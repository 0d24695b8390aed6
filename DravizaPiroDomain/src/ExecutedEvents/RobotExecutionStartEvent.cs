using System;

namespace Draviza.Piro.Domain.ExecutedEvents
{
    /// <summary>
    /// Marks the start of a robot run; an execution event with no transport command, carrying
    /// only its time.
    /// </summary>
    [Serializable]
    public class RobotExecutionStartEvent : RobotExecutionEvent
    {
        public RobotExecutionStartEvent()
            : base(null)
        {
        }
    }
}
