/*
 * Undoable removal of one component from a mix. Execute clones the mix and records the component's
 * index. If the component is a diluent, it also records the next diluent component and that
 * component's volume. It then removes the component and selects a neighbouring component. When the
 * mix becomes empty, it resets the dispensation deltas through a nested MixUpdateCommand. Undo
 * reinserts the component at its old index and restores the recorded volume. Redo repeats the
 * removal, using the selection chosen in Execute.
 */
using System;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands.Mixes
{
    public class MixComponentRemoveCommand : CUndoableCommand
    {
        private readonly IApplicationController _appController;
        private readonly Mix _mix;
        private readonly MixComponent _componentToRemove;
        private int _indexOfRemoved;
        private MixComponent _componentToSelectAfterRemove;
        private readonly object _sender;
        private MixComponent _diluentComponentToRestore;
        /// <summary>
        /// -1 means no diluent volume was recorded; Undo uses _diluentComponentToRestore being
        /// non-null as the test.
        /// </summary>
        private int _volumeOfDiluentComponentToRestore = -1;
        private MixUpdateCommand _mixUpdateCommand = null;

        public MixComponentRemoveCommand(
            IApplicationController appController,
            MixComponent componentToRemove,
            object sender)
        {
            _appController = appController;
            _mix = componentToRemove.Mix;
            _componentToRemove = componentToRemove;
            _sender = sender;
        }

        #region CUndoableCommand Members

        public override void Execute()
        {

            // The clone keeps the mix state before removal, which the MixUpdateCommand needs as
            // its old state if the mix ends up empty.
            Mix oldMix = (_mix.Clone() as Mix);

            _indexOfRemoved = _mix.Components.IndexOf(_componentToRemove);
            int indexToSelect = _indexOfRemoved;

            if (_componentToRemove.IsDiluent)
            {
                // Only components after the removed diluent are searched, and only the first
                // diluent found is recorded, so Undo can write its volume back.
                for (int i = _indexOfRemoved + 1; i < _mix.Components.Count; i++)
                {
                    if (_mix.Components[i].Source is Diluent)
                    {
                        _diluentComponentToRestore = _mix.Components[i];
                        _volumeOfDiluentComponentToRestore = _diluentComponentToRestore.Volume;
                        break;
                    }
                }
            }
            
            _mix.RemoveComponent(_componentToRemove);
            _appController.ClearSelectedTransports();

            // Example: with components at 0..2, removing index 2 leaves Count 2, which equals
            // indexToSelect, so index 1 is selected. Removing index 0 selects the component that
            // moved into index 0.
            if (_mix.Components.Count > 0)
            {
                // if we just removed the last component in list:
                if (_mix.Components.Count == indexToSelect)
                    indexToSelect--;

                _componentToSelectAfterRemove = _mix.Components[indexToSelect];

                _appController.AddSelectedTransport(_componentToSelectAfterRemove);
            }
            else
            {
                // The mix is now empty, so its dispensation deltas are zeroed. The change goes
                // through a MixUpdateCommand built from the clone so that Undo and Redo can replay
                // it; the nested command does not notify.
                _mix.ZDispensationDelta = 0;
                _mix.XDispensationDelta = 0;
                _mix.YDispensationDelta = 0;

                _mixUpdateCommand = new MixUpdateCommand(oldMix, _mix, _appController);
                _mixUpdateCommand.ShouldNotify = false;
                _mixUpdateCommand.Execute();
            }

            _appController.EvaluateMarkedItems();
            // Wichtig: sonst keine Aktualisierung im StatusContoller
            // -> wird noch gebraucht da bei einer gleichnamigen Substanz item.Data nicht ok ist im StatusController

            if (ShouldNotify)
            {
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, _mix, _sender);
                _appController.NotifyDataChanged(DataChangedEvents.TransportSelectionChanged, _componentToSelectAfterRemove, _sender);
            }
        }

        public override void UndoExecute()
        {
            _appController.ClearSelectedTransports();

            // Reinserting at _indexOfRemoved restores the original order only if Undo runs right
            // after this command's Execute or Redo.
            _mix.AddComponent(_componentToRemove, _indexOfRemoved);

            if (_diluentComponentToRestore != null)
                _diluentComponentToRestore.Volume = _volumeOfDiluentComponentToRestore;

            _appController.AddSelectedTransport(_componentToRemove);
            _appController.EvaluateMarkedItems();

            if (_mixUpdateCommand != null)
                _mixUpdateCommand.UndoExecute();

            if (ShouldNotify)
            {
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, _mix, _sender);
                _appController.NotifyDataChanged(DataChangedEvents.TransportSelectionChanged, _componentToRemove, _sender);
            }
        }

        public override void RedoExecute()
        {
            _appController.ClearSelectedTransports();

            // Redo does not search the diluents again; it relies on the component and volume
            // recorded in the first Execute.
            _mix.RemoveComponent(_componentToRemove);
            _appController.AddSelectedTransport(_componentToSelectAfterRemove);
            _appController.EvaluateMarkedItems();

            if (_mixUpdateCommand != null)
                _mixUpdateCommand.RedoExecute();

            if (ShouldNotify)
            {
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, _mix, _sender);
                _appController.NotifyDataChanged(DataChangedEvents.TransportSelectionChanged, null, _sender);
            }
        }

        #endregion CUndoableCommand Members
    }
}
