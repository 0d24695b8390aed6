/*
 * Serializable base for executed robot events that stamps each instance with a settable execution
 * time.
 */
using System;

namespace Draviza.Piro.Domain.ExecutedEvents
{
    [Serializable]
    public abstract class RobotExecutionBase
    {
        private DateTime _executionTime;

        protected RobotExecutionBase()
        {
            // Uses local clock time at construction.
            _executionTime = DateTime.Now;
        }

        public DateTime ExecutionTime
        {
            get { return _executionTime; }
            set { _executionTime = value; }
        }
    }
}
