/*
 * Decides when adding positions at the first normalization level is offered. The current project
 * must not be password protected and must contain a normalization area with at least one position
 * group. The selection must also pass ListCompareTools.ContainsOnly for Position.
 */
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Common.Utils;

namespace Draviza.Piro.ViewModels.ApplicationCommands.Normalization
{
    public class NormalizationAddPositionFirstLevelApplicationCommand : ApplicationCommandBase
    {
        #region construction

        public NormalizationAddPositionFirstLevelApplicationCommand(IApplicationController appCtrl) : base(appCtrl)
        {
        }

        #endregion

        #region ApplicationCommand

        public NormalizationAddPositionFirstLevelApplicationCommand()
        {
        }

        public override void Execute(object parameter)
        {
        }

        public override bool CanExecute(object parameter)
        {
            if (_applicationController.GetCurrentProject().IsPasswordProtected)
            {
                return false;
            }

            var normalizationArea = _applicationController.GetCurrentProject().FindFunctionalArea<NormalizationArea>();
            // The short-circuit order matters: PositionGroups is read only after the area is known
            // to exist, and the selection is checked last.
            return normalizationArea != null && normalizationArea.PositionGroups.Count > 0 && ListCompareTools.ContainsOnly(_applicationController.SelectedItems, typeof(Position));
        }

        #endregion
    }
}
