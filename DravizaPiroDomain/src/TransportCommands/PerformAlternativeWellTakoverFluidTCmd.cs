/*
 * Records, for one fluid transport, the move of a fluid from a source well into its alternative
 * well, and shows that move in the command list. Both wells are set through properties after
 * construction, and both must be set before CommandData is read. Clone gives a command for the
 * same transport that shares both wells. The run time key is the base key marked as having no
 * level sensing and no multidispensing.
 */
using System;
using System.Collections.Generic;
using Draviza.Common.Utils;

namespace Draviza.Piro.Domain.TransportCommands
{
    /// <summary>
    /// Takes the fluid over from a source well into its alternative well, so that the transports
    /// go on from the alternative well.
    /// </summary>
    [Serializable]
    public class PerformAlternativeWellTakoverFluidTCmd : TransportCommandBase
    {
        private Well _sourceWell;
        private Well _targetWell;

        public PerformAlternativeWellTakoverFluidTCmd(FluidTransport fluidTransport)
            : base(fluidTransport)
        {
        }

        public Well SourceWell
        {
            get { return _sourceWell; }
            set { _sourceWell = value; }
        }

        public Well TargetWell
        {
            get { return _targetWell; }
            set { _targetWell = value; }
        }

        public override string CommandType
        {
            get { return "Alternative Well Takeover"; }
        }

        public override string CommandData
        {
            get
            {
                // A well that was never set makes this throw a NullReferenceException.
                return "from " + SourceWell.Position.FullDisplayCoordinate + " to " + TargetWell.Position.FullDisplayCoordinate;
            }
        }

        public override TransportCommandBase Clone()
        {
            // The wells are copied by reference.
            return new PerformAlternativeWellTakoverFluidTCmd(FluidTransport)
            {
                SourceWell = SourceWell,
                TargetWell = TargetWell
            };
        }

        public override string GetRunTimeEstimationKey(bool isGlobalLlsEnabled)
        {
            return base.GetRunTimeEstimationKey(isGlobalLlsEnabled) + "_NoLLS_NoMultidispensing";
        }
    }
}
