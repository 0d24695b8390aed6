using System;
using System.Collections.Generic;
using System.Linq;
using Draviza.Common.Texts;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Normalization;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.DeleteItemCommands
{
    /// <summary>
    /// Decides which selected normalization contents may be deleted. When every position of a group
    /// is selected and the group still feeds a fluid transport, one content is kept back.
    /// </summary>
    public class NormalizationContentDeleteCommand : DeleteItemBaseCommand
    {
        ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "NormalizationContentDeleteCommand");
        /// <summary>
        /// Here we remember which content are deletable and which belong to a group where one has to be left behind (multidispensing)
        /// </summary>
        List<NormalizationContent> _contentToDelete = new List<NormalizationContent>();

        public NormalizationContentDeleteCommand(IApplicationController appCtrl, IEnumerable<ModelBase> allSelected)
            : base(appCtrl, allSelected)
        {
        }

        /// <summary>
        /// Fills _contentToDelete and the deletable items as it runs, so calling it twice on one
        /// instance adds the same contents again.
        /// </summary>
        public override bool CanDelete()
        {
            bool canDelete = false;

            // reaction content that is set to multidispensing needs a special process
            Dictionary<NormalizationDefinition, List<NormalizationContent>> groups = new Dictionary<NormalizationDefinition, List<NormalizationContent>>();
            // sort the items into distinct reaction groups
            foreach (ModelBase item in AllSelectedItems)
            {
                // The exact type check skips subclasses of NormalizationContent, which an "is"
                // test would let through.
                if (item.GetType() == typeof(NormalizationContent))
                {
                    NormalizationContent rctContent = item as NormalizationContent;
                    var groupsCollection = rctContent.Well.Position.PositionGroups;
                    // Only the first position group is looked at. A content whose first group is
                    // not a NormalizationDefinition is left out and never deleted.
                    if (groupsCollection.Count >= 1)
                    {
                        NormalizationDefinition rctDef = groupsCollection[0] as NormalizationDefinition;
                        if (rctDef != null)
                        {
                            if (groups.ContainsKey(rctDef))
                                groups[rctDef].Add(rctContent);
                            else
                                groups.Add(rctDef, new List<NormalizationContent>() { rctContent });
                        }
                    }
                }
            }

            foreach (NormalizationDefinition rctDefinition in groups.Keys)
            {
                // all group items are marked for deletion?
                if (rctDefinition.Positions.Count == groups[rctDefinition].Count)
                {
                    // in this case we need to leave one item behind as deleting all items of the group is not supported
                    if (ApplicationController.GetCurrentProject().FindFluidTransportsForSource(rctDefinition).Count > 0)
                    {
                        // if some content of the reaction is still used as source for a transport, do not allow deleting that one.
                        // ...and one not at all, obviously
                        groups[rctDefinition].RemoveAt(0);
                        // The first content in selection order is the one kept back. The rest of
                        // the group is still deleted.
                        _contentToDelete.AddRange(groups[rctDefinition]);
                        // Only the first reason found is kept, so the message shows up once
                        // however many groups are trimmed.
                        if (_unableToDeleteReason == string.Empty)
                            _unableToDeleteReason = _moduleTexts.GetText("UnableToDeleteSomeGroupContent_AlreadyUsedAsSource",
                                                                         "Unable to delete some of the selected contents because the they are part of reactions. Please delete the reaction first.");
                    }
                    else
                        _contentToDelete.AddRange(groups[rctDefinition]);
                }
                else
                {
                    // no multidispensing, normal delete case
                    _contentToDelete.AddRange(groups[rctDefinition]);
                }
            }

            // Returns false when nothing is left, for example when the selection holds no
            // normalization content.
            if (_contentToDelete.Count > 0)
            {
                canDelete = true;
                AddDeletableItems(_contentToDelete);
            }

            return canDelete;
        }

        /// <summary>
        /// Builds one removal command over the distinct positions of the deletable contents. Two
        /// contents in the same well position give one entry.
        /// </summary>
        public override CUndoableCommand GetUndoableDeletionCommand()
        {
            List<Position> positions = new List<Position>();
            foreach (ModelBase item in AllSelectedItems)
            {
                if (item is NormalizationContent)
                {
                    if (!positions.Contains((item as NormalizationContent).Well.Position) &&
                        AllDeletableItems.Contains(item))
                        positions.Add((item as NormalizationContent).Well.Position);
                }
            }
            var command = new NormalizationRemoveAnyNormalizationPositionUCmd(ApplicationController, positions);
            // The returned command sends its own notification, so the base command is told not to
            // notify a second time.
            command.ShouldNotify = true;
            NeedsNotification = false;
            return command;
        }
    }
}
