/*
 * Two test classes check the program's build output folder. ProgramFolderTests builds a MEF
 * catalogue from the program's fixed assemblies and the filter plugins it finds in its subfolders,
 * then composes it with the container and a main window view. It initializes the use-case
 * controller and asserts each service and filter the program needs. It also loads the
 * Languages.xml translation file and reads main-window texts under another language, restoring the
 * previous one afterwards. PlateLibraryTests uses the container ProgramTestBase sets up to read
 * the plate library, put every favourite plate on a new project's deck, and save and reopen the
 * project.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Waf.Applications;
using Draviza.Common.MEFCustomCatalog;
using Draviza.Common.Texts;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.ExportFilters;
using Draviza.Piro.AppController.ImportFilters;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.Services;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Services;
using Draviza.Piro.Reports;
using Draviza.Piro.Reports.Interfaces;
using Draviza.Piro.RobotService;
using Draviza.Piro.RobotService.Gateway.Interface.Messaging;
using Draviza.Piro.RobotService.RobotAPI.Interface;
using Draviza.Piro.StandardExportFilters.TextExportFilter;
using Draviza.Piro.StandardImportFilters.TextImportFilter;
using Draviza.Piro.ViewModels.Controllers;
using Draviza.Piro.ViewModels.Tests;
using Draviza.Piro.ViewModels.ViewModels;
using Draviza.Piro.ViewModels.Views;
using Xunit;

namespace Draviza.Piro.Presentation.Tests
{
    /// <summary>
    /// The program's folder as the build lays it out (the tests' output folder gets the same): the
    /// composition App.SetupMefContainer makes from it, and the translations App adds.
    /// </summary>
    public class ProgramFolderTests
    {
        /// <summary>
        /// Folder of the test assembly, which holds the plugin subfolders and Languages folder. The
        /// field hides the System.IO.Directory class, so Plugins has to name that class in full.
        /// </summary>
        private static readonly string Directory = Path.GetDirectoryName(typeof(ProgramFolderTests).Assembly.Location);

        [Fact]
        public void TheCataloguesOfTheProgram_GiveItsStartControllerServicesRobotReportsAndEveryFilter()
        {
            // App.SetupMefContainer's catalogues, each wrapped in CustomCatalog. Under Mono the WPF
            // types stay out (Piro's own assembly holds only views: the test hands in those it needs).
            var catalog = new AggregateCatalog();
            // Eight fixed assemblies, then every file matching the plugin patterns in the
            // ImportFilters and ReactionExportFilters subfolders; a missing subfolder makes
            // GetFiles throw before the loop starts.
            foreach (Assembly assembly in new[] { typeof(Controller).Assembly, typeof(ApplicationController).Assembly,
                typeof(UseCaseController).Assembly, typeof(PositionXYZ).Assembly, typeof(PreRunReport).Assembly,
                typeof(RobotSimulator.SimulatedRobot).Assembly, typeof(CsvSampleImportFilter).Assembly, typeof(CSVExportFilter).Assembly }
                .Concat(Plugins("ImportFilters", "*ImportFilter.dll")).Concat(Plugins("ReactionExportFilters", "*ExportFilter.dll")))
            {
                // One TypeCatalog per assembly, over the types ProgramTestBase.LoadableTypes
                // returns for it, each wrapped in CustomCatalog and collected in the aggregate.
                catalog.Catalogs.Add(new CustomCatalog(new TypeCatalog(ProgramTestBase.LoadableTypes(assembly))));
            }
            // The second argument makes the container thread-safe; the using block disposes it,
            // and every part it built, when the test ends.
            using (var container = new CompositionContainer(catalog, true))
            {
                // The batch exports the container itself and a test main window for parts that
                // import either; it is composed before any GetExportedValue call creates those
                // parts.
                var batch = new CompositionBatch();
                batch.AddExportedValue(container);
                batch.AddExportedValue<IMainWindowView>(new ProgramTestBase.MainWindow());
                container.Compose(batch);
                // Code that reaches the container through ApplicationContext, not through an
                // import, gets this one.
                ApplicationContext.Context().CompositionContainer = container;
                // The simulator App.config names, as ProgramTestBase names it: after a test that opened a
                // project, Mono's ConfigurationManager gives no app settings.
                container.GetExportedValue<IMessagingGatewayRegistry>().ActiveGatewayName = "RobotSimulator";

                // Initialize runs before every assertion, so the current project, services and
                // robot connection below are checked as they stand after start-up.
                container.GetExportedValue<UseCaseController>().Initialize();

                Assert.NotNull(container.GetExportedValue<IApplicationController>().GetCurrentProject());
                Assert.NotNull(container.GetExportedValue<IProjectService>());
                Assert.NotNull(container.GetExportedValue<IRobotCommandService>());
                // Expected true only because the simulator was named as the active gateway above.
                Assert.True(container.GetExportedValue<IRobotAPI>().IsConnected);
                Assert.NotNull(container.GetExportedValue<IPreRunReport>());
                Assert.NotNull(container.GetExportedValue<IPostRunReport>());
                // Names are sorted, so registry order does not matter; Assert.Equal compares
                // element by element, so an extra or missing filter fails, exactly three of each
                // kind.
                Assert.Equal(new[] { "CsvSampleImportFilter", "CsvVolumeImportFilter", "EasyMAGSampleImportFilter" },
                    container.GetExportedValue<ImportFilterRegistry>().ImportFilters.Select(filter => filter.GetType().Name).OrderBy(name => name));
                Assert.Equal(new[] { "BioRadExportFilter", "CSVExportFilter", "RotorGeneExportFilter" },
                    container.GetExportedValue<ExportFilterRegistry>().ExportFilters.Select(filter => filter.GetType().Name).OrderBy(name => name));
            }
        }

        [Fact]
        public void TheTranslationFileOfTheProgram_GivesTheMainWindowsTextsInItsLanguage_AndDefaultsForTheRest()
        {
            // As App adds it (the path with backslashes: MONO_IOMAP=all).
            TextManager.GetInstance().AddTranslationFile(Directory + @"\Languages\Languages.xml", "Piro");
            // The cache reads texts of the "Piro" module for "MainWindow", the module name the
            // translation file was added under.
            var texts = new ModuleTextsCache("Piro", "MainWindow");
            // The language ID is kept so the finally block can restore it for later tests using
            // the same TextManager instance.
            int language = TextManager.GetInstance().CurrentLanguageID;
            // The language is switched just before the try, so the finally restores it even when
            // an assert fails.
            TextManager.GetInstance().CurrentLanguageID = 1;
            try
            {
                // GetText returns the translation for the key when the file has one, and the
                // second argument otherwise.
                Assert.Equal("Möchten Sie die Änderungen speichern?", texts.GetText("SaveChanges", "Do you want to save changes?"));
                // The expected value is the default passed in: a key the file gives no translation
                // for.
                Assert.Equal("Exit", texts.GetText("ExitProgram", "Exit"));
            }
            finally
            {
                TextManager.GetInstance().CurrentLanguageID = language;
            }
        }

        private static IEnumerable<Assembly> Plugins(string folder, string pattern)
        {
            // GetFiles lists the matching files when Plugins is called; Assembly.LoadFrom runs
            // lazily, as the caller's foreach enumerates.
            return System.IO.Directory.GetFiles(Path.Combine(Directory, folder), pattern).Select(Assembly.LoadFrom);
        }
    }

    /// <summary>
    /// The plate library beside the program, as a fresh start finds it (no plates folder on the machine).
    /// </summary>
    public class PlateLibraryTests : ProgramTestBase
    {
        /// <summary>
        /// _container, _controller and Open come from ProgramTestBase.
        /// </summary>
        [Fact]
        public void TheLibraryGivesTheDeckMenusPlatesAndTheRibbonItsVersion_AndEachPlateGoesOnANewProjectsDeck_WhichSavesAndOpens()
        {
            var window = _container.GetExportedValue<MainWindowViewModel>();
            // The version string the view model reads from the plate repository.
            Assert.Equal("1.0", window.PlateRepositoryVersion);
            // The deck menu's categories (the ribbon's gallery, whose items do not load under Mono, offers every category).
            List<Plate> plates = new[] { PlateCategory.TipRacks, PlateCategory.StandardPlates, PlateCategory.SpecialPlates }
                .SelectMany(_container.GetExportedValue<IPlateRepository>().GetFavoritePlatesForCategory).ToList();
            // The favourites of the three categories, concatenated in that order; the display
            // names must match exactly and in sequence, five plates.
            Assert.Equal(new[] { "Tip rack 96 x 200 µl", "PCR plate 96 x 0.2 ml", "Sample tube rack 24 x 1.5 ml", "Reagent rack 12 x 2 ml", "Waste box" },
                plates.Select(plate => plate.DisplayName));
            // The controller's current project, a new one, receives the plates.
            Project project = _controller.GetCurrentProject();
            for (int i = 0; i < plates.Count; i++)
            {
                // Plate i goes at reference point i of the base plate, so the five plates take
                // reference points 0 to 4.
                _controller.AddPlate(plates[i], project.Robot.BasePlate.GetReferencePoint(i));
            }
            // The tip rack's 96 tips become 96 positions of the project's tip area.
            Assert.Equal(96, project.FindFunctionalArea<TipArea>().Positions.Count);
            // The waste box gives the waste area its single position.
            Assert.Single(project.FindFunctionalArea<WasteArea>().Positions);
            // Open returns the project after a save and reopen; its base plate must still hold all
            // five plates.
            Assert.Equal(5, Open(project).Robot.BasePlate.Plates.Count);
        }
    }
}
