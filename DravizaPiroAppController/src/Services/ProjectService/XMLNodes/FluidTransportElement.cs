/*
 * Maps a FluidTransport domain object to an XML element and back. Writing stores source and target
 * as object id strings, left empty when absent, along with volume, mixing counts, sort position,
 * display name and the confirmation flag. Reading parses those attributes and resolves the ids
 * through guidToObject. Subclasses pick the element name through the protected constructor and the
 * created object type through CreateFluidTransport. The reading path calls that method before it
 * fills in the common fields.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Exceptions;
using Draviza.Piro.Domain.TransportCommands;

namespace Draviza.Piro.AppController.Services.ProjectService.XMLNodes
{
    public class FluidTransportElement : XmlElement
    {
        private FluidTransport _fluidTransport;

        public FluidTransportElement(FluidTransport transport, XmlDocument xdoc) :
            base(string.Empty, "FluidTransport", string.Empty, xdoc)
        {
            CreateFluidTransportElementFromDomainObject(transport);
        }

        /// <summary>
        /// Creates a new element in the node's document with the same prefix, name and namespace.
        /// The data is read from the node's attributes, and the node itself is not attached to this
        /// element.
        /// </summary>
        public FluidTransportElement(XmlNode node, Dictionary<Guid, ModelBase> guidToObject) :
            base(node.Prefix, node.Name, node.NamespaceURI, node.OwnerDocument)
        {
            CreateFluidTransportElementFromXmlNode(node, guidToObject);
        }

        /// <summary>
        /// Lets derived element classes write the same attributes under a different element name.
        /// </summary>
        protected FluidTransportElement(FluidTransport transport, XmlDocument xdoc, string nodeName) 
            : base(string.Empty, nodeName, string.Empty, xdoc)
        {
            CreateFluidTransportElementFromDomainObject(transport);
        }

        #region Properties



        public FluidTransport FluidTransport
        {
            get { return _fluidTransport; }

            set { _fluidTransport = value; }
        }

        #endregion //Properties

        private void CreateFluidTransportElementFromDomainObject(FluidTransport transport)
        {
            XmlAttribute attr = OwnerDocument.CreateAttribute("source");
            if (transport.Source != null)
            {
                // Source and target must derive from ModelBase, because their ObjectId is what
                // identifies them in the file.
                attr.InnerText = (transport.Source as ModelBase).ObjectId.ToString();
            }
            else
            {
                // An empty string marks a missing source; the reader leaves the id as Guid.Empty
                // in that case.
                attr.InnerText = "";
            }
            Attributes.Append(attr);

            attr = OwnerDocument.CreateAttribute("target");
            if (transport.Target != null)
            {
                attr.InnerText = (transport.Target as ModelBase).ObjectId.ToString();
            }
            else
            {
                attr.InnerText = "";
            }
            Attributes.Append(attr);

            attr = OwnerDocument.CreateAttribute("volume");
            attr.InnerText = transport.Volume.ToString();
            Attributes.Append(attr);

            attr = OwnerDocument.CreateAttribute("countMixingAtAspiration");
            attr.InnerText = transport.CountMixingAtAspiration.ToString();
            Attributes.Append(attr);

            attr = OwnerDocument.CreateAttribute("countMixingAtDispension");
            attr.InnerText = transport.CountMixingAtDispension.ToString();
            Attributes.Append(attr);

            attr = OwnerDocument.CreateAttribute("sortPosition");
            attr.InnerText = transport.SortPosition.ToString();
            Attributes.Append(attr);

            attr = OwnerDocument.CreateAttribute("displayName");
            attr.InnerText = transport.DisplayName;
            Attributes.Append(attr);

            attr = OwnerDocument.CreateAttribute("isConfirmed");
            attr.InnerText = transport.IsConfirmed.ToString();
            Attributes.Append(attr);

            // Keeps the passed object itself, not a copy.
            FluidTransport = transport;
        }

        private void CreateFluidTransportElementFromXmlNode(XmlNode fluidTransportElement, 
            Dictionary<Guid, ModelBase> guidToObject)
        {
            // A virtual call, so a subclass receives its own transport type and can cast
            // FluidTransport back to it after this constructor returns.
            FluidTransport fluidTransport = CreateFluidTransport();

            // auslesen der ObjektId aus dem Attribut
            Guid tmpSource = Guid.Empty;
            // Both ids stay Guid.Empty when their attribute is empty. Unless the map holds
            // Guid.Empty, Source and Target then keep their defaults.
            Guid tmpTarget = Guid.Empty;

            // The source and target attributes must be present, even when empty; a missing one
            // throws when Value is read.
            if (fluidTransportElement.Attributes["source"].Value != string.Empty)
                tmpSource = new Guid(fluidTransportElement.Attributes["source"].Value);

            if (fluidTransportElement.Attributes["target"].Value != string.Empty)
                tmpTarget = new Guid(fluidTransportElement.Attributes["target"].Value);

            // prüfen, ob Guid/Objekt existiert
            if (guidToObject.ContainsKey(tmpSource))
                fluidTransport.Source = guidToObject[tmpSource] as ITransportSource;

            // Ids that are not in the map are skipped silently, whereas other elements index the
            // map directly and throw.
            if (guidToObject.ContainsKey(tmpTarget))
                fluidTransport.Target = guidToObject[tmpTarget] as ITransportTarget;
            
            // These four numeric attributes are required, and int.Parse throws on a non-numeric
            // value.
            fluidTransport.Volume = int.Parse(fluidTransportElement.Attributes["volume"].Value);
            fluidTransport.CountMixingAtAspiration = int.Parse(fluidTransportElement.Attributes["countMixingAtAspiration"].Value);
            fluidTransport.CountMixingAtDispension = int.Parse(fluidTransportElement.Attributes["countMixingAtDispension"].Value);
            fluidTransport.SortPosition = int.Parse(fluidTransportElement.Attributes["sortPosition"].Value);
            // displayName and isConfirmed are optional; when they are absent, the values set by
            // the transport's constructor remain.
            if(fluidTransportElement.Attributes["displayName"] != null)
            {
                fluidTransport.DisplayName = fluidTransportElement.Attributes["displayName"].Value;
            }
            
            if(fluidTransportElement.Attributes["isConfirmed"] != null)
            {
                fluidTransport.IsConfirmed = bool.Parse(fluidTransportElement.Attributes["isConfirmed"].Value);
            }

            FluidTransport = fluidTransport;
        }

        /// <summary>
        /// Overridden by subclasses so the reading path creates their own transport type.
        /// </summary>
        protected virtual FluidTransport CreateFluidTransport()
        {
            return new FluidTransport();
        }
    }
}
