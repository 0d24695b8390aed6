using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.ExportFilters
{
    /// <summary>
    /// One reaction as an export filter hands it to its writer: where it is, its reaction
    /// definition and mix, and its sample.
    /// </summary>
    public class ReactionExport
    {
        /// <summary>
        /// The well of the reaction (its position name, or the full display coordinate with the plate).
        /// </summary>
        public string Well { get; set; }

        /// <summary>
        /// The display coordinate of the reaction's position on its plate, e.g. "B12".
        /// </summary>
        public string Coordinate { get; set; }

        /// <summary>
        /// The reaction definition (master mix) of the reaction.
        /// </summary>
        public ReactionDefinition ReactionDefinition { get; set; }

        /// <summary>
        /// The name of the mix of the reaction definition, or an empty string.
        /// </summary>
        public string Mix { get; set; }

        /// <summary>
        /// The name of the reaction's sample.
        /// </summary>
        public string SampleName { get; set; }

        /// <summary>
        /// The id of the reaction's sample.
        /// </summary>
        public string SampleID { get; set; }

        /// <summary>
        /// The concentration of the reaction's sample, formatted for the export.
        /// </summary>
        public string Concentration { get; set; }

        /// <summary>
        /// The reaction content itself.
        /// </summary>
        public ReactionContent ReactionContent { get; set; }
    }
}
