/*
 * Enables itself only when the base editing check passes and the selection is non-empty and
 * contains only positions. It then passes a StandardCreateCommand to the undo manager through the
 * base class.
 */
using Draviza.Common.UndoManager;
using Draviza.Common.Utils;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Standards;
using Draviza.Piro.Domain;

namespace Draviza.Piro.ViewModels.ApplicationCommands.Standard
{
    /// <summary>
    /// Creates a standard on the selected positions; only positions may be selected, at least one.
    /// </summary>
    public class StandardCreateAppCmd : UndoableAppCmdBase
    {
        public StandardCreateAppCmd(IApplicationController appCtrl)
            : base(appCtrl)
        {
        }

        public override bool CanExecute(object parameter)
        {
            // The Count check keeps an empty selection out.
            return base.CanExecute(parameter) && _applicationController.SelectedItems.Count > 0 && _applicationController.SelectedItems.ContainsOnly(typeof(Position));
        }

        protected override CUndoableCommand CreateCommand(object parameter)
        {
            // No selection is passed in; the step gets only the controller.
            return new StandardCreateCommand(_applicationController);
        }
    }
}
