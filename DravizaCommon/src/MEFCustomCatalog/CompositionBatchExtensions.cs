using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;

namespace Draviza.Common.MEFCustomCatalog
{
    /// <summary>
    /// Composition helpers for code that composes its container from CustomCatalog.
    /// </summary>
    public static class CompositionBatchExtensions
    {
        /// <summary>
        /// Adds the container as an export of itself, so that parts can import the
        /// CompositionContainer.
        /// </summary>
        public static ComposablePart AddExportedValue(this CompositionBatch batch, CompositionContainer container)
        {
            return AttributedModelServices.AddExportedValue(batch, container);
        }
    }
}
