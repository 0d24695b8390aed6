/*
 * Tests of the pre-run and post-run reports, rendered to PDF and searched as text. xUnit builds a
 * new ReportTests for each test, so the constructor composes a fresh container, starts a new
 * project and builds the same deck and definitions every time; Dispose then resets the project,
 * disposes the container and deletes the temporary file. The pre-run test only creates and renders
 * the report. The post-run test first records a hand-made run of six execution events with fixed
 * times, then renders the normal report and the one for errors and warnings. Each assertion looks
 * for a fragment of the text in the rendered file.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using C1.Win.C1Report;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.Services;
using Draviza.Piro.AppController.Services.ProjectService;
using Draviza.Piro.AppController.Tests;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.ExecutedEvents;
using Draviza.Piro.Domain.Tests;
using Draviza.Piro.Reports.Interfaces;
using Xunit;

namespace Draviza.Piro.Reports.Tests
{
    /// <summary>
    /// The pre-run and post-run reports as the program composes them (MEF over the controller's and
    /// the reports' assemblies), on the controller's current project: samples A1, A2 (group
    /// "Sample Group 1"), a reagent in A4 that makes the mix in A5, a diluent in A6, a standard in
    /// A7, A8, a normalization in A9, A10 and a dilution in A11, A12 of the samples, and a reaction
    /// in B1, B2 of the samples and the mix; a rack of 200 µl tips beside the plate.
    /// </summary>
    public class ReportTests : IDisposable
    {
        private readonly CompositionContainer _container;
        private readonly IApplicationController _controller;
        private readonly Project _project;
        private readonly FluidPlate _plate;
        /// <summary>
        /// GetTempFileName creates an empty file for each test instance; each render overwrites it
        /// and Dispose deletes it.
        /// </summary>
        private readonly string _file = Path.GetTempFileName();

        public ReportTests()
        {
            // MEF over the reports' assembly, so IPreRunReport and IPostRunReport can be resolved
            // from the container.
            _container = TestEnvironment.Compose(typeof(PreRunReport).Assembly);
            _controller = _container.GetExportedValue<IApplicationController>();
            // NewProject comes before GetCurrentProject, so the fields below refer to the new
            // project.
            _controller.NewProject();
            _project = _controller.GetCurrentProject();
            // Two rows of 12 wells give the 24 positions the pre-run report lists for "PCR plate".
            _plate = TestDeck.CreateFluidPlate(2, 12);
            _plate.DisplayName = "PCR plate";
            // The PCR plate sits at arrestor 0 of the base plate and the tip rack at arrestor 2.
            _project.Robot.BasePlate.AddPlate(_plate, _project.Robot.BasePlate.Arrestors[0]);
            // The tip rack takes the PCR plate's boundaries, with its reference and snap arrestors
            // 118500 apart in x, as on the plate.
            var tipRack = new TipPlate(_plate.Boundaries);
            tipRack.CreateArrestor(0, 0, ArrestorType.ReferencePoint);
            tipRack.CreateArrestor(118500, 0, ArrestorType.SnapPoint);
            for (int i = 0; i < 12; i++)
            {
                // Twelve tips in one row, x from 14000 to 14000 + 11 × 9000 = 113000; the 200000
                // shows up as "200μl" when a tip is fetched.
                tipRack.CreatePosition(14000 + i * 9000, 11000, new Tip(180000, 200000, 1, 1));
            }
            _project.Robot.BasePlate.AddPlate(tipRack, _project.Robot.BasePlate.Arrestors[2]);

            // SampleGroupAddCommand.
            SampleArea sampleArea = TestDeck.CreateArea<SampleArea>(_project, _plate, 0, 1);
            // The group takes positions 0 and 1 (A1, A2); its first sample gets concentration 50,
            // which the error summary shows as "Conc.: 50.00".
            var samples = new SampleGroup { ContentArea = sampleArea, DisplayName = "Sample Group 1" };
            sampleArea.AddPositionGroup(samples);
            samples.AddPositionRange(sampleArea.Positions.ToList());
            ((Sample)samples.ContentList[0]).Concentration = 50;
            ((Sample)samples.ContentList[1]).Concentration = 20;
            // Index 3 is A4; the mix area at index 4 is A5, and the diluent at index 5 is A6.
            var reagent = (Reagent)TestDeck.CreateArea<ReagentsArea>(_project, _plate, 3).ContentList[0];
            var mix = (Mix)TestDeck.CreateArea<MixArea>(_project, _plate, 4).ContentList[0];
            MixComponent mixComponent = mix.CreateComponent();
            mixComponent.Source = reagent;
            // Volume 15000 shows up as "15ul of Reagent 1" in the post-run report.
            mixComponent.Volume = 15000;
            var diluent = (Diluent)TestDeck.CreateArea<DiluentArea>(_project, _plate, 5).ContentList[0];

            // StandardCreateCommand, NormalizationDefinition... and DilutionDefinition...CreateUCmd.
            StandardArea standardArea = TestDeck.CreateArea<StandardArea>(_project, _plate, 6, 7);
            // The standard's diluent is the one in A6; the pre-run report shows a transfer from
            // "Diluent 1 at position 1.6" into "Standard 2 at position 1.8".
            var standard = new StandardDefinition { DisplayName = "Standard 1", Diluent = diluent };
            standardArea.AddPositionGroup(standard);
            standard.AddPositionRange(standardArea.Positions.ToList());
            ((StandardContent)standard.ContentList[0]).Concentration = 1000;
            ((StandardContent)standard.ContentList[1]).DilutionRatio = 10;
            // Runs after the concentration and dilution ratio are set, so the contents the report
            // reads reflect both.
            standard.ReacalculateContent();
            NormalizationArea normalizationArea = TestDeck.CreateArea<NormalizationArea>(_project, _plate, 8, 9);
            // The normalization refers to the sample group and takes the diluent; transports are
            // registered, positions sorted and rearranged, then transports registered again.
            var normalization = new NormalizationDefinition(samples) { Diluent = diluent, DisplayName = "Normalization 1" };
            normalizationArea.AddPositionGroup(normalization);
            normalization.AddPositionRange(normalizationArea.Positions.ToList());
            normalization.RegisterFluidTransports();
            normalization.PerformPositionSorting();
            normalization.RearrangePositions();
            normalization.RegisterFluidTransports();
            DilutionArea dilutionArea = TestDeck.CreateArea<DilutionArea>(_project, _plate, 10, 11);
            // The dilution sorts and rearranges its positions before registering its transports,
            // once.
            var dilution = new DilutionDefinition(samples) { Diluent = diluent, DisplayName = "Dilution 1" };
            dilutionArea.AddPositionGroup(dilution);
            dilution.AddPositionRange(dilutionArea.Positions.ToList());
            dilution.PerformPositionSorting();
            dilution.RearrangePositions();
            dilution.RegisterFluidTransports();

            // Indices 12 and 13 are B1 and B2, the second row; position 12 is the reaction well
            // the post-run test reads as 1.13.
            ReactionArea reactionArea = TestDeck.CreateArea<ReactionArea>(_project, _plate, 12, 13);
            var reaction = new ReactionDefinition();
            TestDeck.CreateDefinition(reactionArea, reaction, "Reaction 1");
            // Each component is followed by a rearrangement of the reaction area: the samples at
            // 5000, then the mix at 15000.
            TestDeck.AddComponent(reaction, new ReactionComponent { Volume = 5000 }, samples);
            reactionArea.RearrangePositions(null);
            TestDeck.AddComponent(reaction, new ReactionComponent { Volume = 15000 }, mix);
            reactionArea.RearrangePositions(null);
        }

        public void Dispose()
        {
            // NewProject runs before the container is disposed, while the controller can still
            // replace the current project.
            _controller.NewProject();
            _container.Dispose();
            File.Delete(_file);
        }

        [Fact]
        public void PreRunReportListsThePlatesTheContentsOfEachAreaAndTheRobotCommands()
        {
            var report = _container.GetExportedValue<IPreRunReport>();
            // CreateReport comes before Report is read and rendered.
            report.CreateReport();
            report.Report.RenderToFile(_file, FileFormatEnum.PDFEmbedFonts);

            string rendered = File.ReadAllText(_file);
            foreach (string item in new[]
            {
                "PCR plate | 24 | NoIdLbl", "Pos: 1.1\nSamples | Sample Group 1 | Sample 1 --> 32μl", "Mix 1 --> 50μl",
                "Reagent 1 --> 35μl", "Diluent 1 --> 51μl", "Standard 1\nConc. units:  | Standard 2 --> 20μl",
                "Normalization 1 --> 5μl", "Dilution 2 --> 10μl", "Reaction 1 - Sample 2 --> 20μl | Sample Group 1: 5.00μl\nMix 1: 15.00μl",
                "Aspirate Fluid | Aspirate 18ul of Diluent 1 at position 1.6\nDispense Fluid | Dispense 18ul of Diluent 1 into Standard 2 at position 1.8"
            })
            {
                // Each item is searched for as a plain substring of the PDF bytes read as text,
                // which works because the fonts are embedded.
                Assert.Contains(item, rendered);
            }
        }

        [Fact]
        public void PostRunReportListsTheEventsTheErrorAndTheSkippedReaction_AndTheErrorReportOnlyWhatWentWrong()
        {
            var generator = new TransportCommandGenerator();
            // The generator builds the robot commands from the project's sorted fluid transports;
            // its first three are fetch, aspirate and dispense.
            generator.Init(_project, _controller.RobotParam, _project.SortedFluidTransports);
            // Position 0 is sample A1 and position 12 is reaction well B1, displayed as 1.13.
            Well sample = (Well)_plate.Positions[0].Allocation, reaction = (Well)_plate.Positions[12].Allocation;
            // As the execution handler records a run: started, the first transport (fetch,
            // aspirate, dispense), a sample dispension skipped, then aborted on an error.
            var events = new RobotExecutionBase[] { new RobotExecutionStartEvent() }
                .Concat(generator.TransportList.Take(3).Select(command => new RobotExecutionEvent(command)))
                .Concat(new RobotExecutionBase[]
                {
                    new RobotNotificationSkipDispensionEvent(RobotNotificationCode.SkippedZeroVolumeSampleDispension, sample, reaction) { AdditionalData = reaction.Position.FullDisplayCoordinate },
                    new RobotExecutionError(RobotExecutionToken.Failure_AbortDueToErrorWhileAProcessWasRunning)
                }).ToList();
            for (int i = 0; i < events.Count; i++)
            {
                // Event i is stamped i seconds after 10:00:00, so the six events run from 10:00:00
                // to 10:00:05, the five seconds of running time asserted below.
                events[i].ExecutionTime = new DateTime(2024, 5, 6, 10, 0, i);
                _project.RegisterExecutionEvent(events[i]);
            }
            var report = _container.GetExportedValue<IPostRunReport>();

            // The normal report lists every event; the skip shows its code and, on the next line,
            // its additional data "1.13".
            report.GetReport(PostRunReportType.Normal).RenderToFile(_file, FileFormatEnum.PDFEmbedFonts);
            string rendered = File.ReadAllText(_file);
            Assert.Contains("Running time:\n00:00:05\n", rendered);
            Assert.Contains("Time\nEvent\nData\n10:00:00 | Start | \n10:00:01 | Fetch Tip | 200μl\n10:00:02 | Aspirate Fluid | Aspirate 15ul of Reagent 1 at position 1.4\n"
                + "10:00:03 | Dispense Fluid | Dispense 15ul of Reagent 1 into Mix 1 at position 1.5\n10:00:04 | Notification | SkippedZeroVolumeSampleDispension\n1.13\n"
                + "10:00:05 | Exception | Failure_AbortDueToErrorWhileAProcessWasRunning\n", rendered);
            // The error ends the run after the first transport, leaving mix transports unfinished.
            Assert.Contains("Not all mix transports have been completed", rendered);
            // The skipped sample dispension puts reaction well 1.13 in the error summary, with
            // Sample 1 marked missing.
            Assert.Contains("Summary of reactions in error\nWell\nContent\n1 | 1.13 | Sample 1 (Missing), Conc.: 50.00\n", rendered);

            // The error report keeps the skip with the dispension before it, and the error.
            report.GetReport(PostRunReportType.OnlyErrorsAndWarnings).RenderToFile(_file, FileFormatEnum.PDFEmbedFonts);
            // The data section starts at 10:00:03, so the start, the tip fetch and the aspiration
            // are left out, and the dispension before the skip is kept.
            Assert.Contains("Data\n10:00:03 | Dispense Fluid | Dispense 15ul of Reagent 1 into Mix 1 at position 1.5\n10:00:04 | Notification | SkippedZeroVolumeSampleDispension\n1.13\n"
                + "10:00:05 | Exception | Failure_AbortDueToErrorWhileAProcessWasRunning\n", File.ReadAllText(_file));
        }
    }
}
