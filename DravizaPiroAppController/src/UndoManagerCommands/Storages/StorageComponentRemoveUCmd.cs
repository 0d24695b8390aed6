/*
 * Removes a component from a storage definition in an undoable way and keeps the area's positions,
 * contents, marking, highlighting and selected transport in step. The constructor keeps a clone of
 * the component. Execute first snapshots, for every definition in the content area, each position
 * with its content, sample content and functional area. It then removes the component, clears its
 * marking, rearranges positions through the overridable RearrangeAreaPositions and selects a
 * neighbouring component. UndoExecute copies the clone back, reinserts the component at its old
 * index and rebuilds the positions of each snapshotted definition. RedoExecute removes the
 * component again and reselects the neighbour chosen by Execute.
 */
using System.Collections.Generic;
using System.Linq;
using Draviza.Common.Texts;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.FunctionalAreas;

namespace Draviza.Piro.AppController.UndoManagerCommands.Storages
{
    public class StorageComponentRemoveUCmd : CUndoableCommand
    {
        /// <summary>
        /// Snapshot of one position's content before removal, together with its sample content and
        /// functional area.
        /// </summary>
        private class ContentInfo
        {
            public Content Content { get; set; }
            public Content SampleContent { get; set; }
            public FunctionalArea FunctionalArea { get; set; }
        }

        private class PositionInfo
        {
            public Position Position { get; set; }
            public ContentInfo ContentInfo { get; set; }
        }

        /// <summary>
        /// Snapshot of one definition's positions, in the order they had when Execute ran.
        /// </summary>
        private class StorageInfo
        {
            public StorageDefinition Definition { get; set; }
            public List<PositionInfo> PositionInfo { get; set; }

            public StorageInfo()
            {
                PositionInfo = new List<PositionInfo>();
            }
        }

        private readonly IApplicationController _appController;
        /// <summary>
        /// The definition the component belonged to at construction; subclasses use it in
        /// RearrangeAreaPositions.
        /// </summary>
        protected readonly StorageDefinition StorageDefinition;
        private readonly StorageComponent _componentToRemove;
        /// <summary>
        /// Clone taken at construction; UndoExecute copies it back onto the removed component with
        /// CopyTo.
        /// </summary>
        private readonly StorageComponent _clonedComponent;
        /// <summary>
        /// Index in Components before removal; UndoExecute reinserts the component at this index.
        /// </summary>
        private int _indexOfRemoved;
        /// <summary>
        /// Chosen by Execute and reused by RedoExecute; it stays null when no component remained
        /// after removal.
        /// </summary>
        private StorageComponent _componentToSelectAfterRemove;

        /// <summary>
        /// When true, UndoExecute adds and RedoExecute removes the highlight of the component's
        /// source; Execute removes the highlight whether or not this is set.
        /// </summary>
        public bool ShouldHighlightComponent { get; set; }
        private readonly object _sender;
        /// <summary>
        /// Keyed by every storage definition in the content area, not only the one losing a
        /// component; filled by Execute.
        /// </summary>
        private Dictionary<StorageDefinition, StorageInfo> _storageInformation;

        public StorageComponentRemoveUCmd(IApplicationController appController, StorageComponent componentToRemove, object sender)
        {
            _appController = appController;
            StorageDefinition = componentToRemove.Definition;
            _componentToRemove = componentToRemove;
            _clonedComponent = componentToRemove.Clone() as StorageComponent;
            _storageInformation = new Dictionary<StorageDefinition, StorageInfo>();
            _sender = sender;
        }

        public override void Execute()
        {
            // The snapshot must be taken before RemoveComponent and the rearrangement, so that
            // undo can rebuild the layout from before the removal.
            StoreStoragePositionContentRelation();

            //calculate index of eventually selected next component.
            _indexOfRemoved = StorageDefinition.Components.IndexOf(_componentToRemove);
            int indexToSelectAfterRemove = _indexOfRemoved;
            
            //remove component out of storage-definition
            StorageDefinition.RemoveComponent(_componentToRemove);

            //remove highlighting for removed component
            if(_appController.MarkedItems.Contains(_componentToRemove.Source as ModelBase))
            {
                _appController.RemoveMarkedItem(_componentToRemove.Source as ModelBase);
            }

            if(_appController.HighlightedItems.Contains(_componentToRemove.Source as ModelBase))
            {
                _appController.RemoveHighlightedItem(_componentToRemove.Source as ModelBase);
            }

            // rearranges all positions so that every component has a content that fits its sample
            RearrangeAreaPositions();

            //clear transports selection
            _appController.ClearSelectedTransports();
            
            //Select a new component
            if(StorageDefinition.Components.Count > 0)
            {
                // Example: removing index 2 of 5 components leaves 4, so index 2 now selects the
                // former fourth component. Removing index 4 of 5 leaves 4, so the index equals
                // Count and drops to 3, the new last component.
                if(StorageDefinition.Components.Count == indexToSelectAfterRemove)
                    indexToSelectAfterRemove--;

                _componentToSelectAfterRemove = StorageDefinition.Components[indexToSelectAfterRemove];
                _appController.AddSelectedTransport(_componentToSelectAfterRemove);
            }

            if(ShouldNotify)
            {
                // The second notification carries the new selection, which is null when no
                // component remains.
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, StorageDefinition, _sender);
                _appController.NotifyDataChanged(DataChangedEvents.TransportSelectionChanged, _componentToSelectAfterRemove, _sender);
            }
        }

        /// <summary>
        /// Runs after removal, on undo and on redo; a subclass overrides it to rearrange through a
        /// different area type.
        /// </summary>
        protected virtual void RearrangeAreaPositions()
        {
            (StorageDefinition.ContentArea as StorageArea).RearrangePositions(null);
        }
        private void StoreStoragePositionContentRelation()
        {
            ContentArea area = StorageDefinition.ContentArea;

            // Every group in the area is expected to be a StorageDefinition, and every position to
            // hold a Well whose content casts to StorageContent.
            foreach(PositionGroup group in area.PositionGroups)
            {
                StorageDefinition definition = group as StorageDefinition;

                StorageInfo storageInfo = new StorageInfo();
                _storageInformation.Add(definition, storageInfo);

                foreach(Position pos in definition.Positions)
                {
                    ContentInfo contentInfo = new ContentInfo();
                    contentInfo.Content = (pos.Allocation as Well).Content;
                    contentInfo.SampleContent = ((contentInfo.Content as StorageContent).SampleContent);
                    contentInfo.FunctionalArea = (pos.Allocation as Well).Content.FunctionalArea;

                    PositionInfo posInfo = new PositionInfo();
                    posInfo.Position = pos;
                    posInfo.ContentInfo = contentInfo;

                    storageInfo.PositionInfo.Add(posInfo);
                }
            }

        }

        /// <summary>
        /// Rebuilds each snapshotted definition in two passes. First the positions of every
        /// definition are cleared. Then each definition's positions are re-added in their recorded
        /// order with their recorded content, sample content and functional area, and the content's
        /// link back to its well is set again.
        /// </summary>
        private void RestoreStoragePositionContentRelation()
        {
            ContentArea area = StorageDefinition.ContentArea;

            //Clear all storage positions. New added components or changed sample positions are resorted.
            foreach(StorageDefinition definition in _storageInformation.Keys)
            {
                definition.ClearPositions();
            }

            //Recreate storageInformation, to get previous status
            foreach(StorageDefinition definition in _storageInformation.Keys)
            {
                StorageInfo sInfo = _storageInformation[definition];

                List<Position> positionsToAdd = sInfo.PositionInfo.Select(p=> p.Position).ToList();

                // We have to remove the samples from the ContentArea and their positions and allocations
                foreach(Position pos in positionsToAdd)
                {
                    // A recorded position that is no longer in the area is added back. Whatever
                    // content its well now holds is detached from the area, the well and its
                    // functional area, so that the recorded content can be put in its place below.
                    if (!area.Positions.Contains(pos))
                    {
                        area.AddPosition(pos);

                        Well well = pos.Allocation as Well;
                        Content content = well.Content;
                        area.RemoveContent(content);
                        content.Well = null;
                        content.FunctionalArea = null;
                        well.Content = null;
                    }
                }

                //Recreate storede components
                foreach(PositionInfo posInfo in sInfo.PositionInfo)
                {
                    ContentInfo info = posInfo.ContentInfo;
                    definition.AddPosition(posInfo.Position, -1);
                    (posInfo.Position.Allocation as Well).Content = info.Content;
                    (posInfo.Position.Allocation as Well).Content.FunctionalArea = info.FunctionalArea;
                    // The recorded sample content is set through the property of either
                    // ReactionContent or StorageContent, chosen by the content's runtime type.
                    if((posInfo.Position.Allocation as Well).Content is ReactionContent)
                        ((posInfo.Position.Allocation as Well).Content as ReactionContent).SampleContent = info.SampleContent;
                    else
                        ((posInfo.Position.Allocation as Well).Content as StorageContent).SampleContent = info.SampleContent;

                    // The content's link back to the well is set after the well points at the
                    // content, so both sides refer to each other again.
                    info.Content.Well = posInfo.Position.Allocation as Well;
                }
            }
        }

        /// <summary>
        /// The clone's state is copied back and Definition is cleared before AddComponent.
        /// Positions are restored only after the component is back in the definition, and then
        /// rearranged once more.
        /// </summary>
        public override void UndoExecute()
        {
            //clear existing selection
            _appController.ClearSelectedTransports();

            //set component to existing component
            _clonedComponent.CopyTo(_componentToRemove);
            _componentToRemove.Definition = null;

            // Reinserting at the old index restores the component order from before Execute.
            StorageDefinition.AddComponent(_componentToRemove, _indexOfRemoved);
            RestoreStoragePositionContentRelation();

            //Transports did not notify storage definition
            _appController.AddSelectedTransport(_componentToRemove);

            //rearrange component positions
            RearrangeAreaPositions();

            //Highlight again
            if(!_appController.MarkedItems.Contains(_componentToRemove.Source as ModelBase))
            {
                // Marking is always added back on undo; highlighting is added back only when
                // ShouldHighlightComponent is set.
                _appController.AddMarkedItem(_componentToRemove.Source as ModelBase);
            }
            if(!_appController.HighlightedItems.Contains(_componentToRemove.Source as ModelBase) && ShouldHighlightComponent)
            {
                _appController.AddHighlightedItem(_componentToRemove.Source as ModelBase);
            }

            if(ShouldNotify)
            {
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, StorageDefinition, _sender);
                _appController.NotifyDataChanged(DataChangedEvents.TransportSelectionChanged, _componentToRemove, _sender);
            }
        }

        /// <summary>
        /// Does not retake the snapshot or pick a new neighbour; it reselects the component chosen
        /// by Execute, and removes the highlight only when ShouldHighlightComponent is set.
        /// </summary>
        public override void RedoExecute()
        {
            _appController.ClearSelectedTransports();
            StorageDefinition.RemoveComponent(_componentToRemove);
            // rearranges all positions so that every component has a content that fits its sample
            RearrangeAreaPositions();

            _appController.AddSelectedTransport(_componentToSelectAfterRemove);

            //remove highlighting for removed component
            if(_appController.MarkedItems.Contains(_componentToRemove.Source as ModelBase))
            {
                _appController.RemoveMarkedItem(_componentToRemove.Source as ModelBase);
            }
            if(_appController.HighlightedItems.Contains(_componentToRemove.Source as ModelBase) && ShouldHighlightComponent)
            {
                _appController.RemoveHighlightedItem(_componentToRemove.Source as ModelBase);
            }

            if(ShouldNotify)
            {
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, StorageDefinition, _sender);
                _appController.NotifyDataChanged(DataChangedEvents.TransportSelectionChanged, _componentToSelectAfterRemove, _sender);
            }
        }
    }
}
