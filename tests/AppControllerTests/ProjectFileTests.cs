/*
 * Checks that a project built on the composed controller survives being saved and opened again.
 * CreateFullProject fills a new project, the project service writes it as plain XML or as a
 * password-protected zip, and the controller loads it back. Describe, Details, Name and Where turn
 * a project into lines of text that name each item by type, display name and plate position. Two
 * projects made of different objects but with equal content therefore give equal lists.
 * CreateFullProject replaces the controller's current project, and each test's load replaces it
 * again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Xml;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.ExecutedEvents;
using Draviza.Piro.Domain.FunctionalAreas;
using Draviza.Piro.Domain.Services;
using Draviza.Piro.Domain.Tests;
using Draviza.Piro.Domain.TransportCommands;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Draviza.Piro.AppController.Tests
{
    /// <summary>
    /// New projects, and projects saved and opened again, through the application controller and
    /// the project services as the program composes them (MEF over the controller's assembly).
    /// </summary>
    public class ProjectFileTests : ProgramTestBase
    {
        [Fact]
        public void NewProjectHasTheDefaultDeck()
        {
            // Taking the current project before NewProject lets the NotSame check prove that a
            // fresh object replaced it.
            Project old = _applicationController.GetCurrentProject();
            _applicationController.NewProject();
            Project project = _applicationController.GetCurrentProject();

            Assert.NotSame(old, project);
            Assert.Empty(project.Robot.BasePlate.Plates);
            // The four corners are compared as an ordered sequence, so they must come back in this
            // exact order as well as with these values.
            Assert.Equal(new[] { "0,0", "557000,0", "557000,354000", "0,354000" },
                project.Robot.BasePlate.Boundaries.Select(c => c.X + "," + c.Y));
            // Four rows of eight arrestors, each reference point followed by its snap point.
            var expected = new List<string>();
            foreach (int y in new[] { 53000, 148000, 243000, 312000 })
            {
                foreach (int x in new[] { 14000, 132500, 151500, 270000, 289000, 407500, 426500, 545000 })
                {
                    // The count is read before each Add, so even counts give a reference point and
                    // odd counts a snap point. For example, 14000 is a reference point and 132500
                    // a snap point. Each row has eight entries, an even number, so every row
                    // starts again with a reference point.
                    expected.Add(x + "," + y + " " + (expected.Count % 2 == 0 ? ArrestorType.ReferencePoint : ArrestorType.SnapPoint));
                }
            }
            // The deck's arrestors must be kept row by row, left to right, because the sequence
            // comparison is by position in the list.
            Assert.Equal(expected, project.Robot.BasePlate.Arrestors.Select(a => a.Coordinates.X + "," + a.Coordinates.Y + " " + a.ArrestorType));
        }

        [Theory]
        [InlineData(".xml")]
        [InlineData(".piro")]
        public void SavedProjectOpensAsTheSameProject(string fileType)
        {
            PCRSetup project = CreateFullProject();
            // The description is taken before saving, so the opened project is compared against
            // the project exactly as it was built.
            List<string> saved = Describe(project);
            string file = Path.Combine(_folder, "Project" + fileType);

            _projectService.SaveProject(project, file);
            // The file is written by the service directly but read through the controller, so
            // loading must also make the result the current project.
            _applicationController.LoadProject(file);

            Project opened = _applicationController.GetCurrentProject();
            Assert.NotSame(project, opened);
            Assert.Equal(saved, Describe(opened));
        }

        [Fact]
        public void SavedProjectKeepsTheCleanTipAndMultidispensingOptionsOfItsPlates()
        {
            PCRSetup project = CreateFullProject();
            // Index 0 is Plate A, the first plate CreateFullProject adds.
            var plate = (FluidPlate)project.Robot.BasePlate.Plates[0];
            // Describe does not cover these two plate options, so this test sets them and checks
            // them on their own.
            plate.DisableCleanTip = false;
            plate.CanAlterMultidispensingOption = true;
            string file = Path.Combine(_folder, "Project.xml");

            _projectService.SaveProject(project, file);
            _applicationController.LoadProject(file);

            var opened = (FluidPlate)_applicationController.GetCurrentProject().Robot.BasePlate.Plates[0];
            Assert.False(opened.DisableCleanTip);
            Assert.True(opened.CanAlterMultidispensingOption);
        }

        [Fact]
        public void SavedProjectKeepsASkippedDispensionOfItsRunReport()
        {
            PCRSetup project = CreateFullProject();
            // The dispension is never registered in the project itself. It reaches the file only
            // inside the skip command below, with a volume of 5000.
            var dispension = new DispenseFluidTCmd(project.FluidTransports[0])
            {
                SourceContent = project.FindFunctionalArea<SampleArea>().ContentList[0],
                TargetContent = project.FindFunctionalArea<ReactionArea>().ContentList[0],
                Volume = 5000
            };
            project.RegisterExecutionEvent(new RobotExecutionEvent(new SkipSampleDispensionInReactionWellTCmd(dispension.FluidTransport, dispension)));
            string file = Path.Combine(_folder, "Project.xml");

            _projectService.SaveProject(project, file);
            _applicationController.LoadProject(file);

            SkipSampleDispensionInReactionWellTCmd skip = _applicationController.GetCurrentProject().RobotExecutionEvents
                .OfType<RobotExecutionEvent>().Select(e => e.TransportCommand).OfType<SkipSampleDispensionInReactionWellTCmd>().Single();
            // Comparing CommandData checks that the nested dispension was rebuilt with the same
            // data, not just that some skip command exists.
            Assert.Equal(dispension.CommandData, skip.DispenseTCmd.CommandData);
        }

        [Fact]
        public void ZippedProjectWhoseXmlWasChangedIsRefused()
        {
            // The .piro extension makes the service write a zip archive, which the test then opens
            // and rewrites by hand.
            string file = Path.Combine(_folder, "Project.piro");
            _projectService.SaveProject(CreateFullProject(), file);
            // A new project releases the lock the zip service keeps on the saved file.
            _applicationController.NewProject();
            // The zip password as the project service has it.
            string password = (string)typeof(Services.ProjectService.ProjectService)
                .GetField("_zipPwd", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_projectService);

            var document = new XmlDocument();
            using (var zip = new ZipInputStream(File.OpenRead(file)))
            {
                // The archive's first entry is taken as the project document; the password has to
                // be set before its data is read.
                zip.GetNextEntry();
                zip.Password = password;
                document.Load(zip);
            }
            // Renaming the first sample changes the XML but not the signature the service stored,
            // so the two no longer match.
            document.SelectSingleNode("Project/Functions/SampleArea/Samples/Sample/@name").Value = "Changed";
            // File.Create truncates the file, so the new archive holds only the one project.xml
            // entry written here. Level 9 is SharpZipLib's highest compression.
            using (var zip = new ZipOutputStream(File.Create(file)))
            {
                zip.Password = password;
                zip.SetLevel(9);
                zip.PutNextEntry(new ZipEntry("project.xml"));
                document.Save(zip);
            }

            Project before = _applicationController.GetCurrentProject();
            // Loading must fail with a CryptographicException whose message is exactly
            // "InvalidProjectSignature".
            CryptographicException refused = Assert.Throws<CryptographicException>(() => _applicationController.LoadProject(file));
            Assert.Equal("InvalidProjectSignature", refused.Message);
            // A refused file must leave the project that was current before the load in place.
            Assert.Same(before, _applicationController.GetCurrentProject());
        }

        /// <summary>
        /// A new project of the controller with two plates and every kind of area, definition and
        /// setting the project file holds, built as the domain tests build them.
        /// </summary>
        private PCRSetup CreateFullProject()
        {
            // This replaces the controller's current project, so whatever a test had open before
            // is dropped.
            _applicationController.NewProject();
            var project = (PCRSetup)_applicationController.GetCurrentProject();
            BasePlate basePlate = project.Robot.BasePlate;
            // The two plates sit on deck arrestors 0 and 2, and the waste hole below sits on
            // arrestor 4. The waste hole reuses Plate A's boundaries.
            FluidPlate plate = AddPlate(basePlate, "Plate A", 0);
            FluidPlate second = AddPlate(basePlate, "Plate B", 2);
            var wasteHole = new WasteHole(plate.Boundaries) { DisplayName = "Waste hole", Guid = Guid.NewGuid() };
            wasteHole.CreateArrestor(0, 0, ArrestorType.ReferencePoint);
            wasteHole.CreatePosition(63500, 42500, new WasteBox(60000));
            basePlate.AddPlate(wasteHole, basePlate.Arrestors[4]);

            // Each of these settings appears in the first line of Describe.
            project.IsMultidispensing = true;
            project.ShouldForceTipChange = true;
            project.LevelSensingNTimes = 3;
            project.IsHepaFilterActivated = true;
            project.ShouldSkipMissingSamples = false;
            project.ShouldUseLevelsensingForDefinedWells = true;

            // Samples in A1..A3 (SampleGroupAddCommand).
            SampleArea sampleArea = TestDeck.CreateArea<SampleArea>(project, plate, 0, 1, 2);
            var samples = new SampleGroup { ContentArea = sampleArea, DisplayName = "Sample Group 1" };
            sampleArea.AddPositionGroup(samples);
            samples.AddPositionRange(sampleArea.Positions);
            samples.Viscosity = Viscosity.Viscous;
            double[] concentrations = { 100, 50, 20 };
            for (int i = 0; i < 3; i++)
            {
                ((Sample)samples.ContentList[i]).Concentration = concentrations[i];
            }

            // Going by the A1..A3 note for indexes 0..2 and B1 for 12, indexes run across rows of
            // twelve. So 3 is A4, 4 is A5 and 11 is A12, each a one-position area.
            var reagent = (Reagent)TestDeck.CreateArea<ReagentsArea>(project, plate, 3).ContentList[0];
            reagent.Viscosity = Viscosity.Viscous;
            var mix = (Mix)TestDeck.CreateArea<MixArea>(project, plate, 4).ContentList[0];
            mix.Viscosity = Viscosity.Viscous;
            var diluent = (Diluent)TestDeck.CreateArea<DiluentArea>(project, plate, 11).ContentList[0];

            // A reaction in B1..B6 of the samples and the mix (ReactionCreateFromSampleGroupCommand).
            ReactionArea reactionArea = TestDeck.CreateArea<ReactionArea>(project, plate, 12, 13, 14, 15, 16, 17);
            var reaction = (ReactionDefinition)TestDeck.CreateDefinition(reactionArea, new ReactionDefinition(), "Reaction 1");
            TestDeck.AddComponent(reaction, new ReactionComponent(), samples);
            // The positions are rearranged after each component is added, so the well contents
            // follow the components added so far.
            reactionArea.RearrangePositions(null);
            TestDeck.AddComponent(reaction, new ReactionComponent { Volume = 15000 }, mix);
            reactionArea.RearrangePositions(null);
            // The mix takes 15000 of the reagent, which Details lists under the mix.
            MixComponent mixComponent = mix.CreateComponent();
            mixComponent.Source = reagent;
            mixComponent.Volume = 15000;

            // A storage of the samples in C1..C3 (StorageComponentCreateUCmd).
            StorageArea storageArea = TestDeck.CreateArea<StorageArea>(project, plate, 24, 25, 26);
            StorageDefinition storage = TestDeck.CreateDefinition(storageArea, new StorageDefinition(), "Storage 1");
            TestDeck.AddComponent(storage, new StorageComponent { Volume = 5000 }, samples);
            storageArea.RearrangePositions(null);

            // A 1:4 dilution of the samples on the second plate.
            List<Position> dilutionTargets = second.Positions.Take(3).ToList();
            // The targets join the area before the definition takes them. The definition then
            // sorts and rearranges its positions and registers its transports. Its volume and
            // ratio are set only after that, before the area rearranges.
            var dilutionArea = project.CreateFunctionalArea<DilutionArea>();
            dilutionArea.AddPositionRange(dilutionTargets);
            var dilution = new DilutionDefinition(samples) { Diluent = diluent, DisplayName = "Dilution 1" };
            dilutionArea.AddPositionGroup(dilution);
            dilution.AddPositionRange(dilutionTargets);
            dilution.PerformPositionSorting();
            dilution.RearrangePositions();
            dilution.RegisterFluidTransports();
            dilution.TotalUsableVolume = 10000;
            dilution.HumanReadableDilutionRatio = "1:4";
            dilutionArea.RearrangePositions();

            // A normalization of the samples.
            List<Position> normalizationTargets = second.Positions.Skip(12).Take(3).ToList();
            // Skip(12).Take(3) are the first three positions of the second plate's second row,
            // since that plate also has twelve columns.
            var normalizationArea = project.CreateFunctionalArea<NormalizationArea>();
            normalizationArea.AddPositionRange(normalizationTargets);
            var normalization = new NormalizationDefinition(samples) { Diluent = diluent, DisplayName = "Normalization 1" };
            normalizationArea.AddPositionGroup(normalization);
            normalization.AddPositionRange(normalizationTargets);
            normalization.RegisterFluidTransports();
            normalization.PerformPositionSorting();
            normalization.RearrangePositions();
            normalization.RegisterFluidTransports();

            // A standard series of three (StandardCreateCommand, StandardContentUpdateCommand).
            List<Position> standardTargets = second.Positions.Skip(24).Take(3).ToList();
            // Skip(24) starts the standard series on the second plate's third row.
            var standardArea = project.CreateFunctionalArea<StandardArea>();
            standardArea.AddPositionRange(standardTargets);
            var standard = new StandardDefinition { DisplayName = "Standard 1", Diluent = diluent };
            standardArea.AddPositionGroup(standard);
            standard.AddPositionRange(standardTargets);
            List<StandardContent> standards = standard.ContentList.Cast<StandardContent>().ToList();
            // Only the first standard gets a concentration; the other two get dilution ratios, and
            // ReacalculateContent then derives their content.
            standards[0].Concentration = 1000;
            standards[1].DilutionRatio = 10;
            standards[2].DilutionRatio = 2;
            standard.ReacalculateContent();

            // The run report of an executed project.
            project.RegisterExecutionEvent(new RobotExecutionStartEvent());
            project.RegisterExecutionEvent(new RobotExecutionStopEvent());
            return project;
        }

        private static FluidPlate AddPlate(BasePlate basePlate, string name, int arrestor)
        {
            // An 8 by 12 plate has 96 positions, numbered 0 to 95 below in list order.
            FluidPlate plate = TestDeck.CreateFluidPlate(8, 12);
            plate.DisplayName = name;
            // As a plate of the repository: its own guid, and positions numbered as the file keeps them.
            plate.Guid = Guid.NewGuid();
            for (int i = 0; i < plate.Positions.Count; i++)
            {
                plate.Positions[i].InternalId = i;
            }
            // The arrestor index picks the deck arrestor the plate is placed on.
            basePlate.AddPlate(plate, basePlate.Arrestors[arrestor]);
            return plate;
        }

        /// <summary>
        /// What a project file is to keep of a project, one line each: settings, deck, areas with
        /// their contents and definitions, transports and the run report.
        /// </summary>
        private static List<string> Describe(Project project)
        {
            // The six settings form one line. Booleans print as True or False, for example "True
            // True 3 True False True" for the full project.
            var lines = new List<string>
            {
                string.Join(" ", project.IsMultidispensing, project.ShouldForceTipChange, project.LevelSensingNTimes,
                    project.IsHepaFilterActivated, project.ShouldSkipMissingSamples, project.ShouldUseLevelsensingForDefinedWells)
            };
            BasePlate basePlate = project.Robot.BasePlate;
            lines.AddRange(basePlate.Arrestors.Select(a => "arrestor " + a.DisplayCoordinate + " " + a.Coordinates.X + "," + a.Coordinates.Y + " " + a.ArrestorType));
            foreach (Plate plate in basePlate.Plates)
            {
                lines.Add("plate " + plate.DisplayName + " " + plate.GetType().Name + " on " + plate.ParentArrestor.DisplayCoordinate
                    + " " + plate.Positions.Count + " positions, arrestors "
                    + string.Join(" ", plate.Arrestors.Select(a => a.Coordinates.X + "," + a.Coordinates.Y + " " + a.ArrestorType)));
            }
            // Areas are sorted by type name, so the order in which a project keeps its areas does
            // not affect the comparison. Areas of the same type keep their project order.
            foreach (FunctionalArea area in project.FunctionalAreas.OrderBy(a => a.GetType().Name))
            {
                lines.Add(area.GetType().Name + ": " + string.Join(" ", area.Positions.Select(Where)));
                var contentArea = area as ContentArea;
                // An area that holds no contents contributes only its line of positions.
                if (contentArea == null)
                {
                    continue;
                }
                lines.AddRange(contentArea.ContentList.Select(c => "  " + Name(c) + Details(c)));
                foreach (PositionGroup group in contentArea.PositionGroups)
                {
                    lines.Add("  " + Name(group) + Details(group) + ": " + string.Join(" ", group.Positions.Select(Where)));
                    // Components are listed here only for storage definitions. Mix components come
                    // through Details instead.
                    var definition = group as StorageDefinition;
                    if (definition != null)
                    {
                        lines.AddRange(definition.Components.Select(c => "    from " + Name(c.Source) + " " + c.Volume));
                    }
                }
            }
            // Transports are sorted by their text, so the list does not depend on the order in
            // which they were registered or read.
            lines.AddRange(project.FluidTransports.Select(t => Name(t.Source) + " -> " + Name(t.Target) + " " + t.Volume).OrderBy(l => l));
            lines.AddRange(project.RobotExecutionEvents.Select(e => e.GetType().Name));
            return lines;
        }

        /// <summary>
        /// Each kind of item adds its own settings after its name, and anything not matched adds
        /// nothing. For example, a sample with concentration 100 adds " 100".
        /// </summary>
        private static string Details(object item)
        {
            if (item is Sample sample) return " " + sample.Concentration;
            if (item is Reagent reagent) return " " + reagent.Viscosity;
            if (item is Mix mix) return " " + mix.Viscosity + " " + string.Join(" ", mix.Components.Select(c => Name(c.Source) + " " + c.Volume));
            // A standard with concentration 1000 and ratio 10 gives " 1000 1:10".
            if (item is StandardContent standard) return " " + standard.Concentration + " 1:" + standard.DilutionRatio;
            if (item is SampleGroup group) return " " + group.Viscosity;
            if (item is DilutionDefinition dilution) return " " + dilution.HumanReadableDilutionRatio + " " + dilution.TotalUsableVolume + " " + Name(dilution.Diluent);
            if (item is NormalizationDefinition normalization) return " " + normalization.TargetConcentration + " " + Name(normalization.Diluent);
            if (item is StandardDefinition definition) return " " + Name(definition.Diluent);
            return "";
        }

        /// <summary>
        /// A content standing in a well is named with its plate position, so equal names in
        /// different wells stay apart. An item that is not a ModelBase, including null, prints as
        /// "null" on both sides of the comparison.
        /// </summary>
        private static string Name(object item)
        {
            var content = item as Content;
            if (content != null && content.Well != null)
            {
                return content.GetType().Name + " '" + content.DisplayName + "' in " + Where(content.Well.Position);
            }
            var model = item as ModelBase;
            return model == null ? "null" : model.GetType().Name + " '" + model.DisplayName + "'";
        }

        private static string Where(Position position)
        {
            // The plate's display name comes first, so the same coordinate on Plate A and Plate B
            // gives different text.
            return position.Plate.DisplayName + "." + position.DisplayCoordinate;
        }
    }
}
