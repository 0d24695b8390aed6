/*
 * Drives the program's navigation tree and detail panes against a project that OpenSetup builds
 * with TestDeck and then opens through the controller. One View stub is composed into the
 * container for every view interface, so MEF can build each view model. Each test calls OpenSetup
 * first, then reaches a pane through Show, which selects an item as the deck does and reads
 * DetailViewModel.ActiveDetail. Changes made through pane properties become commands on the shared
 * CUndoManager. Undo runs the application's undo command, so changes come back in reverse order of
 * making them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Waf.Applications;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.UndoManagerCommands.Dilutions;
using Draviza.Piro.AppController.UndoManagerCommands.Normalization;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.FunctionalAreas;
using Draviza.Piro.Domain.Services;
using Draviza.Piro.Domain.Tests;
using Draviza.Piro.ViewModels.ApplicationCommands;
using Draviza.Piro.ViewModels.ViewModels;
using Draviza.Piro.ViewModels.ViewModels.DetailViewModels.StandardViewModels;
using Draviza.Piro.ViewModels.ViewModels.DetailViewModels.StorageViewModels;
using Draviza.Piro.ViewModels.Views;
using Xunit;

namespace Draviza.Piro.ViewModels.Tests
{
    /// <summary>
    /// The navigation tree and the detail panes on a project opened by the controller: the tree
    /// lists the project's items and selects them, the pane of the selection shows its item, and a
    /// change made in a pane goes through its undoable command, which the undo command reverses.
    /// </summary>
    public class NavigationAndDetailTests : ProgramTestBase
    {
        /// <summary>
        /// OpenSetup sets these fields from the opened project, not from the set-up one, so they
        /// refer to the objects the controller and the panes actually hold.
        /// </summary>
        private Project _project;
        private FluidPlate _plate;
        private SampleGroup _samples;
        private Reagent _reagent;
        private Mix _mix;
        private ReactionDefinition _reaction;
        private StandardDefinition _standard;
        private StorageDefinition _storage;

        public NavigationAndDetailTests()
        {
            // One object stands in for every view interface; the container hands this same
            // instance to each view model that imports one of them.
            var view = new View();
            _container.ComposeExportedValue<INavigationView>(view);
            _container.ComposeExportedValue<IDetailReagentView>(view);
            _container.ComposeExportedValue<IDetailMixView>(view);
            _container.ComposeExportedValue<IDetailReactionView>(view);
            _container.ComposeExportedValue<IDetailStandardView>(view);
            _container.ComposeExportedValue<IDetailDilutionView>(view);
            _container.ComposeExportedValue<IDetailNormalizationView>(view);
            _container.ComposeExportedValue<IDetailStorageView>(view);
            _container.ComposeExportedValue<IDetailSampleGroupView>(view);
            _container.ComposeExportedValue<IDetailSampleListView>(view);
        }

        [Fact]
        public void NavigationTree_ListsTheItemsOfEachKind_SelectsThemInTheController_AndFollowsTheProject()
        {
            OpenSetup();
            var tree = _container.GetExportedValue<NavigationViewModel>();
            // Content(5) is A6, the diluent the standard is made with.
            Diluent diluent = (Diluent)Content(5);
            // The kinds come in a fixed order, so Items[4] is Standards, Items[5] Mixes and
            // Items[6] Reagents; an empty kind reads as its name, a colon and a space.
            Assert.Equal(new[] { "Samples: Sample Group 1", "Dilutions: ", "Normalizations: ", "Reactions: Reaction 1", "Standards: Standard 1",
                "Mixes: " + _mix.DisplayName, "Reagents: " + _reagent.DisplayName, "Diluents: " + diluent.DisplayName, "Storages: Storage 1", "Transports: " }, Describe(tree));

            NavigationItemBaseViewModel reagentNode = tree.Items[6].Children.Single();
            reagentNode.IsSelected = true;
            Assert.Equal(new ModelBase[] { _reagent }, _controller.SelectedItems);
            // A selection made elsewhere (the deck) moves the tree's.
            _controller.ActionSelectItem(_mix, false, null);
            Assert.False(reagentNode.IsSelected);
            Assert.True(tree.Items[5].Children.Single().IsSelected);
            // With nothing selected the standards' node is not: a click on it then selects their area.
            _controller.ActionDeselectAllItems(null);
            Assert.False(tree.Items[4].IsSelected);
            var announced = new List<string>();
            tree.PropertyChanged += (sender, e) => announced.Add(e.PropertyName);
            // Selecting the kind node itself, not a child, puts the standards' area (the
            // standard's ContentArea) into the controller's selection.
            tree.Items[4].IsSelected = true;
            Assert.Equal(new ModelBase[] { _standard.ContentArea }, _controller.SelectedItems);
            // The tree's menu follows each selection: the Standards node's, then a tip rack's on the deck.
            Assert.Contains("ContextMenuViewModels", announced);
            announced.Clear();
            _controller.ActionSelectItem(_project.Robot.BasePlate.Plates.OfType<TipPlate>().Single(), false, null);
            Assert.Contains("ContextMenuViewModels", announced);

            // The dilution copies the two samples into B3 and B4, starting at P(8); it is an
            // undoable command, so the Undo below removes it again.
            CUndoManager.GetInstance().Execute(new DilutionDefinitionCreateFormCopyUCmd(_controller, _samples, P(8)));
            Assert.Equal("Dilutions: " + _project.FindFunctionalArea<DilutionArea>().PositionGroups.Single().DisplayName, Describe(tree)[1]);
            // A dilution's node has no menu: no command removes a whole dilution.
            _controller.SetSelectedItems(_project.FindFunctionalArea<DilutionArea>().PositionGroups);
            Assert.Null(tree.ContextMenuViewModels);
            Undo();
            Assert.Equal("Dilutions: ", Describe(tree)[1]);
            CUndoManager.GetInstance().Execute(new NormalizationDefinitionCreateFormCopyUCmd(_controller, _samples, P(8)));
            Assert.Equal("Normalizations: " + _project.FindFunctionalArea<NormalizationArea>().PositionGroups.Single().DisplayName, Describe(tree)[2]);
            // NewProject replaces the project, and every kind then loses its children, so the tree
            // keeps no items of the old project.
            _controller.NewProject();
            Assert.All(tree.Items, kind => Assert.Empty(kind.Children));
        }

        [Fact]
        public void ReagentPane_ShowsTheReagent_AndChangesIt_UndoGivesItBack()
        {
            OpenSetup();
            var pane = Show<DetailReagentViewModel>(_reagent);
            string name = _reagent.DisplayName;
            Assert.Equal(name, pane.Name);
            // Viscous is the reagent's starting value in this set-up; the sample group in a later
            // test starts at Normal.
            Assert.Equal(Viscosity.Viscous, pane.Viscosity);

            // Each property set is an undo command of its own, so two changes take two Undo calls.
            pane.Name = "Primer";
            pane.Viscosity = Viscosity.Normal;
            Assert.Equal("Primer", _reagent.DisplayName);
            Assert.Equal(Viscosity.Normal, _reagent.Viscosity);
            Undo();
            Undo();
            Assert.Equal(name, pane.Name);
            Assert.Equal(Viscosity.Viscous, _reagent.Viscosity);
        }

        [Fact]
        public void MixPane_ShowsTheMixAndItsComponent_AndChangesEach_UndoGivesThemBack()
        {
            OpenSetup();
            var pane = Show<DetailMixViewModel>(_mix);
            Assert.Equal(3, pane.CountMixingAtEnd);
            DetailMixComponentViewModel row = pane.ComponentsList.Single();
            Assert.Same(_reagent, row.Source);
            Assert.Equal(15000, row.Volume);

            pane.CountMixingAtEnd = 5;
            pane.ComponentsList.Single().Volume = 12000;
            Assert.Equal(5, _mix.CountMixingAtEnd);
            Assert.Equal(12000, _mix.Components.Single().Volume);
            // Undo is last in, first out: the first Undo restores the component volume, which was
            // set last, and the second restores the mixing count.
            Undo();
            Assert.Equal(15000, pane.ComponentsList.Single().Volume);
            Undo();
            Assert.Equal(3, _mix.CountMixingAtEnd);
        }

        [Fact]
        public void ReactionPane_ShowsTheReactionOfTheSelectedWell_AndChangesItAndItsComponents_UndoGivesThemBack()
        {
            OpenSetup();
            var pane = Show<DetailReactionViewModel>(_reaction.ContentList[0]);
            Assert.Equal("Reaction 1", pane.Name);
            // The components keep the reaction's order: the samples' 5000, then the mix's 15000;
            // the positions are B1 and B2.
            Assert.Equal(new[] { 5000, 15000 }, pane.ComponentsList.Select(component => component.Volume));
            Assert.Equal(new[] { P(6), P(7) }, pane.PositionsList.Select(row => row.Position));

            pane.Name = "PCR";
            pane.ComponentsList[0].Volume = 7000;
            Assert.Equal("PCR", _reaction.DisplayName);
            Assert.Equal(7000, _reaction.Components[0].Volume);
            Undo();
            Undo();
            Assert.Equal("Reaction 1", pane.Name);
            Assert.Equal(5000, _reaction.Components[0].Volume);
        }

        [Fact]
        public void ReactionPane_RequeriesRemoveComponent_WhenAComponentIsSelected_WhichThenEnablesIt()
        {
            OpenSetup();
            var pane = Show<DetailReactionViewModel>(_reaction.ContentList[0]);
            bool enabled = false;
            // The handler reads CanExecute at the moment CanExecuteChanged is raised, so enabled
            // is true only if a requery came after the row was selected and saw that selection.
            EventHandler requery = (sender, e) => enabled = pane.RemoveComponentCommand.CanExecute(null);
            pane.RemoveComponentCommand.CanExecuteChanged += requery;
            pane.ComponentsList[0].IsSelected = true;
            // SelectionChangedCommand is run as the view would run it on a change of selection;
            // the test expects this to raise CanExecuteChanged.
            pane.SelectionChangedCommand.Execute(pane);
            // The handler is detached before the assert, so no later raise can overwrite the
            // recorded value.
            pane.RemoveComponentCommand.CanExecuteChanged -= requery;
            Assert.True(enabled);
        }

        [Fact]
        public void StandardPane_ShowsTheStandardAndItsContents_AndChangesEach_UndoGivesThemBack()
        {
            OpenSetup();
            var pane = Show<DetailStandardViewModel>(_standard);
            Assert.Equal("Standard 1", pane.Name);
            Assert.Equal(1000, pane.ContentsList.Single().Concentration);

            pane.Name = "Curve";
            pane.ContentsList.Single().Concentration = 500;
            Assert.Equal("Curve", _standard.DisplayName);
            Assert.Equal(500, ((StandardContent)_standard.ContentList.Single()).Concentration);
            Undo();
            Undo();
            Assert.Equal("Standard 1", pane.Name);
            Assert.Equal(1000, ((StandardContent)_standard.ContentList.Single()).Concentration);
        }

        [Fact]
        public void DilutionAndNormalizationPanes_ShowTheirDefinition_AndChangeIt_UndoGivesItBack()
        {
            OpenSetup();
            CUndoManager.GetInstance().Execute(new DilutionDefinitionCreateFormCopyUCmd(_controller, _samples, P(8)));
            var dilution = (DilutionDefinition)_project.FindFunctionalArea<DilutionArea>().PositionGroups.Single();
            // Content(9) is B4, the second dilution well; selecting it shows the dilution's pane.
            var pane = Show<DetailDilutionViewModel>(Content(9));
            Assert.Equal(dilution.DisplayName, pane.Name);
            Assert.Equal(new[] { P(8), P(9) }, pane.PositionsList.Select(row => row.Position));
            int countMixing = dilution.CountMixing;
            pane.CountMixing = countMixing + 2;
            Assert.Equal(countMixing + 2, dilution.CountMixing);
            Undo();
            Assert.Equal(countMixing, pane.CountMixing);

            // The dilution goes; a normalization takes its wells.
            Undo();
            // With B3 and B4 free again, the normalization starts at P(8), as the dilution did.
            CUndoManager.GetInstance().Execute(new NormalizationDefinitionCreateFormCopyUCmd(_controller, _samples, P(8)));
            var normalization = (NormalizationDefinition)_project.FindFunctionalArea<NormalizationArea>().PositionGroups.Single();
            var normalizationPane = Show<DetailNormalizationViewModel>(normalization);
            Assert.Equal(normalization.DisplayName, normalizationPane.Name);
            int minimum = normalization.MinimumSampleVolume;
            normalizationPane.MinimumSampleVolume = minimum + 1000;
            Assert.Equal(minimum + 1000, normalization.MinimumSampleVolume);
            Undo();
            Assert.Equal(minimum, normalizationPane.MinimumSampleVolume);
        }

        [Fact]
        public void NormalizationPane_ChangesTheTargetConcentrationTheUserEntered_UndoGivesItBack()
        {
            OpenSetup();
            CUndoManager.GetInstance().Execute(new NormalizationDefinitionCreateFormCopyUCmd(_controller, _samples, P(8)));
            var normalization = (NormalizationDefinition)_project.FindFunctionalArea<NormalizationArea>().PositionGroups.Single();
            var pane = Show<DetailNormalizationViewModel>(normalization);
            // The type is set before the target, so the pane works with an entered target
            // concentration; only the target change is undone below.
            pane.NormalizationType = NormalizationType.TargetConcentration;
            double target = normalization.TargetConcentration;
            pane.TargetConcentration = target + 1;
            Assert.Equal(target + 1, normalization.TargetConcentration);
            Undo();
            Assert.Equal(target, pane.TargetConcentration);
        }

        [Fact]
        public void StoragePane_ShowsTheStorageOfTheSelectedWell_AndRenamesIt_UndoGivesTheNameBack()
        {
            OpenSetup();
            // Content(11) is B6, the second storage well.
            var pane = Show<DetailStorageViewModel>(Content(11));
            Assert.Equal("Storage 1", pane.Name);
            Assert.Equal(new[] { P(10), P(11) }, pane.PositionsList.Select(row => row.Position));

            pane.Name = "Freezer";
            Assert.Equal("Freezer", _storage.DisplayName);
            var shown = new List<string>();
            // The handler records the pane's Name each time the pane raises PropertyChanged, which
            // the undo below triggers.
            pane.PropertyChanged += (sender, e) => shown.Add(pane.Name);
            Undo();
            Assert.Equal("Storage 1", pane.Name);
            // Each time the pane is told to read again during the undo, it reads the undone name.
            Assert.NotEmpty(shown);
            Assert.All(shown, name => Assert.Equal("Storage 1", name));
        }

        [Fact]
        public void SampleGroupPane_ShowsTheGroupAndItsSamples_AndChangesIt_UndoGivesItBack()
        {
            OpenSetup();
            var pane = Show<DetailSampleGroupViewModel>(_samples);
            Assert.Equal("Sample Group 1", pane.Name);
            // The rows wrap the group's sample contents, in the group's order.
            Assert.Equal(_samples.ContentList, pane.SamplesList.Select(row => row.WrappedObject));

            pane.Name = "Patients";
            pane.Viscosity = Viscosity.Viscous;
            Assert.Equal("Patients", _samples.DisplayName);
            Assert.Equal(Viscosity.Viscous, _samples.Viscosity);
            Undo();
            Undo();
            Assert.Equal("Sample Group 1", pane.Name);
            // Normal is the group's starting viscosity.
            Assert.Equal(Viscosity.Normal, _samples.Viscosity);
        }

        [Fact]
        public void WellProperties_OfTheSelectedSample_AreChangedInTheSampleList_UndoGivesThemBack()
        {
            OpenSetup();
            // P(1) is A2, the second sample's well.
            Well well = (Well)P(1).Allocation;
            bool levelsensing = well.ShouldDoLevelsensing;
            var pane = Show<DetailSampleListViewModel>(Content(1));
            DetailSampleListItemViewModel row = pane.SampleList.Single(sample => sample.Well == well);
            // This first change stays in force: only the two later changes are undone below, which
            // is why the well ends at 20000.
            row.Volume = 20000;
            // Reading the row again through the list checks that the new volume is what the list
            // now shows.
            Assert.Equal(20000, pane.SampleList.Single(sample => sample.Well == well).Volume);

            row.Volume = 50000;
            row.ShouldDoLevelsensing = !levelsensing;
            // The row's Volume sets the well's RemainingVolume.
            Assert.Equal(50000, well.RemainingVolume);
            Assert.Equal(!levelsensing, well.ShouldDoLevelsensing);
            Undo();
            Undo();
            Assert.Equal(20000, well.RemainingVolume);
            Assert.Equal(levelsensing, well.ShouldDoLevelsensing);
        }

        [Fact]
        public void WrongValues_AreRefusedWithTheValidatorsWarning_AndChangeNothing()
        {
            OpenSetup();
            string name = _reagent.DisplayName;
            // Each Show selects the item again and returns its active pane, so each invalid value
            // goes through the pane of its own item.
            Show<DetailReagentViewModel>(_reagent).Name = "";
            Show<DetailMixViewModel>(_mix).CountMixingAtEnd = -1;
            Show<DetailMixViewModel>(_mix).ComponentsList.Single().Volume = -5;
            Show<DetailStandardViewModel>(_standard).ContentsList.Single().Concentration = 0.001;
            Show<DetailSampleListViewModel>(Content(1)).SampleList.First().Volume = 200001;

            // One warning key per refused value, in the order of the assignments above.
            Assert.Equal(new[] { "PropertyCannotBeEmpty", "Mix_InvalidMixAtEnd", "MixComponent_InvalidVolume", "Sample_InvalidConcentration", "MaxInputVolumeExceeded" }, _warnings);
            Assert.Equal(name, _reagent.DisplayName);
            // No refused value reached the undo stack, so undo stays disabled.
            Assert.False(new UndoApplicationCommand(_controller).CanExecute(null));
        }

        [Fact]
        public void DetailPane_IsDroppedWhenTheProjectIsReplaced()
        {
            OpenSetup();
            Show<DetailReagentViewModel>(_reagent);
            _controller.NewProject();
            // After NewProject no pane is active: the pane of an item from the replaced project is
            // dropped.
            Assert.Null(_container.GetExportedValue<DetailViewModel>().ActiveDetail);
        }

        /// <summary>
        /// Opens, as the program does, TestDeck's reaction set-up on a 2 x 6 plate (samples in A1,
        /// A2, a reagent in A4, a mix in A5, a reaction in B1, B2) with a standard in A3 made with
        /// the diluent in A6 and a storage in B5, B6; B3, B4 are free.
        /// </summary>
        private void OpenSetup()
        {
            // The set-up is built in a separate project and then opened, so the objects TestDeck
            // returns here are replaced below by those of the opened project.
            Project setup = TestDeck.CreateProject();
            TestDeck.CreateSampleAndMixReaction(setup, out _plate, out _samples, out _reagent, out _mix);
            // The diluent is created in A6 (index 5) and the standard is placed in A3 (index 2).
            var standard = new StandardDefinition { DisplayName = "Standard 1", Diluent = (Diluent)TestDeck.CreateArea<DiluentArea>(setup, _plate, 5).ContentList[0] };
            TestDeck.CreateArea<StandardArea>(setup, _plate, 2).AddPositionGroup(standard);
            standard.AddPosition(_plate.Positions[2]);
            ((StandardContent)standard.ContentList[0]).Concentration = 1000;
            // The storage in B5 and B6 (indexes 10 and 11) takes 5000 of each sample;
            // RearrangePositions lays the definition's wells out on those positions.
            StorageArea storageArea = TestDeck.CreateArea<StorageArea>(setup, _plate, 10, 11);
            TestDeck.AddComponent(TestDeck.CreateDefinition(storageArea, new StorageDefinition(), "Storage 1"), new StorageComponent { Volume = 5000 }, _samples);
            storageArea.RearrangePositions(null);
            // The rack gets what a rack of the plate repository has and a project file keeps: a plate
            // type of its own, the tip adjustment, numbered tips.
            TipPlate rack = setup.Robot.BasePlate.Plates.OfType<TipPlate>().Single();
            rack.Guid = Guid.NewGuid();
            rack.CreateTipAdjustmentCoordinates(0, 0, 0);
            for (int i = 0; i < rack.Positions.Count; i++)
            {
                // Tip numbers start at 1: position 0 gets 1 and the last position gets the rack's
                // position count.
                rack.Positions[i].InternalId = i + 1;
            }

            // From here on, the fields point at the opened project's objects, found again by area
            // and by plate index.
            _project = Open(setup);
            _plate = _project.Robot.BasePlate.Plates.OfType<FluidPlate>().Single();
            _samples = (SampleGroup)_project.FindFunctionalArea<SampleArea>().PositionGroups.Single();
            _reagent = (Reagent)Content(3);
            _mix = (Mix)Content(4);
            _reaction = (ReactionDefinition)_project.FindFunctionalArea<ReactionArea>().PositionGroups.Single();
            _standard = (StandardDefinition)_project.FindFunctionalArea<StandardArea>().PositionGroups.Single();
            _storage = (StorageDefinition)_project.FindFunctionalArea<StorageArea>().PositionGroups.Single();
        }

        /// <summary>
        /// Selects the item as the deck does and gives the detail pane shown for it.
        /// </summary>
        private T Show<T>(ModelBase item) where T : ViewModel
        {
            // The item is selected as the deck selects it, and DetailViewModel then shows the pane
            // for that item.
            _controller.ActionSelectItem(item, false, null);
            // IsType fails the test if another kind of pane is active, and it returns the pane
            // typed as T.
            return Assert.IsType<T>(_container.GetExportedValue<DetailViewModel>().ActiveDetail);
        }

        private void Undo()
        {
            var undo = new UndoApplicationCommand(_controller);
            // CanExecute is asserted so that an Undo with nothing to undo fails the test instead
            // of doing nothing.
            Assert.True(undo.CanExecute(null));
            undo.Execute(null);
        }

        private Position P(int index)
        {
            // Indexes run along row A first: 0 to 5 are A1 to A6, and 6 to 11 are B1 to B6.
            return _plate.Positions[index];
        }

        private Content Content(int index)
        {
            // The position's allocation is cast to Well, so this throws for a position that holds
            // anything else.
            return ((Well)P(index).Allocation).Content;
        }

        /// <summary>
        /// Each kind of the tree with the names of its items.
        /// </summary>
        private static string[] Describe(NavigationViewModel tree)
        {
            // A kind with no children gives its name, a colon and a trailing space, as in
            // "Dilutions: ".
            return tree.Items.Select(kind => kind.Name + ": " + string.Join(", ", kind.Children.Select(item => item.VisibleName))).ToArray();
        }

        /// <summary>
        /// Implements every view interface the constructor composes, so one instance serves them
        /// all.
        /// </summary>
        public class View : INavigationView, IDetailReagentView, IDetailMixView, IDetailReactionView, IDetailStandardView, IDetailDilutionView,
            IDetailNormalizationView, IDetailStorageView, IDetailSampleGroupView, IDetailSampleListView
        {
            /// <summary>
            /// Settable so a view model can attach itself; nothing in these tests reads it back.
            /// </summary>
            public object DataContext { get; set; }

            public NavigationViewModel ViewModel { get; set; }
        }
    }
}
