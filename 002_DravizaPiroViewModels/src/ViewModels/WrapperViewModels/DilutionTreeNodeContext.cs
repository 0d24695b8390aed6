using System.Collections.Generic;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ApplicationCommands;

namespace Draviza.Piro.ViewModels.ViewModels.WrapperViewModels
{
    /// <summary>
    /// Node of a dilution: its menu removes the dilution (the selected node).
    /// </summary>
    public class DilutionTreeNodeContext : CommandTreeNodeContext
    {
        public DilutionTreeNodeContext(DilutionDefinition dilutionDefinition)
        {
        }

        protected override IEnumerable<TreeNodeContextMenuViewModel> MenuEntries
        {
            get { yield return Entry("RemoveDilutionLabel", "Folder-Delete-icon_16x16.png", new DeleteButtonAppCmd(_applicationController), null); }
        }
    }
}
