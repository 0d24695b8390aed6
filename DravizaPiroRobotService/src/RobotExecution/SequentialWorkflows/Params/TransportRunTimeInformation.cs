/*
 * Carries one transport command together with its execution time in milliseconds and flags for
 * multidispensing and level sensing, all settable after construction. The constructor does not set
 * DoNotRegister, so it starts false until a caller sets it.
 */
using Draviza.Piro.Domain;

namespace Draviza.Piro.RobotService.RobotExecution.SequentialWorkflows.Params
{
    public class TransportRunTimeInformation
    {
        private TransportCommandBase _transportCommand;
        private int _executionTimeMs;

        public TransportRunTimeInformation(TransportCommandBase transportCommand, int executionTimeMs, bool isMultispensing, bool isLevelSensing)
        {
            _transportCommand = transportCommand;
            _executionTimeMs = executionTimeMs;

            IsMultidispensing = isMultispensing;
            IsLevelSensing = isLevelSensing;
        }

        public TransportCommandBase TransportCommand
        {
            get { return _transportCommand; }
            set { _transportCommand = value; }
        }

        public int ExecutionTimeMs
        {
            get { return _executionTimeMs; }
            set { _executionTimeMs = value; }
        }

        public bool IsMultidispensing { get; set; }
        public bool IsLevelSensing { get; set; }

        public bool DoNotRegister { get; set; }
    }
}
