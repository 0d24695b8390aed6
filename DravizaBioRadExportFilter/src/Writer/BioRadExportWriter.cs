/*
 * Writes reaction exports as a delimited text file with columns row, column, target name and
 * sample name. Rows are first sorted by the target kind: master mix by reaction definition name,
 * mix by mix name, otherwise kept in input order. Row and column come from splitting each well's
 * coordinate. If closing the file fails, the partial file is deleted and the error is raised
 * again.
 */
using System.IO;
using System.Linq;
using System.Text;
using Draviza.Piro.AppController.ExportFilters;
using System.Collections.Generic;
using Draviza.Piro.AppController.Services;
using RocheCyclerExportFilter.ViewModel;
using RocheCyclerExportFilter.Writer;

namespace Draviza.BioRadExportFilter.Writer
{
    public class BioRadExportWriter : RocheCyclerExportWriter
    {
        public BioRadExportWriter(string location, Encoding encoding)
            : base(location, encoding)
        {
        }

        public override void Write(List<ReactionExport> reactionExports)
        {
            // Returns before the stream is opened, so an empty export neither creates nor
            // overwrites a file.
            if (reactionExports.Count < 1) return;

            var fileData = new List<ReactionExport>();

            if (TargetName == ReactionExportTargetName.MasterMix)
            {
                // OrderBy is stable, so wells with the same name keep their plate order.
                fileData = reactionExports
                    .OrderBy(x => x.ReactionDefinition.DisplayName)
                    .ToList();
            }
            else if (TargetName == ReactionExportTargetName.Mix)
            {
                fileData = reactionExports
                    .OrderBy(x => x.Mix)
                    .ToList();
            }
            else
            {
                fileData = reactionExports.ToList();
            }

            TextWriter w = new StreamWriter(_location, false, Encoding);
            try
            {
                if (HasHeaders)
                {
                    var header = "Row";
                    header += Delimiter;
                    header += "Column";
                    header += Delimiter;
                    header += "*Target Name";
                    header += Delimiter;
                    header += "*Sample Name";
                    w.WriteLine(header);
                }

                foreach (var reactionExport in fileData)
                {
                    var line = "";
                    // Row is the first character and column the rest, e.g. "B7" gives B and 7; a
                    // one-character coordinate leaves column empty.
                    var row = reactionExport.Coordinate[0];
                    var column = string.Empty;
                    if (reactionExport.Coordinate.Length > 1)
                    {
                        column = reactionExport.Coordinate.Substring(1);
                    }
                    // Row is a char, so ToString keeps + a string concatenation rather than
                    // character arithmetic.
                    line += row + Delimiter.ToString();
                    line += column + Delimiter;

                    if (TargetName == ReactionExportTargetName.MasterMix)
                    {
                        line += reactionExport.ReactionDefinition.DisplayName + Delimiter;
                    }
                    else if (TargetName == ReactionExportTargetName.Mix)
                    {
                        line += reactionExport.Mix + Delimiter;
                    }
                    else
                    {
                        // Writes only the delimiter, leaving an empty target field so every line
                        // keeps the header's four columns.
                        line += Delimiter;
                    }
                    line += reactionExport.SampleName;
                    w.WriteLine(line);
                }
            }

            finally
            {
                try
                {
                    w.Close();
                }
                catch (IOException ex)
                {
                    try
                    {
                        if (File.Exists(_location))
                        {
                            File.Delete(_location);
                        }
                    }
                    finally
                    {
                        // Thrown from the finally so it is raised whether or not the delete
                        // succeeds, wrapping the close error.
                        throw new IOException(ex.Message, ex); //throw after the delete, must be allowed to fail
                    }
                }
            }
        }
    }
}
