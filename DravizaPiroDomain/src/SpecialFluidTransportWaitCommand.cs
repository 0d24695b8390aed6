using System;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// A special transport at which the robot pauses: for <see cref="WaitDuration"/> seconds, or
    /// until the user confirms when <see cref="ShouldWaitOnUserConfirmation"/> is set.
    /// </summary>
    [Serializable]
    public class SpecialFluidTransportWaitCommand : FluidTransportCommandBase
    {
        private bool _shouldWaitOnUserConfirmation;
        private int _waitDuration;

        public SpecialFluidTransportWaitCommand()
        {
        }

        /// <summary>
        /// Gets or sets whether the robot waits until the user confirms.
        /// </summary>
        public bool ShouldWaitOnUserConfirmation
        {
            get { return _shouldWaitOnUserConfirmation; }
            set { _shouldWaitOnUserConfirmation = value; }
        }

        /// <summary>
        /// Gets or sets the time to wait in seconds; below 1 no timer runs.
        /// </summary>
        public int WaitDuration
        {
            get { return _waitDuration; }
            set { _waitDuration = value; }
        }

        public override string ToString()
        {
            return "Wait|" + (ShouldWaitOnUserConfirmation ? "UserConfirmation" : WaitDuration + "s");
        }
    }
}
