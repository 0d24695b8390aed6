/*
 * Gives a sample-group tree node its context menu: one entry that pairs the remove command with
 * the group this node was built with.
 */
using System.Collections.Generic;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ApplicationCommands;

namespace Draviza.Piro.ViewModels.ViewModels.WrapperViewModels
{
    /// <summary>
    /// Node of a sample group: its menu removes the group (the selected node).
    /// </summary>
    public class SampleGroupTreeNodeContext : CommandTreeNodeContext
    {
        private readonly SampleGroup _sampleGroup;

        public SampleGroupTreeNodeContext(SampleGroup sampleGroup)
        {
            _sampleGroup = sampleGroup;
        }

        protected override IEnumerable<TreeNodeContextMenuViewModel> MenuEntries
        {
            // A new command is built on each enumeration of MenuEntries, since the getter is an
            // iterator.
            get { yield return Entry("RemoveSampleGroupLabel", "Folder-Delete-icon_16x16.png", new SampleGroupRemoveApplicationCommand(_applicationController), _sampleGroup); }
        }
    }
}
