using Draviza.Common.Utils;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ViewModels;

namespace Draviza.Piro.ViewModels.ApplicationCommands.Dilution
{
    /// <summary>
    /// Execute is empty: the menu entry with the dilutions below it only takes its enabled state
    /// from here.
    /// </summary>
    public class DilutionAddPositionFirstLevelAppCmd : ApplicationCommandBase
    {
        public DilutionAddPositionFirstLevelAppCmd(IApplicationController appCtrl)
            : base(appCtrl)
        {
        }

        public override void Execute(object parameter)
        {
        }

        /// <summary>
        /// Enabled when a dilution exists and only positions are selected.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            Project project = _applicationController.GetCurrentProject();
            DilutionArea dilutionArea = project.FindFunctionalArea<DilutionArea>();
            return RobotStateToUIBehavior.Instance.IsEnabled && dilutionArea != null && dilutionArea.PositionGroups.Count > 0
                && _applicationController.SelectedItems.ContainsOnly(typeof(Position));
        }
    }
}
