/*
 * Tests the sample import filters as the registry hands them out, on a project the controller has
 * opened. Each dialog is a Dialog whose Shown callback runs synchronously inside ShowDialog,
 * checks the view model and presses its commands the way a user would. The constructor clears
 * stored dialog settings and composes the three dialogs before any filter is asked for. Afterwards
 * each test checks the sample area of the project, or that none was created.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.ImportFilters;
using Draviza.Piro.AppController.ImportFilters.Interfaces;
using Draviza.Piro.AppController.Services.BrandingService;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Tests;
using Draviza.Piro.StandardImportFilters.Common.Interface;
using Draviza.Piro.StandardImportFilters.Common.ViewModel;
using Draviza.Piro.StandardImportFilters.EasyMAGImportFilter;
using Draviza.Piro.StandardImportFilters.TextImportFilter;
using Draviza.Piro.StandardImportFilters.TextImportFilter.View.Interface;
using Draviza.Piro.StandardImportFilters.TextImportFilter.ViewModel;
using Draviza.Piro.ViewModels.Tests;
using Microsoft.Win32;
using Xunit;

namespace Draviza.Piro.StandardImportFilters.Tests
{
    /// <summary>
    /// The sample import filters of part 003 as the program's registry hands them out, on a project
    /// opened by the controller; the dialogs are the test's, which act as the user does once shown.
    /// </summary>
    public class SampleImportTests : ProgramTestBase
    {
        /// <summary>
        /// One instance each for the CSV dialog, the vessel import dialog and the options dialog,
        /// so each dialog can be given its own Shown action and Closed flag.
        /// </summary>
        private readonly Dialog _csvView = new Dialog();
        private readonly Dialog _easyMAGView = new Dialog();
        private readonly Dialog _optionsView = new Dialog();

        /// <summary>
        /// The base container is composed from the filters' assembly.
        /// </summary>
        public SampleImportTests()
            : base(typeof(CsvSampleImportFilter).Assembly)
        {
            // The filters restore the dialog settings of an earlier import: the tests start from none.
            Registry.CurrentUser.DeleteSubKeyTree(Branding.RegistryRoot + @"\Settings\StandardImportFilters", false);
            // The views are registered in the container, so the filters show these views.
            _container.ComposeExportedValue<ICSVImportView>(_csvView);
            _container.ComposeExportedValue<IEasyMAGImportView>(_easyMAGView);
            _container.ComposeExportedValue<IImportOptionsView>(_optionsView);
        }

        [Fact]
        public void CsvFile_IsImportedIntoANewSampleGroup_AsOneUndoableStep()
        {
            Project project = Open(TestDeck.CreateProjectWithPlate(out _, 2, 6));
            // The file is semicolon separated, with a header row, and lists well 1.3 before 1.2.
            string file = Write("Samples.csv", "Well;Name;Id;Concentration", "1.3;S1;ID1;1.5", "1.2;S2;ID2;2");
            _csvView.Shown = dataContext =>
            {
                var dialog = (CSVSampleImportViewModel)dataContext;
                dialog.ImportFilename = file;
                // The preview keeps the rows in the file's order.
                Assert.Equal(new[] { "1.3 S1", "1.2 S2" }, dialog.ImportedSampleList.Select(s => s.Well + " " + s.Name));
                Assert.True(dialog.ImportSamplesApplicationCommand.CanExecute(null));
                dialog.ImportSamplesApplicationCommand.Execute(null);
            };

            Filter<CsvSampleImportFilter>(ImportFilterType.BuiltIn).ShowDialog(null);

            Assert.True(_csvView.Closed);
            SampleGroup group = (SampleGroup)project.FindFunctionalArea<SampleArea>().PositionGroups.Single();
            // The group is named after the file, Samples.csv, without its extension.
            Assert.Equal("Samples", group.DisplayName);
            // Wells 1.3 and 1.2 show as 3 and 2, and Id and Concentration come from the file.
            Assert.Equal(new[] { "3 S1 ID1 1.5", "2 S2 ID2 2" },
                group.ContentList.Cast<Sample>().Select(s => s.Well.Position.DisplayCoordinate + " " + s.DisplayName + " " + s.Id + " " + s.Concentration));
            // A single Undo removes the whole sample area, which shows the import was one undoable
            // step.
            CUndoManager.GetInstance().Undo();
            Assert.Null(project.FindFunctionalArea<SampleArea>());
        }

        [Fact]
        public void CsvFile_WithoutItsNameColumn_IsArrangedFromTheStartPosition_TheSamplesKeepTheirNames()
        {
            Project project = Open(TestDeck.CreateProjectWithPlate(out _, 2, 6));
            string file = Write("Samples.csv", "Well;Name;Id;Concentration", "1.3;S1;ID1;1.5", "1.2;S2;ID2;2");
            _csvView.Shown = dataContext =>
            {
                var dialog = (CSVSampleImportViewModel)dataContext;
                // With names not imported and auto-arrange on, the samples fill 1.5 and 1.6 in
                // file order and the preview shows empty names.
                dialog.IsImportSampleNameChecked = false;
                dialog.IsAutoarrangeSamplesChecked = true;
                dialog.StartSamplesAtPosition = "1.5";
                dialog.ImportFilename = file;
                Assert.Equal(new[] { "1.5 ", "1.6 " }, dialog.ImportedSampleList.Select(s => s.Well + " " + s.Name));
                dialog.ImportSamplesApplicationCommand.Execute(null);
            };

            Filter<CsvSampleImportFilter>(ImportFilterType.BuiltIn).ShowDialog(null);

            Assert.Empty(_errors);
            SampleGroup group = (SampleGroup)project.FindFunctionalArea<SampleArea>().PositionGroups.Single();
            // The samples get the generated names Sample 1 and Sample 2, while their Ids still
            // come from the file.
            Assert.Equal(new[] { "5 Sample 1 ID1", "6 Sample 2 ID2" },
                group.ContentList.Cast<Sample>().Select(s => s.Well.Position.DisplayCoordinate + " " + s.DisplayName + " " + s.Id));
        }

        [Fact]
        public void CsvFile_WithAWrongColumnOrAnOccupiedWell_IsReportedAndNotImported()
        {
            PCRSetup setup = TestDeck.CreateProjectWithPlate(out FluidPlate plate, 2, 6);
            // A reagents area takes a well the file also names, so the dialog reports
            // TargetPositionsInUse.
            TestDeck.CreateArea<ReagentsArea>(setup, plate, 1);
            Project project = Open(setup);
            string file = Write("Samples.csv", "Well;Name;Id;Concentration", "1.1;S1;ID1;1", "1.2;S2;ID2;1");
            _csvView.Shown = dataContext =>
            {
                var dialog = (CSVSampleImportViewModel)dataContext;
                dialog.ImportFilename = file;
                Assert.Equal("TargetPositionsInUse", dialog.Error);
                // The file has four columns, so column 5 cannot be found and the import command is
                // disabled.
                dialog.SampleNameColumn = "5";
                Assert.Contains("InvalidColumnEnteredError", dialog.Error);
                Assert.False(dialog.ImportSamplesApplicationCommand.CanExecute(null));
                // Closes the dialog without importing anything.
                dialog.CloseViewApplicationCommand.Execute(null);
            };

            Filter<CsvSampleImportFilter>(ImportFilterType.BuiltIn).ShowDialog(null);

            Assert.True(_csvView.Closed);
            // No sample area means nothing was written to the project.
            Assert.Null(project.FindFunctionalArea<SampleArea>());
        }

        [Fact]
        public void EasyMAGVessel_SamplesOfTheFileOfItsBarcode_GoIntoItsSegmentsWells()
        {
            PCRSetup setup = TestDeck.CreateProjectWithPlate(out FluidPlate plate, 2, 8);
            plate.Guid = new Guid("AA0A2FAA-A118-4E67-8F8B-846DBAACCC8F");
            // The first eight positions form one segment, which the dialog lists as vessel 1.1.
            plate.CreateSegment(plate.Positions.Take(8));
            SampleArea area = TestDeck.CreateArea<SampleArea>(setup, plate, 15);
            var serum = new SampleGroup { DisplayName = "Serum" };
            area.AddPositionGroup(serum);
            // The existing Serum group already holds a sample at index 15, which shows as position
            // 16.
            serum.AddPosition(plate.Positions[15], -1);
            Project project = Open(setup);
            // The file is tab separated and named after the barcode V1, and its Groups column
            // names Serum.
            Write("V1.csv", "Well\tName\tId\tConcentration\tGroups", "1\tS1\tID1\t1.5\tSerum", "2\tS2\tID2\t2\tSerum");
            _optionsView.Shown = dataContext =>
            {
                var options = (ImportOptionsViewModel)dataContext;
                // Points the options at the test folder, where the dialog looks for each barcode's
                // file.
                options.EasyMAGPath = _folder;
                options.OKCommand.Execute(null);
            };
            _easyMAGView.Shown = dataContext =>
            {
                var dialog = (EasyMAGImportViewModel)dataContext;
                // Opening the options shows the nested options dialog, which the callback above
                // fills in and confirms before this line returns.
                dialog.OptionsCommand.Execute(null);
                VesselsItemViewModel vessel = Assert.Single(dialog.VesselList);
                Assert.Equal("1.1", vessel.Segment);
                // Entering barcode V1 finds V1.csv and its two samples.
                vessel.Barcode = "V1";
                Assert.Equal("2 samples", vessel.Info);
                Assert.True(dialog.ImportCommand.CanExecute(null));
                dialog.ImportCommand.Execute(null);
            };

            Filter<EasyMAGSampleImportFilter>(ImportFilterType.SampleDataImport).ShowDialog(null);

            Assert.True(_optionsView.Closed && _easyMAGView.Closed);
            SampleGroup group = (SampleGroup)project.FindFunctionalArea<SampleArea>().PositionGroups.Single();
            // The file's samples join the existing Serum group in the segment's wells 1 and 2, and
            // no new group is created.
            Assert.Equal(new[] { "16 Sample 1", "1 S1", "2 S2" }, group.ContentList.Cast<Sample>().Select(s => s.Well.Position.DisplayCoordinate + " " + s.DisplayName));
        }

        private T Filter<T>(ImportFilterType type)
        {
            // Single fails unless exactly one registered filter of that type has type T.
            return _container.GetExportedValue<ImportFilterRegistry>().GetAllImportFiltersForType(type).OfType<T>().Single();
        }

        private string Write(string name, params string[] lines)
        {
            string path = Path.Combine(_folder, name);
            // Writes one line per row, so the first line given is the header.
            File.WriteAllLines(path, lines);
            return path;
        }

        /// <summary>
        /// A dialog that, when shown, does what the test says with its data context.
        /// </summary>
        private class Dialog : ICSVImportView, IEasyMAGImportView, IImportOptionsView
        {
            public object DataContext { get; set; }

            public Action<object> Shown { get; set; }

            public bool Closed { get; private set; }

            /// <summary>
            /// Runs the test's action with the view model and always reports true.
            /// </summary>
            public bool? ShowDialog(object owner)
            {
                Shown(DataContext);
                return true;
            }

            /// <summary>
            /// The storage flag is ignored; this overload behaves like the other one.
            /// </summary>
            public bool? ShowDialog(object owner, bool isStorageImport)
            {
                return ShowDialog(owner);
            }

            public void Close()
            {
                Closed = true;
            }
        }
    }
}
