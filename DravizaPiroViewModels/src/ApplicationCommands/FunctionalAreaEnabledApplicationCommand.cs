using Draviza.Common.Utils;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.ViewModels.ApplicationCommands
{
    /// <summary>
    /// The ribbon's functional area drop-down: enabled while the selected positions may be given a
    /// functional area; executed with a functional area, it gives it to them.
    /// </summary>
    public class FunctionalAreaEnabledApplicationCommand : FunctionalAreaSelectedApplicationCommand
    {
        public FunctionalAreaEnabledApplicationCommand(IApplicationController appCtrl) : base(appCtrl) { }

        public override bool CanExecute(object parameter)
        {
            Project project = _applicationController.GetCurrentProject();
            return _applicationController.IsEnabledForCurrentRobotState && project != null && !project.IsPasswordProtected
                && _applicationController.SelectedItems.Count > 0 && _applicationController.SelectedItems.ContainsOnly(typeof(Position));
        }
    }
}
