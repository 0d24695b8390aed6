using System.Collections.ObjectModel;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// An object fluid can be transported to: a single content (mix, dilution content) or a group
    /// of contents (reaction, storage, dilution, normalization).
    /// </summary>
    public interface ITransportTarget
    {
        /// <summary>
        /// Gets the contents fluid is transported to.
        /// </summary>
        ReadOnlyCollection<Content> ContentList { get; }

        /// <summary>
        /// Gets the name shown for the target.
        /// </summary>
        string TargetName { get; }

        /// <summary>
        /// Finds the fluid transports of the target in the given direction.
        /// </summary>
        ReadOnlyCollection<FluidTransport> FindFluidTransports(FluidTransportDirection direction);
    }
}
