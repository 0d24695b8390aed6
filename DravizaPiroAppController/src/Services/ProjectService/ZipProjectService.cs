/*
 * Reads and writes password-protected zip archives for project files, and can keep a project file
 * open read-only as a lock. Each archive holds one "project.xml" entry and, optionally, full and
 * short post-run report PDFs. When a caller asks for locking, the operation leaves _fileStream and
 * _zipInStream open with FileShare.Read, so other handles can read the file but not open it for
 * writing. UnLockFile releases those handles, and every read or write starts by releasing them.
 * _fileLocked keeps recording the lock even after UnLockFile, which lets the report readers
 * restore it when they finish.
 */
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using Draviza.Piro.Domain.Services;
using System.Security.Cryptography;
using Draviza.Common.Utils;
using System.Windows;

namespace Draviza.Piro.AppController.Services.ProjectService
{
    [Export(typeof(IZipProjectService))]
    public sealed class ZipProjectService : IZipProjectService, IDisposable
    {
        #region fields

        /// <summary>
        /// Entry names written into the archive and looked up by exact string comparison.
        /// </summary>
        private const String FullPostRunReportZipName = "postRunReport.pdf";
        private const String ShortPostRunReportZipName = "postRunReportShort.pdf";

        /// <summary>
        /// Set by whichever method last opened a file. While _fileLocked is true they hold the
        /// lock; otherwise they are closed or null.
        /// </summary>
        private ZipInputStream _zipInStream;
        private FileStream _fileStream;
        private bool _fileLocked;
        private bool _disposed = false;

        #endregion

        #region methods

        public void UnZip(MemoryStream memoryStreamOut, string path, string pwd, bool lockFile)
        {
            // Drops any lock from a previous load before opening path.
            UnLockFile();

            _fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            _zipInStream = new ZipInputStream(_fileStream);            
            // Only the first entry is read, so the project XML has to come first in the archive,
            // which is how Zip writes it.
            _zipInStream.GetNextEntry();
            _zipInStream.Password = pwd;

            int size;
            byte[] data = new byte[4096];

            // Copies 4096 bytes at a time. The final Read returns 0, which writes nothing and ends
            // the loop.
            do
            {
                size = _zipInStream.Read(data, 0, data.Length);
                memoryStreamOut.Write(data, 0, size);                
            }
            while (size > 0);

            // With lockFile true, both streams stay open with FileShare.Read until UnLockFile,
            // which keeps writers away from the file.
            if (!lockFile)
            {
                _zipInStream.Close();
                _zipInStream = null;

                _fileStream.Close();
                _fileStream = null;
            }

            _fileLocked = lockFile;

            memoryStreamOut.Flush();
            // Rewound so the caller reads the extracted XML from its start.
            memoryStreamOut.Position = 0;
        }

        /// <summary>
        /// Extracts bytes for the pdf post run report whithin the ppg project.
        /// </summary>
        /// <param name="projectPath"></param>
        /// <param name="pwd"></param>
        /// <returns></returns>
        public byte[] GetPdfPostRunReportBytes(string projectPath, string pwd, PostRunReportType reportType)
        {
            try
            {
                // The locked handles are closed so this method can reuse the fields. _fileLocked
                // stays true, so the outer finally reopens the lock afterwards.
                if (_fileLocked)
                {
                    UnLockFile();
                }

                String fileName = FullPostRunReportZipName;
                // OnlyErrorsAndWarnings selects the short report; any other type selects the full
                // one.
                if (reportType == PostRunReportType.OnlyErrorsAndWarnings)
                {
                    fileName = ShortPostRunReportZipName;
                }

                MemoryStream result = new MemoryStream();

                _fileStream = new FileStream(projectPath, FileMode.Open, FileAccess.Read, FileShare.Read);
                _zipInStream = new ZipInputStream(_fileStream);
                _zipInStream.Password = pwd;

                try
                {
                    ZipEntry zipEntry;
                    while ((zipEntry = _zipInStream.GetNextEntry()) != null)
                    {
                        if (zipEntry.Name == fileName)
                        {
                            int size;
                            byte[] data = new byte[4096];

                            do
                            {
                                size = _zipInStream.Read(data, 0, data.Length);
                                result.Write(data, 0, size);
                            }
                            while (size > 0);

                            result.Flush();
                            result.Position = 0;

                            // Returns on the first entry with the wanted name, and later entries
                            // are not read.
                            return result.ToArray(); // Success!
                        }
                    }

                    // Reached when no entry carries the wanted name.
                    return null; // Failure..
                }
                finally
                {
                    // Each close is wrapped separately so a failure in one does not skip the
                    // others.
                    try
                    {
                        _zipInStream.Close();
                    }
                    catch (Exception) { }

                    try
                    {
                        _fileStream.Close();
                    }
                    catch (Exception) { }

                    try
                    {
                        result.Close();
                    }
                    catch (Exception) { }
                }
            }
            finally
            {
                // Runs after both a return and an exception, and restores the read-only lock on
                // projectPath if one was held on entry.
                if (_fileLocked)
                {
                    _fileStream = new FileStream(projectPath, FileMode.Open, FileAccess.Read, FileShare.Read);
                    _zipInStream = new ZipInputStream(_fileStream);
                }
            }
        }

        /// <summary>
        /// Checks if the given ppg project has a pdf post run report whitin it archive..
        /// </summary>
        /// <param name="zipPath"></param>
        /// <param name="pwd"></param>
        /// <returns></returns>
        public bool HasPdfPostRunReport(string zipPath, string pwd)
        {
            try
            {
                if (_fileLocked)
                {
                    UnLockFile();
                }

                _fileStream = new FileStream(zipPath, FileMode.Open, FileAccess.Read, FileShare.Read);
                _zipInStream = new ZipInputStream(_fileStream);
                _zipInStream.Password = pwd;

                try
                {
                    ZipEntry zipEntry;
                    while ((zipEntry = _zipInStream.GetNextEntry()) != null)
                    {
                        // Only the full report name is checked, so an archive holding just the
                        // short report yields false.
                        if (zipEntry.Name == FullPostRunReportZipName)
                            return true;
                    }

                    return false;
                }
                finally
                {
                    try
                    {
                        _zipInStream.Close();
                    }
                    catch (Exception) { }

                    try
                    {
                        _fileStream.Close();
                    }
                    catch (Exception) { }
                }
            }
            finally
            {
                if (_fileLocked)
                {
                    _fileStream = new FileStream(zipPath, FileMode.Open, FileAccess.Read, FileShare.Read);
                    _zipInStream = new ZipInputStream(_fileStream);
                }
            }
        }

        public void Zip(MemoryStream memoryStreamIn, string path, string pwd, bool lockFile)
        {
            UnLockFile();

            // FileMode.Create truncates an existing file or creates a new one. FileShare.Read
            // still lets others read the file while it is being written.
            _fileStream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read);
            ZipOutputStream zipOutStream = new ZipOutputStream(_fileStream);
            zipOutStream.Password = pwd;
            // 9 is SharpZipLib's strongest compression level.
            zipOutStream.SetLevel(9);
                        
            byte[] data = new byte[4096];

            // Written as the first and only project entry, which UnZip relies on.
            ZipEntry entry = new ZipEntry("project.xml");
            zipOutStream.PutNextEntry(entry);

            try
            {
                int size;
                do
                {
                    // Reads from memoryStreamIn's current position, so the caller must leave the
                    // stream at the start of the XML.
                    size = memoryStreamIn.Read(data, 0, data.Length);
                    zipOutStream.Write(data, 0, size);
                }
                while (size > 0);                
            }
            finally
            {                
                try
                {
                    // Closing the zip stream finishes the archive. The inner finally still closes
                    // _fileStream if that throws.
                    zipOutStream.Close();
                }
                finally
                {
                    zipOutStream = null;

                    _fileStream.Close();
                    _fileStream = null;
                }
            }

            // Reopens the new archive read-only to hold the lock, as UnZip does.
            if (lockFile)
            {
                _fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                _zipInStream = new ZipInputStream(_fileStream);
            }

            _fileLocked = lockFile;
        }

        /// <summary>
        /// Same as Zip, plus up to two PDFs added after project.xml under the fixed report names. A
        /// null or empty source path leaves that report out.
        /// </summary>
        public void ZipProjectAndPostRunReportPdf(MemoryStream memoryStreamIn, string zipFilename,
            String fullPostRunReportPdfFilename, String shortPostRunReportPdfFilename, string pwd, bool lockFile)
        {
            UnLockFile();

            _fileStream = new FileStream(zipFilename, FileMode.Create, FileAccess.Write, FileShare.Read);
            ZipOutputStream zipOutStream = new ZipOutputStream(_fileStream);
            zipOutStream.Password = pwd;
            zipOutStream.SetLevel(9);

            byte[] data = new byte[4096];

            ZipEntry entry = new ZipEntry("project.xml");
            zipOutStream.PutNextEntry(entry);

            try
            {
                int size;
                do
                {
                    size = memoryStreamIn.Read(data, 0, data.Length);
                    zipOutStream.Write(data, 0, size);
                }
                while (size > 0);

                if (!String.IsNullOrEmpty(fullPostRunReportPdfFilename))
                {
                    AddFileToZip(fullPostRunReportPdfFilename, FullPostRunReportZipName, zipOutStream);
                }
                if (!String.IsNullOrEmpty(shortPostRunReportPdfFilename))
                {
                    AddFileToZip(shortPostRunReportPdfFilename, ShortPostRunReportZipName, zipOutStream);
                }
            }
            finally
            {
                try
                {
                    zipOutStream.Close();
                }
                finally
                {
                    zipOutStream = null;
                    try
                    {
                        // A failure here is ignored, unlike in Zip.
                        _fileStream.Close();
                    }
                    catch (Exception) { }

                    _fileStream = null;
                }
            }

            if (lockFile)
            {
                _fileStream = new FileStream(zipFilename, FileMode.Open, FileAccess.Read, FileShare.Read);
                _zipInStream = new ZipInputStream(_fileStream);
            }

            _fileLocked = lockFile;
        }

        /// <summary>
        /// Copies a file on disk into a new entry of the open archive. The entry is ended by the
        /// next PutNextEntry or when the zip stream is closed.
        /// </summary>
        private void AddFileToZip(String fileToAdd, String filenameInZip, ZipOutputStream zipOutStream)
        {
            byte[] buffer = new byte[4096];

            FileStream fs = new FileStream(fileToAdd, FileMode.Open);

            ZipEntry entry = new ZipEntry(filenameInZip);
            zipOutStream.PutNextEntry(entry);

            int bytesRead;
            do
            {
                bytesRead = fs.Read(buffer, 0, buffer.Length);
                zipOutStream.Write(buffer, 0, bytesRead);
            }
            while (bytesRead > 0);

            try
            {
                fs.Close();
                fs.Dispose();
            }
            catch (Exception) { }
        } 

        public void UnLockFile()
        {
            // Does nothing unless a lock is held. _fileLocked is left unchanged, which the report
            // readers rely on to restore the lock.
            if (_fileStream != null && _fileLocked)
            {
                if (_zipInStream != null)
                {
                    _zipInStream.Close();
                    _zipInStream = null;                
                }

                _fileStream.Close();
                _fileStream = null;
            }
        }

        public bool CanSave(string path)
        {
            FileStream fileStream;
            try
            {
                // Opening for write with FileShare.None fails if any other handle is open on the
                // file, including this service's own lock.
                fileStream = File.Open(path, FileMode.Open, FileAccess.Write, FileShare.None);
                fileStream.Close();
            }
            catch (FileNotFoundException)
            {
                // A missing file counts as savable because saving creates it.
                return true;
            }
            catch
            {
                // Any other failure means a handle or a permission blocks writing. The file is
                // still savable when the blocking handle is this service's lock on exactly this
                // path string.
                if (_fileStream != null)
                {
                    return _fileStream.Name == path && _fileLocked;
                }

                return false;
            }

            return true;
        }

        public void Dispose()
        {
            // Releases the lock once; later calls do nothing.
            if (!_disposed)
            {
                UnLockFile();
            }
            _disposed = true;
        }

        #endregion
    }
}
