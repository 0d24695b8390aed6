namespace Draviza.Piro.AppController.ExportFilters.Interfaces
{
    /// <summary>
    /// An export filter that collects the reactions of the project and hands them to its
    /// <see cref="IReactionExportWriter"/>.
    /// </summary>
    public interface IReactionExportFilter : IExportFilter
    {
        /// <summary>The writer the reactions are written with; set before <see cref="Export"/>.</summary>
        IReactionExportWriter ExportWriter { get; set; }

        /// <summary>
        /// When true, reactions whose sample was skipped during the robot run are left out.
        /// </summary>
        bool IsFilterOnProcessedSamplesOnly { get; set; }

        /// <summary>
        /// Collects the reactions and writes them with the <see cref="ExportWriter"/>.
        /// </summary>
        void Export();
    }
}
