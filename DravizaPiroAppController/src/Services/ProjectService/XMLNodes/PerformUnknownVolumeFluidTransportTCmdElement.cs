/*
 * Rebuilds an unknown-volume fluid transport command from a saved XML node. The node's first child
 * is parsed into a fluid transport, which seeds a new command. The node's attributes then fill in
 * the source and target contents, source well, volume, mixing counts and viscosity, resolving
 * object references through the guid-to-object map. The parsed values are finally copied into the
 * base class's backing fields. The other constructor hands an existing command, the target
 * XmlDocument and a fixed element name to the base class.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.TransportCommands;

namespace Draviza.Piro.AppController.Services.ProjectService.XMLNodes
{
    public class PerformUnknownVolumeFluidTransportTCmdElement : PerformFluidTransportTCmdElement
    {

        public PerformUnknownVolumeFluidTransportTCmdElement(PerformUnknownVolumeFluidTransportTCmd cmd, XmlDocument xdoc)
            : base(cmd, xdoc, "PerformUnknownVolumeFluidTransportTCmdElement")
        {
        }

        public PerformUnknownVolumeFluidTransportTCmdElement(XmlNode element, Dictionary<Guid, ModelBase> guidToObject)
            : base(element, guidToObject)
        {
            // The first child node must hold the serialized fluid transport; it is parsed before
            // the command exists because the command is constructed from it.
            this.FluidTransportElement = new FluidTransportElement(element.FirstChild, guidToObject);
            this.TransportCommand = new PerformUnknownVolumeFluidTransportTCmd(this.FluidTransportElement.FluidTransport);

            var lTCmd = TransportCommand as PerformUnknownVolumeFluidTransportTCmd;
            // sourceContent is required: a missing attribute or an id absent from guidToObject
            // throws, and a mapped object that is not a Content becomes null.
            lTCmd.SourceContent = guidToObject[new Guid(element.Attributes["sourceContent"].Value)] as Content;
            if (element.Attributes["sourceWell"] != null)
            {
                lTCmd.SourceWell = guidToObject[new Guid(element.Attributes["sourceWell"].Value)] as Well;
            }
            else
            {
                // Without a sourceWell attribute the well is taken from the source content, so
                // that content must have resolved.
                lTCmd.SourceWell = lTCmd.SourceContent.Well;
            }
            // The targetContent attribute must be present but may be empty, in which case
            // TargetContent keeps its default.
            if (!String.IsNullOrEmpty(element.Attributes["targetContent"].Value))
            {
                lTCmd.TargetContent = guidToObject[new Guid(element.Attributes["targetContent"].Value)] as Content;
            }
            // Volume and both mixing counts are parsed as integers; missing or non-numeric values
            // throw.
            lTCmd.TransportVolume = Int32.Parse(element.Attributes["transportVolume"].Value);
            lTCmd.CountMixingAtAspiration = int.Parse(element.Attributes["countMixingAtAspiration"].Value);
            lTCmd.CountMixingAtDispension = int.Parse(element.Attributes["countMixingAtDispension"].Value);
            // Nodes without viscosity fall back to an isViscous flag: true maps to Viscous, and
            // false leaves the command's default viscosity.
            if (element.Attributes["viscosity"] != null)
                lTCmd.Viscosity = (Viscosity)Enum.Parse(typeof(Viscosity), element.Attributes["viscosity"].Value);
            else
            {
                //To be backward compatible
                if (bool.Parse(element.Attributes["isViscous"].Value))
                    lTCmd.Viscosity = Viscosity.Viscous;
            }

            //Used for the reference of changedProperties
            _sourceContent = lTCmd.SourceContent;
            _targetContent = lTCmd.TargetContent;
            _transportVolume = lTCmd.TransportVolume;
            _countMixingAtAspiration = lTCmd.CountMixingAtAspiration;
            _countMixingAtDispension = lTCmd.CountMixingAtDispension;
            _sourceWell = lTCmd.SourceWell;
            _viscosity = lTCmd.Viscosity;
        }
    }
}
