using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Services;
using Draviza.Piro.Domain.Tests;
using Draviza.Piro.Domain.TransportCommands;
using Xunit;

namespace Draviza.Piro.AppController.Tests
{
    /// <summary>
    /// The CSV of sample errors written after a run. A test assembly of its own: the service reads
    /// the app config (App.config here), which Mono's configuration system loses when other tests'
    /// work in the same process reads it at the same time.
    /// </summary>
    public class SampleErrorsToCsvTests : ProgramTestBase
    {
        [Fact]
        public void SampleErrorsToCsv_WritesTheLoggedErrorsWhereTheSettingsPointIt()
        {
            // A sample in well 1.1 goes into "Reaction A" on well 1.2.
            Project project = _applicationController.GetCurrentProject();
            BasePlate basePlate = project.Robot.BasePlate;
            FluidPlate plate = TestDeck.CreateFluidPlate(2, 3);
            basePlate.AddPlate(plate, basePlate.Arrestors.First());
            var samples = project.CreateFunctionalArea<SampleArea>();
            samples.AddPosition(plate.Positions[0], project.AddFunctionalAreaRules);
            Sample sample = SampleIn(plate.Positions[0]);
            sample.DisplayName = "S1";
            var reactions = project.CreateFunctionalArea<ReactionArea>();
            var reaction = new ReactionDefinition { DisplayName = "Reaction A" };
            reactions.AddPositionGroup(reaction);
            reactions.AddPosition(plate.Positions[1], project.AddFunctionalAreaRules);
            reaction.AddPosition(plate.Positions[1]);
            var transport = new FluidTransport { Source = sample, Target = reaction, Volume = 5000 };
            project.RegisterFluidTransport(transport);

            // An aspiration followed by its dispension, linked as the transport command generator
            // links the commands of one transport; the execution handler logs such a command when
            // the sample's well runs empty.
            var aspiration = new AspirateFluidTCmd(transport) { SourceContent = sample, WorkingVolume = 5000, HumanPresentedVolume = 5000 };
            var dispension = new DispenseFluidTCmd(transport) { SourceContent = sample, TargetContent = ((Well)plate.Positions[1].Allocation).Content, Volume = 5000 };
            aspiration.NextTransportCommand = dispension;
            dispension.PreviousTransportCommand = aspiration;

            // The project was saved with a date in its name, as after a run.
            _projectService.SaveProject(project, Path.Combine(_folder, "Run_2020-01-31_12-00-00.piro"));
            // The test project's App.config sets LogSampleErrorsToCsv and SampleErrorsCsvPath
            // ("SampleErrors", relative to the working directory) as the program's config does.
            // The service joins folder and file name with a backslash: the run needs MONO_IOMAP=all.
            string errorFolder = Path.GetFullPath("SampleErrors");
            Directory.CreateDirectory(errorFolder);
            try
            {
                var service = _container.GetExportedValue<ISampleErrorsToCsvService>();
                service.Log(aspiration);
                service.Log(dispension);
                service.Write();

                string written = Assert.Single(Directory.GetFiles(errorFolder));
                Assert.Matches(@"^Errors_Run_\d{8}_\d{6}\.CSV$", Path.GetFileName(written));
                Assert.Equal(new[] { "\"1\";\"2\";\"S1\";\"Reaction A\";\"1\"", "\"\";\"\";\"\";\"\";\"1\"" }, File.ReadAllLines(written));
            }
            finally
            {
                Directory.Delete(errorFolder, true);
            }
        }

        private static Sample SampleIn(Position position)
        {
            return (Sample)((Well)position.Allocation).Content;
        }
    }
}
