// Stands in for the LumenWorks CSV reader (not served): a forward-only reader of CSV records.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace LumenWorks.Framework.IO.Csv
{
    /// <summary>
    /// Reads CSV records one after the other from a <see cref="TextReader"/>.
    /// Fields are separated by the delimiter; a field that starts with the quote character runs to
    /// the matching closing quote and may hold delimiters and line breaks. Inside a quoted field
    /// the escape character makes the next character literal (when escape and quote are the same
    /// character, a doubled quote stands for one quote). Lines that start with the comment
    /// character and empty lines are skipped. The first record fixes the field count; every other
    /// record must have as many fields. With headers, the first record holds the field names and
    /// is not counted as a data record.
    /// </summary>
    public class CsvReader : IDisposable
    {
        /// <summary>The quote character used when none is given.</summary>
        private const char DefaultQuote = '"';

        /// <summary>The escape character used when none is given: a doubled quote.</summary>
        private const char DefaultEscape = '"';

        /// <summary>The comment character used when none is given.</summary>
        private const char DefaultComment = '#';

        private readonly TextReader _reader;
        private readonly bool _hasHeaders;
        private readonly char _delimiter;
        private readonly char _quote;
        private readonly char _escape;
        private readonly char _comment;
        private readonly ValueTrimmingOptions _trimmingOptions;

        private bool _initialized;
        private bool _eof;
        private int _fieldCount;
        private string[] _fieldHeaders = new string[0];
        private string[] _currentRecord;
        private List<string> _cachedFirstRecord;
        private long _currentRecordIndex = -1;
        private bool _isDisposed;

        /// <summary>
        /// A reader with the default quote ("), escape (a doubled quote) and comment (#), trimming
        /// unquoted values.
        /// </summary>
        public CsvReader(TextReader reader, bool hasHeaders, char delimiter)
            : this(reader, hasHeaders, delimiter, DefaultQuote, DefaultEscape, DefaultComment, ValueTrimmingOptions.UnquotedOnly)
        {
        }

        public CsvReader(TextReader reader, bool hasHeaders, char delimiter, char quote, char escape, char comment, ValueTrimmingOptions trimmingOptions)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            _reader = reader;
            _hasHeaders = hasHeaders;
            _delimiter = delimiter;
            _quote = quote;
            _escape = escape;
            _comment = comment;
            _trimmingOptions = trimmingOptions;
        }

        /// <summary>
        /// Whether the first record is read as the field names.
        /// </summary>
        public bool HasHeaders
        {
            get { return _hasHeaders; }
        }

        /// <summary>
        /// The number of fields of the first record of the text (0 for an empty text). Asking for
        /// it before the first <see cref="ReadNextRecord"/> reads the first record without
        /// consuming it.
        /// </summary>
        public int FieldCount
        {
            get
            {
                EnsureInitialized();
                return _fieldCount;
            }
        }

        /// <summary>
        /// What a record with fewer fields than the first gives: an error (the default) or empty
        /// fields.
        /// </summary>
        public MissingFieldAction MissingFieldAction { get; set; }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// The field at the given index of the current record.
        /// </summary>
        public string this[int field]
        {
            get
            {
                if (_currentRecord == null)
                    throw new InvalidOperationException("No current record: call ReadNextRecord first.");
                if (field < 0 || field >= _currentRecord.Length)
                    throw new ArgumentOutOfRangeException("field", field, "The field index is out of range.");
                return _currentRecord[field];
            }
        }

        /// <summary>
        /// The field names read from the first record; an empty array when the reader has no
        /// headers.
        /// </summary>
        public string[] GetFieldHeaders()
        {
            EnsureInitialized();
            return (string[])_fieldHeaders.Clone();
        }

        /// <summary>
        /// Moves to the next data record. Returns false at the end of the text.
        /// </summary>
        /// <exception cref="MalformedCsvException">The record is not valid CSV or its field count
        /// differs from the first record's.</exception>
        public bool ReadNextRecord()
        {
            CheckDisposed();
            EnsureInitialized();

            List<string> record;
            if (_cachedFirstRecord != null)
            {
                record = _cachedFirstRecord;
                _cachedFirstRecord = null;
            }
            else
            {
                record = _eof ? null : ParseRecord();
            }

            if (record == null)
            {
                _eof = true;
                _currentRecord = null;
                return false;
            }

            _currentRecordIndex++;

            while (record.Count < _fieldCount && MissingFieldAction == MissingFieldAction.ReplaceByEmpty)
                record.Add(string.Empty);

            if (record.Count != _fieldCount)
            {
                throw new MalformedCsvException(string.Format(
                    "Record {0} has {1} fields, but the first record has {2}.",
                    _currentRecordIndex, record.Count, _fieldCount));
            }

            _currentRecord = record.ToArray();
            return true;
        }

        /// <summary>
        /// Reads forward to the data record with the given index. The reader cannot go back:
        /// for an index before the current record it returns false without moving.
        /// Returns false as well when the text ends first.
        /// </summary>
        public bool MoveTo(long record)
        {
            if (record < _currentRecordIndex)
                return false;

            long offset = record - _currentRecordIndex;
            while (offset > 0)
            {
                if (!ReadNextRecord())
                    return false;
                offset--;
            }
            return true;
        }

        /// <summary>
        /// Releases the underlying text reader.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
                return;
            _reader.Dispose();
            _isDisposed = true;
        }

        private void CheckDisposed()
        {
            if (_isDisposed)
                throw new ObjectDisposedException(GetType().FullName);
        }

        /// <summary>
        /// Reads the first record, which fixes the field count: as the headers, or kept for the
        /// first <see cref="ReadNextRecord"/> when there are no headers.
        /// </summary>
        private void EnsureInitialized()
        {
            if (_initialized)
                return;
            _initialized = true;

            List<string> first = ParseRecord();
            if (first == null)
            {
                _eof = true;
                _fieldCount = 0;
                return;
            }

            _fieldCount = first.Count;
            if (_hasHeaders)
            {
                _fieldHeaders = first.ToArray();
            }
            else
            {
                _cachedFirstRecord = first;
            }
        }

        private bool IsWhiteSpace(int c)
        {
            return c != _delimiter && (c == ' ' || c == '\t');
        }

        private static bool IsLineEnd(int c)
        {
            return c == '\r' || c == '\n';
        }

        /// <summary>
        /// Consumes a line break: \r\n, \n or \r.
        /// </summary>
        private void ReadLineEnd()
        {
            int c = _reader.Read();
            if (c == '\r' && _reader.Peek() == '\n')
                _reader.Read();
        }

        /// <summary>
        /// Parses the next record, skipping empty and comment lines. Returns null at the end of the
        /// text.
        /// </summary>
        private List<string> ParseRecord()
        {
            // Skip empty lines and comment lines.
            while (true)
            {
                int c = _reader.Peek();
                if (c == -1)
                    return null;
                if (IsLineEnd(c))
                {
                    ReadLineEnd();
                    continue;
                }
                if (c == _comment)
                {
                    _reader.ReadLine();
                    continue;
                }
                break;
            }

            var fields = new List<string>();
            while (true)
            {
                fields.Add(ParseField(fields.Count));

                int c = _reader.Peek();
                if (c == _delimiter)
                {
                    _reader.Read();
                    continue;
                }
                if (IsLineEnd(c))
                    ReadLineEnd();
                // c is -1 here at the end of the text.
                return fields;
            }
        }

        /// <summary>
        /// Parses one field and leaves the reader on the delimiter, the line break or the end of
        /// the text that follows it.
        /// </summary>
        private string ParseField(int fieldIndex)
        {
            var leading = new StringBuilder();
            if ((_trimmingOptions & ValueTrimmingOptions.UnquotedOnly) != 0)
            {
                while (IsWhiteSpace(_reader.Peek()))
                    leading.Append((char)_reader.Read());
            }

            if (_reader.Peek() == _quote)
            {
                _reader.Read();
                return ParseQuotedField(fieldIndex);
            }

            var value = new StringBuilder();
            value.Append(leading);
            while (true)
            {
                int c = _reader.Peek();
                if (c == -1 || c == _delimiter || IsLineEnd(c))
                    break;
                value.Append((char)_reader.Read());
            }

            string result = value.ToString();
            if ((_trimmingOptions & ValueTrimmingOptions.UnquotedOnly) != 0)
                result = result.Trim(' ', '\t');
            return result;
        }

        /// <summary>
        /// Parses a quoted field whose opening quote has been read.
        /// </summary>
        private string ParseQuotedField(int fieldIndex)
        {
            var value = new StringBuilder();
            while (true)
            {
                int c = _reader.Read();
                if (c == -1)
                {
                    throw new MalformedCsvException(string.Format(
                        "The quoted field {0} of record {1} is not closed.", fieldIndex, _currentRecordIndex + 1));
                }

                if (c == _escape && (_escape != _quote || _reader.Peek() == _quote))
                {
                    // The next character is taken literally.
                    int next = _reader.Read();
                    if (next == -1)
                    {
                        throw new MalformedCsvException(string.Format(
                            "The quoted field {0} of record {1} is not closed.", fieldIndex, _currentRecordIndex + 1));
                    }
                    value.Append((char)next);
                    continue;
                }

                if (c == _quote)
                    break;

                value.Append((char)c);
            }

            // After the closing quote only spaces may come before the delimiter or the line end.
            while (IsWhiteSpace(_reader.Peek()))
                _reader.Read();

            int after = _reader.Peek();
            if (after != -1 && after != _delimiter && !IsLineEnd(after))
            {
                throw new MalformedCsvException(string.Format(
                    "Unexpected character '{0}' after the closing quote of field {1} of record {2}.",
                    (char)after, fieldIndex, _currentRecordIndex + 1));
            }

            string result = value.ToString();
            if ((_trimmingOptions & ValueTrimmingOptions.QuotedOnly) != 0)
                result = result.Trim(' ', '\t');
            return result;
        }
    }
}
