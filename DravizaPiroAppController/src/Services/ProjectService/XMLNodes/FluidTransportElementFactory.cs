/*
 * Maps fluid transports to XML element wrappers in both directions. One overload picks a wrapper
 * class from a domain object's runtime type so it can be written into an XmlDocument. The other
 * picks a wrapper from an XML node's name to rebuild the object, resolving references through a
 * Guid-to-object map. Both are static and share no state, and the protected constructor keeps the
 * abstract class from being created from outside.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Draviza.Piro.AppController.Services;
using Draviza.Piro.AppController.StatusEvents;
using Draviza.Piro.Domain;


namespace Draviza.Piro.AppController.Services.ProjectService.XMLNodes
    {
    public abstract class FluidTransportElementFactory
        {
        public static FluidTransportElement GetFluidTransportElement(FluidTransport fluidTransport, XmlDocument xDoc)
            {
            // This is tested before FluidTransportAggregate so that, if a normalization aggregate
            // also passes the broader is-test, it still gets its own element type. Reordering
            // these branches would change which wrapper is chosen.
            if (fluidTransport is NormalizationDefinitionFluidTransportAggregate)
                {
                return new NormalizationDefinitionFluidTransportAggregateElement(fluidTransport as NormalizationDefinitionFluidTransportAggregate, xDoc);
                }
            else if (fluidTransport is FluidTransportAggregate)
                {
                return new FluidTransportAggregateElement(fluidTransport as FluidTransportAggregate, xDoc);
                }
            else if (fluidTransport is SpecialFluidTransportWaitCommand)
                {
                return new SpecialFluidTransportWaitCommandElement(fluidTransport as SpecialFluidTransportWaitCommand, xDoc);
                }
            else if (fluidTransport is SpecialFluidTransportResetReactionContentCommand)
                {
                return new SpecialFluidTransportResetReactionContentCommandElement(fluidTransport as SpecialFluidTransportResetReactionContentCommand, xDoc);
                }
            else
                {
                // Any fluid transport that matches none of the specific types above falls through
                // to the plain FluidTransportElement.
                return new FluidTransportElement(fluidTransport, xDoc);
                }
            }

        public static FluidTransportElement GetFluidTransportElement(System.Xml.XmlNode node, Dictionary<Guid, ModelBase> guidToObject)
            {
            // Matching is exact and case-sensitive on the node name. For example, a node named
            // "FluidTransportAggregate" yields a FluidTransportAggregateElement, while
            // "fluidTransportAggregate" matches nothing.
            switch (node.Name)
                {
                case "FluidTransport":
                    {
                    return new FluidTransportElement(node, guidToObject);
                    }
                case "FluidTransportAggregate":
                    {
                    return new FluidTransportAggregateElement(node, guidToObject);
                    }
                case "NormalizationDefinitionFluidTransportAggregateElement":
                    {
                    return new NormalizationDefinitionFluidTransportAggregateElement(node, guidToObject);
                    }
                case "SpecialFluidTransportWaitCommandElement":
                    {
                    return new SpecialFluidTransportWaitCommandElement(node, guidToObject);
                    }
                case "SpecialFluidTransportResetReactionContentElement":
                    {
                    return new SpecialFluidTransportResetReactionContentCommandElement(node, guidToObject);
                    }
                default:
                    {
                    // Unrecognized node names yield null rather than an exception, so callers must
                    // check the result before using it.
                    return null;
                    }
                }
            }

        protected FluidTransportElementFactory()
            {
            }


        }
    }
