/*
 * Builds a project on an 8 by 12 plate in a freshly composed controller with an empty undo
 * history. The deck holds samples, a standard series, a reaction fed by the samples and a mix, and
 * a storage fed by the samples. One test joins the deletion commands of several item kinds into
 * one undoable collection and runs it through the undo manager singleton. It then checks the
 * project after execute, undo and redo, including the fluid transports compared as source, target
 * and volume triples. The other test checks what CanDelete refuses and the reason text it gives.
 * Dispose resets the project and the history, because the undo manager instance is shared between
 * tests.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.DeleteItemCommands;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.DeleteItemUndoableCommands;
using Draviza.Piro.AppController.UndoManagerCommands.Standards;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.FunctionalAreas;
using Draviza.Piro.Domain.Services;
using Draviza.Piro.Domain.Tests;
using Xunit;

namespace Draviza.Piro.AppController.Tests
{
    /// <summary>
    /// Deleting the selected items: each kind's delete command says in CanDelete what may go (or
    /// why nothing may), its undoable command removes that through the undo manager, and undo
    /// brings it back.
    /// </summary>
    public class DeleteItemCommandTests : IDisposable
    {
        /// <summary>
        /// Owned by the test and disposed last in Dispose, after the project is reset.
        /// </summary>
        private readonly CompositionContainer _container;
        private readonly IApplicationController _applicationController;
        private readonly Project _project;
        private readonly FluidPlate _plate;
        private readonly SampleArea _sampleArea;
        private readonly SampleGroup _samples;
        /// <summary>
        /// The sample in A4 (index 3), which is in the sample area but outside the group.
        /// </summary>
        private readonly Sample _looseSample;
        private readonly StandardDefinition _standard;
        private readonly Mix _mix;
        private readonly ReactionDefinition _reaction;
        private readonly StorageDefinition _storage;

        /// <summary>
        /// Plate positions are indexed row by row, twelve per row: index = row * 12 + column, so
        /// index 12 is B1 and index 24 is C1.
        /// </summary>
        public DeleteItemCommandTests()
        {
            _container = TestEnvironment.Compose();
            _applicationController = _container.GetExportedValue<IApplicationController>();
            _applicationController.NewProject();
            // The history is cleared after NewProject, so commands from earlier tests cannot be
            // undone into this project.
            CUndoManager.GetInstance().Clear();
            _project = _applicationController.GetCurrentProject();
            _plate = TestDeck.CreateFluidPlate(8, 12);
            _project.Robot.BasePlate.AddPlate(_plate, _project.Robot.BasePlate.Arrestors.First());

            // Samples in A1..A4, A1..A3 grouped (SampleGroupAddCommand).
            _sampleArea = TestDeck.CreateArea<SampleArea>(_project, _plate, 0, 1, 2, 3);
            // The group takes only the first three positions, leaving index 3 as a loose sample.
            _samples = new SampleGroup { DisplayName = "Sample Group 1", ContentArea = _sampleArea };
            _sampleArea.AddPositionGroup(_samples);
            _samples.AddPositionRange(_plate.Positions.Take(3));
            _looseSample = (Sample)Content(3);

            // A standard series in A5..A7 (StandardCreateCommand).
            Diluent diluent = (Diluent)TestDeck.CreateArea<DiluentArea>(_project, _plate, 11).ContentList[0];
            StandardArea standardArea = TestDeck.CreateArea<StandardArea>(_project, _plate, 4, 5, 6);
            _standard = new StandardDefinition { DisplayName = "Standard 1", Diluent = diluent };
            standardArea.AddPositionGroup(_standard);
            // The series occupies indexes 4 to 6; its first content gets a concentration and the
            // next two get dilution ratios.
            _standard.AddPositionRange(_plate.Positions.Skip(4).Take(3));
            ((StandardContent)_standard.ContentList[0]).Concentration = 1000;
            ((StandardContent)_standard.ContentList[1]).DilutionRatio = 10;
            ((StandardContent)_standard.ContentList[2]).DilutionRatio = 10;
            // Recalculates the series' contents from the concentration and ratios just set.
            _standard.ReacalculateContent();

            // A reaction in B1..B6 of the samples and a mix (ReactionCreateFromSampleGroupCommand).
            Reagent reagent = (Reagent)TestDeck.CreateArea<ReagentsArea>(_project, _plate, 8).ContentList[0];
            _mix = (Mix)TestDeck.CreateArea<MixArea>(_project, _plate, 9).ContentList[0];
            ReactionArea reactionArea = TestDeck.CreateArea<ReactionArea>(_project, _plate, 12, 13, 14, 15, 16, 17);
            // The reaction area spans indexes 12 to 17.
            _reaction = (ReactionDefinition)TestDeck.CreateDefinition(reactionArea, new ReactionDefinition(), "Reaction 1");
            TestDeck.AddComponent(_reaction, new ReactionComponent(), _samples);
            // Rearranging after each component lets the reaction's positions take in the component
            // just added.
            reactionArea.RearrangePositions(null);
            TestDeck.AddComponent(_reaction, new ReactionComponent { Volume = 15000 }, _mix);
            reactionArea.RearrangePositions(null);
            // The mix's only component, which the delete test later takes with Single.
            MixComponent mixComponent = _mix.CreateComponent();
            mixComponent.Source = reagent;
            mixComponent.Volume = 15000;

            // A storage in C1..C3 taking the samples (StorageComponentCreateUCmd).
            StorageArea storageArea = TestDeck.CreateArea<StorageArea>(_project, _plate, 24, 25, 26);
            _storage = TestDeck.CreateDefinition(storageArea, new StorageDefinition(), "Storage 1");
            // The storage drawing from the samples keeps the sample group in use, which is why
            // deleting the group is refused later.
            TestDeck.AddComponent(_storage, new StorageComponent { Volume = 5000 }, _samples);
            storageArea.RearrangePositions(null);
        }

        /// <summary>
        /// Leaves a new project and an empty history behind for the next test on the shared undo
        /// manager.
        /// </summary>
        public void Dispose()
        {
            _applicationController.NewProject();
            CUndoManager.GetInstance().Clear();
            _container.Dispose();
        }

        [Fact]
        public void DeleteSelection_RemovesEachKindThroughTheUndoManager_AndUndoBringsItBack()
        {
            // The third and last content of the series; only the end of a series may be deleted.
            StandardContent lastStandard = (StandardContent)_standard.ContentList[2];
            // The mix was added as the reaction's second component, so it sits at index 1.
            ReactionComponent mixIntoReaction = (ReactionComponent)_reaction.Components[1];
            MixComponent mixComponent = _mix.Components.Single();
            // A sample group of its own in A8 that the reaction takes too, a second standard series
            // in B7..B8 with a standard group, and a dilution of the samples in B9..B11.
            _sampleArea.AddPosition(_plate.Positions[7]);
            // A second group holding only A8 (index 7), which becomes the reaction's third
            // component.
            var spareGroup = new SampleGroup { DisplayName = "Sample Group 2", ContentArea = _sampleArea };
            _sampleArea.AddPositionGroup(spareGroup);
            spareGroup.AddPositionRange(_plate.Positions.Skip(7).Take(1));
            TestDeck.AddComponent(_reaction, new ReactionComponent(), spareGroup);
            ((ReactionArea)_reaction.ContentArea).RearrangePositions(null);
            // The reaction's layout after the third component is recorded so undo can be compared
            // with it exactly.
            List<Position> reactionPositions = _reaction.Positions.ToList();
            // Indexes 18 and 19 (B7, B8) are added to the standard area for the second series.
            _standard.ContentArea.AddPositionRange(_plate.Positions.Skip(18).Take(2));
            var standard2 = new StandardDefinition { DisplayName = "Standard 2", Diluent = _standard.Diluent };
            _standard.ContentArea.AddPositionGroup(standard2);
            standard2.AddPositionRange(_plate.Positions.Skip(18).Take(2));
            var groupCmd = new StandardGroupCreateFromStandardContentsCmd(_applicationController, new[] { (StandardContent)standard2.ContentList[1] });
            // Run directly, not through the undo manager, so the group is part of the setup and
            // not of the undo history.
            groupCmd.Execute();
            StandardGroup standardGroup = groupCmd.CreatedStandardGroup;
            // The dilution takes indexes 20 to 22 (B9 to B11).
            DilutionArea dilutionArea = TestDeck.CreateArea<DilutionArea>(_project, _plate, 20, 21, 22);
            var dilution = new DilutionDefinition(_samples) { Diluent = _standard.Diluent, DisplayName = "Dilution 1" };
            dilutionArea.AddPositionGroup(dilution);
            dilution.AddPositionRange(_plate.Positions.Skip(20).Take(3));
            // Registers the transports into the dilution contents; those into B11 must disappear
            // with the deletion.
            dilution.RegisterFluidTransports();
            Content lastDilution = Content(22);
            // A standard series registers new creation transports when it comes back.
            Func<List<Tuple<ITransportSource, ITransportTarget, int>>> transports = () =>
                _project.FluidTransports.Select(t => Tuple.Create(t.Source, t.Target, t.Volume)).ToList();
            // The transports are held as Tuple values, which compare by their parts, so transports
            // registered anew on undo still count as equal to the old ones.
            var transportsBefore = transports();
            // Targets that must have no transport left after the deletion.
            var gone = new List<object> { _storage, lastDilution, standard2.ContentList[1] };
            // The order must match the commands' AllDeletableItems concatenated in argument order,
            // because Delete asserts sequence equality.
            var selected = new List<ModelBase> { _looseSample, lastStandard, mixIntoReaction, mixComponent, spareGroup, _storage, standardGroup, standard2 };

            // The delete button's dispatch (DeleteButtonAppCmd, DeleteItemFactory) is not in the
            // build, so Delete joins the commands. Each kind's command gets the selected items of
            // its kind (a standard content is a Sample too). The standard definition's command takes
            // its standard group along; the dilution content's command lists nothing (it notifies
            // by itself).
            CUndoableCommand deletion = Delete(selected,
                new SampleContentDeleteCommand(_applicationController, new ModelBase[] { _looseSample }),
                new StandardContentDeleteCommand(_applicationController, new ModelBase[] { lastStandard }),
                new ReactionComponentDeleteCommand(_applicationController, new ModelBase[] { mixIntoReaction }),
                new MixComponentDeleteCommand(_applicationController, new ModelBase[] { mixComponent }),
                new SampleGroupDeleteCommand(_applicationController, new ModelBase[] { spareGroup }),
                new StorageDefinitionDeleteCommand(_applicationController, new ModelBase[] { _storage }),
                new StandardDefinitionDeleteCommand(_applicationController, new ModelBase[] { standard2 }),
                new DilutionContentDeleteCommand(_applicationController, new ModelBase[] { lastDilution }));
            // Subscribed after the setup, so only the deletion's notifications are collected.
            var events = new List<DataChangedEventArgs>();
            _applicationController.NotifyDataChangedEvent += (sender, args) => events.Add(args);
            CUndoManager.GetInstance().Execute(deletion);

            // The loose sample's position A4 has left the sample area.
            Assert.DoesNotContain(_plate.Positions[3], _sampleArea.Positions);
            Assert.Equal(2, _standard.ContentList.Count);
            Assert.DoesNotContain(_plate.Positions[6], _standard.ContentArea.Positions);
            Assert.DoesNotContain(lastStandard, _project.FluidTransports.Select(t => t.Target));
            Assert.Equal(new[] { _reaction.Components[0] }, _reaction.Components);
            // With its reaction component gone, the mix feeds nothing.
            Assert.Empty(_project.FindFluidTransportsForSource(_mix));
            Assert.Empty(_mix.Components);
            Assert.DoesNotContain(spareGroup, _sampleArea.PositionGroups);
            Assert.DoesNotContain(_plate.Positions[7], _sampleArea.Positions);
            // The storage area disappears together with its only storage.
            Assert.Null(_project.FindFunctionalArea<StorageArea>());
            Assert.DoesNotContain(standard2, _standard.ContentArea.PositionGroups);
            // B8 (index 19), which held the second series' deleted content, no longer belongs to
            // any area.
            Assert.Null(_plate.Positions[19].FunctionalArea);
            // The dilution keeps B9 and B10 and loses B11.
            Assert.Equal(_plate.Positions.Skip(20).Take(2), dilution.Positions);
            Assert.Null(_plate.Positions[22].FunctionalArea);
            Assert.DoesNotContain(_project.FluidTransports, t => gone.Contains(t.Target));
            Assert.DoesNotContain(standardGroup, _standard.ContentArea.PositionGroups);
            Assert.Contains(events, e => e.Hint == DataChangedHint.MultipleItemsDeleted);
            var transportsAfter = transports();

            // Undo through the controller reverses the whole collection as one step.
            _applicationController.ExecuteUndo();

            Assert.Contains(_plate.Positions[3], _sampleArea.Positions);
            Assert.Equal(3, _standard.ContentList.Count);
            // The same object comes back, not a copy.
            Assert.Same(lastStandard, _standard.ContentList[2]);
            Assert.Equal(2, _project.FindFluidTransportsForContent(lastStandard, FluidTransportDirection.Incoming).Count);
            Assert.Equal(3, _reaction.Components.Count);
            Assert.Same(mixIntoReaction, _reaction.Components[1]);
            Assert.Same(spareGroup, _reaction.Components[2].Source);
            // The reaction returns to the exact layout recorded before the deletion.
            Assert.Equal(reactionPositions, _reaction.Positions);
            Assert.Equal(new[] { mixComponent }, _mix.Components);
            Assert.Equal(new FluidTransport[] { mixIntoReaction }, _project.FindFluidTransportsForSource(_mix));
            Assert.Contains(spareGroup, _sampleArea.PositionGroups);
            Assert.Same(_sampleArea, _plate.Positions[7].FunctionalArea);
            Assert.Same(_storage, _project.FindFunctionalArea<StorageArea>().PositionGroups.Single());
            Assert.Equal(_plate.Positions.Skip(24).Take(3), _storage.Positions);
            // The group order is restored as well: the first series, the second series, then the
            // standard group.
            Assert.Equal(new[] { _standard, standard2, standardGroup }, _standard.ContentArea.PositionGroups);
            Assert.Equal(_plate.Positions.Skip(20).Take(3), dilution.Positions);
            Assert.Same(lastDilution, Content(22));
            // Except works on sets, so the count check is what catches duplicated transports.
            Assert.Equal(transportsBefore.Count, transports().Count);
            Assert.Empty(transportsBefore.Except(transports()));

            // Redo repeats every removal of the collection.
            CUndoManager.GetInstance().Redo();
            Assert.DoesNotContain(_plate.Positions[3], _sampleArea.Positions);
            Assert.Equal(2, _standard.ContentList.Count);
            Assert.Single(_reaction.Components);
            Assert.DoesNotContain(spareGroup, _sampleArea.PositionGroups);
            Assert.Null(_project.FindFunctionalArea<StorageArea>());
            Assert.Equal(new[] { _standard }, _standard.ContentArea.PositionGroups);
            Assert.Equal(2, dilution.Positions.Count);
            Assert.Equal(transportsAfter.Count, transports().Count);
            Assert.Empty(transportsAfter.Except(transports()));
        }

        [Fact]
        public void CanDelete_RefusesItemsStillInUse_WithTheFirstReason()
        {
            // A sample group feeding a storage.
            var groupDelete = new SampleGroupDeleteCommand(_applicationController, new ModelBase[] { _samples });
            // The group feeds the storage, so nothing is deletable and the list of deletable items
            // stays empty.
            Assert.False(groupDelete.CanDelete());
            Assert.Empty(groupDelete.AllDeletableItems);
            Assert.StartsWith("Unable to delete some of the selected sample groups", groupDelete.UnableToDeleteReason);

            // All samples of that group: one stays behind.
            var allSamples = _samples.ContentList.Cast<ModelBase>().ToList();
            // For the group's three samples [s1, s2, s3], the first stays, so [s2, s3] are
            // deletable. CanDelete is still true, and HasPartlyErrors and the reason report the
            // refused part.
            var samplesDelete = new SampleContentDeleteCommand(_applicationController, allSamples);
            Assert.True(samplesDelete.CanDelete());
            Assert.Equal(allSamples.Skip(1), samplesDelete.AllDeletableItems);
            Assert.True(samplesDelete.HasPartlyErrors);
            Assert.StartsWith("Unable to remove all samples from a sample group", samplesDelete.UnableToDeleteReason);

            // A standard content that is not at the end of its series.
            var standardDelete = new StandardContentDeleteCommand(_applicationController, new ModelBase[] { _standard.ContentList[1] });
            // Index 1 is the middle of a three-content series, so the deletion is refused
            // outright.
            Assert.False(standardDelete.CanDelete());
            Assert.StartsWith("Unable to delete the selected standard contents. It is only possible", standardDelete.UnableToDeleteReason);

            // A reaction a reset command refers to.
            _project.ManualFluidTransportRepository.Add(new SpecialFluidTransportResetReactionContentCommand(_reaction));
            // Only the storage is deletable because the reset command refers to the reaction; a
            // reason is still set although CanDelete is true.
            var storageDelete = new StorageDefinitionDeleteCommand(_applicationController, new ModelBase[] { _reaction, _storage });
            Assert.True(storageDelete.CanDelete());
            Assert.Equal(new ModelBase[] { _storage }, storageDelete.AllDeletableItems);
            Assert.StartsWith("One or more reactions are referenced", storageDelete.UnableToDeleteReason);
        }

        /// <summary>
        /// Asks each delete command what it can delete and joins their removals, with the
        /// notification of the deleted items last.
        /// </summary>
        private CUndoableCommand Delete(IEnumerable<ModelBase> selected, params DeleteItemBaseCommand[] commands)
        {
            // Commands are added in argument order, so their removals run in that order, with the
            // deleted-items notification last.
            var collection = new CUndoableCommandCollection();
            var deleted = new List<ModelBase>();
            foreach (DeleteItemBaseCommand command in commands)
            {
                // Any refusal, even a partial one, fails the test here.
                Assert.True(command.CanDelete());
                Assert.Equal(string.Empty, command.UnableToDeleteReason);
                deleted.AddRange(command.AllDeletableItems);
                collection.AddCommand(command.GetUndoableDeletionCommand());
            }
            // The selection must equal every command's deletable items in command order.
            Assert.Equal(selected, deleted);
            collection.AddCommand(new MultipleItemsDeletedDataChangedCmd(_applicationController, deleted));
            return collection;
        }

        private Content Content(int index)
        {
            // Reads the content of the well at a plate index; the position's allocation must be a
            // Well.
            return ((Well)_plate.Positions[index].Allocation).Content;
        }
    }
}
