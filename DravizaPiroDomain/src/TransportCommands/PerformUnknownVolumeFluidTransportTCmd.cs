using System;

namespace Draviza.Piro.Domain.TransportCommands
{
    /// <summary>
    /// A fluid transport whose volume is not known beforehand: the robot finds the fluid level in
    /// the source well by level sensing and transports what it finds. It therefore needs level
    /// sensing to be switched on.
    /// </summary>
    [Serializable]
    public class PerformUnknownVolumeFluidTransportTCmd : PerformFluidTransportTCmd
    {
        public PerformUnknownVolumeFluidTransportTCmd(FluidTransport fluidTransport)
            : base(fluidTransport)
        {
        }

        public override string CommandType
        {
            get
            {
                return "Unknown Volume Transport";
            }
        }

        public override TransportCommandBase Clone()
        {
            PerformUnknownVolumeFluidTransportTCmd cmd = new PerformUnknownVolumeFluidTransportTCmd(FluidTransport);
            CopyTo(cmd);
            return cmd;
        }

        public override string GetRunTimeEstimationKey(bool isGlobalLlsEnabled)
        {
            // Always level sensing; the volume is found in the source well.
            return base.GetRunTimeEstimationKey(isGlobalLlsEnabled) + "_LLS_NoMultidispensing";
        }
    }
}
