using System.Text;
using Draviza.Piro.AppController.ExportFilters;
using Draviza.Piro.StandardExportFilters.TextExportFilter.Writer;

namespace RocheCyclerExportFilter.Writer
{
    /// <summary>
    /// A cycler's plate file: each writer puts the reactions in its cycler's layout, with the
    /// target name chosen.
    /// </summary>
    public abstract class RocheCyclerExportWriter : CSVExportWriter
    {
        protected RocheCyclerExportWriter(string location, Encoding encoding)
            : base(location, encoding)
        {
        }

        public ReactionExportTargetName TargetName { get; set; }
    }
}
