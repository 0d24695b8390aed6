using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Draviza.Piro.AppController.UndoManagerCommands.Helpers;
using Draviza.Piro.Domain;

namespace Draviza.Piro.ViewModels
{
    /// <summary>
    /// The pair of positions, one of each group, that a transport arrow between two groups joins.
    /// </summary>
    public class NearestPositions
    {
        public NearestPositions(Position source, Position target)
        {
            Positions = new List<Position> { source, target }.AsReadOnly();
        }

        public ReadOnlyCollection<Position> Positions { get; private set; }
    }

    /// <summary>
    /// Where the deck drawing joins positions and groups: the nearest positions by their place on
    /// the deck; a distance below minimumDistance is near enough and ends the search.
    /// </summary>
    public static class PositionDistanceExtensions
    {
        public static ReadOnlyCollection<Position> ModelBaseToPositions(this IEnumerable<ModelBase> items)
        {
            return ModelBaseToPositionHelper.ModelBaseToPositions(items);
        }

        /// <summary>
        /// Returns the position of the group nearest to this one, null for an empty group.
        /// </summary>
        public static Position FindNearestPosition(this Position position, PositionGroup group, double minimumDistance)
        {
            Position nearest = null;
            double nearestDistance = double.MaxValue;
            foreach (Position candidate in group.Positions)
            {
                double distance = Distance(position, candidate);
                if (distance < nearestDistance)
                {
                    nearest = candidate;
                    nearestDistance = distance;
                    if (distance < minimumDistance)
                        break;
                }
            }
            return nearest;
        }

        /// <summary>
        /// Returns the nearest pair, this group's position first; null when a group is empty.
        /// </summary>
        public static NearestPositions FindNearestPositions(this PositionGroup group, PositionGroup otherGroup, double minimumDistance)
        {
            NearestPositions nearest = null;
            double nearestDistance = double.MaxValue;
            foreach (Position position in group.Positions)
            {
                Position candidate = position.FindNearestPosition(otherGroup, minimumDistance);
                if (candidate != null && Distance(position, candidate) < nearestDistance)
                {
                    nearest = new NearestPositions(position, candidate);
                    nearestDistance = Distance(position, candidate);
                    if (nearestDistance < minimumDistance)
                        break;
                }
            }
            return nearest;
        }

        private static double Distance(Position a, Position b)
        {
            double dx = a.GlobalCoordinates.X - b.GlobalCoordinates.X;
            double dy = a.GlobalCoordinates.Y - b.GlobalCoordinates.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }
    }
}
