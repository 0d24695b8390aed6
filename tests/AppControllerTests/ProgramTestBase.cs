using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain.Services;

namespace Draviza.Piro.AppController.Tests
{
    /// <summary>
    /// A test on the application controller and the project service as the program composes them,
    /// with a folder of its own for the files it writes.
    /// </summary>
    public abstract class ProgramTestBase : IDisposable
    {
        protected readonly CompositionContainer _container;
        protected readonly IApplicationController _applicationController;
        protected readonly IProjectService _projectService;
        protected readonly string _folder;

        protected ProgramTestBase()
        {
            _container = TestEnvironment.Compose();
            _applicationController = _container.GetExportedValue<IApplicationController>();
            _projectService = _container.GetExportedValue<IProjectService>();
            _folder = Path.Combine(Path.GetTempPath(), GetType().Name + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // A new project releases the lock the zip service keeps on the last saved or opened file.
            _applicationController.NewProject();
            _container.Dispose();
            Directory.Delete(_folder, true);
        }
    }
}
