using System.Text;

namespace Draviza.Piro.AppController.ImportFilters.Interfaces
{
    /// <summary>
    /// A sample reader for text files, which can also hand out the file's lines: raw, or split
    /// into fields one record at a time between <see cref="Open"/> and <see cref="Close"/>.
    /// </summary>
    public interface ITextImportReader : ISampleImportReader
    {
        /// <summary>
        /// Opens the file for reading with <see cref="ReadLine"/>.
        /// </summary>
        void Open(string location, Encoding encoding);

        /// <summary>
        /// Reads the fields of the next record of the opened file; null at the end of the file.
        /// </summary>
        string[] ReadLine();

        /// <summary>
        /// Closes the opened file.
        /// </summary>
        void Close();

        /// <summary>
        /// Reads all lines of the file as they are.
        /// </summary>
        string[] ReadRawData();
    }
}
