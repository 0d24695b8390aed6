using System.Collections.Generic;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.ViewModels.ApplicationCommands.Clipboard
{
    /// <summary>
    /// Copies the selected items into the clipboard and cuts them out of the project, as one
    /// undoable step; pasting them later puts them back on the deck.
    /// </summary>
    public class CutToClipboardAppCmd : CopyToClipboardAppCmd
    {
        public CutToClipboardAppCmd(IApplicationController appCtrl)
            : base(appCtrl)
        {
        }

        protected override bool CanTake(IList<ModelBase> items)
        {
            return !_applicationController.GetCurrentProject().IsPasswordProtected && _applicationController.IsEnabledForCurrentRobotState
                && Clipboard.CanCut(items);
        }

        protected override void Take(List<ModelBase> items)
        {
            base.Take(items);
            Clipboard.Cut();
        }
    }
}
