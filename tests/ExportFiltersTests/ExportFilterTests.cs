/*
 * Drives the registered export filters end to end on a test project and checks the lines they
 * write. Each test opens a project, and Export pulls the filter of the given type from the
 * registry and shows its dialog. The test's View answers ShowDialog by handing the dialog's view
 * model to a callback, which sets the file name and settings and runs the export command. The
 * resulting file, or a recorded warning when the project has no reactions, is then asserted.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using BioRadFilter = Draviza.BioRadExportFilter.BioRadExportFilter;
using Draviza.BioRadExportFilter.View.Interface;
using Draviza.Piro.AppController.ExportFilters;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Tests;
using Draviza.Piro.StandardExportFilters.TextExportFilter;
using Draviza.Piro.StandardExportFilters.TextExportFilter.View.Interface;
using Draviza.Piro.StandardExportFilters.TextExportFilter.ViewModel;
using Draviza.Piro.ViewModels.Tests;
using RocheCyclerExportFilter.ViewModel;
using Xunit;

namespace Draviza.Piro.ExportFilters.Tests
{
    /// <summary>
    /// The reaction exports as the program composes them: the filter taken from the export filter
    /// registry shows its dialog (the test's view), in which the test chooses the file and settings
    /// and starts the export.
    /// </summary>
    public class ExportFilterTests : ProgramTestBase
    {
        private readonly View _view = new View();

        public ExportFilterTests()
            : base(typeof(CSVExportFilter).Assembly, typeof(BioRadFilter).Assembly)
        {
            // One View instance is registered under both view interfaces, so whichever filter is
            // composed receives the same object and its Shown callback.
            _container.ComposeExportedValue<ICSVExportView>(_view);
            _container.ComposeExportedValue<IBioRadExportView>(_view);
        }

        [Fact]
        public void CsvExportWritesTheReactionsWithTheChosenSettings()
        {
            string path = Export(typeof(CSVExportFilter), ProjectWithReactions(), viewModel =>
            {
                viewModel.IsTabSeparatorChecked = true;
                viewModel.IsFileHasHeadersChecked = true;
                viewModel.IsFileHasPlateInfosChecked = true;
                viewModel.IsSingleReactionColumnChecked = true;
            });

            Assert.Equal(new[] { "Plate\t1\t", "Well\tSample ID\tSample name\tConcentration\tReaction",
                "1.B1\t\tSample 1\t0.25\tReaction 1", "1.B2\t\tSample 2\t0.25\tReaction 1" }, File.ReadAllLines(path));
        }

        [Fact]
        public void CsvExportWithAllReactionColumnsWritesASampleByReactionMatrix()
        {
            // The settings of an earlier export are kept: each is chosen here.
            string path = Export(typeof(CSVExportFilter), ProjectWithReactions(), viewModel =>
            {
                viewModel.IsSemicolonSeparatorChecked = true;
                viewModel.IsFileHasHeadersChecked = true;
                viewModel.IsFileHasPlateInfosChecked = false;
                viewModel.IsAllReactionColumnsChecked = true;
            });

            Assert.Equal(new[] { "Sample ID;Sample name;Reaction 1", ";Sample 1;B1", ";Sample 2;B2" }, File.ReadAllLines(path));
        }

        [Fact]
        public void BioRadExportWritesThePlatesReactionsWithTheirTargetNames()
        {
            // The BioRad filter's data context is a RocheCyclerExportViewModel, so the cast gives
            // access to TargetName; Mix produces target names such as "Mix 1".
            string path = Export(typeof(BioRadFilter), ProjectWithReactions(), viewModel => ((RocheCyclerExportViewModel)viewModel).TargetName = ReactionExportTargetName.Mix);

            Assert.Equal(new[] { "Row,Column,*Target Name,*Sample Name", "B,1,Mix 1,Sample 1", "B,2,Mix 1,Sample 2" }, File.ReadAllLines(path));
        }

        [Theory]
        [InlineData(typeof(CSVExportFilter))]
        [InlineData(typeof(BioRadFilter))]
        public void APlateWithoutReactionsIsReportedAndNotExported(Type filter)
        {
            // A project with a plate but no reactions, for the warning path.
            Project project = TestDeck.CreateProjectWithPlate(out FluidPlate plate, 2, 6);
            plate.Guid = Guid.NewGuid();

            string path = Export(filter, project, viewModel => { });

            Assert.Equal(new[] { "The project holds no reactions to export." }, _warnings);
            // No file may be written when the warning is raised.
            Assert.False(File.Exists(path));
        }

        private static Project ProjectWithReactions()
        {
            PCRSetup project = TestDeck.CreateProject();
            TestDeck.CreateSampleAndMixReaction(project, out FluidPlate fluidPlate, out _, out _, out _);
            foreach (Position position in fluidPlate.Positions)
            {
                // Numbers positions row by row in sixes: InternalId 8 gives (8 − 1) / 6 = 1, so
                // row 'B', and (8 − 1) % 6 + 1 = 2, which yields "B2".
                position.DisplayCoordinate = (char)('A' + (position.InternalId - 1) / 6) + ((position.InternalId - 1) % 6 + 1).ToString();
            }
            // Each plate as from its own definition; a tip rack's has the place where tips are adjusted.
            foreach (Plate plate in project.Robot.BasePlate.Plates)
            {
                plate.Guid = Guid.NewGuid();
            }
            // Single throws unless the deck holds exactly one tip plate.
            project.Robot.BasePlate.Plates.OfType<TipPlate>().Single().CreateTipAdjustmentCoordinates(0, 0, 0);
            return project;
        }

        private string Export(Type filterType, Project project, Action<CSVExportViewModel> chooseSettings)
        {
            Open(project);
            // Every export writes to the same file name in the test's folder.
            string path = Path.Combine(_folder, "Export.csv");
            // The callback runs when the filter shows the view, so the export command has already
            // run when ShowDialog returns.
            _view.Shown = viewModel =>
            {
                viewModel.ExportFilename = path;
                chooseSettings(viewModel);
                viewModel.ExportReactionsApplicationCommand.Execute(null);
            };
            // Matches the filter's exact runtime type; Single throws if the registry holds none or
            // several of that type.
            _container.GetExportedValue<ExportFilterRegistry>().ExportFilters.Single(filter => filter.GetType() == filterType).ShowDialog(null);
            return path;
        }

        /// <summary>
        /// The export dialog: it hands its view model to the test when shown.
        /// </summary>
        private class View : IBioRadExportView
        {
            public Action<CSVExportViewModel> Shown;

            public object DataContext { get; set; }

            /// <summary>
            /// Returns true at once instead of blocking, as if the user confirmed the dialog.
            /// </summary>
            public bool? ShowDialog(object owner)
            {
                // The filter must have set a CSVExportViewModel (or a subclass) as the data
                // context, or the cast throws.
                Shown((CSVExportViewModel)DataContext);
                return true;
            }

            public void Close()
            {
            }
        }
    }
}
