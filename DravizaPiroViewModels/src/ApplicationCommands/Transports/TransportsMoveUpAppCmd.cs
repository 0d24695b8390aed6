/*
 * Moves the selected manual fluid transports up by one place in the current project's transport
 * repository. Both methods turn the parameter, a collection of transport list item view models,
 * into transports sorted by their list index. CanExecute asks the repository whether the move is
 * possible, and Execute performs it and then raises a data-structure change with the
 * transport-position hint. Errors in either method are shown in an error dialog.
 */
using System;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ViewModels;
using System.Collections.Generic;
using System.Linq;

namespace Draviza.Piro.ViewModels.ApplicationCommands.Transports
{
    public class TransportsMoveUpAppCmd : ApplicationCommandBase
    {
        #region c'tor

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="appCtrl">Zeiger auf den App.-Controller</param>
        public TransportsMoveUpAppCmd(IApplicationController appCtrl)
            : base(appCtrl)
        {
            // ok
        }

        public TransportsMoveUpAppCmd()
            : base()
        {
            //OK
        }

        #endregion

        public override void Execute(object parameter)
        {
            try
            {
                if (!(parameter is System.Collections.IEnumerable))
                    throw new ArgumentException("Invalid selected transports handed over.");

                // Cast throws if an element is not a DetailTransportsListItemViewModel, and the
                // catch below shows that error. Sorting by Index hands the repository the
                // transports in list order; for example, selected rows with index 4 and 2 arrive
                // as 2, 4.
                var transports = (from vm in (parameter as System.Collections.IEnumerable).Cast<DetailTransportsListItemViewModel>()
                                  orderby vm.Index
                                  select vm.Transport).ToList();

                var rep = this._applicationController.GetCurrentProject().ManualFluidTransportRepository;
                rep.MoveUp(transports, 1);
                this._applicationController.NotifyDataChanged(DataChangedEvents.OnDataStructureChanged, DataChangedHint.TransportPositionChanged, null, null, this, false);
            }
            catch (Exception ex)
            {
                this._applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }

        public override bool CanExecute(object parameter)
        {
            try
            {
                // The command is disabled whenever either robot-state check reports disabled.
                if (!this._applicationController.IsEnabledForCurrentRobotState || !RobotStateToUIBehavior.Instance.IsEnabled)
                    return false;

                // A parameter that is not a collection makes the command report false.
                if (!(parameter is System.Collections.IEnumerable))
                    return false;

                var transports = (from vm in (parameter as System.Collections.IEnumerable).Cast<DetailTransportsListItemViewModel>()
                                  orderby vm.Index
                                  select vm.Transport).ToList();

                var rep = this._applicationController.GetCurrentProject().ManualFluidTransportRepository;
                // The same projection as in Execute is used, so the check covers exactly the
                // transports that would move.
                if (rep.CanMoveUp(transports, 1))
                    return true;

                return false;
            }
            catch (Exception ex)
            {
                this._applicationController.ShowErrorMessageDialog(ex.Message, ex);
                return false;
            }
        }
    }
}
