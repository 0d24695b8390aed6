/*
 * Deletes sample groups but refuses those that the outgoing fluid transport check in CanDelete
 * flags. CanDelete records accepted groups in _groupsToDelete and in the deletable list, and it
 * stores one shared reason text for the refused ones. GetUndoableDeletionCommand then adds, for
 * each accepted group, a group removal followed by removal of that group's positions from the
 * sample area, all in one collection.
 */
using System.Collections.Generic;
using System.Linq;

using Draviza.Common.UndoManager;
using Draviza.Common.Texts;
using Draviza.Piro.Domain;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands;
using Draviza.Piro.AppController.UndoManagerCommands.FunctionalAreas;

namespace Draviza.Piro.AppController.DeleteItemCommands
{
    public class SampleGroupDeleteCommand : DeleteItemBaseCommand
    {
        private List<SampleGroup> _groupsToDelete = new List<SampleGroup>();

        private ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "SampleGroupDeleteCommand");

        public SampleGroupDeleteCommand(IApplicationController appCtrl, IEnumerable<ModelBase> allSelected)
            : base(appCtrl, allSelected)
        {
        }

        public override bool CanDelete()
        {
            // Becomes true once any group is accepted. A mixed selection therefore returns true
            // with HasPartlyErrors also set, and a selection with no accepted group returns false.
            bool result = false;

            foreach (ModelBase selectedItem in AllSelectedItems)
            {
                // The exact type is compared, so other subclasses of SampleGroup are not picked up
                // here.
                if (selectedItem.GetType() == typeof(SampleGroup) || selectedItem.GetType() == typeof(NormalizationDefinition))
                {
                    SampleGroup groupToDelete = selectedItem as SampleGroup;
                    var positionGroupSources = ApplicationController.GetCurrentProject().FindFluidTransportsForPositionGroup(groupToDelete, FluidTransportDirection.Outgoing);
                    bool hasReaction = false;
                    foreach (FluidTransport ft in positionGroupSources)
                    {
                        if (!(ft.Target is ReactionDefinition))
                        {
                            hasReaction = true;
                        }
                    }
                    if (hasReaction)
                    {
                        // Only the first refusal sets the text, so refusing several groups still
                        // gives one message.
                        if (_unableToDeleteReason == string.Empty)
                            _unableToDeleteReason = _moduleTexts.GetText("UnableToDeleteSomePositionGroups_AlreadyUsedAsSource", "Unable to delete some of the selected sample groups because the groups are part of reactions. Please delete the reaction first.");
                    }
                    else
                    {
                        result = true;
                        _groupsToDelete.Add(selectedItem as SampleGroup);
                    }
                }
            }

            if (_groupsToDelete.Count > 0)
                AddDeletableItems(_groupsToDelete);

            return result;
        }

        public override CUndoableCommand GetUndoableDeletionCommand()
        {
            CUndoableCommandCollection returnVal = new CUndoableCommandCollection();

            SampleGroupRemoveCommand groupRemoveCommand;
            FunctionalAreaRemovePositionsCommand funcAreaRemovePositionsCommand_SampleArea;
            foreach (SampleGroup groupToDelete in _groupsToDelete)
            {
                // The group's positions are copied into a read-only ModelBase list when the
                // command is built, so the area step works on the positions the group held at that
                // time.
                groupRemoveCommand = new SampleGroupRemoveCommand(groupToDelete, this.ApplicationController);
                //remove positions from the "Sample area"
                funcAreaRemovePositionsCommand_SampleArea = new FunctionalAreaRemovePositionsCommand(groupToDelete.Positions.ToList().CastList<Position, ModelBase>(new List<ModelBase>()).AsReadOnly(), this.ApplicationController);
                // Messages and notifications are switched off for each step, so the collection
                // runs silently as one deletion.
                funcAreaRemovePositionsCommand_SampleArea.SuppressMessages = true;

                // The group removal is added before its position removal, and the two run in that
                // order.
                returnVal.AddCommand(groupRemoveCommand);
                returnVal.AddCommand(funcAreaRemovePositionsCommand_SampleArea);

                groupRemoveCommand.ShouldNotify = false;
                funcAreaRemovePositionsCommand_SampleArea.ShouldNotify = false;
            }

            return returnVal;
        }
    }
}
