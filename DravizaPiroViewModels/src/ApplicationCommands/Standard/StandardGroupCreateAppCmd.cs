/*
 * Enables itself only for a non-empty selection made up only of standard contents, on top of the
 * base editing check. It passes a list of those contents to
 * StandardGroupCreateFromStandardContentsCmd, which the base class runs through the undo manager.
 */
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Common.Utils;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Standards;
using Draviza.Piro.Domain;

namespace Draviza.Piro.ViewModels.ApplicationCommands.Standard
{
    /// <summary>
    /// Creates a standard group of the selected standard positions; only those may be selected.
    /// </summary>
    public class StandardGroupCreateAppCmd : UndoableAppCmdBase
    {
        public StandardGroupCreateAppCmd(IApplicationController appCtrl)
            : base(appCtrl)
        {
        }

        public override bool CanExecute(object parameter)
        {
            // The Count check keeps an empty selection out.
            return base.CanExecute(parameter) && _applicationController.SelectedItems.Count > 0 && _applicationController.SelectedItems.ContainsOnly(typeof(StandardContent));
        }

        protected override CUndoableCommand CreateCommand(object parameter)
        {
            // ToList builds a new list now, so later selection changes do not alter what the step
            // receives.
            return new StandardGroupCreateFromStandardContentsCmd(_applicationController, _applicationController.SelectedItems.OfType<StandardContent>().ToList());
        }
    }
}
