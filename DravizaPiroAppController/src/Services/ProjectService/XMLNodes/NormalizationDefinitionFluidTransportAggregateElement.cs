/*
 * Serializes a NormalizationDefinitionFluidTransportAggregate with the same aggregated-transport
 * layout as its base, but under the element name
 * "NormalizationDefinitionFluidTransportAggregateElement".
 */
using Draviza.Piro.Domain;
using System.Xml;
using System.Collections.Generic;

namespace Draviza.Piro.AppController.Services.ProjectService.XMLNodes
{
public class NormalizationDefinitionFluidTransportAggregateElement : FluidTransportAggregateElement
{
    #region CONSTRUCTOR
    public NormalizationDefinitionFluidTransportAggregateElement(NormalizationDefinitionFluidTransportAggregate fluidTransportAggregate, XmlDocument xDoc)
        : base(fluidTransportAggregate, xDoc, "NormalizationDefinitionFluidTransportAggregateElement")
    {
    }

    public NormalizationDefinitionFluidTransportAggregateElement(XmlNode node, Dictionary<System.Guid, ModelBase> guidToObject)
        : base(node, guidToObject)
    {
    }
    #endregion
    
    /// <summary>
    /// Keeps the object this element produces typed as the normalization-definition aggregate
    /// rather than the plain aggregate.
    /// </summary>
    protected override FluidTransport CreateFluidTransport()
    {
        return new NormalizationDefinitionFluidTransportAggregate();
    }
}
}
