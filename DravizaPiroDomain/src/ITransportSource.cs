using System;
using System.Collections.ObjectModel;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// An object fluid can be taken from: a single content (sample, reagent, diluent, mix) or a
    /// group of contents (sample group, standard, dilution, normalization).
    /// </summary>
    public interface ITransportSource
    {
        /// <summary>
        /// Gets the object id of the source.
        /// </summary>
        Guid ObjectId { get; }

        /// <summary>
        /// Gets the contents fluid is taken from.
        /// </summary>
        ReadOnlyCollection<Content> ContentList { get; }

        /// <summary>
        /// Gets the name shown for the source.
        /// </summary>
        string SourceName { get; }

        /// <summary>
        /// Gets the name of the functional area holding the source.
        /// </summary>
        string FunctionName { get; }

        /// <summary>
        /// Gets the full display coordinate ('Plate.Well') of the first position of the source.
        /// </summary>
        string StartDisplayCoordinate { get; }

        /// <summary>
        /// Gets the volume a new transport from this source starts with.
        /// </summary>
        int DefaultVolume { get; }

        /// <summary>
        /// Finds the fluid transports of the source in the given direction.
        /// </summary>
        ReadOnlyCollection<FluidTransport> FindFluidTransports(FluidTransportDirection direction);
    }
}
