// Stands in for the LumenWorks CSV reader (not served): which field values are trimmed.
using System;

namespace LumenWorks.Framework.IO.Csv
{
    /// <summary>
    /// Tells which field values the <see cref="CsvReader"/> trims of leading and trailing spaces
    /// and tabs.
    /// </summary>
    [Flags]
    public enum ValueTrimmingOptions
    {
        /// <summary>No value is trimmed.</summary>
        None = 0,

        /// <summary>Values that are not quoted are trimmed.</summary>
        UnquotedOnly = 1,

        /// <summary>The text inside quotes is trimmed.</summary>
        QuotedOnly = 2,

        /// <summary>All values are trimmed.</summary>
        All = UnquotedOnly | QuotedOnly
    }
}
