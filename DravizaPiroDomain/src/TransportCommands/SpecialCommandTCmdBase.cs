using System;

namespace Draviza.Piro.Domain.TransportCommands
{
    /// <summary>
    /// Base of the commands of special transports (<see cref="FluidTransportCommandBase"/>): commands
    /// that move no fluid, such as waiting or resetting a reaction's content. The execution handler
    /// treats them as the end of a connected run of pipetting commands.
    /// </summary>
    [Serializable]
    public abstract class SpecialCommandTCmdBase : TransportCommandBase
    {
        #region Constructor Region
        protected SpecialCommandTCmdBase(FluidTransportCommandBase fluidTransport) : base(fluidTransport) { }
        #endregion

        #region Overriden Functions

        public override string GetRunTimeEstimationKey(bool isGlobalLlsEnabled)
        {
            // Special commands never do level sensing or multidispensing.
            return base.GetRunTimeEstimationKey(isGlobalLlsEnabled) + "_NoLLS_NoMultidispensing";
        }

        #endregion
    }
}
