/*
 * Builds one undoable step that adds the selected positions to the given dilution, and the base
 * class runs it through the undo manager.
 */
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Dilutions;
using Draviza.Piro.Domain;

namespace Draviza.Piro.ViewModels.ApplicationCommands.Dilution
{
    /// <summary>
    /// Adds the selected positions to the dilution given as parameter.
    /// </summary>
    public class DilutionAddPositionToSelectedDefinitionAppCmd : UndoableAppCmdBase
    {
        public DilutionAddPositionToSelectedDefinitionAppCmd(IApplicationController appCtrl)
            : base(appCtrl)
        {
        }

        protected override CUndoableCommand CreateCommand(object parameter)
        {
            // OfType drops every selected item that is not a Position. A parameter that is not a
            // DilutionDefinition is passed on as null.
            return new DilutionDefinitionAddPositionUCmd(_applicationController, parameter as DilutionDefinition, _applicationController.SelectedItems.OfType<Position>().ToList());
        }
    }
}
