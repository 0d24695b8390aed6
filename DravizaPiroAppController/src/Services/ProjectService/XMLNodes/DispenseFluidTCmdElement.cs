/*
 * Converts a DispenseFluidTCmd to and from an XML element in a saved project. On writing, the base
 * class adds the fluid transport child and the command attributes, and this class then adds
 * content and well ids, volume, viscosity and mixing values. On reading, the first child is parsed
 * as the fluid transport and a new command is built on it. Content and well ids are then looked up
 * in guidToObject, which must already hold those objects.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.TransportCommands;

namespace Draviza.Piro.AppController.Services.ProjectService.XMLNodes
{
    public class DispenseFluidTCmdElement : TransportCommandBaseElement
    {
        /// <summary>
        /// Uses DispenseFluidTCmd as the element name; the overload below lets callers choose
        /// another name.
        /// </summary>
        public DispenseFluidTCmdElement(DispenseFluidTCmd cmd, XmlDocument xdoc) :
            base(cmd, xdoc, "DispenseFluidTCmd")
        {
            CreateXmlNodeFromDispenseFluidTCmd(cmd, xdoc);
        }

        public DispenseFluidTCmdElement(DispenseFluidTCmd cmd, XmlDocument xdoc, string nodeName) :
            base(cmd, xdoc, nodeName)
        {
            CreateXmlNodeFromDispenseFluidTCmd(cmd, xdoc);
        }

        /// <summary>
        /// The base constructor already builds a FluidTransportElement through the factory. This
        /// constructor replaces it with a plain FluidTransportElement parsed from
        /// element.FirstChild, so the transport element must be the first child node.
        /// </summary>
        public DispenseFluidTCmdElement(XmlNode element, Dictionary<Guid, ModelBase> guidToObject)
            : base(element, guidToObject)
        {
            // add specific dialution attributes from DispenseFluidTCmd
            FluidTransportElement = new FluidTransportElement(element.FirstChild, guidToObject);
            DispenseFluidTCmd dispTcmd = new DispenseFluidTCmd(FluidTransportElement.FluidTransport);
            TransportCommand = dispTcmd;

            // An id that is not in the map throws KeyNotFoundException. An object of another type
            // becomes null through the as cast.
            dispTcmd.SourceContent =
                guidToObject[new Guid(element.Attributes["sourceContent"].Value)] as Content;
            dispTcmd.TargetContent =
                guidToObject[new Guid(element.Attributes["targetContent"].Value)] as Content;
            // older projects may lack the targetWell attribute
            if (element.Attributes["targetWell"] != null)
            {
				dispTcmd.TargetWell =
					guidToObject[new Guid(element.Attributes["targetWell"].Value)] as Well;
			}
            // The volume and mixing attributes are required; when one is missing, reading its
            // Value throws.
            dispTcmd.Volume = int.Parse(element.Attributes["volume"].Value);

            // The viscosity attribute takes priority. Without it, isViscous must be present, and a
            // true value maps to Viscous while false keeps the default.
            if (element.Attributes["viscosity"] != null)
            {
				// Parses the enum name that the writer produced with ToString. The match is
				// case-sensitive, and an unknown name throws ArgumentException.
				dispTcmd.Viscosity = (Viscosity)Enum.Parse(typeof(Viscosity), element.Attributes["viscosity"].Value);
            }
            else if (bool.Parse(element.Attributes["isViscous"].Value)) 
            {
                // earlier project versions
                dispTcmd.Viscosity = Viscosity.Viscous;
            }

            dispTcmd.CountMixingAtDispension = int.Parse(element.Attributes["countMixingAtDispension"].Value);
            dispTcmd.MixingVolume = int.Parse(element.Attributes["mixingVolume"].Value);
        }

        private void CreateXmlNodeFromDispenseFluidTCmd(DispenseFluidTCmd cmd, XmlDocument xdoc)
        {
            XmlAttribute attr;

            attr = xdoc.CreateAttribute("targetContent");
            attr.InnerText = cmd.TargetContent.ObjectId.ToString();
            Attributes.Append(attr);

            // The target content and source content must be non-null when writing,
            // otherwise this throws; the target well is written only when set.
            if (cmd.TargetWell != null)
            {
                attr = xdoc.CreateAttribute("targetWell");
                attr.InnerText = cmd.TargetWell.ObjectId.ToString();
                Attributes.Append(attr);
            }

            attr = xdoc.CreateAttribute("sourceContent");
            attr.InnerText = cmd.SourceContent.ObjectId.ToString();
            Attributes.Append(attr);

            attr = xdoc.CreateAttribute("volume");
            attr.InnerText = cmd.Volume.ToString();
            Attributes.Append(attr);

            // The viscosity name is always written, so files saved by this code are read back
            // through the viscosity branch and never through isViscous.
            attr = xdoc.CreateAttribute("viscosity");
            attr.InnerText = cmd.Viscosity.ToString();
            Attributes.Append(attr);

			attr = xdoc.CreateAttribute("countMixingAtDispension");
			attr.InnerText = cmd.CountMixingAtDispension.ToString();
			Attributes.Append(attr);

			attr = xdoc.CreateAttribute("mixingVolume");
			attr.InnerText = cmd.MixingVolume.ToString();
			Attributes.Append(attr);
        }
    }
}
