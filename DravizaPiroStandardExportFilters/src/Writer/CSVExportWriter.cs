using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Draviza.Piro.AppController.ExportFilters;
using Draviza.Piro.AppController.ExportFilters.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.StandardExportFilters.TextExportFilter.Writer
{
    /// <summary>
    /// Writes the reactions as separated text. With all reaction columns: one line per sample and one
    /// column per reaction definition, holding the wells of the sample's reactions; with a single
    /// reaction column: one line per reaction (well, sample id and name, concentration, reaction).
    /// With plate information the wells carry their plate's coordinate, and one line per plate
    /// (coordinate and name) comes first.
    /// </summary>
    public class CSVExportWriter : IReactionExportWriter
    {
        protected string _location;

        public CSVExportWriter(string location, Encoding encoding)
        {
            _location = location;
            Encoding = encoding;
        }

        public Encoding Encoding { get; private set; }

        public string Delimiter { get; set; }

        public bool HasHeaders { get; set; }

        public bool HasPlateInfos { get; set; }

        public bool IsSingleReactionColumn { get; set; }

        public virtual void Write(List<ReactionExport> reactionExports)
        {
            var lines = new List<IEnumerable<string>>();
            if (HasPlateInfos)
            {
                lines.AddRange(reactionExports.Select(r => r.ReactionContent.Well.Position.Plate).Distinct()
                    .Select(plate => new[] { "Plate", plate.DisplayCoordinate, plate.DisplayName }));
            }
            if (IsSingleReactionColumn)
            {
                if (HasHeaders)
                {
                    lines.Add(new[] { "Well", "Sample ID", "Sample name", "Concentration", "Reaction" });
                }
                lines.AddRange(reactionExports.Select(r => new[] { Well(r), r.SampleID, r.SampleName, r.Concentration, r.ReactionDefinition.DisplayName }));
            }
            else
            {
                List<ReactionDefinition> definitions = reactionExports.Select(r => r.ReactionDefinition).Distinct().ToList();
                if (HasHeaders)
                {
                    lines.Add(new[] { "Sample ID", "Sample name" }.Concat(definitions.Select(d => d.DisplayName)));
                }
                lines.AddRange(reactionExports.GroupBy(r => r.ReactionContent.SampleContent).Select(sample => new[] { sample.First().SampleID, sample.First().SampleName }
                    .Concat(definitions.Select(d => string.Join(" ", sample.Where(r => r.ReactionDefinition == d).Select(Well))))));
            }
            File.WriteAllLines(_location, lines.Select(line => string.Join(Delimiter, line)), Encoding);
        }

        private string Well(ReactionExport reactionExport)
        {
            return HasPlateInfos ? reactionExport.Well : reactionExport.Coordinate;
        }
    }
}
