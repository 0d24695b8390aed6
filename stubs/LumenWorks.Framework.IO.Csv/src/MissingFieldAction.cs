// Stands in for the LumenWorks CSV reader (not served): what the reader does with a record that has too few fields.
namespace LumenWorks.Framework.IO.Csv
{
    /// <summary>
    /// Tells the <see cref="CsvReader"/> what to do when a record has fewer fields than the first.
    /// </summary>
    public enum MissingFieldAction
    {
        /// <summary>The record is refused with a <see cref="MalformedCsvException"/>.</summary>
        ParseError = 0,

        /// <summary>The missing fields read as empty strings.</summary>
        ReplaceByEmpty = 1
    }
}
