/*
 * Checks the start path: a project saved through the project service is given to
 * UseCaseController.Run, which must show the main window bound to the container's main view model
 * and load that file as the current project, plate included.
 */
using System.IO;
using System.Linq;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Services;
using Draviza.Piro.Domain.Tests;
using Draviza.Piro.ViewModels.Controllers;
using Draviza.Piro.ViewModels.ViewModels;
using Xunit;

namespace Draviza.Piro.ViewModels.Tests
{
    public class StartTests : ProgramTestBase
    {
        [Fact]
        public void Run_ShowsTheMainWindowWithItsModel_AndOpensTheProjectGiven()
        {
            string path = Path.Combine(_folder, "Setup.piro");
            FluidPlate plate;
            var project = TestDeck.CreateProjectWithPlate(out plate);
            _container.GetExportedValue<IProjectService>().SaveProject(project, path);

            // Run receives the file as the start argument.
            _container.GetExportedValue<UseCaseController>().Run(path);

            Assert.True(_mainWindow.IsShown);
            // The window's DataContext is the same shared instance the container exports.
            Assert.Same(_container.GetExportedValue<MainWindowViewModel>(), _mainWindow.DataContext);
            Assert.Equal(path, _controller.GetCurrentProject().ProjectLocation);
            Assert.Equal(plate.Positions.Count, _controller.GetCurrentProject().Robot.BasePlate.Plates.Single().Positions.Count);
            Assert.Empty(_errors);
        }
    }
}
