/*
 * Builds a deck on a fresh project, runs each editing command, then checks that undo, and
 * sometimes redo, puts the project back as it was. The container, controller and project come from
 * `TestEnvironment.Compose()` in the constructor; `Dispose` starts a new project and releases the
 * container. Commands run straight on the undo manager from `CUndoManager.GetInstance()`. Undo
 * goes through the controller's `ExecuteUndo`, so the tests expect both paths to reach the same
 * undo stack. Redo is called on the manager directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands;
using Draviza.Piro.AppController.UndoManagerCommands.BasePlateUndoableCommands;
using Draviza.Piro.AppController.UndoManagerCommands.General;
using Draviza.Piro.AppController.UndoManagerCommands.Plates;
using Draviza.Piro.AppController.UndoManagerCommands.Reagents;
using Draviza.Piro.AppController.UndoManagerCommands.Tips;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Tests;
using Xunit;

namespace Draviza.Piro.AppController.Tests
{
    /// <summary>
    /// The editing commands of the deck (plates, tips) and of the property dialogs (reagents,
    /// reserved wells, groups, wells), run through the undo manager on the composed controller's
    /// project: each changes the project, and undo puts it back.
    /// </summary>
    public class DeckAndPropertyCommandTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test composes and disposes its
        /// own container.
        /// </summary>
        private readonly CompositionContainer _container;
        private readonly IApplicationController _applicationController;
        private readonly Project _project;
        private readonly BasePlate _basePlate;
        /// <summary>
        /// Commands are executed and redone on this instance; undo goes through the controller
        /// instead (see `Undo`).
        /// </summary>
        private readonly CUndoManager _undo = CUndoManager.GetInstance();


        /// <summary>
        /// `NewProject` must come before `GetCurrentProject`, so `_project` and `_basePlate` refer
        /// to the project that the commands edit.
        /// </summary>
        public DeckAndPropertyCommandTests()
        {
            _container = TestEnvironment.Compose();
            _applicationController = _container.GetExportedValue<IApplicationController>();
            _applicationController.NewProject();
            _project = _applicationController.GetCurrentProject();
            _basePlate = _project.Robot.BasePlate;
        }

        /// <summary>
        /// A new project is started before the container is released, so the controller no longer
        /// holds this test's deck.
        /// </summary>
        public void Dispose()
        {
            _applicationController.NewProject();
            _container.Dispose();
        }

        /// <summary>
        /// Covers moving a plate, changing its X and Y offsets, deleting a segment and reordering
        /// its positions, with each step undone.
        /// </summary>
        [Fact]
        public void PlateCommands_MoveOffsetSegmentAndOrdering_UndoRestoresTheDeck()
        {
            // A 2×2 plate on reference point 0; the move below goes to point 1.
            FluidPlate plate = TestDeck.CreateFluidPlate(2, 2);
            _basePlate.AddPlate(plate, _basePlate.GetReferencePoint(0));

            // Move to another holder and back.
            Execute(new PlateMoveCommand(plate, _basePlate.GetReferencePoint(1), _applicationController));
            Assert.Same(_basePlate.GetReferencePoint(1), plate.ParentArrestor);
            Undo();
            Assert.Same(_basePlate.GetReferencePoint(0), plate.ParentArrestor);

            // Offsets.
            Execute(new OffsetXChangeUCmd(plate, 300, plate.PositionOffset.X, _applicationController));
            // After both offset commands the offsets are 300 and -200. Two undos take back Y and
            // then X, returning both to 0, the plate's starting offset.
            Execute(new OffsetYChangeUCmd(plate, -200, plate.PositionOffset.Y, _applicationController));
            Assert.Equal(new[] { 300, -200 }, new[] { plate.PositionOffset.X, plate.PositionOffset.Y });
            Undo();
            Undo();
            Assert.Equal(new[] { 0, 0 }, new[] { plate.PositionOffset.X, plate.PositionOffset.Y });

            // Delete a segment.
            Segment segment = plate.CreateSegment(plate.Positions.Take(2));
            // The segment covers the first two positions; after undo the very same `Segment`
            // object must be back as the plate's only segment.
            Execute(new SegmentDeleteUCmd(segment, _applicationController));
            Assert.False(plate.HasSegment);
            Undo();
            Assert.Same(segment, plate.Segments.Single());

            // Ordering: column by column, right to left; undo sorts row by row again.
            plate.PerformPositionSorting(AreaOrientation.Horizontal, VerticalOrientation.Top, HorizontalOrientation.Left);
            // Snapshot taken after sorting row by row from the top left, so `byRows` is the
            // starting order that undo must restore.
            List<Position> byRows = plate.Positions.ToList();
            Execute(new PlateUpdateOrderingCommand(_applicationController, plate, AreaOrientation.Vertical, VerticalOrientation.Top, HorizontalOrientation.Right));
            // Worked case for the 2×2 plate: ordering column by column from the right takes the
            // right column top to bottom (`byRows[1]`, `byRows[3]`), then the left one
            // (`byRows[0]`, `byRows[2]`).
            Assert.Equal(new[] { byRows[1], byRows[3], byRows[0], byRows[2] }, plate.Positions);
            Undo();
            Assert.Equal(byRows, plate.Positions);
        }

        [Fact]
        public void TipCommands_ChangeRackSetStatesAndMarkUnavailable_UndoRestoresTheTips()
        {
            // Three tips on reference point 2, read in position order so `tips[i]` belongs to
            // `rack.Positions[i]`.
            TipPlate rack = CreateTipPlate(3);
            _basePlate.AddPlate(rack, _basePlate.GetReferencePoint(2));
            List<Tip> tips = rack.Positions.Select(p => (Tip)p.Allocation).ToList();

            // Mark two tips unavailable (as the ribbon does for the selected tips).
            _applicationController.AddSelectedItem(rack.Positions[0]);
            _applicationController.AddSelectedItem(rack.Positions[1]);
            // Marked as used so the test can check that setting a tip unavailable also clears
            // `IsUsed`.
            tips[0].IsUsed = true;
            // Only the two selected tips change; `tips[2]` stays `Available`.
            Execute(new TipsSetStateCommand(TipState.Unavailable, _applicationController));
            Assert.Equal(new[] { TipState.Unavailable, TipState.Unavailable, TipState.Available }, tips.Select(t => t.TipState).ToArray());
            Assert.False(tips[0].IsUsed);
            Undo();
            Assert.All(tips, t => Assert.Equal(TipState.Available, t.TipState));

            // One tip to be changed, then the whole plate unavailable; undo gives each tip its state back.
            Execute(new TipUpdateStateUCmd(_applicationController, tips[2], TipState.Changes));
            // Two steps are stacked: `tips[2]` is set to `Changes`, then the whole rack is set to
            // `Unavailable`. The first undo must restore each tip's own earlier state (Available,
            // Available, Changes), not one shared state; the second undo reverts `tips[2]`.
            Execute(new TipPlateChangeAvailabilityStateUCmd(_applicationController, TipState.Unavailable, rack));
            Assert.All(tips, t => Assert.Equal(TipState.Unavailable, t.TipState));
            Undo();
            Assert.Equal(new[] { TipState.Available, TipState.Available, TipState.Changes }, tips.Select(t => t.TipState).ToArray());
            Undo();
            Assert.Equal(TipState.Available, tips[2].TipState);

            // Change the rack for another type: the new rack takes the old one's place and the tip area.
            _applicationController.ClearSelectedItems();
            // The selection is cleared first, so the rack is the only selected item when its type
            // is changed.
            _applicationController.AddSelectedItem(rack);
            TipPlate prototype = CreateTipPlate(2);
            // `prototype` has two tips against the rack's three; the swap must cope with a
            // different number of positions.
            Execute(new TipRackChangeCommand(_applicationController, new List<TipPlate> { rack }, prototype));
            TipPlate newRack = (TipPlate)_basePlate.GetPlateOnArrestor(_basePlate.GetReferencePoint(2));
            Assert.NotSame(rack, newRack);
            // The rack placed on the deck is neither the old rack nor the prototype, so the
            // command puts a new plate on the deck.
            Assert.NotSame(prototype, newRack);
            Assert.DoesNotContain(rack, _basePlate.Plates);
            Assert.Equal(newRack.Positions, _project.FindFunctionalArea<TipArea>().Positions);
            // The selection follows the swap and points at the new rack, and undo points it back
            // at the old one.
            Assert.Equal(new ModelBase[] { newRack }, _applicationController.SelectedItems);
            Undo();
            Assert.Same(rack, _basePlate.GetPlateOnArrestor(_basePlate.GetReferencePoint(2)));
            Assert.DoesNotContain(newRack, _basePlate.Plates);
            Assert.Equal(rack.Positions, _project.FindFunctionalArea<TipArea>().Positions);
            Assert.Equal(new ModelBase[] { rack }, _applicationController.SelectedItems);
            // Redo must put back the same `newRack` object, not build yet another plate.
            _undo.Redo();
            Assert.Same(newRack, _basePlate.GetPlateOnArrestor(_basePlate.GetReferencePoint(2)));
        }

        [Fact]
        public void TipsSetState_OnATipSelectedTogetherWithItsRack_SetsEveryTipAndUndoes()
        {
            // Both a single tip and its whole rack are selected. Every tip must change, including
            // the one that is not selected on its own.
            TipPlate rack = CreateTipPlate(2);
            _basePlate.AddPlate(rack, _basePlate.GetReferencePoint(2));
            List<Tip> tips = rack.Positions.Select(p => (Tip)p.Allocation).ToList();

            _applicationController.AddSelectedItem(rack.Positions[0]);
            _applicationController.AddSelectedItem(rack);
            Execute(new TipsSetStateCommand(TipState.Unavailable, _applicationController));
            Assert.All(tips, t => Assert.Equal(TipState.Unavailable, t.TipState));
            Undo();
            Assert.All(tips, t => Assert.Equal(TipState.Available, t.TipState));
        }

        [Fact]
        public void PropertyCommands_ReagentReservedGroupAndWell_UndoAndRedoTheDialogsEdit()
        {
            // A 1×4 plate; positions 0, 1 and 2 go to the reagent, reserved and sample areas
            // below.
            FluidPlate plate = TestDeck.CreateFluidPlate(1, 4);
            _basePlate.AddPlate(plate, _basePlate.GetReferencePoint(0));

            // Reagent: the dialog edits the reagent, then hands over a copy taken before.
            ReagentsArea reagents = _project.CreateFunctionalArea<ReagentsArea>();
            reagents.AddPosition(plate.Positions[0], _project.AddFunctionalAreaRules);
            var reagent = (Reagent)reagents.ContentList[0];
            reagent.DisplayName = "Buffer";
            reagent.Id = "B1";
            // The clone is taken before the edits, mirroring a dialog. The command gets the
            // earlier copy first and the edited object second.
            var reagentBefore = (Reagent)reagent.Clone();
            reagent.DisplayName = "Master mix";
            reagent.Id = "MM";
            reagent.Viscosity = Viscosity.Normal;
            reagent.IsReturnRemainingQuantityEnabled = false;
            Execute(new ReagentUpdatePropertiesUCmd(reagentBefore, reagent, _applicationController));
            Undo();
            // Undo must also restore `Viscosity.Viscous` and `true`, which the reagent had at the
            // clone though the test never set them.
            Assert.Equal(new object[] { "Buffer", "B1", Viscosity.Viscous, true },
                new object[] { reagent.DisplayName, reagent.Id, reagent.Viscosity, reagent.IsReturnRemainingQuantityEnabled });
            _undo.Redo();
            Assert.Equal(new object[] { "Master mix", "MM", Viscosity.Normal, false },
                new object[] { reagent.DisplayName, reagent.Id, reagent.Viscosity, reagent.IsReturnRemainingQuantityEnabled });

            // Reserved well.
            ReservedArea reservedArea = _project.CreateFunctionalArea<ReservedArea>();
            reservedArea.AddPosition(plate.Positions[1], _project.AddFunctionalAreaRules);
            var reserved = (Reserved)reservedArea.ContentList[0];
            reserved.DisplayName = "Kept";
            var reservedBefore = (Reserved)reserved.Clone();
            reserved.DisplayName = "Control";
            Execute(new UpdateReservedPropertiesCommand(reservedBefore, reserved, _applicationController));
            Undo();
            Assert.Equal("Kept", reserved.DisplayName);
            _undo.Redo();
            Assert.Equal("Control", reserved.DisplayName);

            // Group of contents (a sample group).
            SampleArea samples = _project.CreateFunctionalArea<SampleArea>();
            samples.AddPosition(plate.Positions[2], _project.AddFunctionalAreaRules);
            // The group is tied to the sample area, added to it, and given a position before its
            // properties are edited.
            var group = new SampleGroup { DisplayName = "Group 1", ContentArea = samples };
            samples.AddPositionGroup(group);
            group.AddPosition(plate.Positions[2]);
            group.Viscosity = Viscosity.Viscous;
            // Cloned after `Viscosity.Viscous` is set, so undo must bring back `Viscous` along
            // with the name "Group 1".
            var groupBefore = (PositionGroup)group.Clone();
            group.DisplayName = "Patients";
            group.Viscosity = Viscosity.Normal;
            Execute(new UpdateContentGroupCommand(groupBefore, group, _applicationController));
            Undo();
            Assert.Equal(new object[] { "Group 1", Viscosity.Viscous }, new object[] { group.DisplayName, group.Viscosity });
            _undo.Redo();
            Assert.Equal(new object[] { "Patients", Viscosity.Normal }, new object[] { group.DisplayName, group.Viscosity });

            // Well properties; the well keeps its position and content.
            Well well = (Well)plate.Positions[2].Allocation;
            Content content = well.Content;
            // The well's content and position are kept aside to check that undo restores only
            // properties and leaves these links alone.
            var wellBefore = (Well)well.Clone();
            well.TotalCapacity = 50000;
            well.DeadVolume = 3000;
            well.ShouldDoLevelsensing = !wellBefore.ShouldDoLevelsensing;
            // Unlike the reagent, reserved and group commands, this one takes the edited well
            // first and the earlier copy second.
            Execute(new WellUpdatePropertiesUCmd(well, wellBefore, _applicationController));
            Undo();
            // 200000 is the capacity the test deck's well had before the edit; the other two come
            // from the clone.
            Assert.Equal(new object[] { 200000, wellBefore.DeadVolume, wellBefore.ShouldDoLevelsensing },
                new object[] { well.TotalCapacity, well.DeadVolume, well.ShouldDoLevelsensing });
            Assert.Same(content, well.Content);
            Assert.Same(plate.Positions[2], well.Position);
            _undo.Redo();
            Assert.Equal(new object[] { 50000, 3000 }, new object[] { well.TotalCapacity, well.DeadVolume });
        }

        [Fact]
        public void ReplaceFluidPlate_MovesContentsToTheNewPlate_UndoPutsTheOldPlateBack()
        {
            FluidPlate plate = TestDeck.CreateFluidPlate(2, 2);
            _basePlate.AddPlate(plate, _basePlate.GetReferencePoint(0));
            SampleArea samples = _project.CreateFunctionalArea<SampleArea>();
            samples.AddPosition(plate.Positions[0], _project.AddFunctionalAreaRules);
            Content sample = ((Well)plate.Positions[0].Allocation).Content;

            // Replace by a larger plate: the sample moves to the new plate's first well, and back.
            _applicationController.AddSelectedItem(plate);
            // The new 3×3 plate has more wells; the one sample must land in its first well, in the
            // same sample area.
            Execute(new ReplaceFluidPlateUndoableCmd(_applicationController, plate, TestDeck.CreateFluidPlate(3, 3)));
            FluidPlate newPlate = (FluidPlate)_basePlate.GetPlateOnArrestor(_basePlate.GetReferencePoint(0));
            Assert.NotSame(plate, newPlate);
            Assert.Same(sample, ((Well)newPlate.Positions[0].Allocation).Content);
            Assert.Same(samples, newPlate.Positions[0].FunctionalArea);
            Assert.Equal(new ModelBase[] { newPlate }, _applicationController.SelectedItems);
            Undo();
            Assert.Same(plate, _basePlate.GetPlateOnArrestor(_basePlate.GetReferencePoint(0)));
            Assert.DoesNotContain(newPlate, _basePlate.Plates);
            Assert.Same(sample, ((Well)plate.Positions[0].Allocation).Content);
            // After undo the sample's well points back at the old plate's first position, not only
            // the other way round.
            Assert.Same(plate.Positions[0], sample.Well.Position);
            Assert.Same(samples, plate.Positions[0].FunctionalArea);
            Assert.Equal(new ModelBase[] { plate }, _applicationController.SelectedItems);

            // A plate whose wells have other ids: the contents go by row and column, and back.
            FluidPlate otherIds = TestDeck.CreateFluidPlate(2, 2);
            // Each id is shifted by 100, so no `InternalId` matches the old plate's. The sample
            // still landing in the first well shows the contents are matched by row and column.
            foreach (Position position in otherIds.Positions)
                position.InternalId += 100;
            // `plate` can be replaced again because the undo above put it back on reference point
            // 0.
            Execute(new ReplaceFluidPlateUndoableCmd(_applicationController, plate, otherIds));
            newPlate = (FluidPlate)_basePlate.GetPlateOnArrestor(_basePlate.GetReferencePoint(0));
            Assert.Same(sample, ((Well)newPlate.Positions[0].Allocation).Content);
            Undo();
            Assert.Same(sample, ((Well)plate.Positions[0].Allocation).Content);
        }

        /// <summary>
        /// Runs the command through the undo manager so it lands on the undo stack.
        /// </summary>
        private void Execute(CUndoableCommand command)
        {
            _undo.Execute(command);
        }

        /// <summary>
        /// Undoes through the controller rather than calling the undo manager directly.
        /// </summary>
        private void Undo()
        {
            _applicationController.ExecuteUndo();
        }

        /// <summary>
        /// Builds a tip rack with a 127000 × 85000 outline, a reference point at the origin and a
        /// snap point at x = 118500. It holds `tips` tips in one row at y = 11000, spaced 9000
        /// apart from x = 14000; three tips sit at 14000, 23000 and 32000.
        /// </summary>
        private static TipPlate CreateTipPlate(int tips)
        {
            var rack = new TipPlate(new List<Coordinates>
            {
                new Coordinates(0, 0), new Coordinates(127000, 0), new Coordinates(127000, 85000), new Coordinates(0, 85000)
            });
            rack.CreateArrestor(0, 0, ArrestorType.ReferencePoint);
            rack.CreateArrestor(118500, 0, ArrestorType.SnapPoint);
            for (int i = 0; i < tips; i++)
            {
                // The plate repository numbers the positions of a plate type.
                rack.CreatePosition(14000 + i * 9000, 11000, new Tip(180000, 200000, 1, 1)).InternalId = i + 1;
            }
            return rack;
        }
    }
}
