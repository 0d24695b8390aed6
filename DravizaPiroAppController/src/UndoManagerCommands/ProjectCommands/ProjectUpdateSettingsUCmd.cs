using System.Collections.Generic;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands.ProjectCommands {
	/// <summary>
	/// This class represents the command to update the project settings.
	/// </summary>
	public class ProjectUpdateSettingsUCmd : CUndoableCommand {
        /// <summary>
        /// The original project clone.
        /// 
        /// Misusing cloned project, we store all settings.
        /// </summary>
		private Project _cloneForUndo;

        /// <summary>
        /// The modified project clone.
        /// 
        /// Misusing cloned project, we store all settings.
        /// </summary>
        private Project _cloneForRedo;

        /// <summary>
        /// The target project.
        /// </summary>
        private Project _current;

		/// <summary>
		/// The application controller.
		/// </summary>
		private IApplicationController _applicationController;

		/// <summary>
		/// Initializes a new instance of the <see cref="ProjectUpdateSettingsUCmd"/> class.
		/// </summary>
		/// <param name="cloneForUndo">The object for undo.</param>
		/// <param name="current">The current.</param>
		/// <param name="appCtrl">The app CTRL.</param>
		public ProjectUpdateSettingsUCmd(Project cloneForUndo, Project current, IApplicationController appCtrl) {
			// The undo state comes from the caller, who must clone the project before changing its
			// settings.
			_cloneForUndo = cloneForUndo;
		    // The current project already holds the new settings here, so this clone is the redo
		    // state.
		    _cloneForRedo = current.Clone() as Project;
			_current = current;
			_applicationController = appCtrl;
		}

        /// <summary>
        /// The settings are already applied by the caller, so Execute only notifies the views.
        /// </summary>
        public override void Execute() {
            if (ShouldNotify) {
                _applicationController.NotifyDataChanged(
                    DataChangedEvents.DataChanged,
                    DataChangedHint.ProjectSettingsUpdated,
                    new List<object>() { _current },
                    null,
                    this);
            }
        }

        public override void UndoExecute() {
            // The clone is copied into the same project object, so references held elsewhere stay
            // valid.
            _cloneForUndo.CopyTo(_current);

            if (ShouldNotify) {
                _applicationController.NotifyDataChanged(
                    DataChangedEvents.DataChanged,
                    DataChangedHint.ProjectSettingsUpdated,
                    new List<object>() { _current },
                    null,
                    this);
            }
        }

        public override void RedoExecute() {
            _cloneForRedo.CopyTo(_current);

            if (ShouldNotify) {
                _applicationController.NotifyDataChanged(
                    DataChangedEvents.DataChanged,
                    DataChangedHint.ProjectSettingsUpdated,
                    new List<object>() { _current },
                    null,
                    this);
            }
        }
    }
}
