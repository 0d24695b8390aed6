using System.Collections.Generic;
using System.Linq;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// Like <see cref="SortedTransports1"/>, but within a level the transports from one source
    /// follow each other (in the order their sources first appear), so that one aspiration can
    /// serve several dispensions.
    /// </summary>
    public class SortedTransports2 : SortedTransports1
    {
        protected override IEnumerable<FluidTransport> OrderLevel(List<FluidTransport> level)
        {
            return level.GroupBy(transport => transport.Source).SelectMany(group => group);
        }
    }
}
