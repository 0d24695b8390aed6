/*
 * Serializes a park transport command as a "ParkTCmd" XML element and rebuilds it again. The write
 * constructor stores the command's data and type as attributes. The read constructor reconstructs
 * the command from the fluid transport in the element's first child.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Draviza.Common;
using Draviza.Piro.Domain;
using Draviza.Piro.AppController.Services;


namespace Draviza.Piro.AppController.Services.ProjectService.XMLNodes
    {
    public class ParkTCmdElement : TransportCommandBaseElement
        {
        #region Constructors
        public ParkTCmdElement(ParkTCmd cmd, XmlDocument xdoc)
            : base(cmd, xdoc, "ParkTCmd")
            {
            TransportCommand = cmd;

            CommandType = cmd.CommandType;
            CommandData = cmd.CommandData;

            XmlAttribute atCommandData = this.OwnerDocument.CreateAttribute("commandData");
            atCommandData.InnerText = cmd.CommandData;
            this.Attributes.Append(atCommandData);

            XmlAttribute atTransportCommandType = this.OwnerDocument.CreateAttribute("commandType");
            atTransportCommandType.InnerText = cmd.CommandType;
            this.Attributes.Append(atTransportCommandType);
            }

        public ParkTCmdElement(System.Xml.XmlNode element, Dictionary<Guid, ModelBase> guidToObject)
            : base(element, guidToObject)
            {
            // This assumes the node's first child is the serialized fluid transport. The new
            // ParkTCmd is built around the FluidTransport that this child resolves through
            // guidToObject.
            FluidTransportElement = new FluidTransportElement(element.FirstChild, guidToObject);
            TransportCommand = new ParkTCmd(this.FluidTransportElement.FluidTransport);
            }
        #endregion
        }
    }
