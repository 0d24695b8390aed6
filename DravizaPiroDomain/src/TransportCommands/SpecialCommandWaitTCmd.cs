using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Draviza.Common.Utils;

namespace Draviza.Piro.Domain.TransportCommands
{
    /// <summary>
    /// Command of a <see cref="SpecialFluidTransportWaitCommand"/>: the robot pauses, either for the
    /// wait duration or until the user confirms.
    /// </summary>
    [Serializable]
    public class SpecialCommandWaitTCmd : SpecialCommandTCmdBase
    {
        #region Constructor Region
        public SpecialCommandWaitTCmd(FluidTransportCommandBase fluidTransport) : base(fluidTransport) { }
        #endregion

        #region Gui Property Region

        [XmlIgnore]
        public override string CommandType
        {
            get
            {
                return "WaitLbl";
            }
        }

        [XmlIgnore]
        public override string CommandData
        {
            get
            {
                if (IsWaitingForUserConfirmation)
                {
                    return "UserConfirmation";
                }
                return WaitCommand.WaitDuration + "s";
            }
        }

        #endregion

        /// <summary>
        /// Gets whether the robot waits for the user's confirmation instead of a fixed time; false
        /// when the transport is not a <see cref="SpecialFluidTransportWaitCommand"/>.
        /// </summary>
        public bool IsWaitingForUserConfirmation
        {
            get { return WaitCommand != null && WaitCommand.ShouldWaitOnUserConfirmation; }
        }

        /// <summary>
        /// The transport as a wait command; null if it is another kind of transport, which the
        /// executing worker reports as an error.
        /// </summary>
        private SpecialFluidTransportWaitCommand WaitCommand
        {
            get { return FluidTransport as SpecialFluidTransportWaitCommand; }
        }

        #region Clone Function Region
        public override TransportCommandBase Clone()
        {
            // The clone shares the same transport instance rather than copying it.
            return new SpecialCommandWaitTCmd(FluidTransport as FluidTransportCommandBase);
        }
        #endregion

        /// <summary>
        /// A timed wait lasts its duration; a wait for the user's confirmation cannot be estimated
        /// and adds nothing.
        /// </summary>
        public override int GetExecutionTimeMs(bool isGlobalLlsEnabled, SerializableDictionary<string, SerializableDictionary<string, List<int>>> runTimeInfo)
        {
            if (WaitCommand == null || IsWaitingForUserConfirmation)
            {
                return 0;
            }
            return WaitCommand.WaitDuration * 1000;
        }
    }
}
