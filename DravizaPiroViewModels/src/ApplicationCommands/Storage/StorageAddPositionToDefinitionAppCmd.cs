/*
 * Adds the current selection's positions to a storage definition as one undoable step. Execute
 * gets the selection as a list of Position through ListHelper and passes it, with the parameter
 * cast to StorageDefinition, to a StorageAddPositionsUCmd that runs through CUndoManager.
 * CanExecute always returns true, so this class places no limit on when the command is available.
 */
using System;
using System.Collections.Generic;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Storages;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.FunctionalAreas;

namespace Draviza.Piro.ViewModels.ApplicationCommands.Storage {
    public class StorageAddPositionToDefinitionAppCmd : ApplicationCommandBase {
        public StorageAddPositionToDefinitionAppCmd(IApplicationController appCtrl) : base(appCtrl) {}

        /// <summary>For beautiful injection of the dependencies</summary>
        public StorageAddPositionToDefinitionAppCmd() { }


        /// <summary>Adds positions to a standard definition</summary>
        /// <param name="parameter">definition in which the positions should be added</param>
        public override void Execute(object parameter)
        {
            try {
                IEnumerable<Position> positionsToAdd = ListHelper.GetList<Position>(_applicationController.SelectedItems);
                // A parameter that is not a StorageDefinition arrives here as null, and the undo
                // command decides what happens then. Any exception is shown in the error dialog.
                StorageAddPositionsUCmd storageAddPositionsUCmd = new StorageAddPositionsUCmd(positionsToAdd, parameter as StorageDefinition, _applicationController);
                CUndoManager.GetInstance().Execute(storageAddPositionsUCmd);
            }
            catch (Exception ex) {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }

        public override bool CanExecute(object parameter) {
            return true;
        }
    }
}
