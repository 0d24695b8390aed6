/*
 * Adapts the dilution create-on-positions command to normalization by building normalization
 * subcommands for the area, for the definition from samples or from a sample group, and for adding
 * positions. Each creation override runs its subcommand at once with notification off and copies
 * the new definition into _createdDefinition. AddPositionsToDefinition then reads that field, so a
 * creation override has to run before positions are added. The add-position subcommand is stored
 * in _commandCollection once it has run.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Draviza.Common.Texts;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Dilutions;
using Draviza.Piro.AppController.UndoManagerCommands.FunctionalAreas;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Validation;

namespace Draviza.Piro.AppController.UndoManagerCommands.Normalization
{
    /// <summary>
    /// A normalization made on the positions of a selected area, from samples or a sample group: the
    /// dilution's command, with the normalization's area, definition and texts.
    /// </summary>
    public class NormalizationDefinitionCreateOnPositionsUCmd : DilutionDefinitionCreateOnPositionsUCmd
    {
        public NormalizationDefinitionCreateOnPositionsUCmd(IApplicationController appCtrl, IEnumerable<ModelBase> sourceSamples, IEnumerable<Position> targetPositions, AreaOrientation areaOrientation)
            : base(appCtrl, sourceSamples, targetPositions, areaOrientation)
        {
            // Texts are looked up under this command's own key.
            _moduleTexts = new ModuleTextsCache("Piro", "NormalizationDefinitionCreateOnPositionsUCmd");
        }

        public NormalizationDefinitionCreateOnPositionsUCmd(IApplicationController appCtrl, SampleGroup sampleGroup, IEnumerable<Position> targetPositions, AreaOrientation areaOrientation)
            : base(appCtrl, sampleGroup, targetPositions, areaOrientation)
        {
            _moduleTexts = new ModuleTextsCache("Piro", "NormalizationDefinitionCreateOnPositionsUCmd");
        }

        protected override FunctionalAreaAddPositionsCommand AddContentAreaCmd(ReadOnlyCollection<Position> normalizationPositions)
        {
            // A new NormalizationArea is made on each call, and the two flags are passed through
            // unchanged.
            return new FunctionalAreaAddPositionsCommand(new NormalizationArea(), normalizationPositions, _applicationController, true, false);
        }

        protected override void AddPositionsToDefinition(ReadOnlyCollection<Position> normalizationPositions)
        {
            var addPositionCmd = new NormalizationDefinitionAddPositionUCmd(_applicationController, _createdDefinition, normalizationPositions);
            // Notification and selection of the definition are switched off for this inner step.
            addPositionCmd.ShouldNotify = false;
            addPositionCmd.ShouldSelectDefinition = false;
            addPositionCmd.Execute();
            // The command is stored only after it has run, so the command collection holds an add
            // that has already been applied.
            _commandCollection.AddCommand(addPositionCmd);
        }

        protected override CUndoableCommand CreateDefinitionFromSamples(List<Sample> sampleList)
        {
            var cmd = new NormalizationDefinitionCreateFromSamplesUCmd(_applicationController, sampleList);
            cmd.ShouldNotify = false;
            cmd.Execute();
            // The definition is read only after Execute, because the subcommand creates it there.
            _createdDefinition = cmd.CreatedDefinition;
            return cmd;
        }

        protected override CUndoableCommand CreateDefinitionFromSampleGroup()
        {
            var cmd = new NormalizationDefinitionCreateFromSampleGroupUCmd(_applicationController, _sourceSampleGroup);
            cmd.ShouldNotify = false;
            cmd.Execute();
            // This is the same handoff as for samples: the group-based definition becomes the
            // target of the later position add.
            _createdDefinition = cmd.CreatedDefinition;
            return cmd;
        }

        protected override Notification GetNotEnoughPositionsFreeNotification
        {
            // Gives the base a normalization-specific notice for the case where too few positions
            // are free.
            get { return Notification.NormalizationDefinitionNotEnoughPositionsFree; }
        }
    }
}
