using System.IO;
using Draviza.Piro.Domain;

namespace Draviza.Piro.Domain.Services
{
    /// <summary>
    /// Turns a project into its signed XML document and back.
    /// </summary>
    public interface IXMLProjectService
    {
        /// <summary>
        /// The XML version written into every saved file.
        /// </summary>
        int CurrentXMLVersion { get; }

        void SaveProject(MemoryStream outputStream, Project project, string version = null);

        int GetXMLVersionFromStream(MemoryStream memoryStream);

        Project LoadProject(MemoryStream memoryStream, string projectFilename, bool isOpenProjectFileFormat = false);

        Project CreateNewProject();
    }
}
