using System.Collections.Generic;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands.Mixes
{
    /// <summary>
    /// Command for updating mix.
    /// </summary>
    public class MixUpdateCommand : CUndoableCommand
    {
        /// <summary>
        /// This is the state before the edit, supplied by the caller, and it is applied to
        /// _currentMix on undo.
        /// </summary>
        private readonly Mix _previousClonedMix;
        private readonly Mix _currentClonedMix;
        private readonly Mix _currentMix;
        private readonly IApplicationController _appController;

        /// <summary>
        /// Creates the MixUpdateCommand.
        /// </summary>
        /// <param name="originalClonedMix"> The original mix object. </param>
        /// <param name="currentMix"> The mix object after changes. </param>
        /// <param name="appController"> The application controller. </param>
        public MixUpdateCommand(Mix originalClonedMix, Mix currentMix, IApplicationController appController)
        {
            _previousClonedMix = originalClonedMix;
            // The clone is taken at construction, when currentMix already holds the edits, so that
            // redo can reapply them after an undo.
            _currentClonedMix = currentMix.Clone() as Mix;
            _currentMix = currentMix;
            _appController = appController;
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        public override void Execute()
        {
            //CommandUI/GUI do not have to find the mixcontrol which
            // shows this mix, because it is looking for the mix control
            // with this mix object and triggers an update on this mix control.
            if (ShouldNotify)
            {
                // Execute copies nothing, because the caller has already changed _currentMix; it
                // only sends the notification.
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged,
                    DataChangedHint.MixMetadataUpdated, new List<ModelBase> { _currentMix }, null, this, false);
            }
        }
        /// <summary>
        /// Undoes the command.
        /// </summary>
        public override void UndoExecute()
        {
            // The data is copied into the existing instance rather than replacing it, so views
            // bound to _currentMix stay attached to it.
            _previousClonedMix.CopyTo(_currentMix);
            //CommandUI/GUI do not have to find the mixcontrol which
            // shows this mix, because it is looking for the mix control
            // with this mix object and triggers an update on this mix control.
            if (ShouldNotify)
            {
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged,
                    DataChangedHint.MixMetadataUpdated, new List<ModelBase> { _currentMix }, null, this, false);
            }
        }

        /// <summary>
        /// Redoes the command.
        /// </summary>
        public override void RedoExecute()
        {
            // Redo copies the snapshot taken at construction; later edits made directly to
            // _currentMix are overwritten by it.
            _currentClonedMix.CopyTo(_currentMix);
            
            // CommandUI/GUI do not have to find the mixcontrol which
            // shows this mix, because it is looking for the mix control
            // with this mix object and triggers an update on this mix control.
            if (ShouldNotify)
            {
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged,
                    DataChangedHint.MixMetadataUpdated, new List<ModelBase> { _currentMix }, null, this, false);
            }
        }
    }
}
