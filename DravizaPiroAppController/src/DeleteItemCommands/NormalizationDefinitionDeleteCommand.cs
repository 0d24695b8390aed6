/*
 * CanDelete splits the selected normalization definitions into those that are the source of a
 * fluid transport in the current project, which are refused with a reason text, and the rest,
 * which are added as deletable. GetUndoableDeletionCommand then builds a command collection
 * holding one removal of every position of those definitions. The deletion command is built from
 * AllDeletableItems, so CanDelete has to run first.
 */
using System.Collections.Generic;
using System.Linq;
using Draviza.Common.Texts;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Normalization;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.DeleteItemCommands
{
    /// <summary>
    /// Deletes the selected normalization definitions by removing all their positions, as deleting
    /// all their contents does; a definition a reaction still takes from stays.
    /// </summary>
    public class NormalizationDefinitionDeleteCommand : DeleteItemBaseCommand
    {
        private readonly ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "NormalizationDefinitionDeleteCommand");

        public NormalizationDefinitionDeleteCommand(IApplicationController appCtrl, IEnumerable<ModelBase> allSelected)
            : base(appCtrl, allSelected)
        {
        }

        public override bool CanDelete()
        {
            foreach (NormalizationDefinition definition in AllSelectedItems.OfType<NormalizationDefinition>())
            {
                // A non-zero count means the definition already feeds a reaction, so it is
                // refused.
                if (ApplicationController.GetCurrentProject().FindFluidTransportsForSource(definition).Count > 0)
                {
                    // Only the first refusal sets the reason; later refusals leave that text as it
                    // is.
                    if (_unableToDeleteReason == string.Empty)
                        _unableToDeleteReason = _moduleTexts.GetText("UnableToDeleteNormalization_AlreadyUsedAsSource",
                                                                     "Unable to delete some of the selected normalizations because they are part of reactions. Please delete the reaction first.");
                }
                else
                {
                    AddDeletableItems(definition);
                }
            }
            // True as soon as any definition is deletable, even when others in the selection were
            // refused.
            return AllDeletableItems.Count > 0;
        }

        /// <summary>
        /// One removal of all the deletable definitions' positions; it sends its own notification.
        /// </summary>
        public override CUndoableCommand GetUndoableDeletionCommand()
        {
            // Positions of all definitions are flattened into one list: definitions with 3 and 2
            // positions give 5. ToList fixes the list now, rather than passing a lazy query over
            // the definitions.
            var positions = AllDeletableItems.Cast<NormalizationDefinition>().SelectMany(definition => definition.Positions).ToList();
            var collection = new CUndoableCommandCollection();
            collection.AddCommand(new NormalizationRemoveAnyNormalizationPositionUCmd(ApplicationController, positions) { ShouldNotify = true });
            // This pairs with ShouldNotify = true on the inner command, which does the notifying.
            NeedsNotification = false;
            return collection;
        }
    }
}
