using System.Collections.Generic;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ApplicationCommands;

namespace Draviza.Piro.ViewModels.ViewModels.WrapperViewModels
{
    /// <summary>
    /// Node of a tip rack or tip area: its menu marks the selected tips available or used.
    /// </summary>
    public class TipStateTreeNodeContext : CommandTreeNodeContext
    {
        protected override IEnumerable<TreeNodeContextMenuViewModel> MenuEntries
        {
            get
            {
                yield return Entry("MarkTipsAvailable", "Pixel.png", new TipsMarkAvailableUnavailableApplicationCommand(_applicationController), TipState.Available);
                yield return Entry("MarkTipsUsed", "Pixel.png", new TipsMarkAvailableUnavailableApplicationCommand(_applicationController), TipState.Unavailable);
            }
        }
    }
}
