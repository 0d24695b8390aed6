/*
 * Switches a reaction definition to manual orientation and restores its earlier flag on undo. The
 * earlier value is read in the constructor, not in Execute, so the command should be created just
 * before it runs; a change made in between is overwritten on undo. Execute and RedoExecute both
 * set the flag to true, whatever its earlier value.
 */
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands.Reactions
{
    public class ReactionSetManualOrientationCommand : CUndoableCommand
    {
        private ReactionDefinition _reaction;
        private bool _isManualOrientation;
        private IApplicationController _appController; 

        /// <summary>
        /// Setzt die Manual Orientation der übergebenen Reactiondefinition, und merkt sich den Stand zuvor.
        /// </summary>
        /// <param name="reaction"></param> 
        public ReactionSetManualOrientationCommand(ReactionDefinition reaction, IApplicationController appController)
        {
            _reaction = reaction;
            _isManualOrientation = _reaction.IsManualOrientation;
            _appController = appController;
        }

        public override void Execute()
        {
            _reaction.IsManualOrientation = true;

            if (ShouldNotify)
            {
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, null, _reaction);
            }
                
        }

        public override void UndoExecute()
        {
            _reaction.IsManualOrientation = _isManualOrientation;

            if (ShouldNotify)
            {
                // Undo and redo notify with a false argument instead of the reaction object that
                // Execute passes.
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, false);
            }
        }

        public override void RedoExecute()
        {
            _reaction.IsManualOrientation = true;
            
            if (ShouldNotify)
            {
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, false);
            }
        }
    }
}
