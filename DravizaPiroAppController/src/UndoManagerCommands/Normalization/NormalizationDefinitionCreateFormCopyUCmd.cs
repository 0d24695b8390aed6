/*
 * Normalization version of the copy command: it keeps the base DoExecute flow and overrides its
 * hooks to use a NormalizationArea, the normalization create and add-position commands, and the
 * normalization warning key. Both constructors replace the base text cache with one for this
 * class, so warning texts come from their own section.
 */
using System.Collections.Generic;
using Draviza.Common.Texts;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Dilutions;
using Draviza.Piro.AppController.UndoManagerCommands.FunctionalAreas;
using Draviza.Piro.Domain            ;
using Draviza.Piro.Domain.Validation;

namespace Draviza.Piro.AppController.UndoManagerCommands.Normalization
{
    public class NormalizationDefinitionCreateFormCopyUCmd : DilutionDefinitionCreateFormCopyUCmd
    {
        public NormalizationDefinitionCreateFormCopyUCmd(IApplicationController appCtrl, IEnumerable<ModelBase> sourceSamples, Position targetPosition)
            : base(appCtrl, sourceSamples, targetPosition)
        {
            // The base field initializer has already set _moduleTexts; this assignment replaces it
            // before any command runs.
            _moduleTexts = new ModuleTextsCache("Piro", "NormalizationDefinitionCreateFormCopyUCmd");
        }

        public NormalizationDefinitionCreateFormCopyUCmd(IApplicationController appCtrl, SampleGroup sampleGroup, Position targetPosition)
            : base(appCtrl, sampleGroup, targetPosition)
        {
            _moduleTexts = new ModuleTextsCache("Piro", "NormalizationDefinitionCreateFormCopyUCmd");
        }

        protected override FunctionalAreaAddPositionsCommand AddContentAreaCmd(System.Collections.ObjectModel.ReadOnlyCollection<Position> normalizationPositions)
        {
            return new FunctionalAreaAddPositionsCommand(new NormalizationArea(), normalizationPositions, _applicationController, true);
        }

        /// <summary>
        /// Runs with notification and definition selection off, because the base DoExecute notifies
        /// and selects once at the end. It is recorded so that undo and redo include it.
        /// </summary>
        protected override void AddPositionsToDefinition(System.Collections.ObjectModel.ReadOnlyCollection<Position> normalizationPositions)
        {

            var addPositionCmd = new NormalizationDefinitionAddPositionUCmd(_applicationController, _createdDefinition, normalizationPositions);
            addPositionCmd.ShouldNotify = false;
            addPositionCmd.ShouldSelectDefinition = false;
            addPositionCmd.Execute();

            _commandCollection.AddCommand(addPositionCmd);
        }

        /// <summary>
        /// Must set _createdDefinition, since the base DoExecute adds positions to it and
        /// rearranges it afterwards.
        /// </summary>
        protected override CUndoableCommand CreateDefinitionFromSamples(List<Sample> sampleList)
        {
            var createDefinitionFromSamplesCmd = new NormalizationDefinitionCreateFromSamplesUCmd(_applicationController, sampleList);
            createDefinitionFromSamplesCmd.ShouldNotify = false;
            createDefinitionFromSamplesCmd.Execute();
            _createdDefinition = (createDefinitionFromSamplesCmd as NormalizationDefinitionCreateFromSamplesUCmd).CreatedDefinition;

            return createDefinitionFromSamplesCmd;
        }

        protected override CUndoableCommand CreateDefinitionFromSampleGroup()
        {
            var createDefinitionFromSamplesCmd = new NormalizationDefinitionCreateFromSampleGroupUCmd(_applicationController, _sampleGroup);
            createDefinitionFromSamplesCmd.ShouldNotify = false;
            createDefinitionFromSamplesCmd.Execute();
            _createdDefinition = (createDefinitionFromSamplesCmd as NormalizationDefinitionCreateFromSampleGroupUCmd).CreatedDefinition;

            return createDefinitionFromSamplesCmd;
        }

        /// <summary>
        /// Makes the base DoExecute show the normalization text when too few free positions are
        /// found.
        /// </summary>
        protected override Notification GetNotEnoughPositionsFreeNotification
        {
            get { return Notification.NormalizationDefinitionNotEnoughPositionsFree; }
        }
    }
}
