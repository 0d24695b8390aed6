using System;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// The aggregate a normalization definition registers for its sample transfers and for its
    /// diluent transfers.
    /// </summary>
    [Serializable]
    public class NormalizationDefinitionFluidTransportAggregate : FluidTransportAggregate
    {
        public override object Clone()
        {
            var clone = new NormalizationDefinitionFluidTransportAggregate();
            clone.IsClone = true;
            CopyTo(clone);
            return clone;
        }
    }
}
