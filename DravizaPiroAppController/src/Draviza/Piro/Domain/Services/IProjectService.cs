using System;
using Draviza.Piro.AppController.Services.ProjectService;
using Draviza.Piro.Domain;

namespace Draviza.Piro.Domain.Services
{
    /// <summary>
    /// Loads, saves and creates projects. Files with the XML extension are plain XML; every other
    /// project file is a password-protected zip archive holding the project XML and, after a run,
    /// the post-run reports.
    /// </summary>
    public interface IProjectService
    {
        void AddProject(Project project);

        /// <summary>
        /// The XML version written into every saved file.
        /// </summary>
        int CurrentXMLVersion { get; }

        int GetXMLVersionFromFile(string fileLocation);

        Project LoadProject(string projectLocation);

        void SaveProject(Project project, string projectLocation, String version = null);

        void SaveProjectAndPostRunReport(Project project, string projectLocation,
            String fullPostRunReportPdfLocation, String shortPostRunReportPdfLocation, String version = null);

        bool HasPdfPostRunReport(String projectPath);

        byte[] GetPdfPostRunReportBytes(String projectPath, PostRunReportType reportType);

        Project CreateNewProject();
    }
}
