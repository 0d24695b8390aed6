/*
 * Transport command that records a switch from one well to another. Both wells are set through
 * properties after construction, and CommandData reads the global coordinates of each well's
 * position, so both must be set before it is shown. Clone builds a new command on the same
 * FluidTransport and copies the two wells across with CopyTo. The time estimate is a fixed value,
 * and the estimation key always carries the no-LLS, no-multidispensing suffix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draviza.Common.Utils;
using Draviza.Piro.Domain.ExecutedEvents;

namespace Draviza.Piro.Domain.TransportCommands
{
    /// <summary>
    /// A TransportModule command that triggers a change in active wells.
    /// </summary>
    public class PerformWellSwitchingTCmd : TransportCommandBase
    {
        private Well _wellToSwitchFrom;
        private Well _wellToSwitchTo;


        public PerformWellSwitchingTCmd(FluidTransport fluidTransport)
            : base(fluidTransport)
        {
        }

        public override string CommandType
        {
            get { return "Switch well"; }
        }

        public override string CommandData
        {
            get
            {
                // Throws if either well, or its Position, is still null.
                return "from " + _wellToSwitchFrom.Position.GlobalCoordinates + " to " + _wellToSwitchTo.Position.GlobalCoordinates;
            }
        }

        public override TransportCommandBase Clone()
        {
            // Only the transport and the two wells are carried over; TransportNumber and the
            // previous, next and parent links start empty on the clone.
            PerformWellSwitchingTCmd tcmd = new PerformWellSwitchingTCmd(this.FluidTransport);
            this.CopyTo(tcmd);
            return tcmd;
        }

        public virtual void CopyTo(PerformWellSwitchingTCmd target)
        {
            target.WellToSwitchFrom = _wellToSwitchFrom;
            target.WellToSwitchTo = _wellToSwitchTo;
        }

        public Well WellToSwitchFrom
        {
            get { return this._wellToSwitchFrom; }
            set { this._wellToSwitchFrom = value; }
        }

        public Well WellToSwitchTo
        {
            get { return this._wellToSwitchTo; }
            set { this._wellToSwitchTo = value; }
        }

        public override int GetExecutionTimeMs(bool isGlobalLlsEnabled, SerializableDictionary<string, SerializableDictionary<string, List<int>>> runTimeInfo)
        {
            // A constant 8 ms, whatever the LLS flag and the run-time info passed in.
            return 8;
        }

        public override string GetRunTimeEstimationKey(bool isGlobalLlsEnabled)
        {
            // For example "PerformWellSwitchingTCmd_NoLLS_NoMultidispensing", the same key whether
            // or not LLS is enabled.
            return base.GetRunTimeEstimationKey(isGlobalLlsEnabled) + "_NoLLS_NoMultidispensing";
        }
    }
}
