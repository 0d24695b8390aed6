using System;

namespace Draviza.Piro.Domain.TransportCommands
{
    /// <summary>
    /// Runs the robot's UV program; it belongs to no fluid transport.
    /// </summary>
    [Serializable]
    public class UVProgramTCmd : TransportCommandBase
    {
        private int _duration;

        /// <param name="fluidTransport">The transport; null when the program is started on its own.</param>
        /// <param name="duration">The duration of the UV program in minutes.</param>
        public UVProgramTCmd(FluidTransport fluidTransport, int duration)
            : base(fluidTransport)
        {
            _duration = duration;
        }

        /// <summary>
        /// Gets or sets the duration of the UV program in minutes.
        /// </summary>
        public int Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }

        public override string CommandType
        {
            get { return "UV Program"; }
        }

        public override string CommandData
        {
            get { return Duration + "min"; }
        }

        public override TransportCommandBase Clone()
        {
            return new UVProgramTCmd(FluidTransport, Duration);
        }
    }
}
