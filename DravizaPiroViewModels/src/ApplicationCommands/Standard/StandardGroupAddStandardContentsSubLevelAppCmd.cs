/*
 * Filters the selection down to standard contents not yet in the given group and wraps them in one
 * undoable step. When null comes back, the base class runs nothing.
 */
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Standards;
using Draviza.Piro.Domain;

namespace Draviza.Piro.ViewModels.ApplicationCommands.Standard
{
    /// <summary>
    /// Adds the selected standard positions that are not yet in it to the standard group given as
    /// parameter.
    /// </summary>
    public class StandardGroupAddStandardContentsSubLevelAppCmd : UndoableAppCmdBase
    {
        public StandardGroupAddStandardContentsSubLevelAppCmd(IApplicationController appCtrl)
            : base(appCtrl)
        {
        }

        protected override CUndoableCommand CreateCommand(object parameter)
        {
            StandardGroup standardGroup = parameter as StandardGroup;
            // A parameter that is not a StandardGroup gives no step.
            if (standardGroup == null)
                return null;
            // Example: three standard positions are selected and one is already in the group, so
            // two are added.
            var contents = _applicationController.SelectedItems.OfType<StandardContent>().Where(content => !content.StandardGroups.Contains(standardGroup)).ToList();
            // If every selected content is already a member, or none is a StandardContent, the
            // null return means nothing enters the undo history.
            return contents.Count == 0 ? null : new StandardGroupAddStandardContentsUCmd(_applicationController, contents, standardGroup);
        }
    }
}
