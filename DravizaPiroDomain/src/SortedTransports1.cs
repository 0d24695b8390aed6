using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// Orders the project's fluid transports so that every transport comes after the transports
    /// that fill its source: level by level, each level in the order the transports were
    /// registered. Transports caught in a cycle come last.
    /// </summary>
    public class SortedTransports1
    {
        public ReadOnlyCollection<FluidTransport> GetSortedFluidTransports(Project project)
        {
            var sorted = new List<FluidTransport>();
            var remaining = project.FluidTransports.ToList();
            while (remaining.Count > 0)
            {
                List<FluidTransport> level = remaining.Where(transport => !DependsOnAny(transport, remaining)).ToList();
                if (level.Count == 0)
                {
                    sorted.AddRange(remaining);
                    break;
                }
                sorted.AddRange(OrderLevel(level));
                remaining.RemoveAll(level.Contains);
            }
            return sorted.AsReadOnly();
        }

        /// <summary>
        /// The order within one level; here the order of registration.
        /// </summary>
        protected virtual IEnumerable<FluidTransport> OrderLevel(List<FluidTransport> level)
        {
            return level;
        }

        private static bool DependsOnAny(FluidTransport transport, List<FluidTransport> others)
        {
            if (transport.Source == null)
            {
                return false;
            }
            return transport.Source.FindFluidTransports(FluidTransportDirection.Incoming)
                .Any(incoming => !ReferenceEquals(incoming, transport) && others.Contains(incoming));
        }
    }
}
