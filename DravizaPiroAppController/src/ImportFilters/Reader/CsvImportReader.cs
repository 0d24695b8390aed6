using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using LumenWorks.Framework.IO.Csv;
using Draviza.Piro.AppController.ImportFilters.Interfaces;
using System.Collections.ObjectModel;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.ImportFilters.Reader
{
    /// <summary>
    /// CsvImportReader can read CSV file, which provide additional import columns
    /// containing information, wheter a sample shall be assigned to a specific sample group or not
    /// </summary>
    public sealed class CsvImportReader :ITextImportReader, ISampleImportReader, IDisposable
    {
        private char _delimiter = ';';
        private char _quote = '"';
        private char _escape = '\\'; //this is actually the default, so we defined it here for clarity
        private bool _hasHeaders = false;
        /// <summary>
        /// These are 1-based data row numbers, kept sorted in ascending order so that MoveTo only
        /// ever moves forward.
        /// </summary>
        private List<int> _importRows = new List<int>();
        /// <summary>
        /// Column indices are 1-based, and -1 means the column is not imported. Read checks each
        /// one against the range 1..column count.
        /// </summary>
        private int _sampleNameColumn = -1;
        private int _sampleIdColumn = -1;
        private int _sampleConcentrationColumn = -1;
        private int _sampleWellColumn = -1;
        private CsvReader _csvReader;
        private int _columnCount;
        /// <summary>
        /// Defaults to ASCII, but the constructor always overwrites it with the encoding passed in.
        /// </summary>
        private System.Text.Encoding _encoding = System.Text.Encoding.ASCII;
        private TextReader _textReader;
        private string _location;
        private bool _disposed = false;
        private bool _areAllSamplesInOneGroup;
        private int _sampleGroupColumnNumber;
        private List<SampleGroup> _existingSampleGroups;
        private char _sampleGroupDelimiter = ' ';
        private List<SampleGroupColumnMap> _sampleGroupsToColumnMapping;

        private int _plateIdColumn = -1;




        /// <summary>
        /// Creates a new CsvImportReader instance
        /// </summary>
        /// <param name="location">Path to the file to import from</param>
        /// <param name="encoding">Encoding of the file to import from</param>
        public CsvImportReader(string location, System.Text.Encoding encoding)
        {
            _location = location;
            Encoding = encoding; 
        }

        /// <summary>
        /// Resets only the four sample columns. The plate id column, the group mapping and the
        /// import rows are kept.
        /// </summary>
        public void Init()
        {
            _sampleNameColumn = -1;
            _sampleIdColumn = -1;
            _sampleConcentrationColumn = -1;
            _sampleWellColumn = -1;
                
        }
 
        /// <summary>
        /// Gets or sets a value indicating whether all samples that are built from this import reader shall be assigned to one group.
        /// </summary>
        /// <value><c>true</c> if all samples in one group; otherwise, <c>false</c>.</value>
        public bool AreAllSamplesInOneGroup
        {
            get { return _areAllSamplesInOneGroup; }
            set { _areAllSamplesInOneGroup = value; }
        }

        /// <summary>
        /// Gets or sets the sample group column number.
        /// </summary>
        /// <value>The sample group column number.</value>
        public int SampleGroupColumnNumber
        {
            get { return _sampleGroupColumnNumber; }
            set { _sampleGroupColumnNumber = value; }
        }

        /// <summary>
        /// Gets or sets the sample group delimiter.
        /// </summary>
        /// <value>The sample group delimiter.</value>
        public char SampleGroupDelimiter
        {
            get { return _sampleGroupDelimiter; }
            set { _sampleGroupDelimiter = value; }
        }

        /// <summary>
        /// Gets or sets the existing sample groups.
        /// </summary>
        /// <value>The existing sample groups.</value>
        public IEnumerable<SampleGroup> ExistingSampleGroups
        {
            get { return _existingSampleGroups; }
            // The sequence is copied into a list, so later changes to the caller's sequence have
            // no effect. Passing null throws.
            set { _existingSampleGroups = value.ToList(); }
        }

        public List<int> ImportRows
        {
            // The list is sorted in place, which also reorders the caller's list. There is no
            // getter.
            set {
                _importRows = value; 
                _importRows.Sort();
            }
        }

        public int SampleNameColumn
        {
            get { return _sampleNameColumn; }
            set { _sampleNameColumn = value; }
        }

        public int SampleIdColumn
        {
            get { return _sampleIdColumn; }
            set { _sampleIdColumn = value; }
        }

        public int PlateIdColumn
        {
            get{ return _plateIdColumn; }
            set{ _plateIdColumn = value; }
        }

        public int SampleConcentrationColumn
        {
            get { return _sampleConcentrationColumn; }
            set { _sampleConcentrationColumn = value; }
        }

        public int SampleWellColumn
        {
            get { return _sampleWellColumn; }
            set { _sampleWellColumn = value; }
        }

        public IEnumerable<SampleGroupColumnMap> SampleGroupToColumnMapping
        {
            get { return _sampleGroupsToColumnMapping; }
            set { _sampleGroupsToColumnMapping = value.ToList(); }
        }

        /// <summary>
        /// Gets the number of columns found in the CSV file
        /// </summary>
        /// <value>The number of columns found in the CSV file</value>
        public int ColumnCount
        {
            get { return _columnCount; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the first line of the CSV file 
        /// is to be interpreted as a header line or as actual data.
        /// </summary>
        /// <value><c>true</c> if the first line of the file is to be interpreted as a header line; otherwise, <c>false</c>.</value>
        public bool HasHeaders
        {
            get { return _hasHeaders; }
            set { _hasHeaders = value; }
        }

        /// <summary>
        /// Gets or sets the delimiter that seperates two fields of a CSV file. 
        /// Defaults to ';' when not set.
        /// </summary>
        /// <value>The delimiter to separate two fields in a CSV file.</value>
        public char Delimiter
        {
            get { return _delimiter; }
            set { _delimiter = value; }
        }

        /// <summary>
        /// Gets or sets the quote that defines a quoted field of a CSV file. 
        /// Defaults to '"' when not set.
        /// </summary>
        /// <value>The quote character for field quoting in a CSV file.</value>
        public char Quote
        {
            get { return _quote; }
            set { _quote = value; }
        }

        /// <summary>
        /// Gets or sets the escape character for general escaping purposes in a CSV file. 
        /// Defaults to '\\' (backslash) when not set.
        /// </summary>
        /// <value>The escape character for strings in a CSV file.</value>
        public char Escape
        {
            get { return _escape; }
            set { _escape = value; }
        }


        public System.Text.Encoding Encoding
        {
            get { return _encoding; }
            set { _encoding = value; }
        }

        /// <summary>
        /// Determines how many import lines exist in CSV file 
        /// </summary>
        /// <returns>number of entries</returns>
        public int NumberOfEntries()
        {
            // Every record the CsvReader returns is counted, including a header line if HasHeaders
            // is false.
            int ret = 0;
            try
            {
                Open(_location, Encoding); 
                while (_csvReader.ReadNextRecord())
                {
                    ++ret;
                }
            }
            finally
            {
                Close();
            }
            return ret;
        }

        /// <summary>
        /// Reads all entries from CSV data source.
        /// </summary>
        /// <returns>ReadOnlyCollection of all samples from CSV data source.</returns>
        public ReadOnlyCollection<SampleImport> Read()
        {
            var arraySamples = new List<SampleImport>();

            try
            {
                string[] importObjectLine = null;

                // With no rows selected, Read returns an empty collection without opening the
                // file.
                if (_importRows.Count == 0)
                {
                    return arraySamples.AsReadOnly();
                }

                Open(_location, Encoding);

                foreach (int row in _importRows)
                {
                    // Subtracting 1 makes the 1-based row 0-based, and subtracting 1 again moves
                    // to the record before it, because ReadLine then advances by one. For example,
                    // row 3 goes to MoveTo(1) and ReadLine then reads record index 2.
                    _csvReader.MoveTo(row - 1 - 1);
                    importObjectLine = ReadLine();

                    if(importObjectLine == null)
                    {
                        // A row past the end of the file stops the whole import. The rows still to
                        // come, which are higher because of the sort, would be past the end too.
                        break;
                    }

                    SampleImport import = new SampleImport();

                    // Read sample name
                    if (SampleNameColumn > 0 && SampleNameColumn <= _columnCount)
                    {
                        import.DisplayName = importObjectLine[SampleNameColumn - 1];
                    }

                    // Read sample id
                    if (SampleIdColumn > 0 && SampleIdColumn <= _columnCount)
                    {
                        import.Id = importObjectLine[SampleIdColumn - 1];
                    }

                    // Read sample concentration
                    if (SampleConcentrationColumn > 0 && SampleConcentrationColumn <= _columnCount)
                    {
                        import.Concentration = importObjectLine[SampleConcentrationColumn - 1];
                        // An empty concentration cell is replaced with "1.0". A missing
                        // concentration column leaves the value unset.
                        if(string.IsNullOrEmpty(import.Concentration))
                        {
                          import.Concentration = "1.0";
                        }
                    }

                    // Read sample well
                    if (SampleWellColumn > 0 && SampleWellColumn <= _columnCount)
                    {
                        import.Well = importObjectLine[SampleWellColumn - 1];
                    }

                    // Read new plate id
                    if (PlateIdColumn > 0 && PlateIdColumn <= _columnCount)
                    {
                        import.NewPlateId = importObjectLine[PlateIdColumn - 1];
                    }

                    if (SampleGroupToColumnMapping != null)
                    {
                        foreach (SampleGroupColumnMap mapEntry in SampleGroupToColumnMapping)
                        {
                            // In single-column mode every map entry looks at the same group
                            // column, SampleGroupColumnNumber. Each entry is matched by its
                            // SampleGroupNameFromImportFile, and Column is not used.
                            if (AreAllSamplesInOneGroup)
                            {
                                // read all sample group names from column, and compare these to the mapping, which sample group does 
                                // belong to which sample group name
                                // read the sample group names as definied in the csv file, so the string parsing is done here.
                                MatchSampleGroupBasedOnGroupNamesInAColumn(importObjectLine[SampleGroupColumnNumber - 1], mapEntry, import);
                            }
                            else
                            {
                                int column = mapEntry.Column;
                                if (column <= importObjectLine.Length && importObjectLine.Length > 0 && column >= 1
                                    && !string.IsNullOrEmpty(importObjectLine[column - 1]))
                                {
                                    // Only "1" or "true" in any letter case counts as membership.
                                    // Other non-empty values are ignored.
                                    if (importObjectLine[column - 1] == "1" || importObjectLine[column - 1].ToLower() == "true")
                                    {
                                        var sampleGroup = mapEntry.SampleGroup;
                                        import.AddSampleGroup(sampleGroup);
                                    }
                                }
                            }
                        }
                    }

                    arraySamples.Add(import);
                }
            }
            finally
            {
                Close();
            }

            return arraySamples.AsReadOnly();
        }

        /// <summary>
        /// Matches sample group based on group names in a column.
        /// </summary>
        /// <param name="allSampleGroupsInColumn">All sample groups in column.</param>
        /// <param name="sgColumnMap">The sg column map.</param>
        /// <param name="import">The import.</param>
        private void MatchSampleGroupBasedOnGroupNamesInAColumn(string allSampleGroupsInColumn, SampleGroupColumnMap sgColumnMap, SampleImport import)
        {
            // The names in the cell are split on SampleGroupDelimiter, a space by default, so
            // group names that contain the delimiter cannot match. Empty pieces from doubled
            // delimiters are skipped.
            string[] sampleGroupNames = allSampleGroupsInColumn.Split(SampleGroupDelimiter);
            foreach (string singleGroupInColumn in sampleGroupNames)
            {
                if (!string.IsNullOrEmpty(singleGroupInColumn))
                {
                    // The names are compared ignoring case. A map entry whose
                    // SampleGroupNameFromImportFile is null throws here.
                    if (singleGroupInColumn.ToLower() == sgColumnMap.SampleGroupNameFromImportFile.ToLower())
                    {
                        import.AddSampleGroup(sgColumnMap.SampleGroup);
                    }
                }
            }

           
        }



        #region ITextImportReader members

        /// <summary>
        /// Close can be called repeatedly. After it runs, both readers are null, so ReadLine and
        /// RawCsvReader must not be used until Open is called again.
        /// </summary>
        public void Close()
        {
            if (_textReader != null)
            {
                _textReader.Close();
                _textReader.Dispose();
            }
            if (_csvReader!=null && !_csvReader.IsDisposed)
                _csvReader.Dispose();
            _textReader = null;
            _csvReader = null;
        }

        /// <summary>
        /// Reads all lines from the file at the configured location.
        /// </summary>
        /// <returns>All lines of current file.</returns>
        public string[] ReadRawData()
        {
            // Reads the file line by line without any CSV parsing, so quoted fields that span
            // several lines show up as separate lines.
            using (TextReader tr = new StreamReader(_location, Encoding))
            {
                var list = new List<string>();
                while (true)
                {
                    var line = tr.ReadLine();
                    if (line == null)
                        break;
                    list.Add(line);
                }
                return list.ToArray();
            }
        }

        /// <summary>
        /// Opens the TextReader with the path of location command.
        /// </summary>
        /// <param name="location">The location path.</param>
        private void Open(string location)
        {
            if (_textReader != null)
            {
                _textReader.Close();
                _textReader.Dispose();
                _textReader = null;
                if (_csvReader != null && !_csvReader.IsDisposed)
                    _csvReader.Dispose();
            }
            // The previous readers are released first, so that calling Open again does not leave
            // the file handle open.
            _textReader = new StreamReader(location, Encoding);
            // Lines starting with '#' are treated as comments and skipped, and field values are
            // kept untrimmed.
            _csvReader = new CsvReader(_textReader, HasHeaders, Delimiter, Quote, Escape, '#', ValueTrimmingOptions.None);
            _csvReader.MissingFieldAction = MissingFieldAction.ReplaceByEmpty;
            // FieldCount is taken from the first record, and every row read afterwards is cut or
            // padded to this width.
            _columnCount = _csvReader.FieldCount;
        }

        public void Open(string location, System.Text.Encoding encoding)
        {
            Encoding = encoding;
            Open(location);
        }

        public string[] ReadLine()
        {
            // Requires Open to have been called, because _csvReader is null otherwise. Returns
            // null at the end of the file.
            var success = _csvReader.ReadNextRecord();
            if (!success)
                return null;
            var result = new string[_columnCount];
            for (int i = 0; i < _columnCount; i++)
            {
                result[i] = _csvReader[i];
            }
            return result;
        }

        /// <summary>
        /// Gets the underlying CsvReader
        /// </summary>
        /// <value>The raw CSV reader.</value>
        public CsvReader RawCsvReader
        {
            get { return _csvReader; }
        }

        #endregion


        #region IDisposable Members

        /// <summary>
        /// The text reader is closed through Close, and only when it is still open. After the first
        /// call, Dispose does nothing.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                if (_csvReader != null && !_csvReader.IsDisposed)
                {
                    _csvReader.Dispose();
                    _csvReader = null;
                }
                if(_textReader!=null)
                    Close();
            }
           
            _disposed = true;
        }

        #endregion


    }
}
