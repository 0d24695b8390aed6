/*
 * Abstract base for commands of a fluid transport. Each command holds the FluidTransport it was
 * created for, plus previous, next and parent links that outside code sets to chain commands
 * together or nest them. Subclasses supply the display text (CommandType, CommandData) and a
 * Clone. They may also override the run-time estimate and the key it is looked up under.
 * RegisterAsNotExecuted records on the project that a command was skipped because the project was
 * aborted.
 */
using System;
using System.Collections.Generic;
using Draviza.Piro.Domain.ExecutedEvents;
using Draviza.Common.Utils;

namespace Draviza.Piro.Domain
{
    [Serializable]
    public abstract class TransportCommandBase
    {
        private FluidTransport _fluidTransport;
        private TransportCommandBase _prevTransportCommand;
        private TransportCommandBase _nextTransportCommand;
        private TransportCommandBase _parent;

        public abstract string CommandType { get; }
        public abstract string CommandData { get; }

        public abstract TransportCommandBase Clone();

        public int TransportNumber { get; set; }

        protected TransportCommandBase(FluidTransport fluidTransport)
        {
            _fluidTransport = fluidTransport;
        }

        public virtual FluidTransport FluidTransport
        {
            get { return _fluidTransport; }
            // Only code in the same assembly can move a command to another transport; other
            // callers can only read it.
            internal set { _fluidTransport = value; }
        }

        /// <summary>
        /// Two commands count as the same when their exact runtime types match, so two instances of
        /// one subclass with different data are still equal here unless the subclass overrides
        /// this.
        /// </summary>
        public virtual bool IsSame(TransportCommandBase cmd)
        {
            if (this.GetType() != cmd.GetType())
            {
                return false;
            }

            return true;
        }

        public virtual TransportCommandBase PreviousTransportCommand
        {
            get { return _prevTransportCommand; }
            set { _prevTransportCommand = value; }
        }

        public virtual TransportCommandBase NextTransportCommand
        {
            get { return _nextTransportCommand; }
            set { _nextTransportCommand = value; }
        }

        public virtual TransportCommandBase Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        public virtual void RegisterAsNotExecuted(Project currentProject)
        {
            // The skip is logged as a robot notification event on the given project, so
            // currentProject must not be null.
            RobotNotificationEvent robotNotificationEvent =
                new RobotNotificationEvent(RobotNotificationCode.SkippingTransportCommand_ProjectAborted);

            currentProject.RegisterExecutionEvent(robotNotificationEvent);
        }

        /// <summary>
        /// The LLS overload is mainly to simplify the estimation for the worklist generator. This one extrapolates the aspirate duration even if LLS is 
        /// off globally, or off for a source or target. The overload adjust for the LLS on/off setting.
        /// </summary>
        /// <returns></returns>
        public virtual int GetExecutionTimeMs(bool isGlobalLlsEnabled, SerializableDictionary<string, SerializableDictionary<string, List<int>>> runTimeInfo)
        {
            // Commands that do not override this add nothing to a run-time estimate.
            return 0;
        }

        public virtual string GetRunTimeEstimationKey(bool isGlobalLlsEnabled)
        {
            // By default the key is the runtime type name, e.g. "PerformWellSwitchingTCmd" before
            // a subclass adds its suffix.
            return this.GetType().Name;
        }

    }

}
