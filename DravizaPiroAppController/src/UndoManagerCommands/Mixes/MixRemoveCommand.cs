/*
 * Undoable removal of a whole mix. Execute first removes the mix from every reaction. It then
 * removes the mix's components one at a time through MixComponentRemoveCommand children and
 * removes the mix's well position from the functional area. Finally it selects a neighbouring mix,
 * or the project. Undo runs these steps backwards and selects the removed mix. Redo replays them
 * forwards and selects the item chosen in Execute. The children's notifications are turned off, so
 * at most one data change event is sent for the whole mix.
 */
using System;
using System.Collections.Generic;
using Draviza.Common.UndoManager;
using Draviza.Piro.Domain;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.FunctionalAreas;
using Draviza.Piro.AppController.UndoManagerCommands.Reactions;

namespace Draviza.Piro.AppController.UndoManagerCommands.Mixes
{
    public class MixRemoveCommand : CUndoableCommand
    {
        private Mix _mixToRemove;
        /// <summary>
        /// Captured at construction, before any child command runs, and written back by Undo.
        /// </summary>
        private int _volumePerReaction;
        private IApplicationController _applicationController;
        List<MixComponentRemoveCommand> _componentRemoveCommands;
        FunctionalAreaRemovePositionsCommand _faRemovePositionsCommand;

        private ModelBase _selectedItemAfterExecute;
        private ReactionDefinitionRemoveITransportSourceFromAllReactionsUCmd _removeSourceFromAllReactionsUCmd;

        public MixRemoveCommand(Mix mixToRemove, IApplicationController appCtrl)
        {
            _mixToRemove = mixToRemove;
            _volumePerReaction = mixToRemove.VolumePerReaction;
            _applicationController = appCtrl;
        }

        public override void Execute()
        {
            _removeSourceFromAllReactionsUCmd = 
                new ReactionDefinitionRemoveITransportSourceFromAllReactionsUCmd(_mixToRemove, _applicationController);
            _removeSourceFromAllReactionsUCmd.ShouldNotify = false;
            _removeSourceFromAllReactionsUCmd.IsSampleGroup = false;
            _removeSourceFromAllReactionsUCmd.Execute();

            _componentRemoveCommands = new List<MixComponentRemoveCommand>();
            MixArea mixArea = _applicationController.GetCurrentProject().FindFunctionalArea<MixArea>();

            // The position of the mix in the area is taken before removal, so a neighbour can be
            // selected afterwards; a mix that is not in the list gives -1.
            int indexToSelect = mixArea.ContentList.IndexOf(_mixToRemove);

            if (_mixToRemove.Components.Count > 0)
            {
                //Falls es eine Mischung mit Substanzen gibt. Diese entfernen
                while (_mixToRemove.Components.Count > 0)
                {
                    // Components are always taken from the end. Example: [A, B, C] is removed as C
                    // at 2, B at 1, A at 0. Undo runs the children in reverse, reinserting A at 0,
                    // B at 1 and C at 2.
                    MixComponent componentToRemove = _mixToRemove.Components[_mixToRemove.Components.Count - 1];
                    MixComponentRemoveCommand colWell = new MixComponentRemoveCommand(_applicationController, componentToRemove, this);
                    colWell.ShouldNotify = false;
                    _componentRemoveCommands.Add(colWell);
                    colWell.Execute();
                }
            }

            Position posToRemove = _mixToRemove.Well.Position;
            _faRemovePositionsCommand = new FunctionalAreaRemovePositionsCommand(ListHelper.GetList(posToRemove).AsReadOnly(), _applicationController);
            _faRemovePositionsCommand.ShouldNotify = false;
            _faRemovePositionsCommand.Execute(); //hiermit wird auch die Plate aus Projekt entfernt sofern leer
            if (ShouldNotify)
                _applicationController.NotifyDataChanged(
                            DataChangedEvents.DataChanged, DataChangedHint.MixRemoved, ListHelper.GetList(_mixToRemove), null, this, false);

            // The area is fetched again and checked for null, since it may no longer exist after
            // the position is removed.
            mixArea = _applicationController.GetCurrentProject().FindFunctionalArea<MixArea>();
            if (mixArea == null)
            {
                SelectItem(_applicationController.GetCurrentProject());
                _selectedItemAfterExecute = _applicationController.GetCurrentProject();
            }
            else
            {
                // Example: removing the mix at index 2 of 3 leaves 2 entries, so 1 < 2 and index 1
                // is selected. Removing the only mix gives -1, and the project is selected.
                if (mixArea.ContentList.Count - 1 < indexToSelect) //Wenn Index außerhalb der Liste liegt, den Index neu setzen
                    indexToSelect--;

                if (indexToSelect < 0)
                {
                    SelectItem(_applicationController.GetCurrentProject());
                    _selectedItemAfterExecute = _applicationController.GetCurrentProject();
                }
                else
                {
                    SelectItem(mixArea.ContentList[indexToSelect]);
                    _selectedItemAfterExecute = mixArea.ContentList[indexToSelect];
                }
            }


        }

        /// <summary>
        /// Selection goes through a SelectAndDeselectItemCommand that inherits this command's
        /// ShouldNotify, so a silent parent also selects silently.
        /// </summary>
        private void SelectItem(ModelBase item)
        {
            SelectAndDeselectItemCommand ucommand = new SelectAndDeselectItemCommand(_applicationController, item, false, this);
            ucommand.ShouldNotify = ShouldNotify;
            ucommand.Execute();
        }

        public override void UndoExecute()
        {
            // The position comes back before the components are re-added, the reverse of Execute,
            // and the reactions are restored last.
            _faRemovePositionsCommand.UndoExecute();
            for (int i = _componentRemoveCommands.Count - 1; i >= 0; i--)
            {
                MixComponentRemoveCommand childRemoveCommand = _componentRemoveCommands[i];
                childRemoveCommand.UndoExecute();
            }

            _mixToRemove.VolumePerReaction = _volumePerReaction;

            if (_removeSourceFromAllReactionsUCmd != null)
                _removeSourceFromAllReactionsUCmd.UndoExecute();

            if (ShouldNotify)
                _applicationController.NotifyDataChanged(
                            DataChangedEvents.DataChanged, DataChangedHint.MixAdded,
                            ListHelper.GetList(_mixToRemove), null, this, false);

            SelectItem(_mixToRemove);
        }

        public override void RedoExecute()
        {
            if (_removeSourceFromAllReactionsUCmd != null)
                _removeSourceFromAllReactionsUCmd.RedoExecute();

            foreach (MixComponentRemoveCommand childRemoveCommand in _componentRemoveCommands)
                childRemoveCommand.RedoExecute();

            _faRemovePositionsCommand.RedoExecute();

            if (ShouldNotify)
                _applicationController.NotifyDataChanged(
                            DataChangedEvents.DataChanged, DataChangedHint.MixRemoved,
                            ListHelper.GetList(_mixToRemove), null, this, false);

            // _selectedItemAfterExecute is set on every path in Execute, so Redo restores the same
            // selection rather than computing a new one.
            if (_selectedItemAfterExecute != null)
            {
                SelectItem(_selectedItemAfterExecute);
            }
        }
    }
}
