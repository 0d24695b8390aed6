/*
 * Builds a MEF container over the controller and this test assembly, so the registries collect the
 * test filters exported below. The tests then check how the registries group filters and look them
 * up, and how the reaction export writes sample reactions. xUnit creates a new instance for each
 * test, so each test gets its own container and project, and Dispose releases them. The reaction
 * export tests first lay out samples, a mix and a reaction with BuildReactionOfThreeSamples. They
 * then fetch the one reaction export filter from the registry and swap in a RecordingWriter that
 * keeps whatever Export hands it, or throws.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Management.Instrumentation;
using Draviza.Piro.AppController.ExportFilters;
using Draviza.Piro.AppController.ExportFilters.Exceptions;
using Draviza.Piro.AppController.ExportFilters.Interfaces;
using Draviza.Piro.AppController.ImportFilters;
using Draviza.Piro.AppController.ImportFilters.Interfaces;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.ExecutedEvents;
using Draviza.Piro.Domain.FunctionalAreas;
using Draviza.Piro.Domain.Services;
using Draviza.Piro.Domain.Tests;
using Xunit;

namespace Draviza.Piro.AppController.Tests
{
    /// <summary>
    /// The import and export filter registries and the reaction export, composed as the program
    /// composes them: MEF over the controller's assembly and, as App.xaml.cs adds the plug-in
    /// folders, an assembly with filters in it (here this test assembly; the plug-ins 001, 003,
    /// 008, 011 and 013 are not in the build).
    /// </summary>
    public class FilterTests : IDisposable
    {
        /// <summary>
        /// Created in the constructor and disposed in Dispose, so each test sees only its own
        /// composed parts.
        /// </summary>
        private readonly CompositionContainer _container;
        /// <summary>
        /// The controller whose current project the reaction export tests fill and then export.
        /// </summary>
        private readonly IApplicationController _applicationController;

        public FilterTests()
        {
            // Adding this assembly to the composition turns the nested [Export] filter classes
            // below into parts that the registries import.
            _container = TestEnvironment.Compose(typeof(FilterTests).Assembly);
            _applicationController = _container.GetExportedValue<IApplicationController>();
        }

        public void Dispose()
        {
            // Releases the parts the container created, so no composed state is left over for the
            // next test.
            _container.Dispose();
        }

        [Fact]
        public void Registries_CollectTheExportedFiltersAndGiveThemBackByType()
        {
            var importRegistry = _container.GetExportedValue<ImportFilterRegistry>();
            var exportRegistry = _container.GetExportedValue<ExportFilterRegistry>();

            // MEF does not fix the order of imported parts, so names are sorted before comparing:
            // "Sample import" < "Sample import 2" < "Volume import".
            Assert.Equal(new[] { SampleImportFilter.Name, SecondSampleImportFilter.Name, VolumeImportFilter.Name },
                importRegistry.ImportFilters.Select(f => f.FilterName).OrderBy(n => n).ToArray());
            // (Lists, not arrays: Mono hands the items of an enum array to xunit as Int32.)
            Assert.Equal(new List<ImportFilterType> { ImportFilterType.SampleDataImport, ImportFilterType.VolumeDataImport },
                importRegistry.RegisteredImportTypes.OrderBy(t => t).ToList());
            // Both sample filters report SampleDataImport, so the per-type lookup returns two of
            // them.
            Assert.Equal(new[] { SampleImportFilter.Name, SecondSampleImportFilter.Name },
                importRegistry.GetAllImportFiltersForType(ImportFilterType.SampleDataImport).Select(f => f.FilterName).OrderBy(n => n).ToArray());
            // A type with no exported filter gives an empty result rather than throwing.
            Assert.Empty(importRegistry.GetAllImportFiltersForType(ImportFilterType.BuiltIn));

            // TestReactionExportFilter is the only IExportFilter export, so Single checks the
            // count and returns the filter in one step.
            Assert.IsType<TestReactionExportFilter>(Assert.Single(exportRegistry.ExportFilters));
            Assert.Equal(ExportFilterType.ReactionExport, Assert.Single(exportRegistry.RegisteredExportTypes));
            // The type lookup hands back the same object the registry holds, not a new instance.
            Assert.Same(exportRegistry.ExportFilters[0], Assert.Single(exportRegistry.GetAllExportFiltersForType(ExportFilterType.ReactionExport)));
            Assert.Empty(exportRegistry.GetAllExportFiltersForType(ExportFilterType.StorageInfoExport));
        }

        /// <summary>
        /// The name lookups throw System.Management.Instrumentation.InstanceNotFoundException, which
        /// .NET Framework keeps in System.Core; Mono has no such type, so under Mono both methods
        /// fail to load (TypeLoadException) and this test is skipped there.
        /// </summary>
        [FactWhereInstanceNotFoundExceptionExists]
        public void Registries_GiveFiltersBackByName_UnknownNameThrows()
        {
            var importRegistry = _container.GetExportedValue<ImportFilterRegistry>();
            var exportRegistry = _container.GetExportedValue<ExportFilterRegistry>();

            // Lookup is by exact FilterName; the lowercase "volume import" below differs from the
            // real name only in case and still throws.
            Assert.IsType<VolumeImportFilter>(importRegistry.GetImportFilterForName(VolumeImportFilter.Name));
            Assert.IsType<TestReactionExportFilter>(exportRegistry.GetExportFilterForName(TestReactionExportFilter.Name));
            Assert.Throws<InstanceNotFoundException>(() => importRegistry.GetImportFilterForName("volume import"));
            Assert.Throws<InstanceNotFoundException>(() => exportRegistry.GetExportFilterForName("Unknown export"));
        }

        [Fact]
        public void ReactionExport_WritesTheSampleReactions_LeavingOutSkippedSamplesWhenAsked()
        {
            // Cast because BuildReactionOfThreeSamples works on a PCRSetup, the project type that
            // has the robot deck and reaction area used here.
            var project = (PCRSetup)_applicationController.GetCurrentProject();
            List<Sample> samples = BuildReactionOfThreeSamples(project);
            // The reaction well used as the target of the skipped dispension of the second sample.
            Well reactionWell = project.FindFunctionalArea<ReactionArea>().Positions[1].Allocation as Well;
            // As the execution handler records them: a sample dispension skipped for a zero volume,
            // and a sample aspiration skipped when the run was aborted.
            project.RegisterExecutionEvent(new RobotNotificationSkipDispensionEvent(
                RobotNotificationCode.SkippedZeroVolumeSampleDispension, samples[1].Well, reactionWell));
            // Together with the event above, this marks samples 2 and 3 as unprocessed, one
            // through each kind of skip event.
            project.RegisterExecutionEvent(new RobotNotificationSkipAspirationEvent(
                RobotNotificationCode.SkippingSampleAspiration_ProjectAborted, samples[2].Well));
            // Taken from the registry, so it is the composed filter with the controller injected.
            IReactionExportFilter filter = ReactionExportFilter();
            var writer = new RecordingWriter();
            // With the writer replaced, Export hands its rows to the test instead of writing a
            // file.
            filter.ExportWriter = writer;

            // With IsFilterOnProcessedSamplesOnly unset, every reaction that holds a sample is
            // written, skipped or not. The concentrations are the sample's diluted into the
            // reaction: 100 × 5 µl / 20 µl = 25.00, 50 gives 12.50 and 20 gives 5.00.
            filter.Export();

            // Reactions without a sample (the last three wells) are left out.
            Assert.Equal(new[]
            {
                "1.13 13 Reaction 1 Sample 1 S-1 25.00",
                "1.14 14 Reaction 1 Sample 2 S-2 12.50",
                "1.15 15 Reaction 1 Sample 3 S-3 5.00"
            }, writer.Written.Select(Describe));
            // Each row's Well is the position name of the reaction content it came from, such as
            // 1.13 for the first row.
            Assert.All(writer.Written, r => Assert.Equal(r.Well, r.ReactionContent.PositionName));

            // The same filter and writer are reused; the second Export replaces Written, so the
            // next assertion sees only the filtered run.
            filter.IsFilterOnProcessedSamplesOnly = true;
            filter.Export();

            // Only sample 1 has no skip event, so only reaction well 1.13 remains.
            Assert.Equal(new[] { "1.13 13 Reaction 1 Sample 1 S-1 25.00" }, writer.Written.Select(Describe));
        }

        [Fact]
        public void ReactionExport_PassesWriteErrorsOnAsIOErrorsOrWrapped()
        {
            // The layout gives Export rows to pass to the writer, so the writer's Write is called
            // and its error is raised.
            BuildReactionOfThreeSamples((PCRSetup)_applicationController.GetCurrentProject());
            IReactionExportFilter filter = ReactionExportFilter();

            var ioError = new IOException("The file is in use.");
            filter.ExportWriter = new RecordingWriter { Failure = ioError };
            // An IOException reaches the caller as the very object thrown, unwrapped.
            Assert.Same(ioError, Assert.Throws<IOException>(() => filter.Export()));

            var otherError = new UnauthorizedAccessException();
            filter.ExportWriter = new RecordingWriter { Failure = otherError };
            // Any other exception comes out wrapped in ReactionExportFilterException, with the
            // original as InnerException.
            Assert.Same(otherError, Assert.Throws<ReactionExportFilterException>(() => filter.Export()).InnerException);
        }

        private IReactionExportFilter ReactionExportFilter()
        {
            ExportFilterRegistry registry = _container.GetExportedValue<ExportFilterRegistry>();
            // Single also asserts that exactly one reaction export filter was composed; the cast
            // relies on it implementing IReactionExportFilter.
            return (IReactionExportFilter)registry.GetAllExportFiltersForType(ExportFilterType.ReactionExport).Single();
        }

        private static string Describe(ReactionExport r)
        {
            // Fields are joined with spaces, and the display name and sample name contain spaces
            // themselves, so the expected strings are read field by field, e.g. "1.13", "13",
            // "Reaction 1", "Sample 1", "S-1", "25.00".
            return string.Join(" ", r.Well, r.Coordinate, r.ReactionDefinition.DisplayName, r.SampleName, r.SampleID, r.Concentration);
        }

        /// <summary>
        /// Samples S-1..S-3 (100, 50, 20 ng/µl) in wells 1..3, a mix in well 5, and a 20 µl
        /// reaction of 5 µl sample and 15 µl mix on wells 13..18, as the sample group and reaction
        /// commands build them.
        /// </summary>
        private static List<Sample> BuildReactionOfThreeSamples(PCRSetup project)
        {
            BasePlate basePlate = project.Robot.BasePlate;
            // An 8 × 12 plate on the first arrestor; the functional areas below are placed by
            // position index on it, index 0 being well 1.
            FluidPlate plate = TestDeck.CreateFluidPlate(8, 12);
            basePlate.AddPlate(plate, basePlate.Arrestors[0]);

            SampleArea sampleArea = TestDeck.CreateArea<SampleArea>(project, plate, 0, 1, 2);
            var group = new SampleGroup { ContentArea = sampleArea, DisplayName = "Sample Group 1" };
            sampleArea.AddPositionGroup(group);
            // Once the group takes all three area positions, its ContentList holds one sample per
            // position, in that order, as samples[0..2].
            group.AddPositionRange(sampleArea.Positions);
            List<Sample> samples = group.ContentList.Cast<Sample>().ToList();
            double[] concentrations = { 100, 50, 20 };
            for (int i = 0; i < 3; i++)
            {
                samples[i].Concentration = concentrations[i];
                // Ids S-1..S-3 are the SampleID values in the export rows.
                samples[i].Id = "S-" + (i + 1);
            }
            // Index 4 is well 5; the first content of the mix area is the mix the reaction draws
            // its 15 µl from.
            var mix = (Mix)TestDeck.CreateArea<MixArea>(project, plate, 4).ContentList[0];

            // Six reaction positions, indexes 12..17. Only the first three receive a sample, so
            // the export has three rows.
            ReactionArea reactionArea = TestDeck.CreateArea<ReactionArea>(project, plate, 12, 13, 14, 15, 16, 17);
            var reaction = new ReactionDefinition
            {
                Orientation = reactionArea.Orientation,
                HorizontalDirection = reactionArea.HorizontalDirection,
                VerticalDirection = reactionArea.VerticalDirection,
                DisplayName = "Reaction 1"
            };
            // Sorting follows the orientation and directions copied from the area just above.
            reaction.PerformPositionSorting();
            reactionArea.AddPositionGroup(reaction);
            // A volume of 5000 is the 5 µl of sample; after each component, RearrangePositions
            // lays the area's groups out again, as the reaction commands do.
            TestDeck.AddComponent(reaction, new ReactionComponent { Volume = 5000 }, group);
            reactionArea.RearrangePositions(null);
            // A volume of 15000 is the 15 µl of mix, which makes up the 20 µl reaction together
            // with the sample.
            TestDeck.AddComponent(reaction, new ReactionComponent { Volume = 15000 }, mix);
            reactionArea.RearrangePositions(null);
            return samples;
        }

        private class RecordingWriter : IReactionExportWriter
        {
            /// <summary>
            /// Holds only the list from the last Write call.
            /// </summary>
            public List<ReactionExport> Written;
            public Exception Failure;

            public void Write(List<ReactionExport> reactionExports)
            {
                // Throwing before storing lets the error tests see how Export passes on what the
                // writer throws.
                if (Failure != null) throw Failure;
                Written = reactionExports;
            }
        }

        /// <summary>
        /// Skipped where the runtime has no System.Management.Instrumentation.InstanceNotFoundException
        /// in System.Core (Mono), which the registries' name lookups throw.
        /// </summary>
        private sealed class FactWhereInstanceNotFoundExceptionExistsAttribute : FactAttribute
        {
            public FactWhereInstanceNotFoundExceptionExistsAttribute()
            {
                // typeof(Enumerable).Assembly is System.Core; GetType returns null when the type
                // is absent there, so the check never has to load the type.
                if (typeof(Enumerable).Assembly.GetType("System.Management.Instrumentation.InstanceNotFoundException") == null)
                {
                    // Setting Skip in the constructor makes xUnit report the test as skipped
                    // instead of running it.
                    Skip = "This runtime's System.Core has no InstanceNotFoundException (Mono).";
                }
            }
        }

        /// <summary>
        /// A reaction export plug-in made as RotorGeneExportFilter (011) is: the abstract base does the
        /// export; dialog and settings are the plug-in's own, not used here.
        /// </summary>
        [Export(typeof(IExportFilter))]
        public class TestReactionExportFilter : ReactionExportFilterBase
        {
            public const string Name = "Test reaction export";

            [ImportingConstructor]
            public TestReactionExportFilter(IApplicationController applicationController)
            {
                // MEF passes the composed controller through this constructor into the base
                // class's field.
                _applicationController = applicationController;
            }

            /// <summary>
            /// A plain settable property, so the tests can put a RecordingWriter in place of the
            /// plug-in's own writer.
            /// </summary>
            public override IReactionExportWriter ExportWriter { get; set; }
            public override string FilterName { get { return Name; } }
            public override string ImageSource { get { return ""; } }
            public override ExportFilterType FilterType { get { return ExportFilterType.ReactionExport; } }
            public override bool ShouldExportReactionMatrix { get { return false; } }
            public override void ShowDialog(object owner) { }
            public override void SaveSettings() { }
            public override void LoadSettings() { }
        }

        /// <summary>
        /// Import plug-ins as the sample and volume import filters (003, 013) export themselves.
        /// </summary>
        public abstract class TestImportFilter : IImportFilter
        {
            /// <summary>
            /// Only the name and the type differ between the import filters; the registries group
            /// filters and look them up by these two.
            /// </summary>
            public abstract string FilterName { get; }
            public abstract ImportFilterType FilterType { get; }
            public string FilterShortcut { get { return ""; } }
            public string ImageSource { get { return ""; } }
            public void ShowDialog(object owner) { }
            public void SaveSettings() { }
            public void LoadSettings() { }
        }

        [Export(typeof(IImportFilter))]
        public class SampleImportFilter : TestImportFilter
        {
            /// <summary>
            /// The registries use the name as the lookup key, and it is the value the tests sort
            /// and compare.
            /// </summary>
            public const string Name = "Sample import";
            public override string FilterName { get { return Name; } }
            public override ImportFilterType FilterType { get { return ImportFilterType.SampleDataImport; } }
        }

        [Export(typeof(IImportFilter))]
        public class SecondSampleImportFilter : TestImportFilter
        {
            public const string Name = "Sample import 2";
            public override string FilterName { get { return Name; } }
            public override ImportFilterType FilterType { get { return ImportFilterType.SampleDataImport; } }
        }

        [Export(typeof(IImportFilter))]
        public class VolumeImportFilter : TestImportFilter
        {
            public const string Name = "Volume import";
            public override string FilterName { get { return Name; } }
            public override ImportFilterType FilterType { get { return ImportFilterType.VolumeDataImport; } }
        }
    }
}
