/*
 * Maps a PerformMixingTCmd to and from an XML element. The first constructor writes the command's
 * values as attributes, storing the content and well as ObjectId strings. The second constructor
 * reads those attributes back and turns the ids into objects through the guidToObject dictionary.
 * It then rebuilds the transport from the node's first child, creates a new PerformMixingTCmd
 * around it and fills in the parsed values. Both constructors keep the values in fields that the
 * read-only properties expose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.Services.ProjectService.XMLNodes
{
    public class PerformMixingTCmdElement : TransportCommandBaseElement
    {
        private int _mixingVolume;
        private int _countMixing;
        private Content _contentToMix;
        private Viscosity _viscosity;
        private Well _wellToMix;

        /// <summary>
        /// Each attribute is created on xdoc and appended to this element, and its value is copied
        /// into the matching field or base property.
        /// </summary>
        public PerformMixingTCmdElement(PerformMixingTCmd cmd, XmlDocument xdoc)
            : base(cmd, xdoc, "PerformMixingTCmd")
        {
            this.TransportCommand = cmd;

            XmlAttribute mixingVolumeAttribute = xdoc.CreateAttribute("mixingVolume");
            mixingVolumeAttribute.InnerText = cmd.MixingVolume.ToString();
            this.Attributes.Append(mixingVolumeAttribute);
            _mixingVolume = cmd.MixingVolume;

            XmlAttribute countMixingAttribute = xdoc.CreateAttribute("countMixing");
            countMixingAttribute.InnerText = cmd.CountMixing.ToString();
            this.Attributes.Append(countMixingAttribute);
            _countMixing = cmd.CountMixing;

            XmlAttribute contentToMixAttribute = xdoc.CreateAttribute("contentToMix");
            contentToMixAttribute.InnerText = cmd.ContentToMix.ObjectId.ToString();
            this.Attributes.Append(contentToMixAttribute);
            _contentToMix = cmd.ContentToMix;

            XmlAttribute wellToMixAttribute = xdoc.CreateAttribute("wellToMix");
            wellToMixAttribute.InnerText = cmd.WellToMix.ObjectId.ToString();
            this.Attributes.Append(wellToMixAttribute);
            _wellToMix = cmd.WellToMix;

            XmlAttribute viscosityAttribute = xdoc.CreateAttribute("viscosity");
            // Enum ToString writes the member name, which is the form Enum.Parse reads back in the
            // other constructor.
            viscosityAttribute.InnerText = cmd.Viscosity.ToString();
            this.Attributes.Append(viscosityAttribute);
            _viscosity = cmd.Viscosity;

            XmlAttribute commandDataAttribute = xdoc.CreateAttribute("commandData");
            commandDataAttribute.InnerText = cmd.CommandData;
            this.Attributes.Append(commandDataAttribute);
            this.CommandData = cmd.CommandData;

            XmlAttribute commandTypeAttribute = xdoc.CreateAttribute("commandType");
            commandTypeAttribute.InnerText = cmd.CommandType;
            this.Attributes.Append(commandTypeAttribute);
            this.CommandType = cmd.CommandType;

        }

        /// <summary>
        /// The attributes indexer returns null for a missing attribute, so a node without
        /// mixingVolume or countMixing throws on .Value instead of falling back to a default.
        /// </summary>
        public PerformMixingTCmdElement(XmlNode node, Dictionary<Guid, ModelBase> guidToObject) :
            base(node, guidToObject)
        {
            _mixingVolume = int.Parse(node.Attributes["mixingVolume"].Value);
            _countMixing = int.Parse(node.Attributes["countMixing"].Value);
            // A file without the "viscosity" attribute must carry "isViscous"; true maps to
            // Viscous, and false leaves the enum's default value.
            if (node.Attributes["viscosity"] != null)
                _viscosity = (Viscosity)Enum.Parse(typeof(Viscosity), node.Attributes["viscosity"].Value);
            else if (bool.Parse(node.Attributes["isViscous"].Value))
                _viscosity = Viscosity.Viscous;

            // The lookup throws if the id is not in guidToObject, and "as" gives null if the
            // mapped object is not a Content.
            _contentToMix = guidToObject[new Guid(node.Attributes["contentToMix"].Value)] as Content;

            // The transport must be built before the command, because the new PerformMixingTCmd is
            // constructed around FluidTransportElement.FluidTransport.
            this.FluidTransportElement = new FluidTransportElement(node.FirstChild, guidToObject);

            this.TransportCommand = new PerformMixingTCmd(this.FluidTransportElement.FluidTransport);
            // The command is filled from the properties, so this step depends on the fields parsed
            // above.
            PerformMixingTCmd cmd = this.TransportCommand as PerformMixingTCmd;
            cmd.ContentToMix = this.ContentToMix;
            cmd.MixingVolume = this.MixingVolume;
            cmd.CountMixing = this.CountMixing;
            cmd.Viscosity = this.Viscosity;

            // Nodes without a wellToMix attribute take the well of the content being mixed, which
            // requires ContentToMix to be non-null.
            if (node.Attributes["wellToMix"] != null)
                cmd.WellToMix = guidToObject[new Guid(node.Attributes["wellToMix"].Value)] as Well;
            else
                cmd.WellToMix = cmd.ContentToMix.Well;

        }

        public Well WellToMix
        {
            get { return _wellToMix; }
        }

        public int MixingVolume
        {
            get { return _mixingVolume; }
        }

        public int CountMixing
        {
            get { return _countMixing; }
        }

        public Content ContentToMix
        {
            get { return _contentToMix; }
        }

        public Viscosity Viscosity
        {
            get { return _viscosity; }
        }
    }
}
