/*
 * Checks that reactions, mixes and storages built through the TestDeck helpers register each
 * component as a fluid transport in the project, and that the project's lookups by content,
 * position, position group, source and target find them again. The constructor builds a fresh deck
 * for each test on a default 8 x 12 plate. Positions are counted row by row from 0, so index 12 is
 * B1 and index 24 is C1. The first test removes components and re-adds one, showing that
 * registration follows membership. The second test builds its own two-plate deck to see where an
 * auto-arranged reaction places its wells.
 */
using System.Collections.Generic;
using System.Linq;
using Draviza.Piro.Domain.FunctionalAreas;
using Xunit;

namespace Draviza.Piro.Domain.Tests
{
    /// <summary>
    /// Reactions, mixes and storages built from contents the way the application controller's
    /// commands do it: the fluid transports they register, found back through the project.
    /// </summary>
    public class TransportsTests
    {
        private readonly PCRSetup _project;
        private readonly FluidPlate _plate;
        private readonly SampleGroup _samples;
        private readonly Reagent _reagent;
        private readonly Mix _mix;
        private readonly ReactionDefinition _reaction;
        private readonly StorageDefinition _storage;

        /// <summary>
        /// The steps follow the commands named below. Each component is added before
        /// RearrangePositions is called, and the mix joins the reaction while it has no component
        /// yet, so the transport into the mix is registered after the one out of it.
        /// </summary>
        public TransportsTests()
        {
            _project = TestDeck.CreateProjectWithPlate(out _plate);

            // Three samples in A1..A3, grouped (SampleGroupAddCommand).
            SampleArea sampleArea = TestDeck.CreateArea<SampleArea>(_project, _plate, 0, 1, 2);
            _samples = new SampleGroup { ContentArea = sampleArea };
            sampleArea.AddPositionGroup(_samples);
            _samples.DisplayName = "Sample Group 1";
            foreach (Position position in sampleArea.Positions)
            {
                _samples.AddPosition(position, -1);
            }

            // A one-position area is expected to hold one content, taken as the reagent or the
            // mix; the cast fails if the area gives another type.
            _reagent = (Reagent)TestDeck.CreateArea<ReagentsArea>(_project, _plate, 3).ContentList[0];
            _mix = (Mix)TestDeck.CreateArea<MixArea>(_project, _plate, 4).ContentList[0];

            // A reaction in B1..B6 (ReactionCreateFromSampleGroupCommand), then the mix added
            // to it, before the mix has any component.
            ReactionArea reactionArea = TestDeck.CreateArea<ReactionArea>(_project, _plate, 12, 13, 14, 15, 16, 17);
            _reaction = (ReactionDefinition)TestDeck.CreateDefinition(reactionArea, new ReactionDefinition(), "Reaction 1");
            // No volume is set for the sample component, because the assertions check only where
            // transports go, not how much they carry.
            TestDeck.AddComponent(_reaction, new ReactionComponent(), _samples);
            reactionArea.RearrangePositions(null);
            TestDeck.AddComponent(_reaction, new ReactionComponent { Volume = 15000 }, _mix);
            reactionArea.RearrangePositions(null);

            // The mix gets its reagent (MixComponentCreateCommand).
            MixComponent mixComponent = _mix.CreateComponent();
            mixComponent.Source = _reagent;
            mixComponent.Volume = 15000;

            // A storage in C1..C3 taking the samples (StorageComponentCreateUCmd).
            StorageArea storageArea = TestDeck.CreateArea<StorageArea>(_project, _plate, 24, 25, 26);
            _storage = TestDeck.CreateDefinition(storageArea, new StorageDefinition(), "Storage 1");
            // The samples also feed the storage, so the first sample ends up with two outgoing
            // transports: one into the reaction and one into the storage.
            TestDeck.AddComponent(_storage, new StorageComponent { Volume = 5000 }, _samples);
            storageArea.RearrangePositions(null);
        }

        [Fact]
        public void ReactionMixAndStorageRegisterTheirTransportsAndRemovingComponentsUnregistersThem()
        {
            MixComponent intoMix = _mix.Components.Single();
            StorageComponent sampleIntoReaction = _reaction.Components[0];
            StorageComponent mixIntoReaction = _reaction.Components[1];
            StorageComponent sampleIntoStorage = _storage.Components.Single();
            Sample firstSample = (Sample)_samples.ContentList[0];
            // As a transport target, the reaction lists one content per well it fills, and the
            // assertion below expects three, one for each sample.
            Content firstReactionWell = ((ITransportTarget)_reaction).ContentList[0];

            Assert.Equal(3, ((ITransportTarget)_reaction).ContentList.Count);
            Assert.Equal(new FluidTransport[] { intoMix }, _project.FindFluidTransportsForContent(_mix, FluidTransportDirection.Incoming));
            Assert.Equal(new FluidTransport[] { mixIntoReaction }, _project.FindFluidTransportsForContent(_mix, FluidTransportDirection.Outgoing));
            Assert.Equal(new FluidTransport[] { intoMix }, _project.FindFluidTransportsForContent(_reagent, FluidTransportDirection.Outgoing));
            Assert.Equal(new FluidTransport[] { sampleIntoReaction, sampleIntoStorage }, _project.FindFluidTransportsForContent(firstSample, FluidTransportDirection.Outgoing));
            Assert.Equal(new FluidTransport[] { sampleIntoReaction, mixIntoReaction }, _project.FindFluidTransportsForContent(firstReactionWell, FluidTransportDirection.Incoming));
            // Looked up by position in both directions, A5 touches both the transport into the mix
            // and the one out of it.
            Assert.Equal(new FluidTransport[] { intoMix, mixIntoReaction }, _project.FindFluidTransportsForPosition(_mix.Well.Position, FluidTransportDirection.Both));
            // OrderBy with a boolean key puts false first, so the comparison does not depend on
            // the order in which the project returns the group's transports.
            Assert.Equal(new FluidTransport[] { sampleIntoReaction, sampleIntoStorage }, _project.FindFluidTransportsForPositionGroup(_samples, FluidTransportDirection.Both).OrderBy(t => t == sampleIntoStorage));
            Assert.Equal(new FluidTransport[] { sampleIntoReaction, mixIntoReaction }, _project.FindFluidTransportsForPositionGroup(_reaction, FluidTransportDirection.Incoming).OrderBy(t => t == mixIntoReaction));
            Assert.Equal(new FluidTransport[] { mixIntoReaction }, _project.FindFluidTransportsForSource(_mix));
            Assert.Equal(new FluidTransport[] { intoMix }, _project.FindFluidTransportsForTarget(_mix));
            Assert.Equal(new FluidTransport[] { sampleIntoStorage }, _project.FindFluidTransportsForTarget(_storage));

            // Registered after the transport out of the mix, the transport into it is sorted first.
            List<FluidTransport> sorted = _project.SortedFluidTransports.ToList();
            // There is one transport per component: into the mix, sample into reaction, mix into
            // reaction, and sample into storage.
            Assert.Equal(4, sorted.Count);
            Assert.True(sorted.IndexOf(intoMix) < sorted.IndexOf(mixIntoReaction));

            Assert.True(_storage.HasSource(_samples));
            Assert.False(_storage.HasSource(_mix));

            // Removing components, either singly or all at once, takes their transports out of the
            // project and clears each removed component's Definition.
            _reaction.RemoveComponent(mixIntoReaction);
            _mix.RemoveComponent(intoMix);
            _storage.RemoveAllComponents();
            Assert.Empty(_storage.Components);
            Assert.Null(sampleIntoStorage.Definition);

            // Of the four transports, only the one from the samples into the reaction remains.
            Assert.Equal(new FluidTransport[] { sampleIntoReaction }, _project.FluidTransports);
            Assert.Empty(_project.FindFluidTransportsForPosition(_mix.Well.Position, FluidTransportDirection.Both));
            Assert.Empty(_project.FindFluidTransportsForTarget(_storage));

            // Undoing a removal (MixComponentRemoveCommand.UndoExecute) registers it again.
            _mix.AddComponent(intoMix, 0);
            // Re-adding the same component object at index 0 makes the reagent's outgoing lookup
            // find it again.
            Assert.Equal(new FluidTransport[] { intoMix }, _project.FindFluidTransportsForContent(_reagent, FluidTransportDirection.Outgoing));
        }

        [Fact]
        public void AutoArrangedReactionThatRunsOutOfWells_GrowsOnOnePlate()
        {
            FluidPlate first;
            // This plate is a single row of five wells: the samples take indexes 0 and 1, and the
            // reaction area starts at index 2.
            PCRSetup project = TestDeck.CreateProjectWithPlate(out first, 1, 5);
            FluidPlate second = TestDeck.CreateFluidPlate(1, 1);
            // The second plate goes on the base plate's third arrestor.
            project.Robot.BasePlate.AddPlate(second, project.Robot.BasePlate.Arrestors[2]);
            SampleArea sampleArea = TestDeck.CreateArea<SampleArea>(project, first, 0, 1);
            var samples = new SampleGroup { ContentArea = sampleArea };
            sampleArea.AddPositionGroup(samples);
            foreach (Position position in sampleArea.Positions)
            {
                samples.AddPosition(position, -1);
            }

            // The reaction area has one well on each plate, too few on either for both samples.
            ReactionArea reactionArea = TestDeck.CreateArea<ReactionArea>(project, first, 2);
            reactionArea.AddPosition(second.Positions[0]);
            // With auto-arrange on, RearrangePositions decides which wells the reaction uses.
            reactionArea.IsAutoArrange = true;
            var reaction = (ReactionDefinition)TestDeck.CreateDefinition(reactionArea, new ReactionDefinition(), "Reaction 1");
            TestDeck.AddComponent(reaction, new ReactionComponent(), samples);
            reactionArea.RearrangePositions(null);

            // Two samples need two wells, and the test expects both on the first plate at indexes
            // 3 and 4, rather than on the area's one well on each plate.
            Assert.Equal(new[] { first.Positions[3], first.Positions[4] }, reaction.Positions);
        }
    }
}
