/*
 * Changes a reaction's repeat count and undoes that change. The old count is recorded at
 * construction. After each change, the reaction's ReactionArea rearranges its positions and
 * listeners are notified. If the reaction is the only selected item, it is selected again so views
 * showing it refresh.
 */
using Draviza.Common.UndoManager;
using Draviza.Piro.Domain;
using Draviza.Common.Texts;
using Draviza.Piro.AppController.Exceptions;
using Draviza.Piro.AppController.Interfaces;

namespace Draviza.Piro.AppController.UndoManagerCommands.Reactions
{
    public class ReactionUpdateRepeatCountCommand : CUndoableCommand
    {
        private IApplicationController _appController;
        private ReactionDefinition _reaction;
        private int _repeatCountNew;
        private int _repeatCountOld;
        /// <summary>
        /// Looks up user texts under the "Piro"/"ApplicationController" keys. Each GetText call
        /// supplies an English default.
        /// </summary>
        private readonly ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "ApplicationController");

        public ReactionUpdateRepeatCountCommand(IApplicationController appController, ReactionDefinition reaction, int repeatCountNew)
        {
            _appController = appController;
            _reaction = reaction;
            // Read at construction, so undo restores the count the reaction had when the command
            // was created.
            _repeatCountOld = _reaction.RepeatCount;
            _repeatCountNew = repeatCountNew;
        }

        public override void Execute()
        {
            _reaction.RepeatCount = _repeatCountNew;
            
            // The reaction's ContentArea must be a ReactionArea. Otherwise the cast gives null and
            // the next line throws.
            ReactionArea reactionArea = _reaction.ContentArea as ReactionArea;
            // A false result means some reaction now has fewer positions than samples. The user is
            // only warned: the new repeat count stays in place.
            if (!reactionArea.RearrangePositions(null))
            {
                string message = _moduleTexts.GetText("ReactionLessPositionsThanSamples",
                    "You have reactions with less positions than samples within your project. " +
                    "These reactions are flagged with an error symbol in the navigation tree. You cannot run this project without fixing this issue.");
                _appController.ShowWarningMessageDialog(message,false);
            }

            // This notification passes the reaction itself, while undo below uses the boolean
            // overload.
            _appController.NotifyDataChanged(DataChangedEvents.DataChanged, null, this._reaction);
            // Re-selects only when exactly this reaction is the sole selection. With several items
            // selected, or another item selected, the selection is left alone.
            if (_appController.SelectedItems != null && (_appController.SelectedItems.Count == 1) && (_appController.SelectedItems[0] == _reaction))
            {
                var changeSelection = new SelectAndDeselectItemCommand(_appController,  _reaction, false, this);
                changeSelection.Execute();
            }
        }

        public override void UndoExecute()
        {
            _reaction.RepeatCount = _repeatCountOld;

            ReactionArea reactionArea = _reaction.ContentArea as ReactionArea;
            // In undo the rearrange result is ignored, so restoring the old count never shows the
            // warning.
            reactionArea.RearrangePositions(null);

            _appController.NotifyDataChanged(DataChangedEvents.DataChanged, false);
            if (_appController.SelectedItems != null && (_appController.SelectedItems.Count == 1) && (_appController.SelectedItems[0] == _reaction))
            {
                var changeSelection = new SelectAndDeselectItemCommand(_appController, _reaction, false, this);
                changeSelection.Execute();
            }
        }
    }
}
