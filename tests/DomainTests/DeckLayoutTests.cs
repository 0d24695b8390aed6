/*
 * Checks, on a deck built by TestDeck, how plates go on and off the base plate's arrestors and how
 * functional areas take and release plate positions. Each test builds its own project, lays plates
 * on it and asserts through the project's lookups (FindFunctionalArea,
 * FindFunctionalAreaForPosition) as well as through the areas and positions themselves. Placement
 * and removal are first asked with the IsXPossible checks, then performed, so both the predicate
 * and the action are covered. CreateTipPlate supplies tip racks shaped like TestDeck's fluid
 * plates, so they fit the same arrestors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draviza.Piro.Domain.Exceptions;
using Draviza.Piro.Domain.FunctionalAreas;
using Xunit;

namespace Draviza.Piro.Domain.Tests
{
    /// <summary>
    /// Laying out the deck (plates on arrestors) and putting functional areas on plate positions,
    /// under the PCR rules of PCRSetup.
    /// </summary>
    public class DeckLayoutTests
    {
        [Fact]
        public void PlateIsAddedMovedAndRemovedOnlyWhereThePcrRulesAllow()
        {
            PCRSetup project = TestDeck.CreateProject();
            BasePlate basePlate = project.Robot.BasePlate;
            // TestDeck puts reference arrestors at x 14000 and 151500 and snap arrestors at 132500
            // and 270000; a plate's snap point sits 118500 from its reference point, so it fits on
            // either reference arrestor (14000 + 118500 = 132500).
            Arrestor first = basePlate.Arrestors[0], firstSnap = basePlate.Arrestors[1], second = basePlate.Arrestors[2];
            FluidPlate plate = TestDeck.CreateFluidPlate(2, 2);
            FluidPlate other = TestDeck.CreateFluidPlate(2, 2);

            Assert.True(basePlate.IsAddPlatePossible(plate, first));
            basePlate.AddPlate(plate, first);
            Assert.Same(plate, basePlate.GetPlateOnArrestor(first));

            // A plate whose snap point meets no snap point of the base plate does not fit, and a
            // snap point takes no plate.
            FluidPlate misfit = TestDeck.CreateFluidPlate(2, 2);
            // The misfit keeps the usual reference point but moves its snap point to 100000, so on
            // the second reference arrestor it would land at 251500, where the base plate has no
            // snap arrestor.
            misfit.ClearArrestors();
            misfit.CreateArrestor(0, 0, ArrestorType.ReferencePoint);
            misfit.CreateArrestor(100000, 0, ArrestorType.SnapPoint);
            Assert.False(basePlate.IsAddPlatePossible(misfit, second));
            Assert.True(basePlate.IsAddPlatePossible(other, second));
            Assert.False(basePlate.IsAddPlatePossible(other, firstSnap));
            Assert.Throws<ArgumentException>(() => basePlate.AddPlate(other, firstSnap));

            basePlate.MovePlate(plate, second);
            Assert.Null(basePlate.GetPlateOnArrestor(first));
            Assert.Same(plate, basePlate.GetPlateOnArrestor(second));
            // The display coordinate follows the arrestor the plate now sits on, not the one it
            // was added on.
            Assert.Equal("2", plate.DisplayCoordinate);

            basePlate.AddPlate(other, first);
            // The three-argument overload puts the misfit on the first arrestor beside the plate
            // already there, so a move of it can be tried.
            basePlate.AddPlate(misfit, first, null);
            Assert.Throws<PlateValidationException>(() => basePlate.MovePlate(misfit, second));
            // The failed move leaves the misfit where it was.
            Assert.Same(first, misfit.ParentArrestor);
            basePlate.RemovePlate(misfit, null);

            // A plate whose position is in a functional area stays until the position leaves it.
            SampleArea samples = project.CreateFunctionalArea<SampleArea>();
            samples.AddPosition(plate.Positions[0], project.AddFunctionalAreaRules);
            Assert.False(basePlate.IsRemovePlatePossible(plate));
            samples.RemovePosition(plate.Positions[0]);
            // So does a plate holding an alternative well.
            var alternative = (Well)plate.Positions[3].Allocation;
            alternative.IsAlternativeWell = true;
            Assert.False(basePlate.IsRemovePlatePossible(plate));
            alternative.IsAlternativeWell = false;
            Assert.True(basePlate.IsRemovePlatePossible(plate));
            basePlate.RemovePlate(plate);
            // Of the three plates added, only the other one is left after the plate and the misfit
            // are removed.
            Assert.Equal(new Plate[] { other }, basePlate.Plates);
            Assert.Null(basePlate.GetPlateOnArrestor(second));
        }

        [Fact]
        public void TipRackBringsItsTipAreaAndTakesItAwayWhenRemoved()
        {
            PCRSetup project = TestDeck.CreateProject();
            BasePlate basePlate = project.Robot.BasePlate;
            TipPlate rack = CreateTipPlate(3);

            // Adding a tip plate creates the project's tip area by itself, holding all of the
            // rack's positions.
            basePlate.AddPlate(rack, basePlate.Arrestors[2]);

            TipArea tipArea = project.FindFunctionalArea<TipArea>();
            Assert.NotNull(tipArea);
            Assert.Equal(rack.Positions, tipArea.Positions);
            Assert.Same(tipArea, project.FindFunctionalAreaForPosition(rack.Positions[1]));
            // The rack's positions are in an area, yet a tip rack may always leave the deck.
            Assert.True(basePlate.IsRemovePlatePossible(rack));

            basePlate.RemovePlate(rack);

            Assert.Empty(basePlate.Plates);
            // Removing the rack drops its tip area from the project and unlinks each position from
            // it.
            Assert.Null(project.FindFunctionalArea<TipArea>());
            Assert.Null(rack.Positions[1].FunctionalArea);
        }

        [Fact]
        public void FunctionalAreasTakePositionsFindThemAndGiveThemUp()
        {
            FluidPlate plate;
            // A 2 x 4 plate gives eight positions, one more than the seven area kinds, so each
            // area gets a position of its own.
            PCRSetup project = TestDeck.CreateProjectWithPlate(out plate, 2, 4);
            var areas = new List<ContentArea>
            {
                project.CreateFunctionalArea<SampleArea>(),
                project.CreateFunctionalArea<ReactionArea>(),
                project.CreateFunctionalArea<MixArea>(),
                project.CreateFunctionalArea<StandardArea>(),
                project.CreateFunctionalArea<DilutionArea>(),
                project.CreateFunctionalArea<NormalizationArea>(),
                project.CreateFunctionalArea<StorageArea>(),
            };

            for (int i = 0; i < areas.Count; i++)
            {
                Position position = plate.Positions[i];
                Assert.True(areas[i].IsAddPositionPossible(position));
                areas[i].AddPosition(position, project.AddFunctionalAreaRules);

                Assert.Same(areas[i], project.FindFunctionalArea(areas[i].GetType()));
                Assert.Same(areas[i], project.FindFunctionalAreaForPosition(position));
                Assert.Same(areas[i], position.FunctionalArea);
                // Taking an empty position makes exactly one content, linked both ways with the
                // position's well.
                Content content = Assert.Single(areas[i].ContentList);
                Assert.Same(position.Allocation, content.Well);
                Assert.Same(content, content.Well.Content);
            }
            Assert.Same(areas[0], project.FindFunctionalArea<SampleArea>());
            Assert.Same(areas[6], project.FindFunctionalArea<StorageArea>());

            // A position joining another area leaves its old one, and the emptied area goes.
            SampleArea samples = (SampleArea)areas[0];
            ReactionArea reactions = (ReactionArea)areas[1];
            Position moved = plate.Positions[0];
            // The position is moved without first being removed from the sample area, which is
            // left empty.
            reactions.AddPosition(moved, project.AddFunctionalAreaRules);
            Assert.Same(reactions, project.FindFunctionalAreaForPosition(moved));
            Assert.Equal(2, reactions.ContentList.Count);
            Assert.Empty(samples.Positions);
            Assert.Null(project.FindFunctionalArea<SampleArea>());

            // Adding a position the area already holds throws.
            Assert.Throws<ArgumentException>(() => reactions.AddPosition(moved, project.AddFunctionalAreaRules));

            Assert.True(reactions.IsRemovePositionPossible(moved));
            reactions.RemovePosition(moved);
            Assert.Null(project.FindFunctionalAreaForPosition(moved));
            Assert.Null(moved.FunctionalArea);
            // Giving the position up clears the well's content, and the area's content count drops
            // from two to one.
            Assert.Null(((Well)moved.Allocation).Content);
            Assert.Single(reactions.ContentList);
            // The position is no longer in the area, so a second removal is refused.
            Assert.False(reactions.IsRemovePositionPossible(moved));
        }

        [Fact]
        public void PcrRulesKeepTipPositionsAndWellPositionsInTheirOwnAreas()
        {
            FluidPlate plate;
            PCRSetup project = TestDeck.CreateProjectWithPlate(out plate, 2, 2);
            TipPlate rack = CreateTipPlate(2);
            project.Robot.BasePlate.AddPlate(rack, project.Robot.BasePlate.Arrestors[2]);
            TipArea tipArea = project.FindFunctionalArea<TipArea>();
            SampleArea samples = project.CreateFunctionalArea<SampleArea>();

            Assert.False(tipArea.IsAddPositionPossible(plate.Positions[0]));
            Assert.False(samples.IsAddPositionPossible(rack.Positions[0]));
            // One tip position is enough to refuse the whole range.
            Assert.False(samples.IsAddPositionRangePossible(new[] { plate.Positions[0], rack.Positions[0] }));

            Assert.False(tipArea.IsRemovePositionPossible(rack.Positions[0]));
            Assert.Throws<RemoveFunctionalAreaException>(() => project.RemoveFunctionalArea(tipArea));
            Assert.Same(tipArea, project.FindFunctionalArea<TipArea>());
        }

        /// <summary>
        /// The rack has the fluid plate's footprint and the same arrestor offsets, so it fits
        /// wherever a fluid plate does; its tips lie in one row, 9000 apart from x 14000.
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
                rack.CreatePosition(14000 + i * 9000, 11000, new Tip());
            }
            return rack;
        }
    }
}
