using System;
using System.Collections.Generic;
using System.Xml;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.TransportCommands;

namespace Draviza.Piro.AppController.Services.ProjectService.XMLNodes
{
    /// <summary>
    /// Needed to create a node for skipping dispension in ReactionWells which already have a sample
    /// </summary>
    public class SkipSampleDispensionInReactionWellTCmdElement : DispenseFluidTCmdElement
    {
        /// <summary>
        /// Saves the wrapped dispense command under the element name
        /// "SkipSampleDispensionInReactionWellTCmd", so the file holds a plain dispense node with a
        /// different name.
        /// </summary>
        public SkipSampleDispensionInReactionWellTCmdElement(SkipSampleDispensionInReactionWellTCmd cmd, System.Xml.XmlDocument xdoc):
            base(cmd.DispenseTCmd, xdoc, "SkipSampleDispensionInReactionWellTCmd")
        {
          
        }

        public SkipSampleDispensionInReactionWellTCmdElement(System.Xml.XmlNode element, Dictionary<Guid, ModelBase> guidToObject):
            base(element, guidToObject)
        {

        }

        /// <summary>
        /// Every get builds a new wrapper around the stored dispense command, so two reads never
        /// return the same instance.
        /// </summary>
        public override TransportCommandBase TransportCommand
        {
            get
            {
                return new SkipSampleDispensionInReactionWellTCmd(FluidTransportElement.FluidTransport, base.TransportCommand as DispenseFluidTCmd);
            }
            set
            {
                // The setter expects a DispenseFluidTCmd or a wrapper around one. Any other type is stored as null.
                SkipSampleDispensionInReactionWellTCmd cmd = value as SkipSampleDispensionInReactionWellTCmd;
                if (cmd != null)
                    base.TransportCommand = cmd.DispenseTCmd;
                else
                    base.TransportCommand = value as DispenseFluidTCmd;
            }
        }
    }
}
