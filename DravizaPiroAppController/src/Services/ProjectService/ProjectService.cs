/*
 * Loads and saves Project objects either as plain XML files or as password-protected zip archives,
 * choosing by the path's extension. The XML service turns projects into XML streams and back, and
 * the zip service packs those streams into archives and can keep the project file open read-only
 * as a lock. Loading decides whether to lock from CanSave and the path. Saving releases that lock
 * before overwriting and takes it again afterwards. Every call here shares the zip service's
 * state, which covers at most one open file.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Draviza.Piro.AppController.Services.BrandingService;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Services;

namespace Draviza.Piro.AppController.Services.ProjectService
{
    [Export(typeof(IProjectService))]
    public class ProjectService : IProjectService
    {
        /// <summary>
        /// Filled by MEF composition or through the XmlProjectService setter; all serialization and
        /// parsing of projects goes through it.
        /// </summary>
        [Import]
        private IXMLProjectService _xmlProjectService;

        [Import]
        private IZipProjectService _zipProjectService;

        /// <summary>
        /// Passed to every zip operation below, so reading and writing use the same value.
        /// </summary>
        private String _zipPwd = "<ZIP_PASSWORD>";

        public void AddProject(Project project)
        {
            // Projects are only loaded or saved by path in this service; this member always
            // throws.
            throw new NotSupportedException();
        }

        public int CurrentXMLVersion
        {
            get { return _xmlProjectService.CurrentXMLVersion; }
        }

        public int GetXMLVersionFromFile(string fileLocation)
        {
            MemoryStream memoryStream = null;
            try
            {
                // A path ending with the XML extension (compared in lower case) is read directly;
                // any other path is treated as a zip archive.
                if (fileLocation.ToLower().EndsWith(Branding.XmlFileType))
                {
                    memoryStream = new MemoryStream(File.ReadAllBytes(fileLocation));
                }
                else
                {
                    memoryStream = new MemoryStream();
                    // lockFile is false, so the archive is closed right after its first entry is
                    // read and asking for the version never leaves the file locked.
                    _zipProjectService.UnZip(memoryStream, fileLocation, _zipPwd, false);
                }

                return _xmlProjectService.GetXMLVersionFromStream(memoryStream);
            }
            finally
            {
                // Null only when File.ReadAllBytes threw before the stream was created.
                if (memoryStream != null)
                {
                    memoryStream.Close();
                }
            }
        }

        public Project LoadProject(string projectLocation)
        {
            // Checked before UnZip, which drops any existing lock. If this service already holds
            // the lock on this same path, CanSave still reports true.
            bool canSave = _zipProjectService.CanSave(projectLocation);
            // Locking is only wanted for writable files that are neither the default project nor a
            // template. For example, a read-only archive, or a path containing DefaultProject
            // followed by the project file type, is unzipped and closed again at once.
            bool lockFile = canSave && !Regex.Match(projectLocation, @"^.*DefaultProject\" + Branding.ProjectFileType).Success && !projectLocation.ToLower().EndsWith(Branding.TemplateFileType);

            Project project;

            MemoryStream memoryStream = null;

            if (projectLocation.ToLower().EndsWith(Branding.XmlFileType))
            {
                memoryStream = new MemoryStream(System.IO.File.ReadAllBytes(projectLocation));
            }
            else
            {
                memoryStream = new MemoryStream();
                _zipProjectService.UnZip(memoryStream, projectLocation, _zipPwd, lockFile);
            }

            // The last argument tells the XML service whether the source was a plain XML file
            // rather than an archive.
            project = _xmlProjectService.LoadProject(memoryStream, projectLocation, projectLocation.ToLower().EndsWith(Branding.XmlFileType));

            // Default projects keep whatever ProjectLocation the XML service gave them instead of
            // the path they were loaded from.
            if (!Regex.Match(projectLocation, @"^.*DefaultProject\" + Branding.ProjectFileType).Success)
            {
                project.ProjectLocation = projectLocation;
            }
            project.CanSave = canSave;

            // Loading from a template clears every plate's PlateId, so the new project starts
            // without the template's plate identifiers.
            if (projectLocation.ToLower().EndsWith(Branding.TemplateFileType))
            {
                foreach (var plate in project.Robot.BasePlate.Plates)
                {
                    plate.PlateId = string.Empty;
                }
            }

            return project;
        }

        public void SaveProject(Project project, string projectLocation, String version = null)
        {
            MemoryStream memoryStream = new MemoryStream();
            try
            {
                // Set before serialization so the XML service sees the target path.
                project.ProjectLocation = projectLocation;

                _xmlProjectService.SaveProject(memoryStream, project, version);

                // WriteTo copies the whole buffer regardless of the stream position, whereas Zip
                // reads from the current position onwards.
                if (projectLocation.ToLower().EndsWith(Branding.XmlFileType))
                {
                    using (FileStream fileStream = new FileStream(projectLocation, FileMode.Create, FileAccess.Write))
                    {
                        memoryStream.WriteTo(fileStream);
                    }
                }
                else
                {
                    // Releases the lock this service may hold on the loaded archive so the file at
                    // projectLocation can be recreated.
                    if (project.CanSave)
                    {
                        _zipProjectService.UnLockFile();
                    }

                    // Same locking rule as in LoadProject, without the writability check.
                    bool lockFile = !Regex.Match(projectLocation, @"^.*DefaultProject\" + Branding.ProjectFileType).Success && !projectLocation.ToLower().EndsWith(Branding.TemplateFileType);

                    _zipProjectService.Zip(memoryStream, projectLocation, _zipPwd, lockFile);
                }

                // Not reached if serialization or writing throws, so CanSave keeps its previous
                // value in that case. After a successful save, the next save releases the lock
                // before writing.
                project.CanSave = true;
            }
            finally
            {
                memoryStream.Close();
            }
        }

        /// <summary>
        /// Same steps as SaveProject, but the archive also receives the full and short post-run
        /// report PDFs. A null or empty PDF path leaves that report out, and XML targets ignore
        /// both PDFs.
        /// </summary>
        public void SaveProjectAndPostRunReport(Project project, string projectLocation,
            String fullPostRunReportPdfLocation, String shortPostRunReportPdfLocation, String version = null)
        {
            MemoryStream memoryStream = new MemoryStream();
            try
            {
                project.ProjectLocation = projectLocation;

                _xmlProjectService.SaveProject(memoryStream, project, version);

                if (projectLocation.ToLower().EndsWith(Branding.XmlFileType))
                {
                    using (FileStream fileStream = new FileStream(projectLocation, FileMode.Create, FileAccess.Write))
                    {
                        memoryStream.WriteTo(fileStream);
                    }
                }
                else
                {
                    if (project.CanSave)
                    {
                        _zipProjectService.UnLockFile();
                    }

                    bool lockFile = !Regex.Match(projectLocation, @"^.*DefaultProject\" + Branding.ProjectFileType).Success && !projectLocation.ToLower().EndsWith(Branding.TemplateFileType);

                    _zipProjectService.ZipProjectAndPostRunReportPdf(memoryStream, projectLocation, fullPostRunReportPdfLocation, shortPostRunReportPdfLocation, _zipPwd, lockFile);
                }

                project.CanSave = true;
            }
            finally
            {
                memoryStream.Close();
            }
        }

        public bool HasPdfPostRunReport(String projectPath)
        {
            return _zipProjectService.HasPdfPostRunReport(projectPath, _zipPwd);
        }

        /// <summary>
        /// reportType picks the short or full PDF, and null comes back when the archive has no such
        /// entry.
        /// </summary>
        public byte[] GetPdfPostRunReportBytes(String projectPath, PostRunReportType reportType)
        {
            return _zipProjectService.GetPdfPostRunReportBytes(projectPath, _zipPwd, reportType);
        }

        public virtual Project CreateNewProject()
        {
            // Releases the lock on any previously loaded archive before the new, unsaved project
            // replaces it.
            _zipProjectService.UnLockFile();

            return _xmlProjectService.CreateNewProject();
        }

        /// <summary>
        /// These setters let the MEF imports be replaced by hand, for example with other
        /// implementations.
        /// </summary>
        public IXMLProjectService XmlProjectService
        {
            set
            {
                _xmlProjectService = value;
            }
        }

        public IZipProjectService ZipProjectService
        {
            set
            {
                _zipProjectService = value;
            }
        }
    }
}
