/*
 * Each edit goes through Run, which stores a text snapshot of the project before the command runs;
 * UndoEach then undoes through the application's undo command and compares each restored project
 * with its snapshot, so a test checks both the edit and its exact reversal. Projects are built
 * with TestDeck, saved and reopened, and _project and _plate then point at the reopened copy that
 * P and Content index. Commands or domain changes made without Run push no snapshot, and UndoEach,
 * which runs one undo per snapshot, leaves them in place.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.UndoManagerCommands.Dilutions;
using Draviza.Piro.AppController.UndoManagerCommands.Normalization;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.FunctionalAreas;
using Draviza.Piro.Domain.Services;
using Draviza.Piro.Domain.Tests;
using Draviza.Piro.ViewModels.ApplicationCommands;
using Draviza.Piro.ViewModels.ApplicationCommands.Dilution;
using Draviza.Piro.ViewModels.ApplicationCommands.Normalization;
using Draviza.Piro.ViewModels.ApplicationCommands.Standard;
using Draviza.Piro.ViewModels.ApplicationCommands.Storage;
using Draviza.Piro.ViewModels.ViewModels.Dialogs;
using Draviza.Piro.ViewModels.Views;
using Xunit;

namespace Draviza.Piro.ViewModels.Tests
{
    /// <summary>
    /// The deck and content commands of the context menus, the ribbon and the tree, run as the view
    /// models run them (CanExecute, Execute) on a project opened by the controller: each changes
    /// the project as its undoable step does, and the undo command gives the project back.
    /// </summary>
    public class EditingCommandTests : ProgramTestBase
    {
        /// <summary>
        /// Snapshots from Describe, one pushed per Run; the top always belongs to the latest
        /// command not yet undone.
        /// </summary>
        private readonly Stack<string> _before = new Stack<string>();
        /// <summary>
        /// The reopened copy of the project under test, set by the Open override and read by
        /// Describe.
        /// </summary>
        private Project _project;
        private FluidPlate _plate;

        [Fact]
        public void AddPlate_PutsACopyOfTheRibbonPlateOnEachSelectedReferenceArrestor_ReportsTheOthers_AndTheCopiesOpenAgain()
        {
            BasePlate basePlate = Open(TestDeck.CreateProject()).Robot.BasePlate;
            FluidPlate ribbonPlate = TestDeck.CreateFluidPlate(2, 2);
            ribbonPlate.Guid = System.Guid.NewGuid();

            // A snap point takes no plate: it is reported, and the reference arrestor after it still gets one.
            _controller.SetSelectedItems(new[] { basePlate.Arrestors[1], basePlate.Arrestors[2] });
            Run(new AddPlateChildApplicationCommand(_controller), ribbonPlate);
            // Single fails unless exactly one plate was added, the one on the reference arrestor.
            Plate added = basePlate.Plates.Single();
            // A copy, not the ribbon plate itself; 2 x 2 gives its 4 positions.
            Assert.NotSame(ribbonPlate, added);
            Assert.Same(basePlate.Arrestors[2], added.ParentArrestor);
            Assert.Equal(4, added.Positions.Count);
            Assert.Contains("reference arrestor", Assert.Single(_errors));
            Assert.Null(_controller.SelectedPlateFromRibbonMenu);
            // One snapshot was pushed, so this undoes the single add and checks that the deck is
            // back as it was.
            UndoEach();

            // Copies of the one ribbon plate on both reference arrestors: saved, the project opens again.
            _controller.SetSelectedItems(new[] { basePlate.Arrestors[0], basePlate.Arrestors[2] });
            // Executed without Run: no snapshot is pushed and the test does not undo it.
            new AddPlateChildApplicationCommand(_controller).Execute(ribbonPlate);
            // base.Open saves and reloads the current project without moving _project and _plate
            // to the new copy; the reloaded deck must still hold both copies.
            Assert.Equal(2, base.Open(_project).Robot.BasePlate.Plates.Count);
            // Still only the error from the first part, since both selected arrestors took a
            // plate.
            Assert.Single(_errors);
        }

        [Fact]
        public void TipRack_IsChangedForTheChosenTypeAndRemoved_UndoBringsBackEach()
        {
            OpenReactionSetup();
            BasePlate basePlate = _project.Robot.BasePlate;
            TipPlate rack = basePlate.Plates.OfType<TipPlate>().Single();

            _controller.SetSelectedItems(new[] { rack });
            // One command both changes and removes: a TipPlate parameter swaps in that rack, and
            // the string parameter removes the selected rack.
            var command = new ChangeRemoveTipRackApplicationCommand(_controller);
            Run(command, CreateTipRack(3));
            TipPlate changed = basePlate.Plates.OfType<TipPlate>().Single();
            Assert.NotSame(rack, changed);
            Assert.Same(rack.ParentArrestor, changed.ParentArrestor);
            Assert.Equal(3, changed.Positions.Count);

            // The replaced rack is a new object, so the selection must name it before the removal.
            _controller.SetSelectedItems(new[] { changed });
            Run(command, "removeTipRack");
            Assert.Empty(basePlate.Plates.OfType<TipPlate>());
            // Two snapshots: the removal is undone first, then the change.
            UndoEach();
        }

        [Fact]
        public void Tips_SelectedAreMarkedUnavailable_UndoMakesThemAvailable()
        {
            // An empty PlatesView is exported as the IPlatesView before the project is opened.
            _container.ComposeExportedValue<IPlatesView>(new PlatesView());
            OpenReactionSetup();
            List<Position> tips = _project.Robot.BasePlate.Plates.OfType<TipPlate>().Single().Positions.ToList();

            // The first two of the rack's 8 tips; the third shows that unselected tips keep their
            // state.
            _controller.SetSelectedItems(tips.Take(2));
            Run(new TipsMarkAvailableUnavailableApplicationCommand(_controller), TipState.Unavailable);
            Assert.Equal(new[] { TipState.Unavailable, TipState.Unavailable, TipState.Available }, tips.Take(3).Select(p => ((Tip)p.Allocation).TipState).ToArray());
            UndoEach();
        }

        [Fact]
        public void FunctionalArea_IsEnabledForSelectedPositions_AndGivesThemTheChosenArea()
        {
            Open(TestDeck.CreateProjectWithPlate(out _, 2, 2));
            var enabled = new FunctionalAreaEnabledApplicationCommand(_controller);
            // A whole plate selected: enabling a functional area is off.
            _controller.SetSelectedItems(new ModelBase[] { _plate });
            Assert.False(enabled.CanExecute(null));

            _controller.SetSelectedItems(new[] { P(0), P(1) });
            Assert.True(enabled.CanExecute(null));
            // The chosen area comes from the project's list of all area kinds; afterwards the
            // project holds a ReagentsArea on both positions, each with a Reagent.
            Run(new FunctionalAreaSelectedApplicationCommand(_controller), _project.AllExistingFunctionalAreas.OfType<ReagentsArea>().Single());
            ReagentsArea area = _project.FindFunctionalArea<ReagentsArea>();
            Assert.Equal(new[] { P(0), P(1) }, area.Positions);
            Assert.All(area.ContentList, content => Assert.IsType<Reagent>(content));
            UndoEach();
        }

        [Fact]
        public void ReactionArea_OnAPlateWithReactions_IsGivenOnlyWhenTheUserAgrees()
        {
            var dialog = new TwoButtonsDialog();
            // The warning the command shows is answered by TwoButtonsDialog, which says no until
            // Yes is set.
            _container.ComposeExportedValue<IWarningMessageDialogWithTwoButtonsView>(dialog);
            OpenReactionSetup();
            string before = Describe();
            _controller.SetSelectedItems(new[] { P(10), P(11) });
            var command = new FunctionalAreaSelectedApplicationCommand(_controller);
            ReactionArea reactionArea = _project.AllExistingFunctionalAreas.OfType<ReactionArea>().Single();

            // Executed directly, without Run: the refused case leaves nothing to undo, and the
            // accepted case is not undone.
            command.Execute(reactionArea);
            Assert.Equal(1, dialog.Shown);
            Assert.Equal(before, Describe());

            // Same selection and area again, this time answered yes.
            dialog.Yes = true;
            command.Execute(reactionArea);
            Assert.Equal(2, dialog.Shown);
            Assert.Contains(P(11), _project.FindFunctionalArea<ReactionArea>().Positions);
        }

        [Fact]
        public void SampleGroup_IsCreatedOnSelectedPositionsEnlargedAndRemoved_UndoReversesEach()
        {
            Open(TestDeck.CreateProjectWithPlate(out _, 2, 3));
            // Selected in reverse order, yet the group lists its positions in plate order.
            _controller.SetSelectedItems(new[] { P(1), P(0) });
            Run(new SampleGroupCreateAppCmd(_controller), null);
            SampleArea area = _project.FindFunctionalArea<SampleArea>();
            SampleGroup group = (SampleGroup)area.PositionGroups.Single();
            Assert.Equal(new[] { P(0), P(1) }, group.Positions);

            _controller.SetSelectedItems(new[] { P(2) });
            Run(new SamplesAddToExistingSampleGroupAppCmd(_controller), group);
            Assert.Equal(new[] { P(0), P(1), P(2) }, group.Positions);
            Assert.IsType<Sample>(Content(P(2)));

            // With nothing selected the remove command is off, and says nothing.
            var remove = new SampleGroupRemoveApplicationCommand(_controller);
            _controller.SetSelectedItems(new ModelBase[0]);
            Assert.False(remove.CanExecute(group));
            Assert.Empty(_errors);
            // The group itself selected; Run asserts that the command is then on.
            _controller.SetSelectedItems(new[] { group });
            Run(remove, group);
            Assert.Empty(area.PositionGroups);
            // Three snapshots: the removal, the enlargement and the creation are undone in that
            // order.
            UndoEach();
        }

        [Fact]
        public void Reaction_IsCreatedOnSelectedFreePositionsAndTakesTheSamples_UndoReversesEach()
        {
            SampleGroup samples = OpenReactionSetup();
            _controller.SetSelectedItems(new[] { P(8), P(9) });
            Run(new ReactionDefinitionAddApplicationCommand(_controller), null);
            // Single on IsSticky requires exactly one sticky reaction definition in the area, and
            // it must hold the two selected positions.
            ReactionDefinition reaction = _project.FindFunctionalArea<ReactionArea>().PositionGroups.OfType<ReactionDefinition>().Single(r => r.IsSticky);
            Assert.Equal(new[] { P(8), P(9) }, reaction.Positions);

            _controller.SetSelectedItems(new[] { reaction });
            Run(new ReactionComponentAddAppCmd(_controller), null);
            Assert.Same(samples, reaction.Components.Single().Source);
            // Each reaction position's content points at the group's sample content in the same
            // order.
            Assert.Equal(samples.ContentList, reaction.Positions.Select(p => ((ReactionContent)Content(p)).SampleContent));
            // A second component takes the mix; each added component's source is highlighted, and
            // no error is shown.
            Run(new ReactionComponentAddAppCmd(_controller), null);
            // After the second component, the only highlighted item is the mix content in P(4).
            Assert.Equal(new ModelBase[] { Content(P(4)) }, _controller.HighlightedItems);
            Assert.Empty(_errors);
            // Undoes both components, then the reaction definition.
            UndoEach();
        }

        [Fact]
        public void Mix_IsRemovedOnlyWhileNoReactionUsesIt_UndoBringsItBack()
        {
            OpenReactionSetup();
            Mix used = (Mix)Content(P(4));
            // A second mix position added on the domain directly, with no snapshot, so UndoEach
            // leaves it; the cast below expects it to hold a Mix.
            _project.FindFunctionalArea<MixArea>().AddPosition(P(5));
            Mix free = (Mix)Content(P(5));

            var command = new MixRemoveApplicationCommand(_controller);
            // The used mix can't be removed; removing the free one leaves only the used one in the
            // area and P(5) empty.
            Assert.False(command.CanExecute(used));
            Run(command, free);
            Assert.Equal(new[] { used }, _project.FindFunctionalArea<MixArea>().ContentList);
            Assert.Null(Content(P(5)));
            UndoEach();
        }

        [Fact]
        public void Standard_IsCreatedOnSelectedPositionsGroupedAndRemoved_UndoReversesEach()
        {
            Open(TestDeck.CreateProjectWithPlate(out _, 2, 3));
            _controller.SetSelectedItems(new[] { P(0), P(1), P(2) });
            Run(new StandardCreateAppCmd(_controller), null);
            StandardArea area = _project.FindFunctionalArea<StandardArea>();
            StandardDefinition standard = (StandardDefinition)area.PositionGroups.Single();
            Assert.Equal(new[] { P(0), P(1), P(2) }, standard.Positions);

            // A standard content, not a position, is what the group command takes.
            _controller.SetSelectedItems(new[] { Content(P(1)) });
            Run(new StandardGroupCreateAppCmd(_controller), null);
            Assert.Equal(new[] { P(1) }, area.PositionGroups.OfType<StandardGroup>().Single().Positions);
            // The entry with the groups below it is on for a selected standard content, but not while the robot runs.
            var addToGroup = new StandardGroupAddStandardContentsTopLevelAppCmd(_controller);
            _controller.SetSelectedItems(new[] { Content(P(2)) });
            Assert.True(addToGroup.CanExecute(null));
            // Running turns the entry off; Unplanned is set back before the next Run asserts
            // CanExecute.
            _controller.RobotState = RobotState.Running;
            Assert.False(addToGroup.CanExecute(null));
            _controller.RobotState = RobotState.Unplanned;

            // Removing the standard leaves no group in the area, the standard group included.
            Run(new StandardRemoveAppCmd(_controller), standard);
            Assert.Empty(area.PositionGroups);
            UndoEach();
        }

        [Fact]
        public void Dilution_TakesASelectedPositionAndLosesASelectedContent_UndoReversesEach()
        {
            SampleGroup samples = OpenReactionSetup();
            // A diluent area on P(2), set on the domain before any snapshot and never undone.
            _project.CreateFunctionalArea<DiluentArea>().AddPosition(P(2));
            // Executed through the undo manager directly, so no snapshot is pushed and the
            // helper's UndoEach stops short of it; the helper expects the new definition on P(8)
            // and P(9).
            CUndoManager.GetInstance().Execute(new DilutionDefinitionCreateFormCopyUCmd(_controller, samples, P(8)));
            AddAndRemovePosition(_project.FindFunctionalArea<DilutionArea>().PositionGroups.Single(), new DilutionAddPositionFirstLevelAppCmd(_controller),
                new DilutionAddPositionToSelectedDefinitionAppCmd(_controller), new DilutionDefinitionRemovePositionAppCmd(_controller));
            // Not while the robot runs.
            _controller.SetSelectedItems(new[] { P(10) });
            _controller.RobotState = RobotState.Running;
            // Even with a free position selected, the first-level entry is off while the robot
            // runs.
            Assert.False(new DilutionAddPositionFirstLevelAppCmd(_controller).CanExecute(null));
            _controller.RobotState = RobotState.Unplanned;
        }

        [Fact]
        public void Normalization_TakesASelectedPositionLosesASelectedContentAndIsRemoved_UndoReversesEach()
        {
            SampleGroup samples = OpenReactionSetup();
            // As for the dilution: created outside Run, so it survives the helper's undos.
            CUndoManager.GetInstance().Execute(new NormalizationDefinitionCreateFormCopyUCmd(_controller, samples, P(8)));
            var normalization = (NormalizationDefinition)_project.FindFunctionalArea<NormalizationArea>().PositionGroups.Single();
            AddAndRemovePosition(normalization, new NormalizationAddPositionFirstLevelApplicationCommand(_controller),
                new NormalizationAddPositionToSelectedDefinitionApplicationCommand(_controller), new NormalizationRemovePositionApplicationCommand(_controller));

            // Removing the definition empties it and frees its positions, P(9) included.
            Run(new NormalizationDefinitionRemoveAppCmd(_controller), normalization);
            Assert.Empty(normalization.Positions);
            Assert.Null(P(9).FunctionalArea);
            UndoEach();
        }

        [Fact]
        public void Storage_IsAddedInTheTreeAndTakesSelectedPositions_UndoReversesEach()
        {
            FluidPlate plate;
            Project setup = TestDeck.CreateProjectWithPlate(out plate, 2, 3);
            // The storage area on the plate's first position is set up before saving, so the
            // opened project already has it.
            TestDeck.CreateArea<StorageArea>(setup, plate, 0);
            StorageArea area = Open(setup).FindFunctionalArea<StorageArea>();

            Run(new StorageDefinitionAddAppCmd(_controller), "fromTree");
            StorageDefinition storage = (StorageDefinition)area.PositionGroups.Single();
            // The new definition becomes the sole selection.
            Assert.Equal(new ModelBase[] { storage }, _controller.SelectedItems);

            _controller.SetSelectedItems(new[] { P(3), P(4) });
            Run(new StorageAddPositionToDefinitionAppCmd(_controller), storage);
            // The area keeps P(0) from the set-up and gains both selected positions.
            Assert.Equal(new[] { P(0), P(3), P(4) }, area.Positions);
            Assert.IsType<StorageContent>(Content(P(4)));
            UndoEach();
        }

        /// <summary>
        /// Saves the project and opens it as the program does; the opened project is the current one,
        /// its fluid plate the one P numbers.
        /// </summary>
        private new Project Open(Project project)
        {
            _project = base.Open(project);
            // SingleOrDefault gives null on a deck without a fluid plate and throws on one with
            // two or more.
            _plate = _project.Robot.BasePlate.Plates.OfType<FluidPlate>().SingleOrDefault();
            return _project;
        }

        /// <summary>
        /// TestDeck's reaction set-up on a 2 x 6 plate: samples in A1, A2, a reagent in A4, a mix
        /// in A5, a reaction in B1, B2, a tip rack; A3, A6 and B3..B6 are free.
        /// </summary>
        private SampleGroup OpenReactionSetup()
        {
            Project setup = TestDeck.CreateProject();
            TestDeck.CreateSampleAndMixReaction(setup, out _, out _, out _, out _);
            // A rack as the plate repository gives it, which a project file can keep.
            BasePlate basePlate = setup.Robot.BasePlate;
            // The set-up's own rack is swapped for an 8-tip rack from CreateTipRack on arrestor 2.
            basePlate.RemovePlate(basePlate.Plates.OfType<TipPlate>().Single());
            basePlate.AddPlate(CreateTipRack(8), basePlate.Arrestors[2]);
            // The sample group is looked up in the reopened project, so callers get the object the
            // commands change.
            return (SampleGroup)Open(setup).FindFunctionalArea<SampleArea>().PositionGroups.Single();
        }

        /// <summary>
        /// The deck's menu on a definition in B3, B4: the free B5 selected is added to it, then B3's
        /// content selected is taken out; undo reverses each.
        /// </summary>
        private void AddAndRemovePosition(PositionGroup definition, ICommand addFirstLevel, ICommand addToDefinition, ICommand removePosition)
        {
            _controller.SetSelectedItems(new[] { P(10) });
            // The first-level entry is only checked for being on; the add itself goes through the
            // entry for the given definition.
            Assert.True(addFirstLevel.CanExecute(null));
            Run(addToDefinition, definition);
            Assert.Equal(new[] { P(8), P(9), P(10) }, definition.Positions);

            _controller.SetSelectedItems(new[] { Content(P(8)) });
            Run(removePosition, null);
            Assert.Equal(new[] { P(9), P(10) }, definition.Positions);
            Assert.Null(P(8).FunctionalArea);
            UndoEach();
        }

        /// <summary>
        /// Runs the command as a view does, keeping the project as it was before for UndoEach.
        /// </summary>
        private void Run(ICommand command, object parameter)
        {
            // The snapshot is taken before anything runs, so it is exactly what this command's
            // undo must restore.
            _before.Push(Describe());
            Assert.True(command.CanExecute(parameter));
            command.Execute(parameter);
        }

        /// <summary>
        /// Undoes the commands run, last first, each giving back the project as it was before it.
        /// </summary>
        private void UndoEach()
        {
            while (_before.Count > 0)
            {
                // A new undo command on each pass; its CanExecute must stay true until every
                // snapshot is used.
                var undo = new UndoApplicationCommand(_controller);
                Assert.True(undo.CanExecute(null));
                undo.Execute(null);
                // After three Runs pushing S1, S2 and S3, the first pass compares with S3 and the
                // last with S1.
                Assert.Equal(_before.Pop(), Describe());
            }
        }

        private Position P(int index)
        {
            return _plate.Positions[index];
        }

        private static Content Content(Position position)
        {
            // Only for wells: a Tip allocation fails the cast, which is why Describe checks for
            // Tip first.
            return ((Well)position.Allocation).Content;
        }

        private static TipPlate CreateTipRack(int tips)
        {
            // The rack's boundaries come from a 1 x 1 fluid plate, and each rack gets a new Guid.
            var rack = new TipPlate(TestDeck.CreateFluidPlate(1, 1).Boundaries) { Guid = System.Guid.NewGuid() };
            rack.CreateTipAdjustmentCoordinates(-1000, 0, 115400);
            rack.CreateArrestor(0, 0, ArrestorType.ReferencePoint);
            rack.CreateArrestor(118500, 0, ArrestorType.SnapPoint);
            for (int i = 0; i < tips; i++)
            {
                // Tips lie in one row, 9000 apart in x from 14000: three tips sit at 14000, 23000
                // and 32000 with InternalId 1, 2 and 3.
                rack.CreatePosition(14000 + i * 9000, 11000, new Tip(180000, 200000, 1, 1)).InternalId = i + 1;
            }
            return rack;
        }

        /// <summary>
        /// The plates, each position's tip state or content, the functional areas with their
        /// groups, and the fluid transports, one line each.
        /// </summary>
        private string Describe()
        {
            var lines = new List<string>();
            foreach (Plate plate in _project.Robot.BasePlate.Plates)
            {
                // Type and arrestor index, then each position: a rack of three tips on arrestor 2
                // with the first marked unavailable gives TipPlate@2
                // Unavailable,Available,Available, and an empty well gives -.
                lines.Add(plate.GetType().Name + "@" + _project.Robot.BasePlate.Arrestors.IndexOf(plate.ParentArrestor) + " " + string.Join(",", plate.Positions.Select(
                    p => p.Allocation is Tip ? ((Tip)p.Allocation).TipState.ToString() : Content(p) == null ? "-" : Content(p).GetType().Name + " " + Content(p).DisplayName)));
            }
            // A restored area may come back at the end of the project's list.
            foreach (FunctionalArea area in _project.FunctionalAreas.OrderBy(a => a.GetType().Name))
            {
                // Each area's positions are written as indexes within their plate, for example
                // ReagentsArea 0,1.
                lines.Add(area.GetType().Name + " " + string.Join(",", area.Positions.Select(p => p.Plate.Positions.IndexOf(p))));
                var contentArea = area as ContentArea;
                if (contentArea != null)
                {
                    // Groups of content areas follow their area, indented by two spaces, with
                    // their positions as indexes too.
                    lines.AddRange(contentArea.PositionGroups.Select(g => "  " + g.DisplayName + " " + string.Join(",", g.Positions.Select(p => p.Plate.Positions.IndexOf(p)))));
                }
            }
            // Transport lines are sorted, so only the set of transports counts, not the order in
            // which the project lists them.
            lines.AddRange(_project.FluidTransports.Select(t => t.Source.SourceName + " -> " + ((ModelBase)t.Target).DisplayName + " " + t.Volume).OrderBy(line => line));
            return string.Join("\n", lines);
        }

        private class PlatesView : IPlatesView
        {
            public object DataContext { get; set; }

            public System.Waf.Applications.ViewModel ViewModel { get; set; }
        }

        /// <summary>
        /// Answers the two-button warning with its first button (yes) or, until Yes is set, its
        /// second (no).
        /// </summary>
        private class TwoButtonsDialog : IWarningMessageDialogWithTwoButtonsView
        {
            public bool Yes { get; set; }

            public int Shown { get; private set; }

            public object DataContext { get; set; }

            public void ShowDialog(object owner)
            {
                Shown++;
                // The view model set as DataContext carries both answers; the chosen button's
                // command is executed at once, as if clicked.
                var viewModel = (WarningMessageDialogWithTwoButtonsViewModel)DataContext;
                (Yes ? viewModel.Button1Command : viewModel.Button2Command).Execute(null);
            }

            public void Close()
            {
            }
        }
    }
}
