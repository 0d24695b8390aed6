using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Clipboard.Exceptions;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Clipboard;
using Draviza.Piro.AppController.UndoManagerCommands.Mixes;
using Draviza.Piro.AppController.UndoManagerCommands.Standards;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Tests;
using Xunit;

namespace Draviza.Piro.AppController.Tests
{
    /// <summary>
    /// The editing commands of mixes, the mix clipboard and standards, run through the undo manager
    /// on the current project of the controller as the program composes it (MEF over the
    /// controller's assembly): each changes the project, and undo gives the project back.
    /// </summary>
    public class MixAndStandardCommandTests : IDisposable
    {
        private readonly CompositionContainer _container;
        private readonly IApplicationController _controller;
        private readonly Project _project;
        private readonly FluidPlate _plate;
        private readonly CUndoManager _undo = CUndoManager.GetInstance();


        public MixAndStandardCommandTests()
        {
            _container = TestEnvironment.Compose();
            _controller = _container.GetExportedValue<IApplicationController>();
            _controller.NewProject();
            _project = _controller.GetCurrentProject();
            _plate = TestDeck.CreateFluidPlate(2, 4);
            _project.Robot.BasePlate.AddPlate(_plate, _project.Robot.BasePlate.Arrestors.First());
        }

        public void Dispose()
        {
            _controller.NewProject();
            _container.Dispose();
        }

        [Fact]
        public void MixesAndComponents_AreCreatedUpdatedAndRemoved_AndUndoRestoresThem()
        {
            // Two reagents in A1, A2; a mix in A4.
            Reagent[] reagents = AddArea<ReagentsArea>(0, 1).ContentList.Cast<Reagent>().ToArray();
            Mix mix = (Mix)AddArea<MixArea>(3).ContentList.Single();

            // A new component takes the first mix source the mix does not use yet, and is selected.
            var first = new MixComponentCreateCommand(_controller, mix, null);
            Run(first);
            var second = new MixComponentCreateCommand(_controller, mix, null);
            Run(second);
            Assert.Equal(new ITransportSource[] { reagents[0], reagents[1] }, mix.Components.Select(c => c.Source));
            Assert.Equal(new FluidTransport[] { second.CreatedComponent }, _controller.SelectedTransports);

            // The caller edits the component or the mix, then hands the old state to the command.
            MixComponent component = first.CreatedComponent;
            string before = Describe();
            var unmodified = (MixComponent)component.Clone();
            component.Volume = 7000;
            Run(new MixComponentUpdateCommand(unmodified, component, _controller), before);
            Run(new MixComponentMultidispensingUpdateCmd(component, true, _controller));
            before = Describe();
            var oldMix = (Mix)mix.Clone();
            mix.DisplayName = "Master mix";
            Run(new MixUpdateCommand(oldMix, mix, _controller), before);

            // Undo puts the removed component back at its place; the next one is selected.
            Run(new MixComponentRemoveCommand(_controller, component, null));
            Assert.Equal(new[] { second.CreatedComponent }, mix.Components);
            Assert.Equal(new FluidTransport[] { second.CreatedComponent }, _controller.SelectedTransports);

            // The reagents dropped onto the free A3 make a mix there, one component each.
            Run(new MixAddContentCommand(new[] { _plate.Positions[0], _plate.Positions[1] }, _plate.Positions[2]));
            Mix added = (Mix)((Well)_plate.Positions[2].Allocation).Content;
            Assert.Equal(reagents, added.Components.Select(c => c.Source));

            // Removed, it leaves the other mix, which is selected; undo brings it back.
            Run(new MixRemoveCommand(added, _controller));
            Assert.Equal(new[] { mix }, _project.FindFunctionalArea<MixArea>().ContentList);
            Assert.Equal(new ModelBase[] { mix }, _controller.SelectedItems);
        }

        [Fact]
        public void MixCutToTheClipboard_IsPastedOnTheTargetOrTheNextFreePosition_AndAFullPlateIsRefused()
        {
            Reagent reagent = (Reagent)AddArea<ReagentsArea>(0).ContentList.Single();
            Mix mix = (Mix)AddArea<MixArea>(3).ContentList.Single();
            var component = new MixComponentCreateCommand(_controller, mix, null);
            _undo.Execute(component);
            var clipboard = _container.GetExportedValue<Clipboard.Clipboard>();
            string beforeCut = Describe();

            // Cutting removes the mix from the project (through MixesRemoveCommand); it keeps its
            // component for the paste.
            clipboard.CreateFromItems(new ModelBase[] { mix });
            Assert.True(clipboard.CanCut());
            clipboard.Cut();
            Assert.Null(_project.FindFunctionalArea<MixArea>());
            Assert.Empty(_project.FluidTransports);
            Assert.Same(reagent, mix.Components.Single().Source);
            string cut = Describe();

            // Pasted onto the reagent's position, the new mix goes to the next free one.
            clipboard.Paste(_plate.Positions[0]);
            Mix pasted = (Mix)_project.FindFunctionalArea<MixArea>().ContentList.Single();
            Assert.NotSame(mix, pasted);
            Assert.Same(_plate.Positions[1], pasted.Well.Position);
            Assert.Equal(mix.DisplayName, pasted.DisplayName);
            Assert.Same(reagent, pasted.Components.Single().Source);
            Assert.Equal(new FluidTransport[] { pasted.Components.Single() }, _project.FluidTransports);
            _undo.Undo();
            Assert.Equal(cut, Describe());
            // Undoing the cut (MixesRemoveCommand) puts the mix back.
            _undo.Undo();
            Assert.Equal(beforeCut, Describe());
            Assert.Same(mix, _project.FindFunctionalArea<MixArea>().ContentList.Single());

            // A plate with no free position takes no mix.
            FluidPlate full = TestDeck.CreateFluidPlate(1, 2);
            _project.Robot.BasePlate.AddPlate(full, _project.Robot.BasePlate.Arrestors[2]);
            _project.FindFunctionalArea<ReagentsArea>().AddPosition(full.Positions[0]);
            _project.FindFunctionalArea<ReagentsArea>().AddPosition(full.Positions[1]);
            string beforeRefused = Describe();
            Assert.Throws<NoPositionFreeException>(() => clipboard.Paste(full.Positions[0]));
            Assert.Equal(beforeRefused, Describe());
        }

        [Fact]
        public void Standards_AreCreatedUpdatedGroupedReassignedAndRemoved_AndUndoRestoresTheSeries()
        {
            // A series of three standards made from the selected A1..A3, as the plate's context
            // menu makes it.
            _controller.SetSelectedItems(_plate.Positions.Take(3));
            var create = new StandardCreateCommand(_controller);
            Run(create);
            StandardDefinition definition = create.CreatedStandard;
            StandardArea area = _project.FindFunctionalArea<StandardArea>();
            Assert.Equal(new PositionGroup[] { definition }, area.PositionGroups);
            Assert.Equal(new ModelBase[] { definition }, _controller.SelectedItems);
            StandardContent[] standards = definition.ContentList.Cast<StandardContent>().ToArray();
            Assert.Equal(new double[] { 1, 1, 1 }, standards.Select(s => s.Concentration));
            standards[0].Concentration = 1000;
            definition.ReacalculateContent();

            // The editing dialogs hand over an edited copy.
            var modifiedStandard = (StandardContent)standards[1].Clone();
            modifiedStandard.DilutionRatio = 10;
            Run(new StandardContentUpdateCommand(standards[1], modifiedStandard, _controller));
            Assert.Equal(new double[] { 1000, 100, 100 }, standards.Select(s => s.Concentration));
            var modifiedDefinition = (StandardDefinition)definition.Clone();
            modifiedDefinition.DisplayName = "Series A";
            Run(new StandardUpdateCommand(definition, modifiedDefinition, _controller));

            var group = new StandardGroupCreateFromStandardContentsCmd(_controller, new[] { standards[1] });
            Run(group);
            Assert.Equal(new[] { standards[1].Well.Position }, group.CreatedStandardGroup.Positions);
            var pair = new StandardGroupCreateFromStandardContentsCmd(_controller, new[] { standards[0] });
            _undo.Execute(pair);
            Run(new StandardGroupAddStandardContentsUCmd(_controller, new[] { standards[1] }, pair.CreatedStandardGroup));
            Assert.Equal(_plate.Positions.Take(2), pair.CreatedStandardGroup.Positions);

            // Taken out of its definition, the standard leaves its groups too, and the emptied one
            // goes; assigned again, it joins the end of the series.
            Run(new StandardUpdateDefinitionsAssignmentCommand(standards[1], null, definition, _controller));
            Assert.Equal(new[] { standards[0], standards[2] }, definition.ContentList);
            Assert.Equal(new PositionGroup[] { definition, pair.CreatedStandardGroup }, area.PositionGroups);
            Assert.Equal(new[] { _plate.Positions[0] }, pair.CreatedStandardGroup.Positions);
            Run(new StandardUpdateDefinitionsAssignmentCommand(standards[1], definition, null, _controller));
            Assert.Equal(new[] { standards[0], standards[2], standards[1] }, definition.ContentList);

            // A series is removed after its groups.
            _undo.Execute(new StandardGroupRemoveUCmd(_controller, pair.CreatedStandardGroup));
            Run(new StandardRemoveCommand(definition, _controller));
            Assert.Empty(area.PositionGroups);
        }

        /// <summary>
        /// Executes the command through the undo manager, checks that undo gives back the project
        /// as described before (before the caller's own edit, for update commands) and that redo
        /// repeats the change.
        /// </summary>
        private void Run(CUndoableCommand command, string before = null)
        {
            before = before ?? Describe();
            _undo.Execute(command);
            string after = Describe();
            Assert.NotEqual(before, after);
            _undo.Undo();
            Assert.Equal(before, Describe());
            _undo.Redo();
            Assert.Equal(after, Describe());
        }

        private T AddArea<T>(params int[] positionIndexes) where T : ContentArea, new()
        {
            var area = _project.FindFunctionalArea<T>() ?? _project.CreateFunctionalArea<T>();
            foreach (int index in positionIndexes)
            {
                area.AddPosition(_plate.Positions[index]);
            }
            return area;
        }

        /// <summary>
        /// The functional areas with their positions, contents and groups, and the registered
        /// transports, one line each.
        /// </summary>
        private string Describe()
        {
            var lines = new List<string>();
            foreach (FunctionalArea area in _project.FunctionalAreas)
            {
                lines.Add(area.GetType().Name + " " + string.Join(",", area.Positions.Select(Index)));
                var contentArea = area as ContentArea;
                if (contentArea == null)
                    continue;
                foreach (Content content in contentArea.ContentList)
                {
                    string line = "  " + content.DisplayName + "@" + Index(content.Well.Position);
                    var mix = content as Mix;
                    if (mix != null)
                        line += " " + mix.VolumePerReaction + " [" + string.Join(", ", mix.Components.Select(c => c.Source.SourceName + " " + c.Volume + (c.IsMultidispensingEnabled ? " md" : ""))) + "]";
                    var standard = content as StandardContent;
                    if (standard != null)
                        line += " " + standard.Concentration + "/" + standard.DilutionRatio;
                    lines.Add(line);
                }
                foreach (PositionGroup group in contentArea.PositionGroups)
                {
                    lines.Add("  " + group.GetType().Name + " " + group.DisplayName + " " + string.Join(",", group.Positions.Select(Index)));
                }
            }
            // The project keeps its transports in the order they were registered.
            lines.AddRange(_project.FluidTransports
                .Select(t => t.Source.SourceName + " -> " + ((ModelBase)t.Target).DisplayName + " " + t.Volume).OrderBy(line => line));
            return string.Join("\n", lines);
        }

        private string Index(Position position)
        {
            return position.Plate == _plate ? _plate.Positions.IndexOf(position).ToString() : "?";
        }
    }
}
