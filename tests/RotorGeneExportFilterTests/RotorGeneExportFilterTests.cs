/*
 * Tests the export filter end to end. The filter comes from the registry in the composed
 * container, and its dialog is the test's ExportView. When the filter shows that view, the Shown
 * callback fills in the file, encoding, layout and plate on the view model and runs the export
 * command. The tests then read the written XML, or check the reported error and that no file was
 * written.
 */
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Draviza.Piro.AppController.ExportFilters;
using Draviza.Piro.AppController.ExportFilters.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.FunctionalAreas;
using Draviza.Piro.Domain.Tests;
using Draviza.Piro.StandardExportFilters.RotorGeneExportFilter.View.Interface;
using Draviza.Piro.StandardExportFilters.RotorGeneExportFilter.ViewModel;
using Draviza.Piro.ViewModels.Tests;
using Xunit;

namespace Draviza.Piro.StandardExportFilters.RotorGeneExportFilter.Tests
{
    /// <summary>
    /// The Rotor-Gene export as the program runs it: the registry hands out the filter, its dialog
    /// (the test's view) chooses the file, encoding, layout and plate and starts the export.
    /// </summary>
    public class RotorGeneExportFilterTests : ProgramTestBase
    {
        /// <summary>
        /// This view is composed into the container, so the filter shows it in place of a real
        /// window.
        /// </summary>
        private readonly ExportView _view = new ExportView();
        private readonly string _file;

        /// <summary>
        /// Passing the filter's assembly lets the container compose the filter and its registry.
        /// </summary>
        public RotorGeneExportFilterTests()
            : base(typeof(RotorGeneExportFilter).Assembly)
        {
            _container.ComposeExportedValue<IRotorGeneExportView>(_view);
            _file = Path.Combine(_folder, "Run.smp");
        }

        [Fact]
        public void Export_WritesTheRunFileOfThePlate_WithAPagePerMix()
        {
            PCRSetup setup = TestDeck.CreateProject();
            TestDeck.CreateSampleAndMixReaction(setup, out _, out _, out _, out Mix mix);
            // This name is expected as the page name and as each sample's target.
            mix.DisplayName = "Master Mix";
            // The test deck's tip rack is not one a project file keeps, and the export needs none.
            setup.Robot.BasePlate.RemovePlate(setup.Robot.BasePlate.Plates.OfType<TipPlate>().Single());
            Open(setup);

            // Unicode is chosen so that the file declares utf-16.
            Export(Encoding.Unicode, RotorGeneExportType.EvaluationPageBasedOnMixes);

            XDocument file = XDocument.Load(_file);
            Assert.Equal("utf-16", file.Declaration.Encoding);
            XElement page = file.Root.Elements("Page").Single();
            Assert.Equal("Master Mix", (string)page.Attribute("Name"));
            Assert.Equal(12, page.Elements("Sample").Count());
            // Only samples with a Name element are compared, as Position, Well, Type, Name and
            // Target joined with spaces.
            Assert.Equal(new[] { "7 7 2 Sample 1 Master Mix", "8 8 2 Sample 2 Master Mix" }, page.Elements("Sample").Where(s => s.Element("Name") != null)
                .Select(s => string.Join(" ", (string)s.Attribute("Position"), (string)s.Attribute("Well"), (string)s.Attribute("Type"), (string)s.Element("Name"), (string)s.Element("Target"))));
            // Closed is set only through Close, so this shows the export closed its dialog.
            Assert.True(_view.Closed);
        }

        [Fact]
        public void Export_OfAPlateWithoutReactions_ShowsTheErrorAndWritesNoFile()
        {
            PCRSetup setup = TestDeck.CreateProjectWithPlate(out FluidPlate plate, 2, 2);
            // The plate has a reaction area but no reactions, so there is nothing to export.
            TestDeck.CreateArea<ReactionArea>(setup, plate, 0, 1);
            Open(setup);

            Export(Encoding.UTF8, RotorGeneExportType.EvaluationPageNone);

            Assert.StartsWith("Unable to export reactions.", Assert.Single(_errors));
            Assert.False(File.Exists(_file));
            // After the error, the dialog stays open.
            Assert.False(_view.Closed);
        }

        private void Export(Encoding encoding, RotorGeneExportType layout)
        {
            // Single fails unless exactly one filter of the Copy type is registered.
            var filter = (RotorGeneExportFilter)_container.GetExportedValue<ExportFilterRegistry>().GetAllExportFiltersForType(ExportFilterType.Copy).Single();
            // Runs inside ShowDialog, acting as the user would with the open dialog.
            _view.Shown = viewModel =>
            {
                viewModel.ExportFilename = _file;
                viewModel.SelectedEncoding = encoding;
                viewModel.SelectedExportComposition = viewModel.ExportCompositionList.Single(c => c.RotorGeneExportType == layout);
                viewModel.ExportReactionsApplicationCommand.Execute(viewModel.SelectedPlateToExport.Plate);
            };
            filter.ShowDialog(null);
        }

        private class ExportView : IRotorGeneExportView
        {
            public System.Action<RotorGeneExportViewModel> Shown;
            public bool Closed;

            public object DataContext { get; set; }

            public bool? ShowDialog(object owner)
            {
                // Returns true only if the export closed the view while Shown ran.
                Shown((RotorGeneExportViewModel)DataContext);
                return Closed;
            }

            public void Close()
            {
                Closed = true;
            }
        }
    }
}
