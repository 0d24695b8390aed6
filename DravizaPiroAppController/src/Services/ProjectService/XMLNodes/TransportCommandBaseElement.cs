/*
 * Base XML element for transport commands. It holds the command, its type and data strings, and a
 * child element for its fluid transport. Writing appends the transport element as the first child
 * and then adds the commandType and commandData attributes. Reading parses the first child through
 * the factory but does not build the command, so subclasses must set TransportCommand themselves.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.TransportCommands;

namespace Draviza.Piro.AppController.Services.ProjectService.XMLNodes
{
    public class TransportCommandBaseElement : XmlElement
    {
        public TransportCommandBaseElement(TransportCommandBase cmd, XmlDocument xdoc, string transportCommandName) :
            base(string.Empty, transportCommandName, string.Empty, xdoc)
        {
            FluidTransportElement transportElement = FluidTransportElementFactory.GetFluidTransportElement(cmd.FluidTransport, OwnerDocument);
            FluidTransportElement = transportElement;
            // Appended before anything else, so readers find the transport element as FirstChild.
            AppendChild(transportElement);

            TransportCommand = cmd;

            XmlAttribute attr = xdoc.CreateAttribute("commandType");
            attr.InnerText = cmd.CommandType;
            Attributes.Append(attr);
            CommandType = cmd.CommandType;

            attr = xdoc.CreateAttribute("commandData");
            attr.InnerText = cmd.CommandData;
            Attributes.Append(attr);
            CommandData = cmd.CommandData;
        }

        /// <summary>
        /// Builds a new element with the same prefix, local name and namespace as the node, inside
        /// the node's document. The commandType and commandData attributes are required.
        /// </summary>
        public TransportCommandBaseElement(XmlNode element, Dictionary<Guid, ModelBase> guidToObject)
            : base(element.Prefix, element.LocalName, element.NamespaceURI, element.OwnerDocument)
        {
            CommandType = element.Attributes["commandType"].Value;
            CommandData = element.Attributes["commandData"].Value;

            // Without child nodes, FluidTransportElement stays null.
            if (element.HasChildNodes)
            {
                FluidTransportElement = FluidTransportElementFactory.GetFluidTransportElement(element.FirstChild, guidToObject);
            }
        }

        public FluidTransportElement FluidTransportElement { get; set; }
        public virtual TransportCommandBase TransportCommand { get; set; }

        public string CommandType { get; set; }
        public string CommandData { get; set; }
    }
}
