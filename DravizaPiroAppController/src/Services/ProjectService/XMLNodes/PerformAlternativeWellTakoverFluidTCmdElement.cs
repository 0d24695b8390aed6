/*
 * Maps a transport command that moves fluid between a source well and a target well to and from an
 * XML element. When writing, the wells are stored as "sourceWell" and "targetWell" attributes
 * holding their object ids, next to "commandType" and "commandData". When reading, those ids are
 * looked up in a map from ids to model objects that are already loaded. The fluid transport is
 * read from the element's first child, and the command is built around it before its wells are
 * set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draviza.Piro.Domain.TransportCommands;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.Services.ProjectService.XMLNodes
{
    public class PerformAlternativeWellTakoverFluidTCmdElement : TransportCommandBaseElement
    {
        public PerformAlternativeWellTakoverFluidTCmdElement(Domain.TransportCommandBase cmd, System.Xml.XmlDocument xdoc, string transportCommandName):
            base(cmd, xdoc, transportCommandName)
        {
            // cmd must be a PerformAlternativeWellTakoverFluidTCmd; the as cast turns any other
            // type into null before the wells are read from it.
            InitializeXmlElementFromTransportCommand(cmd as PerformAlternativeWellTakoverFluidTCmd);
        }

        public PerformAlternativeWellTakoverFluidTCmdElement(System.Xml.XmlNode element, Dictionary<Guid, ModelBase> guidToObject):
            base(element, guidToObject)
        {
            // The element's first child must hold the fluid transport, because the command is
            // constructed from it.
            FluidTransportElement = new FluidTransportElement(element.FirstChild, guidToObject);
            // Both well ids must be keys in guidToObject, since the dictionary indexer throws
            // KeyNotFoundException for a missing key; an object that is not a Well is stored as
            // null.
            this.TransportCommand = new PerformAlternativeWellTakoverFluidTCmd(FluidTransportElement.FluidTransport);
            (this.TransportCommand as PerformAlternativeWellTakoverFluidTCmd).SourceWell = guidToObject[new Guid(element.Attributes["sourceWell"].Value)] as Well;
            (this.TransportCommand as PerformAlternativeWellTakoverFluidTCmd).TargetWell = guidToObject[new Guid(element.Attributes["targetWell"].Value)] as Well;
           
        }

        /// <summary>
        /// Besides adding the XML attributes, copies command type and data into this element's own
        /// properties so they match the attributes.
        /// </summary>
        private void InitializeXmlElementFromTransportCommand(PerformAlternativeWellTakoverFluidTCmd cmd)
        {
            this.TransportCommand = cmd;
            System.Xml.XmlAttribute sourceWellAttribute = base.OwnerDocument.CreateAttribute("sourceWell");
            // Guid.ToString writes the standard form that new Guid parses back when the element is
            // read again.
            sourceWellAttribute.InnerText = cmd.SourceWell.ObjectId.ToString();
            Attributes.Append(sourceWellAttribute);
          
            System.Xml.XmlAttribute targetWellAttribute = base.OwnerDocument.CreateAttribute("targetWell");
            targetWellAttribute.InnerText = cmd.TargetWell.ObjectId.ToString();
            Attributes.Append(targetWellAttribute);

            System.Xml.XmlAttribute commandTypeAttribute = base.OwnerDocument.CreateAttribute("commandType");
            commandTypeAttribute.InnerText = cmd.CommandType;
            this.Attributes.Append(commandTypeAttribute);
            this.CommandType = cmd.CommandType;

            System.Xml.XmlAttribute commandDataAttribute = base.OwnerDocument.CreateAttribute("commandData");
            commandDataAttribute.InnerText = cmd.CommandData;
            this.Attributes.Append(commandDataAttribute);
            this.CommandData = cmd.CommandData;
        }
    }
    
 
}
