/*
 * Reuses the sample-based dilution creation for normalization. The definition is built by a
 * NormalizationDefinitionCreateFromSampleGroupUCmd and looked up in the NormalizationArea instead
 * of the dilution area.
 */
using System.Collections.Generic;
using Draviza.Piro.Domain;
using Draviza.Common.Texts;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Dilutions;

namespace Draviza.Piro.AppController.UndoManagerCommands.Normalization
{
    public class NormalizationDefinitionCreateFromSamplesUCmd : DilutionDefinitionCreateFromSamplesUCmd
    {
        public NormalizationDefinitionCreateFromSamplesUCmd(IApplicationController appCtrl, IEnumerable<Sample> sourceSamples)
            : base(appCtrl, sourceSamples)
        {
        }

        /// <summary>
        /// The child command runs without notifying and is stored in _cmdCollection after it has
        /// executed. CreatedDefinition is read only after Execute, because Execute is where the
        /// definition is set.
        /// </summary>
        protected override void CreateTheDefinitionFromSampleGroup()
        {
            NormalizationDefinitionCreateFromSampleGroupUCmd cmd = new NormalizationDefinitionCreateFromSampleGroupUCmd(_applicationController, _addedSampleGroup);
            cmd.ShouldNotify = false;
            cmd.Execute();
            _cmdCollection.AddCommand(cmd);

            _addedDefinition = cmd.CreatedDefinition;
        }

        /// <summary>
        /// Points area lookups at the normalization area.
        /// </summary>
        protected override ContentArea FindFunctionalArea()
        {
            return _applicationController.GetCurrentProject().FindFunctionalArea<NormalizationArea>();
        }
    }
}
