using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands
{
    /// <summary>
    /// Moves what lies on the source positions to the target position of the same index: the
    /// contents with their area membership, then the groups (the moved objects and those of the
    /// source positions) take the targets in place of the sources. One undoable step.
    /// </summary>
    public class ContentObjectsMoveCommand : CUndoableCommandCollection
    {
        public ContentObjectsMoveCommand(IEnumerable<ModelBase> movedObjects, ReadOnlyCollection<Position> sourcePositions,
            ReadOnlyCollection<Position> targetPositions, IApplicationController appCtrl)
        {
            Dictionary<Position, Position> targetOfSource = new Dictionary<Position, Position>();
            List<Content> contents = new List<Content>();
            List<Position> contentTargets = new List<Position>();
            for (int i = 0; i < sourcePositions.Count && i < targetPositions.Count; i++)
            {
                targetOfSource[sourcePositions[i]] = targetPositions[i];
                Well well = sourcePositions[i].Allocation as Well;
                if (well != null && well.Content != null)
                {
                    contents.Add(well.Content);
                    contentTargets.Add(targetPositions[i]);
                }
            }

            // The groups are taken now: a position knows its groups only while it is in its area.
            List<PositionGroup> groups = movedObjects.OfType<PositionGroup>()
                .Concat(targetOfSource.Keys.SelectMany(position => position.PositionGroups)).Distinct().ToList();

            AddCommand(new ContentChangePositionsCommand(contents, contentTargets, appCtrl));
            foreach (PositionGroup group in groups)
            {
                List<Position> oldPositions = group.Positions.ToList();
                List<Position> newPositions = oldPositions.Select(position => targetOfSource.ContainsKey(position) ? targetOfSource[position] : position).ToList();
                AddCommand(new PositionGroupChangePositionsCommand(group, newPositions, oldPositions, appCtrl));
            }
        }
    }
}
