using System.Collections.Generic;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.ImportFilters
{
    /// <summary>
    /// One sample read by an import reader, as text from the import file: name, id,
    /// concentration, target well, the id of the plate it comes on, and the sample groups it is to
    /// join. Name and id whose column is not imported are empty, the other values null.
    /// </summary>
    public class SampleImport
    {
        private readonly List<SampleGroup> _sampleGroups = new List<SampleGroup>();

        /// <summary>
        /// The name of the sample.
        /// </summary>
        public string DisplayName { get; set; } = string.Empty;

        /// <summary>
        /// The id of the sample.
        /// </summary>
        public string Id { get; set; } = string.Empty;

        /// <summary>
        /// The concentration, as written in the file (en-US number format).
        /// </summary>
        public string Concentration { get; set; }

        /// <summary>
        /// The well the sample is put into, as a well name with plate, e.g. "P1.A1".
        /// </summary>
        public string Well { get; set; }

        /// <summary>
        /// The id (barcode) of the plate the sample comes on, read from the file.
        /// </summary>
        public string NewPlateId { get; set; }

        /// <summary>
        /// The sample groups the sample is to join, in the order they were added.
        /// </summary>
        public IEnumerable<SampleGroup> SampleGroups
        {
            get { return _sampleGroups.AsReadOnly(); }
        }

        /// <summary>
        /// Adds a sample group the sample is to join; a group already added is not added twice.
        /// </summary>
        public void AddSampleGroup(SampleGroup sampleGroup)
        {
            if (!_sampleGroups.Contains(sampleGroup))
            {
                _sampleGroups.Add(sampleGroup);
            }
        }

        /// <summary>
        /// Removes all sample groups.
        /// </summary>
        public void ClearSampleGroups()
        {
            _sampleGroups.Clear();
        }
    }
}
