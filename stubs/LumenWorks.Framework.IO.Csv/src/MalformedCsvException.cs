// Stands in for the LumenWorks CSV reader (not served): the error for a CSV text that cannot be parsed.
using System;

namespace LumenWorks.Framework.IO.Csv
{
    /// <summary>
    /// Thrown by the <see cref="CsvReader"/> when the text is not valid CSV: a quote that is never
    /// closed, text after a closing quote, or a record whose field count differs from the first
    /// record's.
    /// </summary>
    [Serializable]
    public class MalformedCsvException : Exception
    {
        public MalformedCsvException()
        {
        }

        public MalformedCsvException(string message)
            : base(message)
        {
        }

        public MalformedCsvException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
