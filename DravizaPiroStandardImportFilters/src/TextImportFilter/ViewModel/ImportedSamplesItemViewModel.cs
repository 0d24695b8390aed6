using System.Collections.Generic;
using System.Linq;
using Draviza.Piro.Domain;

namespace Draviza.Piro.StandardImportFilters.TextImportFilter.ViewModel
{
    /// <summary>
    /// One row of the import preview: a sample as it will be imported, with its well, name, id,
    /// concentration (as shown) and sample groups.
    /// </summary>
    public class ImportedSamplesItemViewModel
    {
        private readonly List<SampleGroup> _sampleGroups = new List<SampleGroup>();

        public string Name { get; set; }

        public string Id { get; set; }

        public string Concentration { get; set; }

        public string Well { get; set; }

        public CSVSampleImportViewModel Parent { get; set; }

        /// <summary>
        /// The names of the sample groups, as the preview shows them.
        /// </summary>
        public string SampleGroups
        {
            get { return string.Join(", ", _sampleGroups.Select(g => g.DisplayName)); }
        }

        public void AddSampleGroups(IEnumerable<SampleGroup> sampleGroups)
        {
            _sampleGroups.AddRange(sampleGroups);
        }

        /// <summary>
        /// As the sample's own check: a number (in the form the preview shows it), 0 for no
        /// concentration or at least 0.01.
        /// </summary>
        public bool ValidateConcentration()
        {
            double concentration;
            return double.TryParse(Concentration, out concentration) && (concentration == 0 || concentration >= 0.01);
        }
    }
}
