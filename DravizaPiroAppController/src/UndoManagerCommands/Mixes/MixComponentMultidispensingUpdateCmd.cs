/*
 * Sets the multidispensing flag of one mix component as an undoable step, and keeps
 * whole-component snapshots so that undo and redo restore every property by copying a clone back
 * into the same instance. The undo snapshot is taken when the command is built, and the redo
 * snapshot when undo runs, so redo only works after an undo. When ShouldNotify is set, each step
 * sends the same data-changed notice naming the component.
 */
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using System.Collections.Generic;

namespace Draviza.Piro.AppController.UndoManagerCommands.Mixes
{
    public class MixComponentMultidispensingUpdateCmd: CUndoableCommand
    {
        #region private members
        private readonly MixComponent _mixComponent;
        private readonly bool _isMultidispensingEnabled;
        private readonly IApplicationController _applicationController;
        private readonly MixComponent _componentForUndo;
        private MixComponent _componentForRedo;
        #endregion

        #region .ctor
        public MixComponentMultidispensingUpdateCmd(MixComponent mixComponent, bool isMultidispensingEnabled, IApplicationController applicationController)
        {
            _mixComponent = mixComponent;
            _isMultidispensingEnabled = isMultidispensingEnabled;
            _applicationController = applicationController;
            // The clone is taken here rather than in Execute, so undo brings back the state from
            // when the command was created, including any change made between construction and
            // Execute.
            _componentForUndo = _mixComponent.Clone() as MixComponent;
        }
        #endregion

        #region public methods

        public override void Execute()
        {
            _mixComponent.IsMultidispensingEnabled = _isMultidispensingEnabled;
            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.MixComponentMultidispensingValueChanged,
                    new List<ModelBase>() { _mixComponent }, null, this);
            }
        }

        public override void UndoExecute()
        {
            // The state being undone is captured before it is overwritten; RedoExecute relies on
            // this, and _componentForRedo stays null until an undo has run.
            _componentForRedo = _mixComponent.Clone() as MixComponent;
            _componentForUndo.CopyTo(_mixComponent);
            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.MixComponentMultidispensingValueChanged,
                    new List<ModelBase>() { _mixComponent }, null, this);
            }
        }

        public override void RedoExecute()
        {
            _componentForRedo.CopyTo(_mixComponent);
            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.MixComponentMultidispensingValueChanged,
                    new List<ModelBase>() { _mixComponent }, null, this);
            }
        }
        #endregion
    }
}
