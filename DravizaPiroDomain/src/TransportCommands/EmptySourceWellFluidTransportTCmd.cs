using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Draviza.Piro.Domain.TransportCommands
{
    /// <summary>
    /// Takes the place of an accumulated transport whose source well ran empty during the run. It
    /// keeps the aspiration, the target wells and the dispensions that could not be done.
    /// </summary>
    [Serializable]
    public class EmptySourceWellFluidTransportTCmd : TransportCommandBase
    {
        private AspirateFluidTCmd _aspirateFluidTCmd;
        private List<Well> _targetWells = new List<Well>();
        private List<DispenseFluidTCmd> _dispenseFluidCommands = new List<DispenseFluidTCmd>();

        public EmptySourceWellFluidTransportTCmd(FluidTransport fluidTransport)
            : base(fluidTransport)
        {
        }

        public override string CommandType
        {
            get { return "Empty Source Well"; }
        }

        public override string CommandData
        {
            get
            {
                return "Source " + AspirateFluidTCmd.SourceWell.Position.FullDisplayCoordinate + " is empty, " +
                       _targetWells.Count + " target well(s) not pipetted";
            }
        }

        /// <summary>
        /// Gets or sets the aspiration from the empty source well.
        /// </summary>
        public AspirateFluidTCmd AspirateFluidTCmd
        {
            get { return _aspirateFluidTCmd; }
            set { _aspirateFluidTCmd = value; }
        }

        /// <summary>
        /// Replaces the target wells.
        /// </summary>
        public void SetTargetWells(IEnumerable<Well> targetWells)
        {
            _targetWells = new List<Well>(targetWells);
        }

        /// <summary>
        /// Gets or sets the dispensions of the replaced transport.
        /// </summary>
        public List<DispenseFluidTCmd> DispenseFluidCommands
        {
            get { return _dispenseFluidCommands; }
            set { _dispenseFluidCommands = value; }
        }

        public override TransportCommandBase Clone()
        {
            // The commands and wells are shared, the lists are copied.
            EmptySourceWellFluidTransportTCmd clone = new EmptySourceWellFluidTransportTCmd(FluidTransport);
            clone.AspirateFluidTCmd = AspirateFluidTCmd;
            clone.SetTargetWells(_targetWells);
            clone.DispenseFluidCommands = new List<DispenseFluidTCmd>(_dispenseFluidCommands);
            return clone;
        }

        public override string GetRunTimeEstimationKey(bool isGlobalLlsEnabled)
        {
            return base.GetRunTimeEstimationKey(isGlobalLlsEnabled) + "_NoLLS_NoMultidispensing";
        }
    }
}
