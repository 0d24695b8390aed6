/*
 * Shows two project-wide switches and turns each edit into one undoable settings command. Item
 * always returns the current project from the controller. Update runs Edit first, so the command
 * receives a clone of the settings as they were, and its second argument is read only after the
 * change has been applied.
 */
using System;
using System.ComponentModel.Composition;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.ProjectCommands;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.Views;

namespace Draviza.Piro.ViewModels.ViewModels
{
    /// <summary>
    /// The settings of the current project (ProjectUpdateSettingsUCmd).
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class DetailProjectViewModel : DetailItemViewModel<Project>
    {
        [ImportingConstructor]
        public DetailProjectViewModel(IDetailProjectView view, IApplicationController applicationController)
            : base(view, applicationController)
        {
        }

        protected override Project Item
        {
            // Read from the controller on every access rather than from the selection, so the pane
            // follows whichever project is current.
            get { return Project; }
        }

        public bool ShouldSkipMissingSamples
        {
            get { return Item.ShouldSkipMissingSamples; }
            set { Update(project => project.ShouldSkipMissingSamples = value); }
        }

        public bool ShouldShowUserRemarkInReports
        {
            get { return Item.ProjectExecutionInfo.ShouldShowUserRemarkInReports; }
            set { Update(project => project.ProjectExecutionInfo.ShouldShowUserRemarkInReports = value); }
        }

        private void Update(Action<Project> change)
        {
            Execute(new ProjectUpdateSettingsUCmd(Edit(Item, change), Item, _applicationController));
        }
    }
}
