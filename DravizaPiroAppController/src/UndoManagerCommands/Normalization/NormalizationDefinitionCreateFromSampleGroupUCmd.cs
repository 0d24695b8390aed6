using Draviza.Common.Texts;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Dilutions;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands.Normalization
{
    /// <summary>
    /// Creates one normalization definition from a sample group: the dilution flow with the
    /// normalization type, the normalization area and the word "Normalization" in the name.
    /// </summary>
    public class NormalizationDefinitionCreateFromSampleGroupUCmd : DilutionDefinitionCreateFromSampleGroupUCmd
    {
        private ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "NormalizationDefinitionCreateFromSampleGroupCmd");

        public NormalizationDefinitionCreateFromSampleGroupUCmd(IApplicationController appCtrl, SampleGroup sampleGroup)
            : base(appCtrl, sampleGroup)
        {
        }

        protected override string GetNameOfDefinition()
        {
            return _moduleTexts.GetText("Normalization", "Normalization");
        }

        protected override DilutionBase CreatedNewDefinition()
        {
            return new NormalizationDefinition(_sampleGroup);
        }

        protected override ContentArea FindFunctionalArea()
        {
            return _applicationController.GetCurrentProject().FindFunctionalArea<NormalizationArea>();
        }
    }
}
