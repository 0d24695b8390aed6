/*
 * Builds the tree node for one reaction definition. Its menu has two entries, made afresh on each
 * read: first one to add a component, then one to remove the reaction.
 */
using System.Collections.Generic;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ApplicationCommands;

namespace Draviza.Piro.ViewModels.ViewModels.WrapperViewModels
{
    /// <summary>
    /// Node of a reaction: its menu adds a component to it or removes it (the selected node).
    /// </summary>
    public class ReactionDefinitionTreeNodeContext : CommandTreeNodeContext
    {
        private readonly ReactionDefinition _reactionDefinition;

        public ReactionDefinitionTreeNodeContext(ReactionDefinition reactionDefinition)
        {
            _reactionDefinition = reactionDefinition;
        }

        protected override IEnumerable<TreeNodeContextMenuViewModel> MenuEntries
        {
            get
            {
                // The reaction definition goes in as the parameter, so the new component is added
                // to this reaction.
                yield return Entry("AddReactionComponentLabel", "Folder-Add-icon_16x16.png", new ReactionComponentAddAppCmd(_applicationController), _reactionDefinition);
                // This entry passes a null parameter. The reaction held by this node is not handed
                // to the delete command, so that command must find its target by other means.
                yield return Entry("RemoveReactionLabel", "Folder-Delete-icon_16x16.png", new DeleteButtonAppCmd(_applicationController), null);
            }
        }
    }
}
