/*
 * Takes a snapshot, for every storage definition in the project's StorageArea, of the positions it
 * holds and of the content, sample content and functional area in each position's well. On undo it
 * rebuilds those links and then revalidates every definition. Execute and RedoExecute change
 * nothing themselves and only take the snapshot, so undo returns the area to its state at that
 * moment, whatever was changed afterwards, for example by RearrangePositions. The nested
 * StorageInfo, PositionInfo and ContentInfo classes hold the snapshot, which is keyed by
 * definition in a dictionary that each Execute or redo replaces.
 */
using System.Collections.Generic;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Exceptions;
using Draviza.Piro.Domain.FunctionalAreas;
using Draviza.Common.Texts;

namespace Draviza.Piro.AppController.UndoManagerCommands.Storages
{
    public class StorageDefinitionStoreUCmd : CUndoableCommand
    {
        /// <summary>
        /// Set to true by the constructor; when it is false, a failed RearrangePositions shows no
        /// warning.
        /// </summary>
        public bool ShowErrorMessages { get; set; }

        #region privates
        private IApplicationController _applicationController;
        private Dictionary<StorageDefinition, StorageInfo> _storageInformation;
        private StorageArea _storageArea;
        private ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "StorageDefinitionStoreUCmd");
        #endregion

        #region Initialization
        public StorageDefinitionStoreUCmd(IApplicationController applicationController)
        {
            _applicationController = applicationController;
            ShowErrorMessages = true;
        }
        #endregion
        #region Execution
        public override void Execute()
        {
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            StorageArea storageArea = _applicationController.GetCurrentProject().FindFunctionalArea<StorageArea>();
            if (storageArea == null)
            {
                // Thrown before any field is set; undo, redo and RearrangePositions all read
                // _storageArea, so they need a successful Execute first.
                throw new FunctionalAreaNotFoundException();
            }
            _storageArea = storageArea;
            // A fresh dictionary is created on every run, because Add in the snapshot method would
            // throw on a definition that is already present.
            _storageInformation = new Dictionary<StorageDefinition, StorageInfo>();

            StoreReactionPositionContentRelation(storageArea);
            sw.Stop();
        }

        public override void UndoExecute()
        {
            RestoreReactionPositionContentRelation(_storageArea);
            // The count check only skips an empty loop; foreach casts every position group to
            // StorageDefinition, so a group of any other type would throw InvalidCastException.
            if (_storageArea.PositionGroups.Count > 0)
            {
                foreach (StorageDefinition storageDefinition in _storageArea.PositionGroups)
                {
                   // Validation only starts after all links have been restored, so each definition
                   // is checked in its rebuilt state.
                   IValidator validator = _applicationController.GetCurrentProject().GetValidationEngine().GetValidator<StorageDefinition>();
                   validator.Validate(storageDefinition);
                }
            }
        }

        public override void RedoExecute()
        {
            _storageInformation = new Dictionary<StorageDefinition, StorageInfo>();
            StoreReactionPositionContentRelation(_storageArea);
        }

        public void RearrangePositions(Position targetPosition = null)
        {
            // The area reports failure by returning false; targetPosition is passed through
            // unchanged and may be null.
            bool rearrangeSuccessful = _storageArea.RearrangePositions(targetPosition);
            if (!rearrangeSuccessful && ShowErrorMessages)
            {
                string warningMessage = _moduleTexts.GetText("StorageLessPositionsThanSamples",
                    "You have reactions with less positions than samples within your project. " +
                    "These reactions are flagged with an error symbol in the navigation tree. " +
                    "You cannot run this project without fixing this issue.");
                _applicationController.ShowWarningMessageDialog(warningMessage, false);
            }
        }
        /// <summary>
        /// Stores the relation between a position and its content.
        /// </summary>
        private void StoreReactionPositionContentRelation(StorageArea storageArea)
        {
            foreach (PositionGroup posGroup in storageArea.PositionGroups)
            {
                // For a group that is not a StorageDefinition, the as-cast gives null and Add
                // throws on the null key; the snapshot also needs every position's allocation to
                // be a Well holding a StorageContent.
                StorageDefinition lastStorageDefinition = posGroup as StorageDefinition;
                StorageInfo storageInfo = new StorageInfo();
                _storageInformation.Add(lastStorageDefinition, storageInfo);
                foreach (Position position in lastStorageDefinition.Positions)
                {
                    ContentInfo contentInfo = new ContentInfo();
                    contentInfo.Content = (position.Allocation as Well).Content;
                    contentInfo.SampleContent = (contentInfo.Content as StorageContent).SampleContent;
                    // The functional area is saved separately because the restore clears it on the
                    // contents it detaches and must set it back.
                    contentInfo.FunctionalArea = (position.Allocation as Well).Content.FunctionalArea;
                    PositionInfo posInfo = new PositionInfo();
                    posInfo.Position = position;
                    posInfo.ContentInfo = contentInfo;
                    storageInfo.PositionInfo.Add(posInfo);
                }
            }
        }
        private void RestoreReactionPositionContentRelation(StorageArea storageArea)
        {
            // All definitions are emptied before any is refilled, so a position that is now held
            // by another definition is freed before being added back to its recorded one.
            foreach (StorageDefinition storageDefinition in _storageInformation.Keys)
            {
                storageDefinition.ClearPositions();
            }
            // BeginUpdateArea and EndUpdateArea bracket the whole rebuild; EndUpdateArea is only
            // reached if nothing in between throws.
            storageArea.BeginUpdateArea();
            foreach (StorageDefinition storageDefinition in _storageInformation.Keys)
            {
                StorageInfo storageInfo = _storageInformation[storageDefinition];
                //clear existing information (maybe from redo-command)
                List<Position> positions = storageInfo.PositionInfo.Select(p => p.Position).ToList();
                foreach (Position pos in positions)
                {
                    // A recorded position that is no longer in the area is added back, and its
                    // current content is detached from the area, the well and its functional area,
                    // so the recorded content can be placed there below.
                    if (!storageArea.Positions.Contains(pos))
                    {
                        storageArea.AddPosition(pos);
                        Well targetWell = pos.Allocation as Well;
                        Content content = targetWell.Content;
                        storageArea.RemoveContent(content);
                        content.Well = null;
                        content.FunctionalArea = null;
                        targetWell.Content = null;
                    }
                }
                foreach (PositionInfo positionInfo in storageInfo.PositionInfo)
                {
                    ContentInfo contentInfo = positionInfo.ContentInfo;
                    storageDefinition.AddPosition(positionInfo.Position, -1);
                    // Whatever content now sits in the well is taken out of the area's list, and
                    // the recorded content is added only if it is absent, so the list never holds
                    // it twice.
                    if (storageArea.ContentList.Contains((positionInfo.Position.Allocation as Well).Content))
                    {
                        storageArea.RemoveContent((positionInfo.Position.Allocation as Well).Content);
                    }
                    if (!storageArea.ContentList.Contains(contentInfo.Content))
                    {
                        storageArea.AddContent(contentInfo.Content);
                    }
                    (positionInfo.Position.Allocation as Well).Content = contentInfo.Content;
                    (positionInfo.Position.Allocation as Well).Content.FunctionalArea = contentInfo.FunctionalArea;
                    ((positionInfo.Position.Allocation as Well).Content as StorageContent).SampleContent = contentInfo.SampleContent;
                    // The links are set in both directions: the well points at the content and the
                    // content points back at the well.
                    contentInfo.Content.Well = positionInfo.Position.Allocation as Well;
                }
            }
            storageArea.EndUpdateArea();
        }

        public StorageArea StorageArea
        {
            get
            {
                // Null until Execute has run.
                return _storageArea;
            }
        }
        #endregion

        /// <summary>
        /// Holds the snapshot for one storage definition: its positions in recorded order, each
        /// with its content links, and the restore re-adds them in that order.
        /// </summary>
        private class StorageInfo
        {
            public StorageDefinition StorageDefinition { get; set; }
            public List<PositionInfo> PositionInfo { get; set; }
            public StorageInfo()
            {
                PositionInfo = new List<PositionInfo>();
            }
        }
        private class PositionInfo
        {
            public Position Position { get; set; }
            public ContentInfo ContentInfo { get; set; }
        }
        /// <summary>
        /// Holds references to the content, its sample content and its functional area as they were
        /// when the snapshot was taken.
        /// </summary>
        private class ContentInfo
        {
            public Content Content { get; set; }
            public Content SampleContent { get; set; }
            public FunctionalArea FunctionalArea { get; set; }
        }
    }
}
