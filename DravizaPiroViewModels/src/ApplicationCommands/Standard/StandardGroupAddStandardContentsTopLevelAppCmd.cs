using Draviza.Common.Utils;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ViewModels;

namespace Draviza.Piro.ViewModels.ApplicationCommands.Standard
{
    /// <summary>
    /// Execute is empty: the menu entry with the groups below it only takes its enabled state from
    /// here.
    /// </summary>
    public class StandardGroupAddStandardContentsTopLevelAppCmd : ApplicationCommandBase
    {
        public StandardGroupAddStandardContentsTopLevelAppCmd(IApplicationController appCtrl)
            : base(appCtrl)
        {
        }

        /// <summary>
        /// Enabled when the standard area has a group and only standard positions are selected.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            Project project = _applicationController.GetCurrentProject();
            StandardArea area = project.FindFunctionalArea<StandardArea>();
            return RobotStateToUIBehavior.Instance.IsEnabled && area != null && area.StandardGroups.Count > 0
                && _applicationController.SelectedItems.Count > 0 && _applicationController.SelectedItems.ContainsOnly(typeof(StandardContent));
        }

        public override void Execute(object parameter)
        {
        }
    }
}
