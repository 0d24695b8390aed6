/*
 * Adds the currently selected plate positions to a normalization definition passed as the command
 * parameter, by executing a NormalizationDefinitionAddPositionUCmd through the undo manager.
 */
using System;
using System.Collections.Generic;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands;
using Draviza.Piro.AppController.UndoManagerCommands.Normalization;
using Draviza.Piro.Domain;

namespace Draviza.Piro.ViewModels.ApplicationCommands.Normalization
{
    public class NormalizationAddPositionToSelectedDefinitionApplicationCommand : ApplicationCommandBase
    {

        public NormalizationAddPositionToSelectedDefinitionApplicationCommand(IApplicationController appCtrl)
            : base(appCtrl)
        { }

        public NormalizationAddPositionToSelectedDefinitionApplicationCommand()
        { }

        public override void Execute(object parameter)
        {
            try
            {
                // don't check this tediously, because this command can get target/source only from plate-selections
                List<Position> positions = ListHelper.GetList<Position>(_applicationController.SelectedItems);
                // A parameter that is not a NormalizationDefinition reaches the command as null
                // through the as cast.
                NormalizationDefinitionAddPositionUCmd command = new NormalizationDefinitionAddPositionUCmd(_applicationController,
                    parameter as NormalizationDefinition, positions);
                CUndoManager.GetInstance().Execute(command);
            }
            catch (Exception ex)
            {
                // Any failure while building or running the command is shown in an error dialog
                // instead of propagating.
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }

        public override bool CanExecute(object parameter)
        {
            // Availability is not restricted here; the command reports itself executable for any
            // parameter.
            return true;
        }
    }
}
