using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands;
using Draviza.Piro.AppController.UndoManagerCommands.ReactionCreateUndoableCommands;
using Draviza.Piro.AppController.UndoManagerCommands.Reactions;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Tests;
using Xunit;

namespace Draviza.Piro.AppController.Tests
{
    /// <summary>
    /// Editing sample groups and reactions through the undo manager, on the project of the
    /// controller as the program composes it: each step changes the project, undo puts it back.
    /// </summary>
    public class SampleGroupAndReactionCommandTests : IDisposable
    {
        private readonly CompositionContainer _container;
        private readonly IApplicationController _applicationController;
        private readonly CUndoManager _undoManager = CUndoManager.GetInstance();
        private readonly Project _project;
        private readonly FluidPlate _plate;


        public SampleGroupAndReactionCommandTests()
        {
            _container = TestEnvironment.Compose();
            _applicationController = _container.GetExportedValue<IApplicationController>();
            _applicationController.NewProject();
            _project = _applicationController.GetCurrentProject();
            // A plate of rows and columns, marked regular as the project loader does.
            _plate = TestDeck.CreateFluidPlate(3, 4);
            _plate.Regularity = RegularityType.Regular;
            _project.Robot.BasePlate.AddPlate(_plate, _project.Robot.BasePlate.Arrestors.First());
        }

        public void Dispose()
        {
            _applicationController.NewProject();
            _container.Dispose();
        }

        [Fact]
        public void SampleGroup_CreateAddChangeUpdateRemove_EachStepUndoes()
        {
            Position a1 = At(0, 0), a2 = At(0, 1), a3 = At(0, 2), a4 = At(0, 3);

            // Create: the loose positions go into a new sample area, get samples and form a group.
            var add = new SampleGroupAddCommand(new[] { a2, a1 });
            _undoManager.Execute(add);
            SampleGroup group = add.AddedSampleGroup;
            SampleArea area = _project.FindFunctionalArea<SampleArea>();
            Assert.NotNull(area);
            Assert.Equal(new[] { group }, area.PositionGroups);
            Assert.Equal("Sample Group 1", group.DisplayName);
            Assert.Equal(new[] { a1, a2 }, group.Positions);
            Assert.All(group.ContentList, content => Assert.IsType<Sample>(content));
            Assert.Equal(2, group.ContentList.Count);
            Assert.Equal(new ModelBase[] { group }, _applicationController.SelectedItems);
            _undoManager.Undo();
            Assert.Null(_project.FindFunctionalArea<SampleArea>());
            Assert.Null(a1.FunctionalArea);
            Assert.Null(((Well)a1.Allocation).Content);
            _undoManager.Redo();
            area = _project.FindFunctionalArea<SampleArea>();
            Assert.Equal(new[] { group }, area.PositionGroups);
            Assert.Equal(new[] { a1, a2 }, group.Positions);

            // Add a loose position: it joins the sample area and the group with its new sample.
            _undoManager.Execute(new SampleGroupAddSamplesCommand(_applicationController, new List<ModelBase> { a3 }, group));
            Assert.Equal(new[] { a1, a2, a3 }, group.Positions);
            Assert.Same(area, a3.FunctionalArea);
            Assert.IsType<Sample>(((Well)a3.Allocation).Content);
            _undoManager.Undo();
            Assert.Equal(new[] { a1, a2 }, group.Positions);
            Assert.Null(a3.FunctionalArea);
            _undoManager.Redo();
            Sample sample3 = (Sample)((Well)a3.Allocation).Content;

            // A second group (its own name), then one batch step adds its sample to the first
            // group and takes a2's sample out.
            var addSecond = new SampleGroupAddCommand(new[] { a4 });
            _undoManager.Execute(addSecond);
            Assert.Equal("Sample Group 2", addSecond.AddedSampleGroup.DisplayName);
            Sample sample2 = (Sample)((Well)a2.Allocation).Content;
            Sample sample4 = (Sample)((Well)a4.Allocation).Content;
            _undoManager.Execute(new SampleGroupBatchUpdateCommand(new[] { sample4 }, group, new[] { sample2 }, _applicationController));
            Assert.Equal(new[] { a1, a3, a4 }, group.Positions);
            _undoManager.Undo();
            Assert.Equal(new[] { a1, a2, a3 }, group.Positions);

            // Change a position: a4 takes a2's place in the group.
            _undoManager.Execute(new PositionGroupChangePositionsCommand(group, a4, a2, _applicationController));
            Assert.Equal(new[] { a1, a4, a3 }, group.Positions);
            _undoManager.Undo();
            Assert.Equal(new[] { a1, a2, a3 }, group.Positions);

            // Remove samples: the group keeps the others; undo puts the sample back at its index.
            _undoManager.Execute(new SampleGroupRemoveSamplesCommand(new[] { (Sample)((Well)a2.Allocation).Content }, group, _applicationController, false));
            Assert.Equal(new[] { a1, a3 }, group.Positions);
            Assert.Same(area, a2.FunctionalArea);
            _undoManager.Undo();
            Assert.Equal(new[] { a1, a2, a3 }, group.Positions);

            // Remove the group: the samples stay in the area, the area is selected.
            _undoManager.Execute(new SampleGroupRemoveCommand(group, _applicationController));
            Assert.Equal(new[] { addSecond.AddedSampleGroup }, area.PositionGroups);
            Assert.Same(area, a1.FunctionalArea);
            Assert.Equal(new ModelBase[] { area }, _applicationController.SelectedItems);
            _undoManager.Undo();
            Assert.Equal(2, area.PositionGroups.Count);
            Assert.Contains(group, area.PositionGroups);
            Assert.Equal(new[] { a1, a2, a3 }, group.Positions);
            Assert.Equal(new ModelBase[] { group }, _applicationController.SelectedItems);
            Assert.Same(sample3, ((Well)a3.Allocation).Content);
        }

        [Fact]
        public void ReactionPositionsAddedWithOneAlreadyInTheReaction_UndoTakesBackOnlyTheNewOne()
        {
            Position b1 = At(1, 0), b2 = At(1, 1), b3 = At(1, 2);
            var create = new ReactionCreateStickyCommand(_applicationController, new[] { b1, b2 });
            _undoManager.Execute(create);
            ReactionDefinition reaction = create.CreatedReaction;

            _undoManager.Execute(new ReactionAddPositionsCommand(new[] { b2, b3 }, reaction, _applicationController));
            Assert.Equal(new[] { b1, b2, b3 }, reaction.Positions);
            _undoManager.Undo();
            Assert.Equal(new[] { b1, b2 }, reaction.Positions);
        }

        [Fact]
        public void Reaction_CreateOnSelectedPositionsAddChangeRemove_EachStepUndoes()
        {
            SampleGroup group = CreateSampleGroup(At(0, 0), At(0, 1));
            Position b1 = At(1, 0), b2 = At(1, 1), b3 = At(1, 2), b4 = At(1, 3);

            // On selected positions (the add button): a sticky reaction in a new reaction area.
            var create = new ReactionCreateStickyCommand(_applicationController, new[] { b1, b2 });
            _undoManager.Execute(create);
            ReactionDefinition reaction = create.CreatedReaction;
            ReactionArea area = _project.FindFunctionalArea<ReactionArea>();
            Assert.Equal(new[] { reaction }, area.PositionGroups);
            Assert.True(reaction.IsSticky);
            Assert.Equal(new[] { b1, b2 }, reaction.Positions);
            Assert.Equal(new ModelBase[] { reaction }, _applicationController.SelectedItems);
            _undoManager.Undo();
            Assert.Null(_project.FindFunctionalArea<ReactionArea>());
            Assert.Null(b1.FunctionalArea);
            Assert.Empty(b1.PositionGroups);
            _undoManager.Redo();
            area = _project.FindFunctionalArea<ReactionArea>();
            Assert.Equal(new[] { reaction }, area.PositionGroups);
            Assert.Equal(new[] { b1, b2 }, reaction.Positions);

            // A component: the reaction takes the area's sample source, its wells get the samples.
            _undoManager.Execute(new ReactionComponentCreateCommand(_applicationController, reaction));
            Assert.Same(group, Assert.Single(reaction.Components).Source);
            Assert.Equal(group.ContentList, reaction.Positions.Select(p => ((ReactionContent)((Well)p.Allocation).Content).SampleContent));
            _undoManager.Undo();
            Assert.Empty(reaction.Components);
            _undoManager.Redo();

            // More positions, then repeat count 2: each sample fills two wells in a row.
            _undoManager.Execute(new ReactionAddPositionsCommand(new[] { b3, b4 }, reaction, _applicationController));
            Assert.Equal(new[] { b1, b2, b3, b4 }, reaction.Positions);
            Assert.Same(area, b4.FunctionalArea);
            _undoManager.Execute(new ReactionUpdateRepeatCountCommand(_applicationController, reaction, 2));
            Assert.Equal(new[] { group.ContentList[0], group.ContentList[0], group.ContentList[1], group.ContentList[1] },
                reaction.Positions.Select(p => ((ReactionContent)((Well)p.Allocation).Content).SampleContent));
            _undoManager.Undo();
            Assert.Equal(1, reaction.RepeatCount);
            Assert.Equal(group.ContentList, reaction.Positions.Take(2).Select(p => ((ReactionContent)((Well)p.Allocation).Content).SampleContent));
            _undoManager.Undo();
            Assert.Equal(new[] { b1, b2 }, reaction.Positions);
            Assert.Null(b3.FunctionalArea);

            // Ordering: right to left, the first sample goes to the rightmost well.
            _undoManager.Execute(new ReactionUpdateOrderingCommand(_applicationController, reaction, AreaOrientation.Horizontal, VerticalOrientation.Top, HorizontalOrientation.Right));
            Assert.Equal(new[] { b2, b1 }, reaction.Positions);
            _undoManager.Undo();
            Assert.Equal(new[] { b1, b2 }, reaction.Positions);

            // Orientation: manual orientation is set, undo clears it again.
            reaction.IsManualOrientation = false;
            _undoManager.Execute(new ReactionSetManualOrientationCommand(reaction, _applicationController));
            Assert.True(reaction.IsManualOrientation);
            _undoManager.Undo();
            Assert.False(reaction.IsManualOrientation);

            // Remove: the sticky reaction takes its wells out of the area; undo puts all back.
            _undoManager.Execute(new ReactionsRemoveCommand(new[] { reaction }, _applicationController));
            Assert.Empty(area.PositionGroups);
            Assert.Null(b1.FunctionalArea);
            _undoManager.Undo();
            Assert.Equal(new[] { reaction }, area.PositionGroups);
            Assert.Equal(new[] { b1, b2 }, reaction.Positions);
            Assert.Same(group, Assert.Single(reaction.Components).Source);
            Assert.Equal(group.ContentList, reaction.Positions.Select(p => ((ReactionContent)((Well)p.Allocation).Content).SampleContent));
        }

        [Fact]
        public void Reaction_CreateFromSamplesGroupAndSources_TakesTheGroupLayout_UndoRemovesIt()
        {
            SampleGroup group = CreateSampleGroup(At(0, 0), At(0, 1));
            Position a3 = At(0, 2), a4 = At(0, 3);

            // From loose samples: they become a new sample group that feeds the reaction.
            var fromSamples = new ReactionCreateStickyFromSamplesCommand(_applicationController, new List<ModelBase> { a3, a4 }.AsReadOnly(), At(1, 0));
            _undoManager.Execute(fromSamples);
            SampleArea sampleArea = _project.FindFunctionalArea<SampleArea>();
            SampleGroup newGroup = (SampleGroup)sampleArea.PositionGroups.Single(g => g != group);
            Assert.Equal(new[] { a3, a4 }, newGroup.Positions);
            Assert.Equal(new[] { At(1, 0), At(1, 1) }, fromSamples.CreatedReaction.Positions);
            Assert.Same(newGroup, Assert.Single(fromSamples.CreatedReaction.Components).Source);
            _undoManager.Undo();
            Assert.Equal(new[] { group }, sampleArea.PositionGroups);
            Assert.Null(a3.FunctionalArea);
            Assert.Null(_project.FindFunctionalArea<ReactionArea>());

            // Sticky from sources (a sample group dropped on a well): the group's layout is
            // copied to the target row, the group is the component.
            var fromSources = new ReactionCreateStickyFromReactionSourcesCmd(_applicationController, new ModelBase[] { group }, At(2, 0));
            _undoManager.Execute(fromSources);
            ReactionArea area = _project.FindFunctionalArea<ReactionArea>();
            ReactionDefinition sticky = (ReactionDefinition)Assert.Single(area.PositionGroups);
            Assert.True(sticky.IsSticky);
            Assert.Equal(new[] { At(2, 0), At(2, 1) }, sticky.Positions);
            Assert.Same(group, Assert.Single(sticky.Components).Source);
            Assert.Equal(new ModelBase[] { sticky }, _applicationController.SelectedItems);

            // From a sample group (the tree, with the reaction area there): a movable reaction fed
            // by the group.
            var fromGroup = new ReactionCreateFromSampleGroupCommand(group, _applicationController);
            _undoManager.Execute(fromGroup);
            Assert.Equal(new[] { sticky, fromGroup.CreatedReaction }, area.PositionGroups);
            Assert.False(fromGroup.CreatedReaction.IsSticky);
            Assert.Same(group, Assert.Single(fromGroup.CreatedReaction.Components).Source);
            _undoManager.Undo();
            Assert.Equal(new[] { sticky }, area.PositionGroups);
            _undoManager.Undo();
            Assert.Null(_project.FindFunctionalArea<ReactionArea>());
            Assert.Null(At(2, 0).FunctionalArea);
        }

        private SampleGroup CreateSampleGroup(params Position[] positions)
        {
            var add = new SampleGroupAddCommand(positions);
            _undoManager.Execute(add);
            return add.AddedSampleGroup;
        }

        /// <summary>
        /// Selecting a group asks the controller whether Ctrl is held, which reads WPF's
        /// Keyboard.Modifiers from PresentationCore; Mono has no PresentationCore. This serves that
        /// one property, as a keyboard with no key held: nothing else of PresentationCore exists.
        /// </summary>
        private Position At(int row, int column)
        {
            return _plate.GetPositionAt(row, column);
        }
    }
}
