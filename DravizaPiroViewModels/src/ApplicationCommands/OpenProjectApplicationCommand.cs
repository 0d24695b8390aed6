using System;
using System.Security.Cryptography;
using System.Waf.Applications.Services;
using Draviza.Common.Texts;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.Services;
using Draviza.Piro.Domain;
using IFileDialogService = Draviza.Piro.AppController.Services.IFileDialogService;
using BrandingService = Draviza.Piro.AppController.Services.BrandingService;

namespace Draviza.Piro.ViewModels.ApplicationCommands
{
    /// <summary>
    /// Opens a project (a zipped project or a plain XML file), or with the parameter "OpenTemplate"
    /// a template, chosen in the file dialog, or the file the parameter names (an entry of the
    /// recently used list), after asking whether to save the current changes.
    /// </summary>
    public class OpenProjectApplicationCommand : NewProjectApplicationCommand
    {
        private ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "OpenProjectApplicationCommand");

        public OpenProjectApplicationCommand(IApplicationController appCtrl) : base(appCtrl) { }

        public override void Execute(object parameter)
        {
            CheckCanExecute(parameter);
            try
            {
                if (!CheckSaveProject())
                {
                    return;
                }

                bool isTemplate = "OpenTemplate".Equals(parameter);
                string fileName = parameter as string;
                if (fileName == null || isTemplate)
                {
                    BrandingService.Branding branding = BrandingService.Branding.GetInstance();
                    FileType[] fileTypes = isTemplate
                        ? new[] { new FileType(branding.TemplateFileTypeName, BrandingService.Branding.TemplateFileType) }
                        : new[] { new FileType(branding.ProjectFileTypeName, BrandingService.Branding.ProjectFileType),
                                  new FileType("XML", BrandingService.Branding.XmlFileType) };
                    IFileDialogService fileDialogService = ApplicationContext.Context().CompositionContainer.GetExportedValue<IFileDialogService>();
                    FileDialogResult result = fileDialogService.ShowOpenFileDialog(fileTypes, isTemplate);
                    fileName = result.IsValid ? result.FileName : null;
                }
                if (!String.IsNullOrEmpty(fileName))
                {
                    _applicationController.LoadProject(fileName);
                }
            }
            catch (CryptographicException ex)
            {
                // A project whose signature does not verify is refused.
                _applicationController.ShowWarningMessageDialog(_moduleTexts.GetText(ex.Message, ex.Message), false);
            }
            catch (Exception ex)
            {
                _applicationController.ShowErrorMessageDialog(_moduleTexts.GetText("UnableToLoadProject", "Unable to load the project."), ex);
            }
        }
    }
}
