using System.Linq;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.ImportFilters.Reader
{
    /// <summary>
    /// SampleGroupColumnMap maps a CSV Column to a SampleGroup. If a sample appears in this column with a non empty value (e.g. "1"),
    /// it is a member of the sample group this map maps to.
    /// </summary>
    public class SampleGroupColumnMap
    {
        /// <summary>
        /// Gets or sets the sample group.
        /// </summary>
        /// <value>The sample group.</value>
        public SampleGroup SampleGroup { get; set; }

        /// <summary>
        /// Gets or sets the column.
        /// </summary>
        /// <value>The column.</value>
        public int Column { get; set; }

        /// <summary>
        /// Gets or sets the sample group name from import file. If this is set to null, this sample group is mapped directly to a column
        /// number and all samples with a non-empty value in this column are assigned to the sample group directly.
        /// This behaviour can also be accomplished by setting this property (SampleGroupNameFromImportFile) to the sample group name
        /// that had been used when exporting the sample into the CSV file. In this case the import algorithm scans all samples in the file
        /// for the given sample group name and adds all samples that contain this sample group name to the new sample group.
        /// </summary>
        /// <value>The sample group name from import file.</value>
        public string SampleGroupNameFromImportFile { get; set; }
       
        /// <summary>
        /// Initializes a new instance of the <see cref="SampleGroupColumnMap"/> class.
        /// </summary>
        /// <param name="sg">The sample group.</param>
        /// <param name="column">The column.</param>
        public SampleGroupColumnMap(SampleGroup sg, int column)
        {
            // Column is 1-based, so 1 means the first CSV field. CsvImportReader ignores values
            // below 1 and values beyond the row length.
            SampleGroup = sg;
            Column = column;
        }
    }
}
