/*
 * Maps a FluidTransportAggregate to and from an XML element that holds one
 * "AggregatedFluidTransports" child, with each aggregated transport nested inside it as a
 * FluidTransportElement. Writing builds that container after the base element is set up. Reading
 * clears the aggregate's list and refills it from the container's children, resolving references
 * through the shared guid-to-object map.
 */
using Draviza.Piro.Domain;
using System.Xml;
using System.Collections.Generic;

namespace Draviza.Piro.AppController.Services.ProjectService.XMLNodes
{
public class FluidTransportAggregateElement : FluidTransportElement
{
    #region CONSTRUCTOR
    public FluidTransportAggregateElement(FluidTransportAggregate fluidTransportAggregate, XmlDocument xDoc)
        : base(fluidTransportAggregate, xDoc, "FluidTransportAggregate")
    {
        this.CreateNode(fluidTransportAggregate, xDoc);
    }

    /// <summary>
    /// Reading assumes FluidTransport is already a FluidTransportAggregate. The list is cleared
    /// first so it ends up holding exactly the transports found in the XML.
    /// </summary>
    public FluidTransportAggregateElement(XmlNode node, Dictionary<System.Guid, ModelBase> guidToObject)
        : base(node, guidToObject)
    {
        (FluidTransport as FluidTransportAggregate).ClearFluidTransportList();

        if(node.HasChildNodes)
        {
            // The container is taken by position, not by name, so it must be the node's first
            // child. An empty container yields an empty aggregate.
            XmlNode childNode = node.FirstChild;
            if (childNode != null)
            {
                foreach (XmlNode n in childNode.ChildNodes)
                {
                    FluidTransportElement elem = new FluidTransportElement(n, guidToObject);
                    (FluidTransport as FluidTransportAggregate).AddFluidTransport(elem.FluidTransport);
                }
            }
        }
    }

    /// <summary>
    /// Lets subclasses write the same structure under their own element name.
    /// </summary>
    protected FluidTransportAggregateElement(FluidTransportAggregate fluidTransportAggregate, XmlDocument xDoc, string nodeName)
        : base(fluidTransportAggregate, xDoc, nodeName)
    {
        this.CreateNode(fluidTransportAggregate, xDoc);
    }
    #endregion

    #region PRIVATE METHODS

    private void CreateNode(FluidTransportAggregate fluidTransportAggregate, XmlDocument xDoc)
    {
        this.FluidTransport = fluidTransportAggregate;

        XmlNode element = xDoc.CreateElement("AggregatedFluidTransports");
        base.AppendChild(element);
        foreach (FluidTransport fluidTransport in fluidTransportAggregate.AggregatedFluidTransports)
        {
            FluidTransportElement elem = new FluidTransportElement(fluidTransport, xDoc);
            element.AppendChild(elem);
        }
    }
    #endregion

    /// <summary>
    /// Returns an empty aggregate; subclasses return their own aggregate type here.
    /// </summary>
    protected override FluidTransport CreateFluidTransport()
    {
        return new FluidTransportAggregate();
    }
}
}
