/*
 * Execute reads the well position of each selected content and passes that list to a removal
 * command run by the shared undo manager. CanExecute blocks password-protected projects and any
 * selection that is not made only of NormalizationContent items. Errors from Execute end as an
 * error dialog.
 */
using System;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Common.Utils;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Normalization;
using Draviza.Piro.Domain;

namespace Draviza.Piro.ViewModels.ApplicationCommands.Normalization
{
    /// <summary>
    /// Removes the normalization positions of the selected contents through the undo manager.
    /// </summary>
    public class NormalizationRemovePositionApplicationCommand : ApplicationCommandBase
    {
        public NormalizationRemovePositionApplicationCommand(IApplicationController appCtrl) : base(appCtrl) { }

        public NormalizationRemovePositionApplicationCommand() { }

        public override void Execute(object parameter)
        {
            try
            {
                var contentList = _applicationController.SelectedItems.GetList<Content>();

                // Every selected content must have a well. CanExecute allows only exact
                // NormalizationContent items.
                var positions = contentList.Select(c => c.Well.Position).ToList();
                
                // The undo command gets only the positions, not the content objects they came
                // from.
                NormalizationRemoveAnyNormalizationPositionUCmd removePosCmd = new NormalizationRemoveAnyNormalizationPositionUCmd(_applicationController, positions);
                
                // The removal goes through the undo manager's Execute rather than being applied
                // directly.
                CUndoManager.GetInstance().Execute(removePosCmd);
            }
            catch (Exception e)
            {
                // Any failure, such as a selected content with no well, is reported only through
                // this dialog and never reaches the caller.
                _applicationController.ShowErrorMessageDialog(e.Message, e);
            }


        }

        public override bool CanExecute(object parameter)
        {
            // Protection wins over the selection: a protected project disables the command
            // whatever is selected.
            if (_applicationController.GetCurrentProject().IsPasswordProtected)
            {
                return false;
            }
            return (_applicationController.SelectedItems.ContainsOnlyExactType(typeof(NormalizationContent)));
        }
    }
}
