/*
 * Checks the CSV sample reader against files written to the test folder, and checks that a sample
 * import filter adds samples, their group and a plate id to the current project as one undoable
 * step. The first test sets up a CsvImportReader the way the filter's view model does, with column
 * numbers starting at 1 and a list of rows to import, and then reads those rows. The second test
 * feeds SampleImport records directly into a minimal SampleImportFilterBase subclass. _folder and
 * _applicationController come from ProgramTestBase.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Text;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.ImportFilters;
using Draviza.Piro.AppController.ImportFilters.Interfaces;
using Draviza.Piro.AppController.ImportFilters.Reader;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.Services.ProjectService;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Services;
using Draviza.Piro.Domain.Tests;
using Draviza.Piro.Domain.TransportCommands;
using LumenWorks.Framework.IO.Csv;
using Xunit;

namespace Draviza.Piro.AppController.Tests
{
    /// <summary>
    /// Importing samples: the CSV reader the text import filter uses, the import through the undo
    /// manager that every sample import filter does; on the controller and services as the program composes them (MEF).
    /// </summary>
    public class ImportTests : ProgramTestBase
    {
        [Fact]
        public void CsvImportReader_ReadsTheChosenRowsAndColumns_AndReportsAMalformedFile()
        {
            // The groups are matched by the reader, through the column maps, to the group columns
            // of each row.
            var serum = new SampleGroup { DisplayName = "Serum" };
            var plasma = new SampleGroup { DisplayName = "Plasma" };
            string file = Path.Combine(_folder, "samples.csv");
            // The header line, a comment line and a quoted name containing the separator test the
            // reader's parsing along with the chosen rows.
            File.WriteAllText(file,
                "Well;Name;Id;Concentration;Plate;Serum;Plasma\r\n" +
                "1.1;S1;ID-1;2.5;BC-7;1;\r\n" +
                "# a comment line\r\n" +
                "1.2;\"S;2\";ID-2;;BC-7;0;TRUE\r\n" +
                "1.3;S3;ID-3;4;BC-8;;1\r\n", Encoding.ASCII);

            // As the text import filter's view model sets up the reader (one column per group).
            using (var reader = new CsvImportReader(file, Encoding.ASCII))
            {
                reader.HasHeaders = true;
                // Init runs after HasHeaders is set and before the column setup below.
                reader.Init();
                reader.SampleWellColumn = 1;
                reader.SampleNameColumn = 2;
                reader.SampleIdColumn = 3;
                reader.SampleConcentrationColumn = 4;
                reader.PlateIdColumn = 5;
                reader.ExistingSampleGroups = new[] { serum, plasma };
                reader.SampleGroupToColumnMapping = new[] { new SampleGroupColumnMap(serum, 6), new SampleGroupColumnMap(plasma, 7) };
                reader.AreAllSamplesInOneGroup = false;
                // NumberOfEntries below counts these chosen rows (three), although only two
                // samples come back.
                reader.ImportRows = new List<int> { 3, 2, 4 };

                Assert.Equal(3, reader.NumberOfEntries());
                List<SampleImport> samples = reader.Read().ToList();

                Assert.Equal(7, reader.ColumnCount);
                // An empty concentration cell comes back as "1.0", and the quoted "S;2" keeps its
                // semicolon. In the group columns, "1" and "TRUE" count as members while "0" and
                // empty do not, so both rows land in Plasma only.
                Assert.Equal(new[] { "1.2|S;2|ID-2|1.0|BC-7|Plasma", "1.3|S3|ID-3|4|BC-8|Plasma" }, samples.Select(Describe));
            }

            // All groups in one column, named in the file.
            File.WriteAllText(file, "1.1;S1;serum plasma\n1.2;S2;Plasma\n", Encoding.ASCII);
            using (var reader = new CsvImportReader(file, Encoding.ASCII))
            {
                // There is no header here, so the first line is row 1; the Id, concentration and
                // plate columns are left unset and come back empty.
                reader.SampleWellColumn = 1;
                reader.SampleNameColumn = 2;
                reader.SampleGroupToColumnMapping = new[]
                {
                    new SampleGroupColumnMap(serum, 0) { SampleGroupNameFromImportFile = "Serum" },
                    new SampleGroupColumnMap(plasma, 0) { SampleGroupNameFromImportFile = "Plasma" }
                };
                reader.AreAllSamplesInOneGroup = true;
                // The one group column holds space-separated names. The lowercase "serum plasma"
                // yields both groups, so names are matched regardless of case against
                // SampleGroupNameFromImportFile.
                reader.SampleGroupColumnNumber = 3;
                reader.ImportRows = new List<int> { 1, 2 };

                Assert.Equal(new[] { "1.1|S1||||Serum,Plasma", "1.2|S2||||Plasma" }, reader.Read().Select(Describe));
            }

            // A quote that is never closed: Read throws (the filter reports it as a malformed
            // file) and lets go of the file.
            File.WriteAllText(file, "1.1;S1\n1.2;\"S2\n", Encoding.ASCII);
            using (var reader = new CsvImportReader(file, Encoding.ASCII))
            {
                reader.SampleWellColumn = 1;
                reader.ImportRows = new List<int> { 1, 2 };
                Assert.Throws<MalformedCsvException>(() => reader.Read());
                File.Delete(file);
            }
        }

        [Fact]
        public void Import_PutsTheSamplesIntoTheProjectAsOneUndoableStep()
        {
            Project project = _applicationController.GetCurrentProject();
            // Well names are plate.number, so the import's "1.4" lands on position index 3 of this
            // 2 × 3 plate.
            FluidPlate plate = TestDeck.CreateFluidPlate(2, 3);
            project.Robot.BasePlate.AddPlate(plate, project.Robot.BasePlate.Arrestors.First());
            var serum = new SampleGroup { DisplayName = "Serum" };
            var events = new List<DataChangedEventArgs>();
            // Collected to show that the import raises data-changed notifications.
            _applicationController.NotifyDataChangedEvent += (sender, args) => events.Add(args);

            var imports = new List<SampleImport>
            {
                new SampleImport { Well = "1.1", DisplayName = "S1", Id = "ID-1", Concentration = "2.5", NewPlateId = "BC-7" },
                new SampleImport { Well = "1.4", DisplayName = "S2", Concentration = "not a number" }
            };
            // Both samples join the serum group, which is in no area yet; the import adds it to
            // the sample area it creates.
            imports[0].AddSampleGroup(serum);
            imports[1].AddSampleGroup(serum);

            // Calls Import directly with the prepared list, with no reader or dialog involved.
            new TestSampleImportFilter(_applicationController).Import(imports);

            SampleArea sampleArea = project.FindFunctionalArea<SampleArea>();
            Assert.NotNull(sampleArea);
            Sample first = SampleIn(plate.Positions[0]);
            Sample second = SampleIn(plate.Positions[3]);
            // The concentration "not a number" comes out as 1, and an Id that was not given comes
            // out empty.
            Assert.Equal(new[] { "S1|ID-1|2.5", "S2||1" }, new[] { first, second }.Select(s => s.DisplayName + "|" + s.Id + "|" + s.Concentration));
            // NewPlateId on an import sets the id of the plate that holds the sample.
            Assert.Equal("BC-7", plate.PlateId);
            Assert.Contains(serum, sampleArea.PositionGroups);
            Assert.Equal(new Content[] { first, second }, ((ITransportSource)serum).ContentList);
            Assert.True(_applicationController.HasChanged);
            Assert.NotEmpty(events);

            // One step: one undo takes the samples, the group and the plate id out again.
            Assert.True(CUndoManager.GetInstance().UndoPossible);
            // After one ExecuteUndo no further undo is possible, which shows the whole import was
            // recorded as a single step.
            _applicationController.ExecuteUndo();
            Assert.False(CUndoManager.GetInstance().UndoPossible);
            // The sample area created by the import is gone again, and every plate position is
            // left without a functional area.
            Assert.Null(project.FindFunctionalArea<SampleArea>());
            Assert.All(plate.Positions, p => Assert.Null(p.FunctionalArea));
            Assert.Empty(((ITransportSource)serum).ContentList);
            // Compared with NotEqual because the id before the import is whatever TestDeck gave
            // the plate.
            Assert.NotEqual("BC-7", plate.PlateId);

            // Redo goes straight through the undo manager, and the area is looked up again because
            // the undo removed the earlier one.
            CUndoManager.GetInstance().Redo();
            sampleArea = project.FindFunctionalArea<SampleArea>();
            Assert.Equal(new[] { "S1", "S2" }, new[] { plate.Positions[0], plate.Positions[3] }.Select(p => SampleIn(p).DisplayName));
            Assert.Contains(serum, sampleArea.PositionGroups);
            Assert.Equal(2, ((ITransportSource)serum).ContentList.Count);
        }

        private static Sample SampleIn(Position position)
        {
            // The sample is the content of the Well allocated to the position, not of the position
            // itself.
            return (Sample)((Well)position.Allocation).Content;
        }

        /// <summary>
        /// The sample import filters are plug-ins (part 003, not in the build); the base class is
        /// abstract, so this one gives it only what an import needs: the controller.
        /// </summary>
        private class TestSampleImportFilter : SampleImportFilterBase
        {
            public TestSampleImportFilter(IApplicationController applicationController)
            {
                // Import needs only this base-class field set; the other members are stubs.
                _applicationController = applicationController;
            }

            public override ISampleImportReader ImportReader { get; set; }
            public override string FilterName { get { return "Test"; } }
            /// <summary>
            /// default(ImportFilterType), because the filter type plays no part in Import.
            /// </summary>
            public override ImportFilterType FilterType { get { return default(ImportFilterType); } }
            public override string ImageSource { get { return null; } }
            public override void ShowDialog(object owner) { }
            public override void SaveSettings() { }
            public override void LoadSettings() { }
        }

        private static string Describe(SampleImport sample)
        {
            // Fields are joined with "|" and group names with ","; unset fields leave empty slots,
            // as in "1.1|S1||||Serum,Plasma".
            return string.Join("|", sample.Well, sample.DisplayName, sample.Id, sample.Concentration, sample.NewPlateId,
                string.Join(",", sample.SampleGroups.Select(g => g.DisplayName)));
        }
    }
}
