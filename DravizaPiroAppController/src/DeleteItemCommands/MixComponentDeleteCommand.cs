/*
 * Deletes mix components and always accepts the selection. CanDelete keeps every MixComponent in
 * the selection and registers them as deletable. GetUndoableDeletionCommand wraps one
 * MixComponentRemoveCommand per kept component in a single command collection.
 */
using System.Collections.Generic;

using Draviza.Piro.Domain;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Mixes;
using Draviza.Common.UndoManager;
using Draviza.Common.Texts;

namespace Draviza.Piro.AppController.DeleteItemCommands
{
    public class MixComponentDeleteCommand : DeleteItemBaseCommand
    {
        private List<MixComponent> _componentsToRemove = new List<MixComponent>();

        public MixComponentDeleteCommand(IApplicationController appCtrl, IEnumerable<ModelBase> allSelected)
            : base(appCtrl, allSelected)
        {
        }

        public override bool CanDelete()
        {
            // Other item types in the selection are ignored rather than refused, so no reason text
            // is ever set here.
            foreach (ModelBase selectedItem in AllSelectedItems)
            {
                if (selectedItem is MixComponent)
                {
                    _componentsToRemove.Add(selectedItem as MixComponent);
                }
            }

            if (_componentsToRemove.Count > 0)
                AddDeletableItems(_componentsToRemove);

            return true;
        }

        public override CUndoableCommand GetUndoableDeletionCommand()
        {
            CUndoableCommandCollection cmdColl = new CUndoableCommandCollection();

            MixComponentRemoveCommand removeCmd;
            foreach (MixComponent componentToRemove in _componentsToRemove)
            {
                removeCmd = new MixComponentRemoveCommand(this.ApplicationController, componentToRemove, this);
                cmdColl.AddCommand(removeCmd);
                // Each removal is silenced so that the collection, not every single component,
                // drives change notification. The list used is the one CanDelete filled.
                removeCmd.ShouldNotify = false;
            }

            return cmdColl;
        }
    }
}
