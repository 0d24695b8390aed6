/*
 * Removes the wells of the selected dilution contents from the dilution definition as one undoable
 * step. Execute collects each selected Content's well position and passes the list to an
 * undo-manager command that runs through the shared CUndoManager instance, and any failure is
 * shown in the error dialog. CanExecute allows this only for a project without password protection
 * whose selection is made up entirely of DilutionContent items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Common.Utils;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Dilutions;
using Draviza.Piro.Domain;

namespace Draviza.Piro.ViewModels.ApplicationCommands.Dilution {
    public class DilutionDefinitionRemovePositionAppCmd : ApplicationCommandBase {
        public DilutionDefinitionRemovePositionAppCmd(IApplicationController appCtrl) : base(appCtrl) {}


        /// <summary>For beautiful injection of the dependencies</summary>
        public DilutionDefinitionRemovePositionAppCmd() { }


        public override void Execute(object parameter) {
            try {
                List<Content> contents = ListHelper.GetList<Content>(_applicationController.SelectedItems);
                // ToList takes a fixed copy of the positions, so the undo command does not depend
                // on the selection staying the same after this call.
                IEnumerable<Position> positionsToRemove = contents.Select(c => c.Well.Position).ToList();

                DilutionRemoveAnyDilutionPositionUCmd dilutionRemoveDilutionPositionUCmd = new DilutionRemoveAnyDilutionPositionUCmd(_applicationController, positionsToRemove);
                CUndoManager.GetInstance().Execute(dilutionRemoveDilutionPositionUCmd);
            }
            catch (Exception ex) {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }


        public override bool CanExecute(object parameter) {
            // A password-protected project disables the command whatever is selected.
            if (_applicationController.GetCurrentProject().IsPasswordProtected) {
                return false;
            }

            return ListCompareTools.ContainsOnlyExactType(_applicationController.SelectedItems, typeof(DilutionContent));
        }
    }
}
