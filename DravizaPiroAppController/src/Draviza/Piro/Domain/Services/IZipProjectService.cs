using System;
using System.IO;
using Draviza.Piro.AppController.Services.ProjectService;

namespace Draviza.Piro.Domain.Services
{
    /// <summary>
    /// Reads and writes the password-protected project archives, and can keep the file of the open
    /// project locked against other writers.
    /// </summary>
    public interface IZipProjectService
    {
        void UnZip(MemoryStream memoryStreamOut, string path, string pwd, bool lockFile);

        void Zip(MemoryStream memoryStreamIn, string path, string pwd, bool lockFile);

        void ZipProjectAndPostRunReportPdf(MemoryStream memoryStreamIn, string zipFilename,
            String fullPostRunReportPdfFilename, String shortPostRunReportPdfFilename, string pwd, bool lockFile);

        bool HasPdfPostRunReport(string zipPath, string pwd);

        byte[] GetPdfPostRunReportBytes(string projectPath, string pwd, PostRunReportType reportType);

        void UnLockFile();

        bool CanSave(string path);
    }
}
