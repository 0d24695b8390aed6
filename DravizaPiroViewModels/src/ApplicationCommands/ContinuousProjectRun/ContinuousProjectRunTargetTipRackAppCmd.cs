/*
 * Stores a TipPlate passed as the command parameter as the main window view model's selected
 * target tip rack for continuous project runs, and throws for any other parameter.
 */
using System;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ViewModels;

namespace Draviza.Piro.ViewModels.ApplicationCommands.ContinuousProjectRun
{
    public class ContinuousProjectRunTargetTipRackAppCmd : ApplicationCommandBase
    {
        private MainWindowViewModel _viewModel;

        public ContinuousProjectRunTargetTipRackAppCmd(MainWindowViewModel viewModel, IApplicationController appCtrl)
            : base(appCtrl)
        {
            _viewModel = viewModel;
            _applicationController = appCtrl;
        }

        public override void Execute(object parameter)
        {
            // Null is checked first so that it raises ArgumentNullException instead of the
            // type-mismatch ArgumentException below.
            if (parameter == null)
            {
                throw new ArgumentNullException("parameter");
            }
            else if (!(parameter is TipPlate))
            {
                throw new ArgumentException("parameter must be of type TipPlate.");
            }

            TipPlate tipRack = parameter as TipPlate;
            // Only the type is checked; the rack is written straight to the view model, and the
            // view model handles any effect of the change.
            _viewModel.ContinuousProjectRunSelectedTargetTipRack = tipRack;
        }
    }
}
