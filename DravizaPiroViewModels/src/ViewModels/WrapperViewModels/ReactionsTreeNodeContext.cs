using System.Collections.Generic;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ApplicationCommands;

namespace Draviza.Piro.ViewModels.ViewModels.WrapperViewModels
{
    /// <summary>
    /// Node of the reaction area or of a reaction: its menu adds a reaction.
    /// </summary>
    public class ReactionsTreeNodeContext : CommandTreeNodeContext
    {
        public ReactionsTreeNodeContext(ReactionArea reactionArea)
        {
        }

        public ReactionsTreeNodeContext(ReactionContent reactionContent)
        {
        }

        protected override IEnumerable<TreeNodeContextMenuViewModel> MenuEntries
        {
            get { yield return Entry("AddReactionLabel", "Reaction_fixed_Add_16x16.png", new ReactionDefinitionAddApplicationCommand(_applicationController), "fromTree"); }
        }
    }
}
