/*
 * Converts a FetchTipTCmd to and from XML, keeping the tip volume and a human-readable volume as
 * attributes. The values are also cached in private fields. When a file lacks humanReadableVolume,
 * the display value is derived from the raw volume.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.Services.ProjectService.XMLNodes
{
    public class FetchTipTCmdElement : TransportCommandBaseElement
    {
        private int _volume;
        /// <summary>
        /// Stays 0 until a constructor fills it from the command or from the XML.
        /// </summary>
        private int _humanReadableVolume = 0;

        public FetchTipTCmdElement(FetchTipTCmd cmd, XmlDocument xdoc) : base(cmd, xdoc, "FetchTipTCmd")
        {
            var attr = xdoc.CreateAttribute("volume");
            attr.InnerText = cmd.Volume.ToString();
            Attributes.Append(attr);
            _volume = cmd.Volume;

            attr = xdoc.CreateAttribute("humanReadableVolume");
            attr.InnerText = cmd.HumanReadableVolume.ToString();
            Attributes.Append(attr);
            _humanReadableVolume = cmd.HumanReadableVolume;
        }

        public FetchTipTCmdElement(XmlNode node, Dictionary<Guid, ModelBase> guidToObject) : base(node, guidToObject)
        {
            _volume = int.Parse(node.Attributes["volume"].Value);
            if (node.Attributes["humanReadableVolume"] != null)
            {
                _humanReadableVolume = int.Parse(node.Attributes["humanReadableVolume"].Value);
            }
            else
            {
                // Two volumes are mapped to rounder display values: 180000 becomes 200000 and
                // 980000 becomes 1000000. Any other volume, for example 50000, is shown unchanged.
                switch (_volume)
                {
                    case 180000:
                        _humanReadableVolume = 200000;
                        break;
                    case 980000:
                        _humanReadableVolume = 1000000;
                        break;
                    default:
                        _humanReadableVolume = _volume;
                        break;
                }
            }

            // These attributes are required here; a node without them throws when Value is read.
            CommandType = node.Attributes["commandType"].Value;
            CommandData = node.Attributes["commandData"].Value;

            // Replaces the transport element that the base constructor built through the factory,
            // and builds the new command on its FluidTransport.
            FluidTransportElement = new FluidTransportElement(node.FirstChild, guidToObject);
            TransportCommand = new FetchTipTCmd(FluidTransportElement.FluidTransport);

            (TransportCommand as FetchTipTCmd).Volume = _volume;
            (TransportCommand as FetchTipTCmd).HumanReadableVolume = _humanReadableVolume;
        }
    }
}
