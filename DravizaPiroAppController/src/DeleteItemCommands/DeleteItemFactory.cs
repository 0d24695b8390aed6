using System.Collections.Generic;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.FunctionalAreas;

namespace Draviza.Piro.AppController.DeleteItemCommands
{
    /// <summary>
    /// Gives the delete command for the kind of an item. The standard, dilution and normalization
    /// contents are samples too, so they are asked for first.
    /// </summary>
    public static class DeleteItemFactory
    {
        /// <summary>
        /// The command for item's kind over allSelected, or null for a kind no delete command takes.
        /// </summary>
        public static DeleteItemBaseCommand GetDeleteCommandForItem(ModelBase item, IEnumerable<ModelBase> allSelected)
        {
            IApplicationController appCtrl = ApplicationContext.Context().CompositionContainer.GetExportedValue<IApplicationController>();

            if (item is StandardContent)
                return new StandardContentDeleteCommand(appCtrl, allSelected);
            if (item is NormalizationContent)
                return new NormalizationContentDeleteCommand(appCtrl, allSelected);
            if (item is DilutionContent)
                return new DilutionContentDeleteCommand(appCtrl, allSelected);
            if (item is Sample)
                return new SampleContentDeleteCommand(appCtrl, allSelected);
            if (item is StandardGroup)
                return new StandardGroupDeleteCommand(appCtrl, allSelected);
            if (item is StandardDefinition)
                return new StandardDefinitionDeleteCommand(appCtrl, allSelected);
            if (item is NormalizationDefinition)
                return new NormalizationDefinitionDeleteCommand(appCtrl, allSelected);
            if (item is SampleGroup)
                return new SampleGroupDeleteCommand(appCtrl, allSelected);
            if (item is StorageDefinition)
                return new StorageDefinitionDeleteCommand(appCtrl, allSelected);
            if (item is MixComponent)
                return new MixComponentDeleteCommand(appCtrl, allSelected);
            if (item is ReactionComponent)
                return new ReactionComponentDeleteCommand(appCtrl, allSelected);
            return null;
        }
    }
}
