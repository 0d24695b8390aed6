using System.Collections.Generic;

namespace Draviza.Piro.AppController.ExportFilters.Interfaces
{
    /// <summary>
    /// Writes the reactions collected by an <see cref="IReactionExportFilter"/> to the export
    /// target in its own format.
    /// </summary>
    public interface IReactionExportWriter
    {
        /// <summary>
        /// Writes the given reactions.
        /// </summary>
        void Write(List<ReactionExport> reactionExports);
    }
}
