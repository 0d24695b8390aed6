/*
 * Saves the current project as the default project file in the branding's application data folder,
 * then sets the controller's title and clears its change flags. Before saving, it announces a
 * pre-save project change and clears the project's execution events and template password. It also
 * records the current project location as BasedOnProjectName. Cryptographic failures are shown as
 * warnings, and all other failures as error dialogs.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Draviza.Common.Texts;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.AppController.Services;
using Draviza.Piro.Domain.Services;
using Draviza.Piro.AppController;
using BrandingService = Draviza.Piro.AppController.Services.BrandingService;

namespace Draviza.Piro.ViewModels.ApplicationCommands
{
    public class SaveDefaultProjectApplicationCommand : ApplicationCommandBase
    {
        private ModuleTexts _moduleTexts = new ModuleTexts("Piro", "SaveDefaultProjectApplicationCommand");

        public SaveDefaultProjectApplicationCommand(IApplicationController appCtrl) : base(appCtrl) { }

        public SaveDefaultProjectApplicationCommand() { }

        public override void Execute(object parameter)
        {
            CheckCanExecute(parameter);
            try
            {
                // The PreSave hint is sent before anything on the project is modified or written.
                _applicationController.NotifyDataChanged(DataChangedEvents.ProjectChangedEvent, DataChangedHint.PreSave, null, null, this, false);
                string appDataPublisherPath = BrandingService.Branding.ApplicationDataPath;
                if (!Directory.Exists(appDataPublisherPath))
                {
                    // Directory.CreateDirectory also creates any missing parent folders of the
                    // path.
                    Directory.CreateDirectory(appDataPublisherPath);
                }

                string defaultProjectFileName = "DefaultProject" + BrandingService.Branding.ProjectFileType;

                appDataPublisherPath = Path.Combine(appDataPublisherPath, defaultProjectFileName);
                
                IProjectService projectService = ApplicationContext.Context().CompositionContainer.GetExportedValue<IProjectService>();
                // These resets are applied to the object GetCurrentProject returns, before that
                // object is passed to SaveProject.
                _applicationController.GetCurrentProject().ClearExecutionEvents();
                _applicationController.GetCurrentProject().TemplatePassword = string.Empty;

                _applicationController.GetCurrentProject().ProjectExecutionInfo.BasedOnProjectName = _applicationController.GetCurrentProject().ProjectLocation;
                projectService.SaveProject(_applicationController.GetCurrentProject(), appDataPublisherPath, null);
                // The title and change flags change only after SaveProject returns; if it throws,
                // these lines are skipped and the flags keep their values.
                _applicationController.AppTitle = "Default Project";
                _applicationController.HasChanged = false;
                _applicationController.HasChangedMessageSeen = false;
            }
            catch (CryptographicException cex)
            {
                // The exception message is used both as the text key and as the default text
                // passed to GetText.
                _applicationController.ShowWarningMessageDialog(_moduleTexts.GetText(cex.Message, cex.Message), false);
            }
            catch (Exception e)
            {
                _applicationController.ShowErrorMessageDialog(e.Message, e);
            }
        }
    }
}
