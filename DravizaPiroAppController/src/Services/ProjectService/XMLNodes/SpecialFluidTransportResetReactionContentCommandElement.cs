/*
 * Serializes a SpecialFluidTransportResetReactionContentCommand as a fluid transport element with
 * an extra reactionId attribute naming the reaction to reset. On reading, the overridden
 * CreateFluidTransport makes the base constructor build this command type. The constructor then
 * casts FluidTransport back to that type to set the reaction.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.Services.ProjectService.XMLNodes
{
    public class SpecialFluidTransportResetReactionContentCommandElement : FluidTransportElement
    {
        public SpecialFluidTransportResetReactionContentCommandElement(SpecialFluidTransportResetReactionContentCommand transport, XmlDocument xdoc)
            : base(transport, xdoc, "SpecialFluidTransportResetReactionContentElement")
        {
            // The base constructor has already written the common transport attributes; only
            // reactionId is added here.
            CreateNode(transport, xdoc);
        }

        /// <summary>
        /// ReactionToReset must be set, because its ObjectId is written.
        /// </summary>
        private void CreateNode(SpecialFluidTransportResetReactionContentCommand transport, XmlDocument xdoc)
        {
            FluidTransport = transport;

            var attr = xdoc.CreateAttribute("reactionId");
            attr.InnerText = transport.ReactionToReset.ObjectId.ToString();
            Attributes.Append(attr);
        }

        public SpecialFluidTransportResetReactionContentCommandElement(XmlNode node, Dictionary<Guid, ModelBase> guidToObject)
            : base(node, guidToObject)
        {
            // Works because CreateFluidTransport below makes the base create this type. The
            // reactionId attribute is required, and its id must be in the map, or the indexer
            // throws.
            SpecialFluidTransportResetReactionContentCommand transport = FluidTransport as SpecialFluidTransportResetReactionContentCommand;
            var reactionIdAsString = node.Attributes["reactionId"].Value;
            transport.ReactionToReset = guidToObject[Guid.Parse(reactionIdAsString)] as ReactionDefinition;
        }

        protected SpecialFluidTransportResetReactionContentCommandElement(SpecialFluidTransportResetReactionContentCommand transport, XmlDocument xdoc, string nodeName)
            : base(transport, xdoc, nodeName)
        {
            CreateNode(transport, xdoc);
        }

        protected override FluidTransport CreateFluidTransport()
        {
            return new SpecialFluidTransportResetReactionContentCommand();
        }
    }
}
