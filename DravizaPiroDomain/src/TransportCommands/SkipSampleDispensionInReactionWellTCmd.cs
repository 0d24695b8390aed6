using System;
using System.Collections.Generic;
using Draviza.Common.Utils;

namespace Draviza.Piro.Domain.TransportCommands
{
    /// <summary>
    /// Stands in place of a sample dispension into a reaction well that already holds the sample:
    /// the wrapped dispension is not executed.
    /// </summary>
    [Serializable]
    public class SkipSampleDispensionInReactionWellTCmd : TransportCommandBase
    {
        private DispenseFluidTCmd _dispenseTCmd;

        public SkipSampleDispensionInReactionWellTCmd(FluidTransport fluidTransport, DispenseFluidTCmd dispenseTCmd)
            : base(fluidTransport)
        {
            _dispenseTCmd = dispenseTCmd;
        }

        /// <summary>
        /// Gets or sets the dispension that is skipped.
        /// </summary>
        public DispenseFluidTCmd DispenseTCmd
        {
            get { return _dispenseTCmd; }
            set { _dispenseTCmd = value; }
        }

        public override string CommandType
        {
            get { return "Skip Sample Dispension"; }
        }

        public override string CommandData
        {
            get
            {
                return "Skip dispension of " + DispenseTCmd.SourceContent.DisplayName +
                       " at position " + DispenseTCmd.TargetWell.Position.FullDisplayCoordinate;
            }
        }

        public override TransportCommandBase Clone()
        {
            // The wrapped dispension is shared, not cloned.
            return new SkipSampleDispensionInReactionWellTCmd(FluidTransport, DispenseTCmd);
        }

        /// <summary>
        /// Nothing is executed, so the command takes no time.
        /// </summary>
        public override int GetExecutionTimeMs(bool isGlobalLlsEnabled, SerializableDictionary<string, SerializableDictionary<string, List<int>>> runTimeInfo)
        {
            return 0;
        }
    }
}
