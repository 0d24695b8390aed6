/*
 * Describes a special command that resets a reaction's content. Its data text is the display name
 * of the reaction held by the transport, read through a cast to the reset-reaction transport type.
 */
using System;
using System.Xml.Serialization;

namespace Draviza.Piro.Domain.TransportCommands
{
    [Serializable]
    public class SpecialCommandResetReactionContentTCmd: SpecialCommandTCmdBase
    {
        #region Constructor Region
        public SpecialCommandResetReactionContentTCmd(FluidTransportCommandBase fluidTransport) : base(fluidTransport) { }
        #endregion

        #region Gui Property Region

        /// <summary>
        /// XmlIgnore keeps these computed labels out of XML serialization.
        /// </summary>
        [XmlIgnore]
        public override string CommandType
        {
            get
            {
                return "ResetReactionContentLbl";
            }
        }

        [XmlIgnore]
        public override string CommandData
        {
            get
            {
                return (this.FluidTransport as SpecialFluidTransportResetReactionContentCommand).ReactionToReset.DisplayName;
            }
        }

        #endregion

        #region Clone Function Region
        public override TransportCommandBase Clone()
        {
            // The clone receives the same transport object, so it reports the same reaction.
            return new SpecialCommandResetReactionContentTCmd(this.FluidTransport as FluidTransportCommandBase);
        }
        #endregion
    }
}
