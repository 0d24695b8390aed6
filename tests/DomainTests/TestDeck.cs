using System.Collections.Generic;
using System.Linq;
using Draviza.Piro.Domain.FunctionalAreas;

// The model keeps shared state (the validation engine's project, ApplicationContext): one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Draviza.Piro.Domain.Tests
{
    /// <summary>
    /// Builds a PCR set-up the way the project loader does: a robot with its base plate and
    /// arrestors, and fluid plates of wells put on them.
    /// </summary>
    internal static class TestDeck
    {
        public static PCRSetup CreateProject()
        {
            var project = new PCRSetup();
            Robot robot = project.CreateRobot(Corners(557000, 354000));
            robot.BasePlate.CreateArrestor(14000, 53000, ArrestorType.ReferencePoint);
            robot.BasePlate.CreateArrestor(132500, 53000, ArrestorType.SnapPoint);
            robot.BasePlate.CreateArrestor(151500, 53000, ArrestorType.ReferencePoint);
            robot.BasePlate.CreateArrestor(270000, 53000, ArrestorType.SnapPoint);
            return project;
        }

        /// <summary>
        /// A plate of rows x columns wells of 200 µl, 9 mm apart, numbered from 1 and
        /// marked regular as the loader does.
        /// </summary>
        public static FluidPlate CreateFluidPlate(int rows, int columns)
        {
            var plate = new FluidPlate(Corners(127000, 85000));
            plate.CreateArrestor(0, 0, ArrestorType.ReferencePoint);
            plate.CreateArrestor(118500, 0, ArrestorType.SnapPoint);
            for (int row = 0; row < rows; row++)
            {
                for (int column = 0; column < columns; column++)
                {
                    var well = new Well(5000) { TotalCapacity = 200000, Length = 10000, HeightTopEdge = 15000 };
                    plate.CreatePosition(14000 + column * 9000, 11000 + row * 9000, well).InternalId = plate.Positions.Count;
                }
            }
            plate.Regularity = RegularityType.Regular;
            return plate;
        }

        /// <summary>
        /// A new project with one fluid plate on the first reference arrestor.
        /// </summary>
        public static PCRSetup CreateProjectWithPlate(out FluidPlate plate, int rows = 8, int columns = 12)
        {
            PCRSetup project = CreateProject();
            plate = CreateFluidPlate(rows, columns);
            project.Robot.BasePlate.AddPlate(plate, project.Robot.BasePlate.Arrestors.First());
            return project;
        }

        /// <summary>
        /// A new functional area of the project holding the plate's positions at the given indexes.
        /// </summary>
        public static T CreateArea<T>(Project project, Plate plate, params int[] positionIndexes) where T : ContentArea, new()
        {
            var area = project.CreateFunctionalArea<T>();
            foreach (int index in positionIndexes)
            {
                area.AddPosition(plate.Positions[index]);
            }
            return area;
        }

        /// <summary>
        /// As StorageCreateUCommand.Execute does it.
        /// </summary>
        public static StorageDefinition CreateDefinition(ContentArea area, StorageDefinition definition, string name)
        {
            definition.Orientation = area.Orientation;
            definition.HorizontalDirection = area.HorizontalDirection;
            definition.VerticalDirection = area.VerticalDirection;
            definition.DisplayName = name;
            definition.PerformPositionSorting();
            area.AddPositionGroup(definition);
            return definition;
        }

        /// <summary>
        /// As StorageComponentCreateUCmd.Execute does it.
        /// </summary>
        public static void AddComponent(StorageDefinition definition, StorageComponent component, ITransportSource source)
        {
            component.DisplayName = definition.DisplayName;
            component.Source = source;
            definition.AddComponent(component);
        }

        /// <summary>
        /// On a 2 x 6 plate at the base plate's first arrestor, with a rack of eight 200 µl tips at the
        /// third: a sample group in A1, A2, a reagent in A4 that makes the mix in A5 (mixed 3 times at
        /// the end) and a reaction in B1, B2 of the samples (5 µl) and the mix (15 µl), as the
        /// program's commands build them.
        /// </summary>
        public static ReactionDefinition CreateSampleAndMixReaction(Project project, out FluidPlate plate, out SampleGroup samples, out Reagent reagent, out Mix mix)
        {
            plate = CreateFluidPlate(2, 6);
            project.Robot.BasePlate.AddPlate(plate, project.Robot.BasePlate.Arrestors[0]);
            project.Robot.BasePlate.AddPlate(CreateTipRack(plate), project.Robot.BasePlate.Arrestors[2]);

            // SampleGroupAddCommand.
            SampleArea sampleArea = CreateArea<SampleArea>(project, plate, 0, 1);
            samples = new SampleGroup { ContentArea = sampleArea, DisplayName = "Sample Group 1" };
            sampleArea.AddPositionGroup(samples);
            foreach (Position position in sampleArea.Positions)
            {
                samples.AddPosition(position, -1);
            }
            reagent = (Reagent)CreateArea<ReagentsArea>(project, plate, 3).ContentList[0];
            mix = (Mix)CreateArea<MixArea>(project, plate, 4).ContentList[0];

            // StorageCreateUCommand and StorageComponentCreateUCmd, then MixComponentCreateCommand.
            ReactionArea reactionArea = CreateArea<ReactionArea>(project, plate, 6, 7);
            var reaction = (ReactionDefinition)CreateDefinition(reactionArea, new ReactionDefinition(), "Reaction 1");
            AddComponent(reaction, new ReactionComponent { Volume = 5000 }, samples);
            reactionArea.RearrangePositions(null);
            AddComponent(reaction, new ReactionComponent { Volume = 15000 }, mix);
            reactionArea.RearrangePositions(null);
            MixComponent mixComponent = mix.CreateComponent();
            mixComponent.Source = reagent;
            mixComponent.Volume = 15000;
            mix.CountMixingAtEnd = 3;
            return reaction;
        }

        /// <summary>
        /// A rack of eight tips of 200 µl, numbered from 1, of the plate's size.
        /// </summary>
        public static TipPlate CreateTipRack(Plate plate)
        {
            var tipRack = new TipPlate(plate.Boundaries);
            tipRack.CreateArrestor(0, 0, ArrestorType.ReferencePoint);
            tipRack.CreateArrestor(118500, 0, ArrestorType.SnapPoint);
            for (int i = 0; i < 8; i++)
            {
                tipRack.CreatePosition(14000 + i * 9000, 11000, new Tip(180000, 200000, 1, 1)).InternalId = i + 1;
            }
            return tipRack;
        }

        private static List<Coordinates> Corners(int width, int height)
        {
            return new List<Coordinates>
            {
                new Coordinates(0, 0), new Coordinates(width, 0), new Coordinates(width, height), new Coordinates(0, height)
            };
        }
    }
}
