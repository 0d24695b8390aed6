using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Draviza.Piro.Domain.Services
{
    /// <summary>
    /// Decides, as a logical check only, which of the selected items may be transported into a
    /// target and which kind of functional area a transport of the items creates.
    /// </summary>
    public interface ITransportValidationService
    {
        /// <summary>
        /// Returns the items of <paramref name="allSources"/> that may be transported into the
        /// target (a position, a sample group or a reaction definition); an empty list if none.
        /// </summary>
        ReadOnlyCollection<ModelBase> GetValidSourcesForTarget(ModelBase target, IEnumerable<ModelBase> allSources);

        /// <summary>
        /// Returns the type of functional area that a transport of the sources onto the target
        /// position creates or uses, or null if no area is valid.
        /// </summary>
        Type GetValidFunctionalAreaTypeForSources(IEnumerable<ModelBase> allSources, Position targetPosition);
    }
}
