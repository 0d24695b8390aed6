/*
 * Drives the CSV volume import end to end through the composition container, on a project opened
 * from TestDeck's reaction set-up with its tip plate removed. A stub view stands in for the dialog
 * and runs a callback that acts as the user, setting the delimiter, volume kind and file on the
 * view model and importing when the command allows it. The Import helper writes the CSV into the
 * test folder, points the file dialog at it, composes the stub view and asks the registry's filter
 * to show its dialog. Results are read back by well number through Content.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.ImportFilters;
using Draviza.Piro.AppController.ImportFilters.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Tests;
using Draviza.Piro.ViewModels.Tests;
using Draviza.Piro.ViewModels.ViewModels;
using VolumeImportFilter.Interface;
using VolumeImportFilter.ViewModel;
using Xunit;

namespace VolumeImportFilter.Tests
{
    /// <summary>
    /// The CSV volume import as the program runs it: the filter the registry holds shows its dialog
    /// (the test's view), which chooses the file and the volume kind and imports, on TestDeck's
    /// reaction set-up (reagent "Reagent 1" in well 4, "Mix 1" of 15 µl of it in well 5, well 3 free).
    /// </summary>
    public class VolumeImportTests : ProgramTestBase
    {
        /// <summary>
        /// The project that Open returns. Content reads its wells, not those of the set-up project.
        /// </summary>
        private Project _project;

        public VolumeImportTests() : base(typeof(CsvVolumeImportFilter).Assembly)
        {
            Project setup = TestDeck.CreateProject();
            TestDeck.CreateSampleAndMixReaction(setup, out _, out _, out _, out _);
            // Single throws unless the set-up holds exactly one tip plate.
            setup.Robot.BasePlate.RemovePlate(setup.Robot.BasePlate.Plates.OfType<TipPlate>().Single());
            _project = Open(setup);
        }

        [Fact]
        public void Registry_HoldsTheFilterAsTheStandardVolumeImport()
        {
            var registry = _container.GetExportedValue<ImportFilterRegistry>();
            Assert.IsType<CsvVolumeImportFilter>(Assert.Single(registry.GetAllImportFiltersForType(ImportFilterType.StandardVolumeImport)));
            Assert.Contains(ImportFilterType.StandardVolumeImport, registry.RegisteredImportTypes);
        }

        [Fact]
        public void ImportMenu_HoldsTheRegistrysFilters_AndAnEntryOpensItsDialogOwnedByTheMainWindow()
        {
            var window = _container.GetExportedValue<MainWindowViewModel>();
            var entry = Assert.Single(window.SampleImportFilters);
            Assert.Same(_container.GetExportedValue<ImportFilterRegistry>().ImportFilters.Single(), entry.Filter);
            Assert.Equal(entry.Filter.FilterName, entry.DisplayName);
            object owner = null;
            // The callback does nothing, so no import runs. Only the owner the dialog is shown
            // with is captured.
            _container.ComposeExportedValue<ICsvVolumeImportView>(new View(dialog => { }, o => owner = o));

            window.ImportFilterCommand.Execute(entry);

            Assert.Same(_mainWindow, owner);
        }

        [Fact]
        public void AbsoluteMicrolitres_UpdateTheMixAndCreateOneInAFreeWell_OneUndoGivesThemBack()
        {
            // Row "1.5;20" raises Reagent 1 in Mix 1 (well 5) from 15 µl to 20 µl, stored as
            // 20000. Row "1.3;7,5" reads the decimal comma as 7.5 µl and creates a mix in the free
            // well 3 with 7500.
            Import(true, "Well;Reagent 1", "1.5;20", "1.3;7,5");

            Mix mix = (Mix)Content(5);
            Assert.Equal(20000, mix.Components.Single().Volume);
            Assert.Equal(MixVolumeDetection.Calculated, mix.VolumeDetection);
            MixComponent created = ((Mix)Content(3)).Components.Single();
            Assert.Same(Content(4), created.Source);
            Assert.Equal(7500, created.Volume);

            // A single undo reverts both the change to well 5 and the mix created in well 3.
            CUndoManager.GetInstance().Undo();
            Assert.Null(Content(3));
            Assert.Equal(15000, mix.Components.Single().Volume);
            Assert.Empty(_errors.Concat(_warnings));
        }

        [Fact]
        public void Percentages_AreSharesOfTheTotalColumn()
        {
            // The Total of 20 µl is split by the percentages: 25 % gives 5 µl (5000) and 75 %
            // gives 15 µl (15000), with components in column order.
            Import(false, "Well;Reagent 1;Mix 1;Total", "1.3;25;75;20");

            Mix created = (Mix)Content(3);
            Assert.Equal(new[] { 5000, 15000 }, created.Components.Select(c => c.Volume));
            Assert.Equal(new[] { Content(4), Content(5) }, created.Components.Select(c => (Content)c.Source));
        }

        [Fact]
        public void UnknownContent_IsReported_AndNotImported()
        {
            CsvVolumeImportViewModel dialog = Import(true, "Well;Water", "1.3;5");

            // "Water" names no content on the deck, so the view model reports this error key and
            // disables the import.
            Assert.Equal("sourceIdentifierNotFound", dialog.ImportErrors);
            Assert.False(dialog.ImportCommand.CanExecute(null));
            Assert.Null(Content(3));
        }

        /// <summary>
        /// Writes the file, then shows the dialog of the registry's filter, which chooses the volume
        /// kind and the file (the file dialog answers with it) and imports where the dialog allows it.
        /// </summary>
        private CsvVolumeImportViewModel Import(bool absolute, params string[] lines)
        {
            string path = Path.Combine(_folder, "Volumes.csv");
            File.WriteAllLines(path, lines);
            // The test file dialog answers SelectFileCommand with this path.
            _fileDialog.FileName = path;
            var view = new View(dialog =>
            {
                // Typed as a user-defined delimiter: the preset one is saved as a char, which
                // Windows' registry takes for a string value and Mono's refuses.
                dialog.UserdefinedDelimiter = ";";
                dialog.IsAbsolutVoluminaChecked = absolute;
                dialog.SelectFileCommand.Execute(null);
                // The import only runs when the command allows it, which is how rejected files
                // leave the wells untouched.
                if (dialog.ImportCommand.CanExecute(null))
                {
                    dialog.ImportCommand.Execute(null);
                }
            });
            _container.ComposeExportedValue<ICsvVolumeImportView>(view);
            _container.GetExportedValue<ImportFilterRegistry>().GetAllImportFiltersForType(ImportFilterType.StandardVolumeImport).Single().ShowDialog(null);
            // This is the view model the view was given as its DataContext, so tests can inspect
            // its errors and commands.
            return (CsvVolumeImportViewModel)view.DataContext;
        }

        private Content Content(int wellNumber)
        {
            // "1." + wellNumber is the display coordinate of that well on plate 1. Reading 3, 4 or
            // 5 gives the free well, the reagent or the mix.
            return (_project.Robot.BasePlate.GetPositionForGlobalDisplayCoordinate("1." + wellNumber).Allocation as Well).Content;
        }

        /// <summary>
        /// A stub view that acts out the user's part without any window.
        /// </summary>
        private class View : ICsvVolumeImportView
        {
            private readonly Action<CsvVolumeImportViewModel> _user;
            private readonly Action<object> _shown;

            public View(Action<CsvVolumeImportViewModel> user, Action<object> shown = null)
            {
                _user = user;
                _shown = shown;
            }

            public object DataContext { get; set; }

            public bool? ShowDialog(object owner)
            {
                // Runs the user callback in place of a modal dialog, then reports the owner. It
                // returns true, as though the dialog were confirmed.
                _user((CsvVolumeImportViewModel)DataContext);
                _shown?.Invoke(owner);
                return true;
            }

            public void Close()
            {
            }
        }
    }
}
