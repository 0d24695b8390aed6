/*
 * Starts a new project after giving the user a chance to save unsaved changes. Execute calls the
 * controller's NewProject only when CheckSaveProject returns true. When the controller reports
 * changes, CheckSaveProject asks Yes/No/Cancel, and on Yes it runs SaveProjectApplicationCommand
 * with the current project location.
 */
using System;
using System.Waf.Applications;
using System.Windows;
using Draviza.Common.Texts;
using Draviza.Piro.AppController.Interfaces;

namespace Draviza.Piro.ViewModels.ApplicationCommands {
    public class NewProjectApplicationCommand : ApplicationCommandBase {
        public NewProjectApplicationCommand(IApplicationController appCtrl) : base(appCtrl) {}

        /// <summary>For beautiful injection of the dependencies</summary>
        public NewProjectApplicationCommand() {}


        // parameter is not used
        public override void Execute(object parameter) {
            // CheckCanExecute runs outside the try block, so anything it throws reaches the caller
            // rather than the error dialog.
            CheckCanExecute(parameter);
            try {
                if (! CheckSaveProject()) {
                    return;
                }

                _applicationController.NewProject();

            }
            catch (Exception ex) {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }


        /// <summary>
        /// Returns true when the current project may be replaced: there are no changes, the user
        /// chose No, or the user chose Yes and the save left a location with no pending changes.
        /// Returns false on Cancel or on a save that did not take effect.
        /// </summary>
        protected bool CheckSaveProject() {
            if (_applicationController.HasChanged) {                 // Undo manager changes
                // The prompt text comes from the OpenProjectApplicationCommand module entry, so
                // both commands use the same wording.
                ModuleTextsCache moduleTexts = new ModuleTextsCache("Piro", "OpenProjectApplicationCommand");
                string saveChangesMsg = moduleTexts.GetText("SaveChanges", "Do you want to save changes?");

                MessageBoxResult result = MessageBox.Show(saveChangesMsg, ApplicationInfo.ProductName,
                                                          MessageBoxButton.YesNoCancel, MessageBoxImage.Question,
                                                          MessageBoxResult.Yes);
                if (result == MessageBoxResult.Yes) {
                    SaveProjectApplicationCommand saveProjectApplicationCommand = new SaveProjectApplicationCommand(_applicationController);
                    saveProjectApplicationCommand.Execute(_applicationController.GetCurrentProject().ProjectLocation);
                    // An empty location or changes still pending after the save mean nothing was
                    // saved, so the new project must not replace the current one.
                    if (string.IsNullOrEmpty(_applicationController.GetCurrentProject().ProjectLocation) || _applicationController.HasChanged) {
                        return false;
                    }
                }
                if (result == MessageBoxResult.Cancel) {
                    return false;
                }
            }
            return true;
        }
    }
}
