using System;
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
    /// <summary>Helper class to ensure a smooth deletion process of StandardContents.</summary>
    public class StandardContentDeleteCommand : DeleteItemBaseCommand
    {
        private List<StandardContent> _standardContentsToDelete = new List<StandardContent>();
        private Dictionary<PositionGroup, List<StandardContent>> _groupStandardContentMapping = new Dictionary<PositionGroup, List<StandardContent>>();
        private ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", typeof(StandardContentDeleteCommand).Name);

        /// <summary>Constructor</summary>
        public StandardContentDeleteCommand(IApplicationController appCtrl, IEnumerable<ModelBase> allSelected) : base(appCtrl, allSelected)
        {}

        /// <summary>Checks if the standard contents in the given list can be deleted. If at least one item in the list can be deleted, the method returns true.</summary>
        public override bool CanDelete()
        {
            // start value of will be set to true if items are deleteable
            bool success = false;
            // Counts contents marked for deletion so the later messages can tell a partial
            // deletion from a full one.
            int deletableCount = 0;

            List<StandardContent> allContentsInSameGroup = new List<StandardContent>();
            foreach(ModelBase itemToCheck in AllSelectedItems)
            {
                //only standard contents from standard groups can be removed
                if(itemToCheck is StandardContent)
                {
                    StandardContent delContent = itemToCheck as StandardContent;
                    //mark standard content and all contents from the same group for deletion
                    IList<PositionGroup> allGroupsInCuvette = delContent.Well.Position.PositionGroups.Where(sd => sd.GetType() == typeof(StandardDefinition)).ToList().AsReadOnly();
                    allContentsInSameGroup.Add(delContent);
                    foreach(PositionGroup group in allGroupsInCuvette)
                    {
                        if(!_groupStandardContentMapping.ContainsKey(group))
                            _groupStandardContentMapping.Add(group, new List<StandardContent>());

                        StandardDefinition stDef = group as StandardDefinition;
                        // Walks from the last content backwards and stops at the first unselected
                        // one, so only an unbroken tail can be deleted. Example: with 5 contents
                        // and positions 3 and 5 selected, only position 5 is taken.
                        for(int i = stDef.ContentList.Count - 1; i>= 0; i--) // select all contents specified as selected
                        {
                            if(!AllSelectedItems.Contains(stDef.ContentList[i]))
                                break;
                            // Skips contents already marked, so a group reached through several
                            // selected contents is counted once.
                            if(!AllDeletableItems.Contains(stDef.ContentList[i]))
                            {
                                AddDeletableItems(stDef.ContentList[i] as StandardContent);
                                _groupStandardContentMapping[group].Add(stDef.ContentList[i] as StandardContent);
                                deletableCount++;
                            }
                        }
                    }
                }
            }

            //if deleteable content is bound to a reaction, cont/final part standard contents 
            //can only be deleted completly with whole reaction, so not every content in originating std group can be marked for del
            foreach(PositionGroup workingGroup in _groupStandardContentMapping.Keys)
            {
                // A group whose every position is marked and that feeds a forward fluid transport
                // must keep one content, so the last collected one is dropped again.
                if(workingGroup.Positions.Count == _groupStandardContentMapping[workingGroup].Count && 
                    workingGroup.Positions.Count > 0 &&
                    ApplicationController.GetCurrentProject().FindFluidTransportsForPositionGroup(workingGroup, FluidTransportDirection.Outgoing).Count > 0)
                {
                    // The mapping holds contents in reverse order, so its last entry is the first
                    // content of the group.
                    StandardContent stContAVolume = _groupStandardContentMapping[workingGroup].LastOrDefault();
                    if(stContAVolume != null && AllDeletableItems.Contains(stContAVolume))
                    {
                        RemoveDeletableItems(stContAVolume);
                        deletableCount--; // element was decreased
                    }
                    // This removes the entry even when it was not in the deletable items, keeping
                    // the mapping one shorter than the group.
                    _groupStandardContentMapping[workingGroup].RemoveAt(_groupStandardContentMapping[workingGroup].Count - 1);
                    if(_unableToDeleteReason == string.Empty)
                        _unableToDeleteReason = _moduleTexts.GetText("UnableToDeleteAllStandardContentFromGroup", "Unable to remove all standard contents from the standard because the standard is part of a reaction. Please remove the reaction first, before you can completely remove the standard itself.");
                }
                if(_groupStandardContentMapping[workingGroup].Count > 0)
                {
                    success = true;
                    // The partial-deletion message is set only when neither this group's count nor
                    // the total count matches the selected contents.
                    if(_groupStandardContentMapping[workingGroup].Count != allContentsInSameGroup.Count && deletableCount != allContentsInSameGroup.Count && _unableToDeleteReason == string.Empty)
                        _unableToDeleteReason = _moduleTexts.GetText("UnableToDeleteEachSelectedStandardContent", "Unable to delete each selected standard content. The standard contents can only deletedfrom the last position upwards without having non selected positions in between.");
                }
                else if(_unableToDeleteReason == string.Empty)
                {
                    _unableToDeleteReason = _moduleTexts.GetText("OnlyPossibleToDeleteStandardContentsFromEnd", "Unable to delete the selected standard contents. It is only possible to delete the standard contents from the last position upwards.");
                }
            }

            //if deleteable content is bound to a reac area, content/ final part standard contents 
            //can only be deleted completely with whole reaction, so not every content in originating std group can be marked for del
            StandardArea stArea = ApplicationController.GetCurrentProject().FindFunctionalArea<StandardArea>();
            // This second check only runs if something was deletable, and covers standard groups
            // of the standard area that are used by transports.
            if(stArea != null && success)
            {
                IList<StandardGroup> stGroups = stArea.StandardGroups;
                foreach(StandardGroup stGroup in stGroups)
                {
                    if(ApplicationController.GetCurrentProject().FindFluidTransportsForPositionGroup(stGroup, FluidTransportDirection.Outgoing).Count >= 1)
                    {
                        bool allInGroupFoundToDel = true;
                        foreach(StandardContent stCont in stGroup.ContentList)
                        {
                            if(!AllDeletableItems.Contains(stCont))
                            {
                                allInGroupFoundToDel = false;
                                break;
                            }
                        }

                        if(allInGroupFoundToDel)
                        {
                            // The first content is kept back so a group used in a reaction never
                            // ends up empty.
                            StandardContent stContAVolume = stGroup.ContentList[0] as StandardContent;
                            RemoveDeletableItems(stContAVolume);
                            // This assumes the content's definition is already a key in the
                            // mapping; a missing key throws.
                            _groupStandardContentMapping[stContAVolume.StandardDefinition].Remove(stContAVolume);
                            if(_unableToDeleteReason == string.Empty)
                                _unableToDeleteReason = _moduleTexts.GetText("UnableToDeleteAllStandardContentFromGroup", "Unable to remove all standard contents from the standard because the standard is part of a reaction. Please remove the reaction first, before you can completely remove the standard itself.");
                        }
                    }
                }
                //prevent empty standard groups
                if(AllDeletableItems.Count < 1)
                    success = false;
            }
            return success;
        }

        /// <summary>Creates and returns a composite command wich contains the commands for deleting the selected standard contents.</summary>
        public override CUndoableCommand GetUndoableDeletionCommand()
        {
            CUndoableCommandCollection cmdCol = new CUndoableCommandCollection();

            UndoManagerCommands.FunctionalAreas.FunctionalAreaRemovePositionsCommand cmdRemovePosFA;
            // This list is never filled in this class, so position-removal commands are only added
            // if something else fills it.
            foreach(StandardContent stCon in _standardContentsToDelete)
            {
                cmdRemovePosFA = new UndoManagerCommands.FunctionalAreas.FunctionalAreaRemovePositionsCommand(ListHelper.GetList(stCon).AsReadOnly(), ApplicationController);
                cmdCol.AddCommand(cmdRemovePosFA);
                cmdRemovePosFA.ShouldNotify = false;
            }

            StandardDefinitionRemoveStandardsCommand removeCmd;
            foreach(PositionGroup group in _groupStandardContentMapping.Keys)
            {
                // One removal command is created per mapped group, including groups whose list
                // ended up empty.
                removeCmd = new StandardDefinitionRemoveStandardsCommand(_groupStandardContentMapping[group], group, ApplicationController, true);
                cmdCol.AddCommand(removeCmd);
            }

            return cmdCol;
        }
    }
}
