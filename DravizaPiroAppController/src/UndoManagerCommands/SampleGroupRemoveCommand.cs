using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Exceptions;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Mixes;
using Draviza.Piro.AppController.UndoManagerCommands.Reactions;

namespace Draviza.Piro.AppController.UndoManagerCommands
{
    /// <summary>
    /// SampleGroupRemoveCommand.
    /// </summary>
    public class SampleGroupRemoveCommand : CUndoableCommand
    {

        /// <summary>
        /// The sample group to remove.
        /// </summary>
        private PositionGroup _sampleGroupToRemove;

        /// <summary>
        /// A reference to the applicaiton controller.
        /// </summary>
        private IApplicationController _appCtrl;

        /// <summary>
        /// The remove source from all reactions command.
        /// </summary>
        private ReactionDefinitionRemoveITransportSourceFromAllReactionsUCmd _removeSourceFromAllReactionsUCmd;

        /// <summary>
        /// Initializes a new instance of the <see cref="SampleGroupRemoveCommand"/> class.
        /// </summary>
        /// <param name="sampleGroupToRemove">The sample group to remove.</param>
        /// <param name="appCtrl">The applicaiton controller.</param>
        public SampleGroupRemoveCommand(PositionGroup sampleGroupToRemove, IApplicationController appCtrl)
        {
            _sampleGroupToRemove = sampleGroupToRemove;
            _appCtrl = appCtrl;
        }
        
        /// <summary>
        /// Executes the command.
        /// </summary>
        public override void Execute()
        {         
            SampleArea sampleArea = _appCtrl.GetCurrentProject().FindFunctionalArea<SampleArea>();
            if (sampleArea == null)
            {
                throw new FunctionalAreaNotFoundException("SampleArea not found.");
            }

            // remove the item from reactions (sample group case)
            SampleGroup sg = _sampleGroupToRemove as SampleGroup;
            // The cast yields null when the group is a plain PositionGroup rather than a
            // SampleGroup; the reaction command is built and run either way.
            _removeSourceFromAllReactionsUCmd = new ReactionDefinitionRemoveITransportSourceFromAllReactionsUCmd(sg, _appCtrl);
            // Notification is suppressed on the inner command so this command raises one combined
            // DataChanged event itself.
            _removeSourceFromAllReactionsUCmd.ShouldNotify = false;
            _removeSourceFromAllReactionsUCmd.IsSampleGroup = true;
            // Reaction links are removed before the group leaves the area, so undo can re-add the
            // group first and then restore the links.
            _removeSourceFromAllReactionsUCmd.Execute();

            // execute command
            sampleArea.RemovePositionGroup(_sampleGroupToRemove);

            // the deselect must occurr, even in undo execute, no idea why
            _appCtrl.ClearSelectedItems();

            if (ShouldNotify == true)
            {
                // notify changes
                _appCtrl.NotifyDataChanged(DataChangedEvents.DataChanged, _sampleGroupToRemove, this);
            }

            // select the parent for this element
            SelectAndDeselectItemCommand selDeselectCmd = null;
            // The area is looked up again after removal and notification; the fallback selects the
            // project when no SampleArea is found.
            sampleArea = _appCtrl.GetCurrentProject().FindFunctionalArea<SampleArea>();
            if (sampleArea != null)
            {
                selDeselectCmd = new SelectAndDeselectItemCommand(_appCtrl, sampleArea, false, this);
            }
            else
            {
                selDeselectCmd = new SelectAndDeselectItemCommand(_appCtrl, _appCtrl.GetCurrentProject(), false, this);
            }

            selDeselectCmd.ShouldNotify = ShouldNotify;
            selDeselectCmd.Execute();
        }

        /// <summary>
        /// Undo execution.
        /// </summary>
        public override void UndoExecute()
        {
            SampleArea sampleArea = _appCtrl.GetCurrentProject().FindFunctionalArea<SampleArea>();
            if (sampleArea == null)
            {
                throw new FunctionalAreaNotFoundException("SampleArea not found.");
            }

            // re-add the previously removed sample group again
            sampleArea.AddPositionGroup(_sampleGroupToRemove);

            // the deselect must occurr, even in undo execute, no idea why
            _appCtrl.ClearSelectedItems();

            // reinsert all reactions for this sample group
            if (_removeSourceFromAllReactionsUCmd != null)
            {
                // Runs after the group is back in the area so the restored reactions refer to a
                // group that exists again.
                _removeSourceFromAllReactionsUCmd.UndoExecute();
            }

            if (ShouldNotify == true)
            {
                // notify changes
                _appCtrl.NotifyDataChanged(DataChangedEvents.DataChanged, _sampleGroupToRemove, this);
            }

            // select the restored sample group
            SelectAndDeselectItemCommand selCmd = new SelectAndDeselectItemCommand(_appCtrl, _sampleGroupToRemove, false, this);
            selCmd.ShouldNotify = ShouldNotify;
            // Undo selects the restored group itself, while Execute selects its parent area.
            selCmd.Execute();
        }
    }
}
