/*
 * Builds dilutions, normalizations and a standard series on TestDeck's 8 x 12 plate and checks the
 * volumes of the fluid transports they register with the project. Each test repeats by hand the
 * sequence the undoable commands run: create the area, add the definition as a position group, add
 * positions, sort, rearrange and register transports. CreateSampleGroup and CreateDiluent supply
 * the sources, and Incoming turns the project's transports into (source, volume) pairs so whole
 * sets can be compared. The assertions then follow an edit, such as a ratio, a concentration or a
 * removed position, into the recalculated transports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Draviza.Piro.Domain.Tests
{
    /// <summary>
    /// Standards, dilutions and normalizations built from contents the way the undoable commands
    /// build them, and the fluid transports they register with the project.
    /// </summary>
    public class DefinitionTransportsTests
    {
        [Fact]
        public void DilutionSplitsEachPositionByTheRatioAndARemovedPositionLosesItsTransports()
        {
            FluidPlate plate;
            PCRSetup project = TestDeck.CreateProjectWithPlate(out plate);
            // Samples take positions 0 to 2 with concentrations 100, 50 and 20; the diluent is at
            // position 11 and the targets at 12 to 14.
            SampleGroup group = CreateSampleGroup(project, plate, 100, 50, 20);
            List<Sample> samples = group.ContentList.Cast<Sample>().ToList();
            Diluent diluent = CreateDiluent(project, plate.Positions[11]);
            List<Position> targets = plate.Positions.Skip(12).Take(3).ToList();

            // DilutionDefinitionCreateOnPositionsUCmd with DilutionDefinitionCreateFromSampleGroupUCmd.
            var area = project.CreateFunctionalArea<DilutionArea>();
            area.AddPositionRange(targets);
            var dilution = new DilutionDefinition(group) { Diluent = diluent };
            area.AddPositionGroup(dilution);
            dilution.AddPositionRange(targets);
            dilution.PerformPositionSorting();
            dilution.RearrangePositions();
            // Registration follows sorting and rearranging, so the transports are built for the
            // final position order.
            dilution.RegisterFluidTransports();
            // The user sets the ratio; DilutionDefinitionUpdatePropertiesUCmd rearranges the area.
            dilution.TotalUsableVolume = 10000;
            // A ratio of 1:4 is one part sample to four parts diluent: of the 10000 usable volume,
            // 2000 is sample and 8000 diluent, and the concentration is a fifth of the sample's
            // (100 gives 20).
            dilution.HumanReadableDilutionRatio = "1:4";
            area.RearrangePositions();

            // At group level the dilution has one incoming transport from the sample group and one
            // from the diluent; ordering on "is Diluent" puts the group first.
            Assert.Equal(new object[] { group, diluent },
                project.FindFluidTransportsForPositionGroup(dilution, FluidTransportDirection.Incoming).Select(t => t.Source).OrderBy(s => s is Diluent));
            for (int i = 0; i < 3; i++)
            {
                var content = (DilutionContent)((Well)targets[i].Allocation).Content;
                Assert.Same(samples[i], content.Sample);
                Assert.Equal(samples[i].Concentration / 5, content.Concentration, 6);
                Assert.Equal(new[] { Tuple.Create((object)samples[i], 2000), Tuple.Create((object)diluent, 8000) },
                    Incoming(project, content));
                // Each sample feeds only its own dilution content.
                Assert.Same(content, project.FindFluidTransportsForContent(samples[i], FluidTransportDirection.Outgoing).Single().Target);
            }

            // DilutionDefinitionRemovePositionUCmd.
            var removed = ((Well)targets[2].Allocation).Content;
            dilution.RemovePosition(targets[2]);
            dilution.PerformPositionSorting();
            dilution.RearrangePositions();

            // The removed position's transports go, while the diluent still feeds the two
            // remaining targets.
            Assert.Empty(project.FindFluidTransportsForContent(removed, FluidTransportDirection.Incoming));
            Assert.Empty(project.FindFluidTransportsForContent(samples[2], FluidTransportDirection.Outgoing));
            Assert.Equal(2, project.FindFluidTransportsForContent(diluent, FluidTransportDirection.Outgoing).Count);
        }

        [Fact]
        public void NormalizationDilutesToTheLowestConcentrationAndFollowsAConcentrationChange()
        {
            FluidPlate plate;
            PCRSetup project = TestDeck.CreateProjectWithPlate(out plate);
            // Concentrations 50, 20 and 10 give a target of 10, the lowest.
            SampleGroup group = CreateSampleGroup(project, plate, 50, 20, 10);
            List<Sample> samples = group.ContentList.Cast<Sample>().ToList();
            Diluent diluent = CreateDiluent(project, plate.Positions[11]);
            List<Position> targets = plate.Positions.Skip(12).Take(3).ToList();

            var area = project.CreateFunctionalArea<NormalizationArea>();
            area.AddPositionRange(targets);
            var normalization = new NormalizationDefinition(group) { Diluent = diluent };
            area.AddPositionGroup(normalization);
            normalization.AddPositionRange(targets);
            // The normalization rearranges only with its transports registered (its own
            // RecalculateFluidAmounts needs the sample aggregate), so adding the positions
            // (NormalizationDefinitionAddPositionUCmd) registers them before the create command
            // sorts, rearranges and registers again.
            normalization.RegisterFluidTransports();
            normalization.PerformPositionSorting();
            normalization.RearrangePositions();
            normalization.RegisterFluidTransports();
            List<NormalizationContent> contents = targets.Select(p => (NormalizationContent)((Well)p.Allocation).Content).ToList();

            // Target 10; at least 2000 of each sample, the diluent fills up to the target.
            Assert.Equal(10.0, normalization.TargetConcentration);
            // 50 diluted to 10 needs 2000 of sample in 10000, and 20 diluted to 10 needs 2000 in
            // 4000, hence the two sums 10000 and 4000.
            Assert.Equal(new[] { Tuple.Create((object)samples[0], 2000), Tuple.Create((object)diluent, 8000) }, Incoming(project, contents[0]));
            Assert.Equal(new[] { Tuple.Create((object)samples[1], 2000), Tuple.Create((object)diluent, 2000) }, Incoming(project, contents[1]));
            Assert.Equal(new[] { 10000, 4000 }, contents.Take(2).Select(c => c.SampleVolume + c.DiluentVolume));
            // The sample at the target needs no diluent: its own well is used.
            Assert.True(contents[2].UseOriginatorSample);
            Assert.DoesNotContain(project.FindFluidTransportsForContent(contents[2], FluidTransportDirection.Incoming), t => t.Source == diluent);

            // A changed sample concentration rearranges the normalization fed by its group.
            samples[2].Concentration = 40;

            // The lowest concentration is now 20: the first content needs 2000 of sample in 5000,
            // the second is used as it stands, and the third (40) takes 2000 of sample and 2000 of
            // diluent.
            Assert.Equal(20.0, normalization.TargetConcentration);
            Assert.Equal(new[] { Tuple.Create((object)samples[0], 2000), Tuple.Create((object)diluent, 3000) }, Incoming(project, contents[0]));
            Assert.True(contents[1].UseOriginatorSample);
            Assert.False(contents[2].UseOriginatorSample);
            Assert.Equal(new[] { Tuple.Create((object)samples[2], 2000), Tuple.Create((object)diluent, 2000) }, Incoming(project, contents[2]));
            Assert.Equal(new double[] { 20, 20, 20 }, contents.Select(c => c.Concentration));
        }

        [Fact]
        public void StandardSeriesIsMadeBackwardsFromTheDiluentUnlessPremadeAndItsRemovalUnregistersIt()
        {
            FluidPlate plate;
            PCRSetup project = TestDeck.CreateProjectWithPlate(out plate);
            Diluent diluent = CreateDiluent(project, plate.Positions[11]);
            List<Position> targets = plate.Positions.Take(3).ToList();

            // StandardCreateCommand, then StandardContentUpdateCommand for each edited standard.
            var area = project.CreateFunctionalArea<StandardArea>();
            area.AddPositionRange(targets);
            var standard = new StandardDefinition { DisplayName = "Standard 1", Diluent = diluent };
            area.AddPositionGroup(standard);
            standard.AddPositionRange(targets);
            List<StandardContent> standards = standard.ContentList.Cast<StandardContent>().ToList();
            // Only the first standard gets a concentration; the others get a ratio to the previous
            // one, giving 1000, 100 and 10.
            standards[0].Concentration = 1000;
            standards[1].DilutionRatio = 10;
            standards[2].DilutionRatio = 10;
            standard.ReacalculateContent();

            Assert.Equal(new double[] { 1000, 100, 10 }, standards.Select(s => s.Concentration));
            // The last standard is its dead volume (20000): a tenth from the previous one. The
            // previous one adds what it gives on to its own dead volume.
            Assert.Equal(new[] { Tuple.Create((object)standards[1], 2000), Tuple.Create((object)diluent, 18000) }, Incoming(project, standards[2]));
            // The middle standard needs its own 20000 plus the 2000 it gives on, 22000 in all, a
            // tenth of it (2200) from the first standard.
            Assert.Equal(new[] { Tuple.Create((object)standards[0], 2200), Tuple.Create((object)diluent, 19800) }, Incoming(project, standards[1]));
            Assert.Empty(project.FindFluidTransportsForContent(standards[0], FluidTransportDirection.Incoming));

            // Another edit replaces the transports instead of adding to them.
            standards[2].DilutionRatio = 2;
            standard.ReacalculateContent();
            Assert.Equal(50.0, standards[2].Concentration);
            Assert.Equal(4, project.FluidTransports.Count);
            // With ratio 2 the last standard takes 10000 from the middle one, which then needs
            // 30000: 3000 from the first and 27000 of diluent. The count stays at 4, two
            // transports into each of the two diluted standards.
            Assert.Equal(new[] { Tuple.Create((object)standards[0], 3000), Tuple.Create((object)diluent, 27000) }, Incoming(project, standards[1]));

            // A premade standard registers no transports, and turning it back registers all four
            // again.
            standard.IsPremade = true;
            standard.ReacalculateContent();
            Assert.Empty(project.FluidTransports);
            standard.IsPremade = false;
            standard.ReacalculateContent();
            Assert.Equal(4, project.FluidTransports.Count);

            // StandardRemoveCommand.
            standard.UnregisterStandardCreationTransports();
            area.RemovePositionGroup(standard);
            Assert.Empty(project.FluidTransports);
        }

        private static SampleGroup CreateSampleGroup(PCRSetup project, FluidPlate plate, params double[] concentrations)
        {
            List<Position> positions = plate.Positions.Take(concentrations.Length).ToList();
            var sampleArea = project.CreateFunctionalArea<SampleArea>();
            // The area takes the positions before the group is made, so each well already holds a
            // sample when the concentrations are set.
            sampleArea.AddPositionRange(positions);
            // SampleGroupAddCommand.
            var group = new SampleGroup { DisplayName = "Sample Group 1" };
            group.ContentArea = sampleArea;
            sampleArea.AddPositionGroup(group);
            group.AddPositionRange(positions);
            for (int i = 0; i < concentrations.Length; i++)
            {
                ((Sample)((Well)positions[i].Allocation).Content).Concentration = concentrations[i];
            }
            return group;
        }

        private static Diluent CreateDiluent(PCRSetup project, Position position)
        {
            var diluentArea = project.CreateFunctionalArea<DiluentArea>();
            diluentArea.AddPosition(position);
            // The diluent area holds a single position, so its first content is the diluent.
            return (Diluent)diluentArea.ContentList[0];
        }

        /// <summary>
        /// Source and volume of each transport into the content, sources before the diluent.
        /// </summary>
        private static IEnumerable<Tuple<object, int>> Incoming(Project project, Content content)
        {
            // Ordering on a bool puts false first, so the other sources come before the diluent;
            // ToList fixes the pairs, which compare item by item in Assert.Equal.
            return project.FindFluidTransportsForContent(content, FluidTransportDirection.Incoming)
                .OrderBy(t => t.Source is Diluent)
                .Select(t => Tuple.Create((object)t.Source, t.Volume))
                .ToList();
        }
    }
}
