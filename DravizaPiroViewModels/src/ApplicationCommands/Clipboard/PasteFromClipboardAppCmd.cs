/*
 * Pastes clipboard content into the items currently selected in the application controller. It
 * checks the project's password protection, the clipboard's own paste check and the robot state
 * first. Both CanExecute and Execute report exceptions through the controller's error dialog
 * instead of letting them escape.
 */
using System;
using Draviza.Piro.AppController.Clipboard;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.ViewModels.ApplicationCommands.Clipboard
{
    public class PasteFromClipboardAppCmd : ApplicationCommandBase
    {
        private Draviza.Piro.AppController.Clipboard.Clipboard _clipboard;

        public PasteFromClipboardAppCmd(IApplicationController appCtrl, Draviza.Piro.AppController.Clipboard.Clipboard clipboard)
            : base(appCtrl)
        {
            _clipboard = clipboard;
        }

        /// <summary>
        /// This parameterless form resolves the clipboard from the shared composition container
        /// instead of taking it as an argument.
        /// </summary>
        public PasteFromClipboardAppCmd()
        {
            ApplicationContext ac = ApplicationContext.Context();
            _clipboard = ac.CompositionContainer.GetExportedValue<Draviza.Piro.AppController.Clipboard.Clipboard>();
        }

        public override bool CanExecute(object parameter)
        {
            try
            {
                // The && chain short-circuits, so CanPaste runs only on an unprotected project,
                // and the robot-state check runs only when pasting is possible; any false
                // condition falls through to return false.
                if ((_applicationController.GetCurrentProject().IsPasswordProtected == false) && _clipboard.CanPaste(_applicationController.SelectedItems) && (_applicationController.IsEnabledForCurrentRobotState))
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                _applicationController.ShowErrorMessageDialog(e.Message, e);
            }
            return false;
        }

        public override void Execute(object parameter)
        {
            try
            {
                CheckCanExecute(parameter);
                // Paste gets the controller's SelectedItems as they are at execution time; a
                // failing CheckCanExecute or paste ends in the error dialog below.
                _clipboard.Paste(_applicationController.SelectedItems);
            }
            catch (Exception e)
            {
                _applicationController.ShowErrorMessageDialog(e.Message, e);
            }
        }
    }
}
