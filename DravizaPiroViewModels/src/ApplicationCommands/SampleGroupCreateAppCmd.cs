using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands;

namespace Draviza.Piro.ViewModels.ApplicationCommands
{
    /// <summary>
    /// Creates a sample group of the selected positions and samples, or an empty one when none is
    /// selected (e.g. from the tree).
    /// </summary>
    public class SampleGroupCreateAppCmd : UndoableAppCmdBase
    {
        public SampleGroupCreateAppCmd(IApplicationController appCtrl)
            : base(appCtrl)
        {
        }

        protected override CUndoableCommand CreateCommand(object parameter)
        {
            return _applicationController.SelectedItems.Count == 0
                ? new SampleGroupAddCommand()
                : new SampleGroupAddCommand(_applicationController.SelectedItemsToPositions);
        }
    }
}
