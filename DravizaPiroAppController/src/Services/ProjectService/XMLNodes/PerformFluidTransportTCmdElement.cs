/*
 * Serializes a PerformFluidTransportTCmd to an XML element and rebuilds it from one. Writing
 * stores each command property as an attribute, with object references as ObjectId GUID strings,
 * and copies the values into protected fields. Reading parses the first child as the command's
 * fluid transport and creates a new command around it. It then resolves the GUIDs through the
 * guid-to-object map and fills the same fields. The read-only properties expose those fields,
 * which are a snapshot taken at construction rather than a live view of the command.
 */
using System;
using System.Collections.Generic;
using Draviza.Piro.Domain;
using System.Xml;

namespace Draviza.Piro.AppController.Services.ProjectService.XMLNodes
{
    public class PerformFluidTransportTCmdElement : TransportCommandBaseElement
    {
        #region Members
        /// <summary>
        /// Values captured at construction; nothing in this class updates them afterwards.
        /// </summary>
        protected Content _sourceContent;
        protected Content _targetContent;
        protected Well _sourceWell;
        protected int _transportVolume;
        protected int _countMixingAtAspiration;
        protected int _countMixingAtDispension;
        protected Viscosity _viscosity;
        #endregion

        #region CONSTRUCTOR
        /// <summary>
        /// Writing constructor for callers that need an element name other than the default
        /// "PerformFluidTransportTCmd".
        /// </summary>
        public PerformFluidTransportTCmdElement(PerformFluidTransportTCmd cmd, XmlDocument xdoc, string xmlElementName)
            : base(cmd, xdoc, xmlElementName)
        {
            this.InitializeXmlElementFromTransportCommand(cmd);
        }
        
        public PerformFluidTransportTCmdElement(PerformFluidTransportTCmd cmd, XmlDocument xdoc)
            : base(cmd, xdoc, "PerformFluidTransportTCmd")
        {
            this.InitializeXmlElementFromTransportCommand(cmd);
        }

        /// <summary>
        /// A GUID missing from guidToObject throws KeyNotFoundException. A GUID that maps to an
        /// object of another type leaves the reference null through the as cast.
        /// </summary>
        public PerformFluidTransportTCmdElement(XmlNode element, Dictionary<Guid, ModelBase> guidToObject)
            : base(element, guidToObject)
        {
            // The command's fluid transport is expected as the element's first child.
            FluidTransportElement = new FluidTransportElement(element.FirstChild, guidToObject);

            this.TransportCommand = new PerformFluidTransportTCmd(FluidTransportElement.FluidTransport);
            PerformFluidTransportTCmd cmd = TransportCommand as PerformFluidTransportTCmd;

            cmd.SourceContent = guidToObject[new Guid(element.Attributes["sourceContent"].Value)] as Content;
            // sourceWell is optional; without it the source content's current well is used.
            if (element.Attributes["sourceWell"] != null)
            {
                cmd.SourceWell = guidToObject[new Guid(element.Attributes["sourceWell"].Value)] as Well;
            }
            else
            {
                cmd.SourceWell = cmd.SourceContent.Well;
            }
            // targetContent must be present but may be empty, which is how a command without a
            // target is stored. A missing attribute throws.
            if (!string.IsNullOrEmpty(element.Attributes["targetContent"].Value))
            {
                cmd.TargetContent = guidToObject[new Guid(element.Attributes["targetContent"].Value)] as Content;
            }
            // int.Parse throws on empty or non-numeric text.
            cmd.TransportVolume = int.Parse(element.Attributes["transportVolume"].Value);
            cmd.CountMixingAtAspiration = int.Parse(element.Attributes["countMixingAtAspiration"].Value);
            cmd.CountMixingAtDispension = int.Parse(element.Attributes["countMixingAtDispension"].Value);

            // The viscosity attribute holds the enum name written by ToString, e.g. "Viscous",
            // which Enum.Parse maps back. Without it, the boolean isViscous attribute is read:
            // true sets Viscous, and false leaves the command's default. If neither attribute
            // exists, reading throws.
            if (element.Attributes["viscosity"] != null)
            {
                cmd.Viscosity = (Viscosity)Enum.Parse(typeof(Viscosity), element.Attributes["viscosity"].Value);
            }
            else
            {
                // BEGIN Compatibility
                if (bool.Parse(element.Attributes["isViscous"].Value))
                    cmd.Viscosity = Viscosity.Viscous;
                // END Compatibility
            }
            
            // Mirrors the resolved values so the properties answer the same as for an element
            // built from a command.
            this._sourceContent = cmd.SourceContent;
            this._targetContent = cmd.TargetContent;
            this._transportVolume = cmd.TransportVolume;
            this._countMixingAtAspiration = cmd.CountMixingAtAspiration;
            this._countMixingAtDispension = cmd.CountMixingAtDispension;
            this._sourceWell = cmd.SourceWell;
            this._viscosity = cmd.Viscosity;
        }
        #endregion 

        #region PROPERTIES

        public Content SourceContent
        {
            get { return this._sourceContent; }
        }

        public Content TargetContent
        {
            get { return this._targetContent; }
        }
        
        public Well SourceWell
        {
            get { return this._sourceWell; }
        }

        public int TransportVolume
        {
            get { return this._transportVolume; }
        }

        public int CountMixingAtAspiration
        {
            get { return this._countMixingAtAspiration; }
        }
        
        public int CountMixingAtDispension
        {
            get { return this._countMixingAtDispension; }
        }
        
        public Viscosity Viscosity
        {
            get { return this._viscosity; }
        }

        #endregion

        #region PRIVATE METHODS

        /// <summary>
        /// Writes nine attributes in order and mirrors each value. SourceContent and SourceWell are
        /// dereferenced, so both must be set; a null TargetContent is written as an empty string.
        /// </summary>
        private void InitializeXmlElementFromTransportCommand(PerformFluidTransportTCmd cmd)
        {
            this.TransportCommand = cmd;

            //Source Content
            XmlAttribute att = base.OwnerDocument.CreateAttribute("sourceContent");
            att.InnerText = cmd.SourceContent.ObjectId.ToString();
            base.Attributes.Append(att);
            this._sourceContent = cmd.SourceContent;

            //Source Well
            att = base.OwnerDocument.CreateAttribute("sourceWell");
            att.InnerText = cmd.SourceWell.ObjectId.ToString();
            base.Attributes.Append(att);
            this._sourceWell = cmd.SourceWell;

            //Target Content
            att = base.OwnerDocument.CreateAttribute("targetContent");
            att.InnerText = (cmd.TargetContent != null ? cmd.TargetContent.ObjectId.ToString() : "");
            base.Attributes.Append(att);
            this._targetContent = cmd.TargetContent;

            //TransportVolume
            att = base.OwnerDocument.CreateAttribute("transportVolume");
            att.InnerText = cmd.TransportVolume.ToString();
            base.Attributes.Append(att);
            this._transportVolume = cmd.TransportVolume;

            //CountMixingAtAspiration
            att = base.OwnerDocument.CreateAttribute("countMixingAtAspiration");
            att.InnerText = cmd.CountMixingAtAspiration.ToString();
            base.Attributes.Append(att);
            this._countMixingAtAspiration = cmd.CountMixingAtAspiration;

            //CountMixingAtDispension
            att = base.OwnerDocument.CreateAttribute("countMixingAtDispension");
            att.InnerText = cmd.CountMixingAtDispension.ToString();
            base.Attributes.Append(att);
            this._countMixingAtDispension = cmd.CountMixingAtDispension;

            //Viscosity
            att = base.OwnerDocument.CreateAttribute("viscosity");
            // Stored by enum name so the reader's Enum.Parse restores it.
            att.InnerText = cmd.Viscosity.ToString();
            base.Attributes.Append(att);
            this._viscosity = cmd.Viscosity;

            //CommandType
            att = base.OwnerDocument.CreateAttribute("commandType");
            // Command type and data are also copied to the base class properties, not only written
            // as attributes.
            att.InnerText = cmd.CommandType;
            base.Attributes.Append(att);
            base.CommandType = cmd.CommandType;

            //CommandData
            att = base.OwnerDocument.CreateAttribute("commandData");
            att.InnerText = cmd.CommandData;
            base.Attributes.Append(att);
            base.CommandData = cmd.CommandData;
        }

        #endregion
    }
}
