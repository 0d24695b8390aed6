using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands;
using Draviza.Piro.AppController.UndoManagerCommands.Dilutions;
using Draviza.Piro.AppController.UndoManagerCommands.Normalization;
using Draviza.Piro.AppController.UndoManagerCommands.Storages;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.FunctionalAreas;
using Draviza.Piro.Domain.Tests;
using Xunit;

namespace Draviza.Piro.AppController.Tests
{
    /// <summary>
    /// The editing commands of dilutions, normalizations and storages, run through the undo
    /// manager on the composed controller's project as the application commands run them: each
    /// changes the project, undo gives back the project as it was, redo repeats the change.
    /// </summary>
    public class DilutionAndStorageCommandTests : IDisposable
    {
        private readonly CompositionContainer _container;
        private readonly IApplicationController _applicationController;
        private readonly Project _project;
        private readonly FluidPlate _plate;
        private readonly List<Position> _samplePositions;
        private readonly SampleGroup _sampleGroup;


        public DilutionAndStorageCommandTests()
        {
            _container = TestEnvironment.Compose();
            _applicationController = _container.GetExportedValue<IApplicationController>();
            _applicationController.NewProject();
            _project = _applicationController.GetCurrentProject();
            _plate = TestDeck.CreateFluidPlate(8, 12);
            _project.Robot.BasePlate.AddPlate(_plate, _project.Robot.BasePlate.Arrestors.First());

            // The set-up is built with the domain calls the create commands make (those commands
            // are run by the creation tests). Three samples A1..A3 in a group
            // (SampleGroupAddCommand), a diluent in H12.
            _samplePositions = Row(0, 3);
            _sampleGroup = CreateSampleGroup(_samplePositions, 100, 50, 20);
            _project.CreateFunctionalArea<DiluentArea>().AddPosition(_plate.Positions.Last());
            CUndoManager.GetInstance().Clear();
        }

        public void Dispose()
        {
            _applicationController.NewProject();
            CUndoManager.GetInstance().Clear();
            _container.Dispose();
        }

        [Fact]
        public void DilutionAndNormalization_PositionRemovedRatioChangedOrientationFixed_EachUndone()
        {
            List<Position> targets = Row(2, 3);
            var dilution = (DilutionDefinition)CreateDilution<DilutionArea>(new DilutionDefinition(_sampleGroup), targets);

            Run(() => new DilutionRemoveAnyDilutionPositionUCmd(_applicationController, new[] { targets[1] }), () =>
            {
                Assert.Equal(new[] { targets[0], targets[2] }, dilution.Positions);
                Assert.Null(targets[1].FunctionalArea);
                Assert.Equal(2, _project.FindFluidTransportsForContent(Diluent, FluidTransportDirection.Outgoing).Count);
            });

            Run(() =>
            {
                // The properties dialog edits the definition, then hands over the old settings.
                var previous = (DilutionBase)dilution.Clone();
                dilution.TotalUsableVolume = 10000;
                dilution.HumanReadableDilutionRatio = "1:4";
                return new DilutionDefinitionUpdatePropertiesUCmd(dilution, previous, _applicationController);
            }, () =>
            {
                Assert.Equal(20.0, ((DilutionContent)Content(targets[0])).Concentration, 6);
                Assert.Equal(8000, _project.FindFluidTransportsForContent(Content(targets[0]), FluidTransportDirection.Incoming).Single(t => t.Source == Diluent).Volume);
            });

            dilution.IsManualOrientation = false;
            Run(() => new DilutionDefinitionSetManualOrientationUCmd(dilution, _applicationController),
                () => Assert.True(dilution.IsManualOrientation));

            List<Position> normalizationTargets = Row(4, 3);
            var normalization = CreateDilution<NormalizationArea>(new NormalizationDefinition(_sampleGroup), normalizationTargets);
            Run(() => new NormalizationRemoveAnyNormalizationPositionUCmd(_applicationController, new[] { normalizationTargets[0], targets[0] }), () =>
            {
                Assert.Equal(normalizationTargets.Skip(1), normalization.Positions);
                Assert.Null(normalizationTargets[0].FunctionalArea);
                Assert.Contains(targets[0], dilution.Positions);
            });
        }

        [Fact]
        public void DilutionPositionsRemovedTogetherLastFirst_UndoPutsThemBack()
        {
            List<Position> targets = Row(2, 3);
            var dilution = CreateDilution<DilutionArea>(new DilutionDefinition(_sampleGroup), targets);

            Run(() => new DilutionDefinitionRemovePositionUCmd(_applicationController, dilution, new[] { targets[2], targets[1] }),
                () => Assert.Equal(new[] { targets[0] }, dilution.Positions));
        }

        [Fact]
        public void StorageSampleSourceChangedFromTheGui_VolumeUpdated_ComponentAndContentsRemoved_EachUndone()
        {
            List<Position> targets = Row(6, 3);
            StorageDefinition storage = CreateStorage(targets);
            SampleGroup otherGroup = CreateSampleGroup(Row(1, 3), 10, 10, 10);

            // A storage with a sample takes a chosen group as its new sample source.
            Run(() => new StorageAddSourcesFromGuiUCmd(storage, new ModelBase[] { otherGroup }, _applicationController), () =>
            {
                Assert.Same(otherGroup, storage.Components.Single().Source);
                Assert.Equal(otherGroup.ContentList, targets.Select(p => ((StorageContent)Content(p)).SampleContent));
            });

            StorageComponent component = storage.Components.Single();
            Run(() =>
            {
                var unmodified = (StorageComponent)component.Clone();
                component.Volume = 7000;
                return new StorageComponentUpdateUCmd(unmodified, component, _applicationController);
            }, () => Assert.Equal(7000, _project.FindFluidTransportsForTarget(storage).Single().Volume));

            Run(() => new StorageComponentRemoveUCmd(_applicationController, component, this), () =>
            {
                Assert.Empty(storage.Components);
                Assert.Empty(_project.FindFluidTransportsForContent(otherGroup.ContentList[0], FluidTransportDirection.Outgoing));
                Assert.Empty(storage.Positions);
            });
            // Without its sample component the storage holds no positions: the component comes back.
            CUndoManager.GetInstance().Undo();

            // Two of the three contents are removed (removing all would remove the storage too).
            Run(() => new StorageRemoveStorageContentsUCmd(_applicationController, storage, targets.Take(2).Select(p => (StorageContent)Content(p))), () =>
            {
                Assert.Equal(new[] { targets[2] }, storage.Positions);
                Assert.Equal(new[] { targets[2] }, _project.FindFunctionalArea<StorageArea>().Positions);
                Assert.Null(targets[0].FunctionalArea);
            });
        }

        [Fact]
        public void DilutionsAndNormalizationsCreatedFromAGroupFromSamplesAndOnPositions_PositionsAdded_EachUndone()
        {
            // A dilution copied from the sample group onto C1: the group's shape, samples and name,
            // the project's diluent, a sample and a diluent transport into each well.
            List<Position> targets = Row(2, 3);
            DilutionDefinition dilution = null;
            Run(() => new DilutionDefinitionCreateFormCopyUCmd(_applicationController, _sampleGroup, targets[0]), () =>
            {
                dilution = (DilutionDefinition)_project.FindFunctionalArea<DilutionArea>().PositionGroups.Single();
                Assert.Same(_sampleGroup, dilution.SampleGroup);
                Assert.Equal("Sample Group 1 - Dilution 1", dilution.DisplayName);
                Assert.Equal(targets, dilution.Positions);
                Assert.Equal(_sampleGroup.ContentList, targets.Select(p => ((DilutionContent)Content(p)).Sample));
                Assert.Same(Diluent, dilution.Diluent);
                Assert.Equal(3, _project.FindFluidTransportsForContent(Diluent, FluidTransportDirection.Outgoing).Count);
            });

            // A selected free position joins the dilution (as the add-position application command).
            Position added = _plate.Positions[2 * 12 + 3];
            Run(() => new DilutionDefinitionAddPositionUCmd(_applicationController, dilution, new[] { added }), () =>
            {
                Assert.Equal(targets.Concat(new[] { added }), dilution.Positions);
                Assert.IsType<DilutionContent>(Content(added));
            });

            // Samples dropped on a selected column: a new sample group of them, diluted top down.
            List<Position> column = Enumerable.Range(3, 3).Select(row => _plate.Positions[row * 12 + 5]).ToList();
            Run(() => new DilutionDefinitionCreateOnPositionsUCmd(_applicationController, Content(_samplePositions).Cast<ModelBase>(), column, AreaOrientation.Vertical), () =>
            {
                var fromSamples = (DilutionDefinition)_project.FindFunctionalArea<DilutionArea>().PositionGroups.Last();
                Assert.NotSame(_sampleGroup, fromSamples.SampleGroup);
                Assert.Equal(_samplePositions, fromSamples.SampleGroup.Positions);
                Assert.Equal(column, fromSamples.Positions);
                Assert.Equal(Content(_samplePositions), column.Select(p => ((DilutionContent)Content(p)).Sample));
            });

            // Sample positions copied to E1 give a normalization; a position is added to it.
            List<Position> normalizationTargets = Row(4, 3);
            NormalizationDefinition normalization = null;
            Run(() => new NormalizationDefinitionCreateFormCopyUCmd(_applicationController, _samplePositions.Cast<ModelBase>(), normalizationTargets[0]), () =>
            {
                normalization = (NormalizationDefinition)_project.FindFunctionalArea<NormalizationArea>().PositionGroups.Single();
                Assert.Equal(normalizationTargets, normalization.Positions);
                Assert.Equal(Content(_samplePositions), normalizationTargets.Select(p => ((NormalizationContent)Content(p)).Sample));
            });
            Position addedToNormalization = _plate.Positions[4 * 12 + 3];
            Run(() => new NormalizationDefinitionAddPositionUCmd(_applicationController, normalization, new[] { addedToNormalization }), () =>
            {
                Assert.Contains(addedToNormalization, normalization.Positions);
                Assert.IsType<NormalizationContent>(Content(addedToNormalization));
            });
        }

        [Fact]
        public void SourcesDroppedOnADilutionOrNormalizationArea_GiveADilutionOrNormalizationOfThem()
        {
            // Handed to the controller as drops on a position of the area: the group onto C1, its samples onto E1.
            _project.CreateFunctionalArea<DilutionArea>().AddPosition(Row(2, 1)[0]);
            _applicationController.ActionAddItemsToTargetItem(new List<ModelBase> { _sampleGroup }.AsReadOnly(), Row(2, 1)[0]);
            Assert.Same(_sampleGroup, ((DilutionDefinition)_project.FindFunctionalArea<DilutionArea>().PositionGroups.Single()).SampleGroup);

            _project.CreateFunctionalArea<NormalizationArea>().AddPosition(Row(4, 1)[0]);
            _applicationController.ActionAddItemsToTargetItem(_samplePositions.Cast<ModelBase>().ToList().AsReadOnly(), Row(4, 1)[0]);
            var normalization = (NormalizationDefinition)_project.FindFunctionalArea<NormalizationArea>().PositionGroups.Single();
            Assert.Equal(Content(_samplePositions), normalization.Positions.Select(p => ((NormalizationContent)Content(p)).Sample));
        }

        [Fact]
        public void StoragesCreatedOnPositionsInTheTreeAndByDragAndDrop_FedAndEnlarged_EachUndone()
        {
            // A storage on G1..G6 (its area's; a storage holds the positions of its samples), fed
            // from selected samples and positions: a new sample group of them is its sample
            // component, whose samples take the area's first free positions.
            List<Position> targets = Row(6, 6);
            StorageDefinition storage = null;
            Run(() => new StorageCreateOnPositionsUCmd(_applicationController, targets), () =>
            {
                storage = (StorageDefinition)_project.FindFunctionalArea<StorageArea>().PositionGroups.Single();
                Assert.Equal("Storage 1", storage.DisplayName);
                Assert.Equal(targets, _project.FindFunctionalArea<StorageArea>().Positions);
                Assert.All(targets, p => Assert.IsType<StorageContent>(Content(p)));
            });

            Position freePosition = _plate.Positions[1 * 12];
            Run(() => new StorageAddSourcesFromGuiUCmd(storage, new ModelBase[] { Content(_samplePositions[0]), _samplePositions[1], freePosition }, _applicationController), () =>
            {
                var group = (SampleGroup)storage.Components.Single().Source;
                Assert.Equal(new[] { _samplePositions[0], _samplePositions[1], freePosition }, group.Positions);
                Assert.Equal(targets.Take(3), storage.Positions);
                Assert.Equal(group.ContentList, targets.Take(3).Select(p => ((StorageContent)Content(p)).SampleContent));
            });

            // A position added to the storage joins its area.
            Position added = _plate.Positions[7 * 12];
            Run(() => new StorageAddPositionsUCmd(new[] { added }, storage, _applicationController), () =>
            {
                Assert.Contains(added, _project.FindFunctionalArea<StorageArea>().Positions);
                Assert.IsType<StorageContent>(Content(added));
            });

            // "Add storage" in the tree: an empty, selected storage in the area.
            Run(() => new StorageCreateUCommand(_applicationController), () =>
            {
                StorageArea area = _project.FindFunctionalArea<StorageArea>();
                Assert.Equal(new[] { "Storage 1", "Storage 2" }, area.PositionGroups.Select(g => g.DisplayName));
                Assert.Same(area.PositionGroups[1], _applicationController.SelectedItems.Single());
            });

            // The sample group dropped on the storage area: a new storage taking it as its sample
            // source, its samples on the area's next free positions.
            Run(() => new StorageCreateViaDragAndDropUCmd(targets[4], new ModelBase[] { _sampleGroup }, _applicationController), () =>
            {
                var dropped = (StorageDefinition)_project.FindFunctionalArea<StorageArea>().PositionGroups.Last();
                Assert.Same(_sampleGroup, dropped.Components.Single().Source);
                Assert.Equal(new[] { targets[3], targets[4], targets[5] }, dropped.Positions);
            });
        }

        /// <summary>
        /// Runs the command made by <paramref name="makeCommand"/> (which may first edit the project,
        /// as the dialogs do) through the undo manager, checks its change, undoes it and compares
        /// the project with how it was before, then redoes it and checks the change again.
        /// </summary>
        private void Run(Func<CUndoableCommand> makeCommand, Action checkChange)
        {
            List<object> before = Snapshot();
            CUndoManager.GetInstance().Execute(makeCommand());
            checkChange();

            CUndoManager.GetInstance().Undo();
            Assert.Equal(before, Snapshot());

            CUndoManager.GetInstance().Redo();
            checkChange();
        }

        /// <summary>
        /// The project's areas with their positions and groups, each well's content, and the
        /// fluid transports with their volumes.
        /// </summary>
        private List<object> Snapshot()
        {
            var items = new List<object>();
            foreach (FunctionalArea area in _project.FunctionalAreas)
            {
                items.Add(area);
                items.AddRange(area.Positions);
                var contentArea = area as ContentArea;
                if (contentArea == null)
                {
                    continue;
                }
                foreach (PositionGroup group in contentArea.PositionGroups)
                {
                    items.Add(group);
                    items.Add(group.DisplayName);
                    items.AddRange(group.Positions);
                    var dilution = group as DilutionDefinition;
                    if (dilution != null)
                    {
                        items.Add(dilution.HumanReadableDilutionRatio);
                        items.Add(dilution.IsManualOrientation);
                    }
                    var storage = group as StorageDefinition;
                    if (storage != null)
                    {
                        items.AddRange(storage.Components.Select(c => Tuple.Create(c, c.Source, c.Volume)));
                    }
                }
            }
            foreach (Position position in _plate.Positions)
            {
                Content content = Content(position);
                items.Add(Tuple.Create(position, content, content is StorageContent ? ((StorageContent)content).SampleContent : null));
            }
            items.AddRange(_project.FluidTransports.Select(t => Tuple.Create(t.Source, t.Target, t.Volume)));
            return items;
        }

        private Diluent Diluent
        {
            get { return (Diluent)_project.FindFunctionalArea<DiluentArea>().ContentList[0]; }
        }

        private SampleGroup CreateSampleGroup(List<Position> positions, params double[] concentrations)
        {
            SampleArea area = _project.FindFunctionalArea<SampleArea>() ?? _project.CreateFunctionalArea<SampleArea>();
            area.AddPositionRange(positions);
            var group = new SampleGroup { ContentArea = area };
            area.AddPositionGroup(group);
            group.DisplayName = "Sample Group " + area.PositionGroups.Count;
            group.AddPositionRange(positions);
            for (int i = 0; i < positions.Count; i++)
            {
                ((Sample)Content(positions[i])).Concentration = concentrations[i];
            }
            return group;
        }

        /// <summary>
        /// As DilutionDefinitionCreateOnPositionsUCmd does it, with the project's diluent.
        /// </summary>
        private DilutionBase CreateDilution<TArea>(DilutionBase definition, List<Position> targets) where TArea : ContentArea, new()
        {
            TArea area = _project.CreateFunctionalArea<TArea>();
            area.AddPositionRange(targets);
            definition.Diluent = Diluent;
            definition.DisplayName = typeof(TArea).Name + " 1";
            area.AddPositionGroup(definition);
            definition.AddPositionRange(targets);
            definition.RegisterFluidTransports();
            definition.PerformPositionSorting();
            definition.RearrangePositions();
            definition.RegisterFluidTransports();
            return definition;
        }

        /// <summary>
        /// As StorageCreateOnPositionsUCmd and StorageComponentCreateUCmd do it: a storage on the
        /// targets taking the first sample group.
        /// </summary>
        private StorageDefinition CreateStorage(List<Position> targets)
        {
            StorageArea area = _project.CreateFunctionalArea<StorageArea>();
            area.AddPositionRange(targets);
            var storage = new StorageDefinition
            {
                Orientation = area.Orientation,
                HorizontalDirection = area.HorizontalDirection,
                VerticalDirection = area.VerticalDirection,
                DisplayName = "Storage 1"
            };
            area.AddPositionGroup(storage);
            foreach (Position position in targets)
            {
                storage.AddPosition(position);
            }
            storage.PerformPositionSorting();
            storage.AddComponent(new StorageComponent { DisplayName = storage.DisplayName, Source = _sampleGroup, Volume = 5000 });
            area.RearrangePositions();
            return storage;
        }

        private List<Position> Row(int row, int count)
        {
            return _plate.Positions.Skip(row * 12).Take(count).ToList();
        }

        private static Content Content(Position position)
        {
            return ((Well)position.Allocation).Content;
        }

        private static List<Content> Content(IEnumerable<Position> positions)
        {
            return positions.Select(Content).ToList();
        }
    }
}
