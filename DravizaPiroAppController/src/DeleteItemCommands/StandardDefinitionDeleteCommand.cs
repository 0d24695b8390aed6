/*
 * Works out which selected standard definitions can be deleted and builds the undoable command
 * collection that removes them. CanDelete checks each selected StandardDefinition by asking a
 * single-group StandardGroupDeleteCommand about each of its standard groups. Only if every group
 * passes are the groups and the definition marked as deletable; otherwise the first blocking
 * reason is recorded. GetUndoableDeletionCommand must run after CanDelete, because it walks
 * AllDeletableItems and builds a group delete command for each group and a StandardRemoveCommand
 * for each definition.
 */
using System.Collections.Generic;
using System.Linq;
using Draviza.Common.Texts;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands;
using Draviza.Piro.AppController.UndoManagerCommands.Standards;
using Draviza.Piro.Domain;


namespace Draviza.Piro.AppController.DeleteItemCommands
{
    public class StandardDefinitionDeleteCommand : DeleteItemBaseCommand
    {
        private List<StandardDefinition> _standardsToDelete = new List<StandardDefinition>();
        private ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", typeof (StandardDefinitionDeleteCommand).Name);
        private List<StandardGroupDeleteCommand> _standardGroupDeleteCommands = new List<StandardGroupDeleteCommand>();

        public StandardDefinitionDeleteCommand(IApplicationController appCtrl, IEnumerable<ModelBase> allSelected)
            : base(appCtrl, allSelected)
        {
        }

        /// <summary>
        /// Returns true when at least one selected definition has all of its groups deletable. A
        /// definition with any blocked group is skipped entirely. Example: selecting definition A,
        /// whose groups all pass, and definition B, with one group whose CanDelete fails, returns
        /// true, marks A with its groups, and sets the "already in use" reason for B.
        /// </summary>
        public override bool CanDelete()
        {
            bool success = false;

            foreach(ModelBase itemToCheck in AllSelectedItems)
            {
                // Selected items of any other type are ignored by this method.
                if(itemToCheck is StandardDefinition)
                {
                    StandardDefinition stToDelete = itemToCheck as StandardDefinition;
                    //mark all definition's standardgroups for deletion
                    List<StandardDefinition> stGroupsInStCont = new List<StandardDefinition>();
                    bool canDeleteAllStGroups = true;
                    foreach(StandardGroup stGroup in stToDelete.StandardGroups)
                    {
                        // A fresh single-group command is built for each group; it is used only
                        // for its CanDelete answer and then dropped.
                        StandardGroupDeleteCommand stCmd = new StandardGroupDeleteCommand(ApplicationController, new List<StandardGroup>{stGroup});
                        if(stCmd.CanDelete())
                        {
                            //marking contents of stGroup list for deletion
                            stGroupsInStCont.Add((StandardDefinition)stGroup);
                        }
                        else
                        {
                            //if only one stGroup can't be deleted, stop and discard deletion of all stGroups
                            canDeleteAllStGroups = false;
                            // Breaking here leaves stGroupsInStCont partly filled, but it is never
                            // used because canDeleteAllStGroups is now false.
                            break;
                        }
                    }
                    if(canDeleteAllStGroups)
                    {
                        //don't put stDef double into list
                        if(!stGroupsInStCont.Contains(stToDelete))
                        {
                            stGroupsInStCont.Add(stToDelete);
                        }
                        // Groups and their definition are marked together, so marking is all or
                        // nothing for each definition.
                        AddDeletableItems(stGroupsInStCont);
                        success = true;
                    }
                    else if(_unableToDeleteReason == string.Empty)
                    {
                        // Only the first reason is kept; later blocked definitions leave it
                        // unchanged.
                        _unableToDeleteReason = _moduleTexts.GetText("UnableToDeleteSomeStandards_AlreadyInUse", "Unable to delete some of the selected standards because the selected standards are used in reactions. Please delete the reactions first.");
                    }
                }
            }
            return success;
        }



        /// <summary>
        /// Only items marked by an earlier CanDelete call are handled; with nothing marked, an
        /// empty collection is returned rather than null.
        /// </summary>
        public override CUndoableCommand GetUndoableDeletionCommand()
        {
            CUndoableCommandCollection cmdCol = new CUndoableCommandCollection();

            foreach(ModelBase deletableItem in AllDeletableItems)
            {
                if(deletableItem is StandardGroup)
                {
                    //remove standard group first, else standard definition will be removed from content by getting deleted itself
                    StandardGroupDeleteCommand stGroupDelCmd = new StandardGroupDeleteCommand(ApplicationController, new List<StandardGroup>{deletableItem as StandardGroup});
                    // CanDelete is called on the new command because that command gets its own
                    // deletable items from CanDelete, as this class does; its boolean result is
                    // not used here.
                    stGroupDelCmd.CanDelete();
                    CUndoableCommand cmdStGroupDelete = stGroupDelCmd.GetUndoableDeletionCommand();
                    // A null group command is skipped, so nothing is added for that group.
                    if(cmdStGroupDelete != null)
                    {
                        //standard contents and stadard group itself in group get deleted in undo action -> information for notification is gone
                        cmdStGroupDelete.ShouldNotify = false;
                        cmdCol.AddCommand(cmdStGroupDelete);
                    }
                }
                //remove standard definitions
                if(deletableItem.GetType() == typeof(StandardDefinition))
                {
                    // The exact-type check above means only items whose runtime type is
                    // StandardDefinition itself get a StandardRemoveCommand; derived types do not.
                    StandardRemoveCommand cmdRemoveST = new StandardRemoveCommand(deletableItem as StandardDefinition, ApplicationController);
                    cmdCol.AddCommand(cmdRemoveST);
                    // Setting ShouldNotify after AddCommand still takes effect, because the
                    // collection holds the same command object.
                    cmdRemoveST.ShouldNotify = false;
                }
            }

            return cmdCol;
        }
    }
}
