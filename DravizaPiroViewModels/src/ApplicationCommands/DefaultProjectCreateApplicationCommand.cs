using System;
using System.IO;
using System.Windows;
using Draviza.Common.Texts;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.Services;
using BrandingService = Draviza.Piro.AppController.Services.BrandingService;

namespace Draviza.Piro.ViewModels.ApplicationCommands
{
    /// <summary>
    /// ApplicationCommand which creates a default project with a saved default template.
    /// The saved default template is saved in the shared folder of this application.
    /// </summary>
    public class DefaultProjectCreateApplicationCommand : ApplicationCommandBase
    {
        /// <summary>
        /// Creates a new instance of DefaultProjectCreateApplicationCommand.
        /// </summary>
        /// <param name="appCtrl">Associated ApplicationController.</param>
        public DefaultProjectCreateApplicationCommand(IApplicationController appCtrl)
            : base(appCtrl)
        {
        }

        /// <summary>
        /// Creates a new instance of DefaultProjectCreateApplicationCommand.
        /// </summary>
        public DefaultProjectCreateApplicationCommand()
        {
        }

        private ModuleTextsCache _moduleTexts =
            new ModuleTextsCache("Piro", "DefaultProjectCreateApplicationCommand");

        /// <summary>
        /// Executes the creation of a default project:
        /// 1. clear all loaded project information
        /// 2. load the default project
        /// </summary>
        /// <param name="parameter">(Optional) parameters which were given from outside.</param>
        public override void Execute(object parameter)
        {
            // The current project is closed only after the save question is answered.
            CheckCanExecute(parameter);
            try
            {
                // first close an eventually loaded file
                if (!CheckSaveProject())
                {
                    return;
                }

                _applicationController.NewDefaultProject();
            }
            catch (Exception)
            {
                string message =
                    _moduleTexts.GetText("UnableToLoadDefaultProject",
                                         "Unable to load the default project.");
                // The exception is not passed on, so the dialog shows no details.
                _applicationController.ShowErrorMessageDialog(message, null);
            }
        }

        /// <summary>
        /// Can exectute only if the default project file exists in the shared file
        /// folder.
        /// </summary>
        /// <param name="parameter">(Optional) parameters which were given from outside.</param>
        public override bool CanExecute(object parameter)
        {
            // is a defaultTemplate file available?
            string defaultTemplateFilename = BrandingService.Branding.ApplicationDataPath;
            // The default project file must sit in the application data folder under this fixed
            // name.
            string filename = "DefaultProject"+ BrandingService.Branding.ProjectFileType;
            defaultTemplateFilename = Path.Combine(defaultTemplateFilename, filename);
            if (File.Exists(defaultTemplateFilename))
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Checks if the current project should be saved or not.
        /// </summary>
        private bool CheckSaveProject()
        {
            // Returns false on Cancel or when saving did not leave a saved, unchanged project, so
            // the caller does not discard work.
            if (!_applicationController.HasChanged)
            {
                return true;
            }
            
            ModuleTextsCache projectOpenTexts =
                new ModuleTextsCache("Piro", "OpenProjectApplicationCommand");

            var messageResult = MessageBox.Show(
                projectOpenTexts.GetText("SaveChanges",
                                         "Do you want to save changes?"),
                System.Waf.Applications.ApplicationInfo.ProductName,
                MessageBoxButton.YesNoCancel,
                MessageBoxImage.Question, MessageBoxResult.Yes);
            if (messageResult == MessageBoxResult.Yes)
            {
                var saveProjectCmd = new SaveProjectApplicationCommand(_applicationController);
                // The location string is passed as the parameter, so it is treated as a plain save
                // and shows the dialog only when needed.
                saveProjectCmd.Execute(_applicationController.GetCurrentProject().ProjectLocation);
                if (string.IsNullOrEmpty(_applicationController.GetCurrentProject().ProjectLocation) ||
                    _applicationController.HasChanged)
                {
                    // Projekt wurde noch nicht gespeichert oder gespeichert wurde mit cancel abgebrochen
                    return false;
                }
            }
            if (messageResult == MessageBoxResult.Cancel)
            {
                return false;
            }
            return true;
        }
    }
}
