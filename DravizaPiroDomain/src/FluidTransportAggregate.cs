using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// A transport made of single transports, each with its own source content, target content and
    /// volume, e.g. the sample and diluent transfers of a normalization. The project registers the
    /// aggregate; searches by content find its single transports.
    /// </summary>
    [Serializable]
    public class FluidTransportAggregate : FluidTransport
    {
        private readonly List<FluidTransport> _aggregatedFluidTransports = new List<FluidTransport>();

        /// <summary>
        /// Gets the single transports of the aggregate.
        /// </summary>
        public ReadOnlyCollection<FluidTransport> AggregatedFluidTransports
        {
            get { return _aggregatedFluidTransports.AsReadOnly(); }
        }

        /// <summary>
        /// Adds a single transport.
        /// </summary>
        public void AddFluidTransport(FluidTransport fluidTransport)
        {
            if (fluidTransport == null)
            {
                throw new ArgumentNullException("fluidTransport");
            }
            _aggregatedFluidTransports.Add(fluidTransport);
        }

        /// <summary>
        /// Removes all single transports.
        /// </summary>
        public void ClearFluidTransportList()
        {
            _aggregatedFluidTransports.Clear();
        }

        /// <summary>
        /// The elements of all single transports.
        /// </summary>
        public override ReadOnlyCollection<FluidTransportElement> GetTransportElements()
        {
            var elements = new List<FluidTransportElement>();
            foreach (FluidTransport fluidTransport in _aggregatedFluidTransports)
            {
                elements.AddRange(fluidTransport.GetTransportElements());
            }
            return elements.AsReadOnly();
        }

        public override void CopyTo(FluidTransport target)
        {
            base.CopyTo(target);
            var aggregate = target as FluidTransportAggregate;
            aggregate._aggregatedFluidTransports.Clear();
            aggregate._aggregatedFluidTransports.AddRange(_aggregatedFluidTransports);
        }

        public override object Clone()
        {
            var clone = new FluidTransportAggregate();
            clone.IsClone = true;
            CopyTo(clone);
            return clone;
        }
    }
}
