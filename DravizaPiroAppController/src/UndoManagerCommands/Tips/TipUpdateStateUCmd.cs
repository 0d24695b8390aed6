/*
 * Applies one tip state to a set of tips in an undoable way. Each constructor clones every tip
 * before any change and keys the clone by the live tip. Execute writes the new state to each tip,
 * and Undo copies back each clone's state. Both report the positions of the affected tips when
 * notification is enabled.
 */
using System.Collections.Generic;
using Draviza.Common.Texts;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands.Tips
{
    public class TipUpdateStateUCmd : CUndoableCommand
    {
         
        private IApplicationController _applicationController;
        /// <summary>
        /// Keeps the tips in the given order; the same tips are also the keys of the snapshot
        /// dictionary.
        /// </summary>
        private readonly List<Tip> _tipsToChange = new List<Tip>();
        /// <summary>
        /// Maps each live tip to its clone taken before any change; only TipState is read back.
        /// Passing the same tip twice makes Dictionary.Add throw.
        /// </summary>
        private Dictionary<Tip, Tip> _tipStateMappingDict = new Dictionary<Tip, Tip>();
        private TipState _newTipState;


        public TipUpdateStateUCmd(IApplicationController appCtrl, IEnumerable<Tip> tips, TipState tipState)
        {
            _tipsToChange.AddRange(tips);
            _applicationController = appCtrl;
            _newTipState = tipState;
            // The snapshot is taken in the constructor, so the tips must still hold their old
            // state when the command is built.
            StorePreviousTipStates();
        }

        public TipUpdateStateUCmd(IApplicationController appCtrl, Tip tip, TipState tipState)
        {
            _tipsToChange.Add(tip);
            _applicationController = appCtrl;
            _newTipState = tipState;
            StorePreviousTipStates();
        }

        private void StorePreviousTipStates()
        {
            foreach (Tip tip in _tipsToChange)
            {
                _tipStateMappingDict.Add(tip, tip.Clone() as Tip);
            }
        }


        #region ICommand Members
        public override void Execute()
        {
            List<Position> affectedTipsPositions = new List<Position>();
            foreach (Tip tip in _tipsToChange)
            {
                tip.TipState = _newTipState;
                // One position per tip, so two tips sharing a position add that position twice.
                affectedTipsPositions.Add(tip.Position);
            }
            if (base.ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.TipStateChanged, affectedTipsPositions, null, this, false);
            }
        }

        public override void UndoExecute()
        {
            List<Position> affectedTipsPositions = new List<Position>();
            foreach (Tip tip in _tipsToChange)
            {
                // Restores the state captured at construction, not whatever the tip held just
                // before Execute ran.
                tip.TipState = _tipStateMappingDict[tip].TipState;
                affectedTipsPositions.Add(tip.Position);
            }
            if (base.ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.TipStateChanged, affectedTipsPositions, null, this, false);
            }
        }
        #endregion
    }
}
