/*
 * Execution event deriving from RobotExecutionBase that adds no members of its own.
 */
namespace Draviza.Piro.Domain.ExecutedEvents
{
    public class RobotExecutionResumeEvent : RobotExecutionBase
    {
        public RobotExecutionResumeEvent()
        {
        }
    }
}
