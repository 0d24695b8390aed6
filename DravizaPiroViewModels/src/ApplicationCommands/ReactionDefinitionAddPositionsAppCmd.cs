/*
 * Wraps the selected positions and the given reaction into one ReactionAddPositionsCommand, which
 * the base class runs through the undo manager.
 */
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Reactions;
using Draviza.Piro.Domain;

namespace Draviza.Piro.ViewModels.ApplicationCommands
{
    /// <summary>
    /// Adds the selected positions to the sticky reaction given as parameter.
    /// </summary>
    public class ReactionDefinitionAddPositionsAppCmd : UndoableAppCmdBase
    {
        public ReactionDefinitionAddPositionsAppCmd(IApplicationController appCtrl)
            : base(appCtrl)
        {
        }

        protected override CUndoableCommand CreateCommand(object parameter)
        {
            ReactionDefinition reactionDefinition = parameter as ReactionDefinition;
            // A parameter that is not a ReactionDefinition gives null, which the base class treats
            // as nothing to do. OfType filters the rest of the selection, so two positions and a
            // sample add only the two positions.
            return reactionDefinition == null ? null
                : new ReactionAddPositionsCommand(_applicationController.SelectedItems.OfType<Position>().ToList(), reactionDefinition, _applicationController);
        }
    }
}
