/*
 * Builds the tree node for one mix. Its context menu has a single entry that removes that mix, and
 * each read of the menu makes the entry afresh.
 */
using System.Collections.Generic;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ApplicationCommands;

namespace Draviza.Piro.ViewModels.ViewModels.WrapperViewModels
{
    /// <summary>
    /// Node of a mix: its menu removes the mix.
    /// </summary>
    public class MixTreeNodeContext : CommandTreeNodeContext
    {
        private readonly Mix _mix;

        public MixTreeNodeContext(Mix mix)
        {
            _mix = mix;
        }

        protected override IEnumerable<TreeNodeContextMenuViewModel> MenuEntries
        {
            // The mix is passed as the command parameter, so the remove command is told which mix
            // to act on.
            get { yield return Entry("RemoveMixLabel", "Folder-Delete-icon_16x16.png", new MixRemoveApplicationCommand(_applicationController), _mix); }
        }
    }
}
