/*
 * Orders positions for display. Positions with identical global coordinates are equal, and
 * positions on one plate that keeps its ordering follow that plate's position list. Positions on
 * different arrestors follow arrestor index, and the rest are sorted by global coordinates
 * according to the orientation and the vertical and horizontal direction given to the constructor.
 * The static ComparePos first orders by plate display coordinate and builds a comparer from the
 * first position's plate settings only when both positions share that coordinate. The Content
 * overloads compare the positions of the contents' wells.
 */
#region

using System;
using System.Collections.Generic;

#endregion

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// Compares two positions based on position orientation and display direction.
    /// </summary>
    public class PositionComparer : IComparer<Position>
    {
        private VerticalOrientation _verticalDirection;
        private HorizontalOrientation _horizontalDirection;
        /// <summary>
        /// The Horizontal initializer is always replaced by the constructor argument.
        /// </summary>
        private AreaOrientation _plateOrientation = AreaOrientation.Horizontal;

        public PositionComparer(
                AreaOrientation plateOrientation, VerticalOrientation verticalDirection, 
                HorizontalOrientation horizontalDirection)
        {
            _plateOrientation = plateOrientation;
            _verticalDirection = verticalDirection;
            _horizontalDirection = horizontalDirection;
        }

        public int Compare(Position pos1, Position pos2)
        {
            Coordinates posCoord1 = pos1.GlobalCoordinates;
            Coordinates posCoord2 = pos2.GlobalCoordinates;

            // This test comes first, so two positions with the same X and Y count as equal even
            // when they sit on different plates.
            if (posCoord1.X == posCoord2.X && posCoord1.Y == posCoord2.Y)
            {
                return 0;
            }

            // Keep positions remain on plate.
            if (pos1.Plate == pos2.Plate && pos1.Plate.KeepPositionOrdering)
            {
                // Both indices come from the one shared plate's position list, so the result
                // follows list order regardless of coordinates.
                int comparer1 = pos1.Plate.Positions.IndexOf(pos1);
                int comparer2 = pos1.Plate.Positions.IndexOf(pos2);
                if (comparer1 > comparer2)
                {
                    return 1;
                }

                if (comparer1 == comparer2)
                {
                    return 0;
                }

                return -1;
            }

            // On BasePlate.
            Arrestor arrestor1 = pos1.Plate.ParentArrestor;
            Arrestor arrestor2 = pos2.Plate.ParentArrestor;
            BasePlate basePlate1 = pos1.Plate.BasePlate;
            BasePlate basePlate2 = pos2.Plate.BasePlate;

            // Arrestor order decides only when both plates have a base plate and an arrestor;
            // equal indices, or a missing base plate or arrestor, fall through to the coordinate
            // rules.
            if (basePlate1 != null && basePlate2 != null && arrestor1 != null && arrestor2 != null)
            {
                // Each arrestor is looked up in its own base plate's list.
                if (basePlate1.Arrestors.IndexOf(arrestor1) > basePlate2.Arrestors.IndexOf(arrestor2))
                {
                    return 1;
                }

                if (basePlate1.Arrestors.IndexOf(arrestor1) < basePlate2.Arrestors.IndexOf(arrestor2))
                {
                    return -1;
                }
            }

            // Horizontal orientation.
            if (_plateOrientation == AreaOrientation.Horizontal)
            {
                // Vertical direction top.
                if (_verticalDirection == VerticalOrientation.Top)
                {
                    // Horizontal direction left.
                    if (_horizontalDirection == HorizontalOrientation.Left)
                    {
                        // With top and left, a larger Y sorts later and equal Y falls back to
                        // ascending X; for example (20,5) comes after (10,5) and before (10,8).
                        if (posCoord1.Y > posCoord2.Y) return 1;
                        if (posCoord1.Y == posCoord2.Y) return posCoord1.X.CompareTo(posCoord2.X);
                        return -1;
                    }
                    else // Horizontal direction right.
                    {
                        if (posCoord1.Y > posCoord2.Y) return 1;
                        // Right reverses only the X tie-break, so on equal Y the larger X sorts
                        // first.
                        if (posCoord1.Y == posCoord2.Y) return posCoord2.X.CompareTo(posCoord1.X);
                        return -1;
                    }
                }
                else // Vertical direction bottom.
                {
                    // Horizontal direction left.
                    if (_horizontalDirection == HorizontalOrientation.Left)
                    {
                        // Bottom reverses the Y order so that the larger Y sorts first, keeping
                        // the same X tie-breaks as the top cases.
                        if (posCoord1.Y > posCoord2.Y) return -1;
                        if (posCoord1.Y == posCoord2.Y) return posCoord1.X.CompareTo(posCoord2.X);
                        return 1;
                    }
                    else // Horizontal direction right.
                    {
                        if (posCoord1.Y > posCoord2.Y) return -1;
                        if (posCoord1.Y == posCoord2.Y) return posCoord2.X.CompareTo(posCoord1.X);
                        return 1;
                    }
                }
            }
            else // Vertical orientation
            {
                // Vertical direction top.
                if (_verticalDirection == VerticalOrientation.Top)
                {
                    // Horizontal direction left.   
                    if (_horizontalDirection == HorizontalOrientation.Left)
                    {
                        // Vertical orientation makes X the primary key; top and left give
                        // ascending X, then ascending Y on a tie.
                        if (posCoord1.X > posCoord2.X) return 1;
                        if (posCoord1.X == posCoord2.X) return posCoord1.Y.CompareTo(posCoord2.Y);
                        return -1;
                    }
                    else // Horizontal direction right.
                    { 
                        // Right gives descending X, still with ascending Y on a tie.
                        if (posCoord1.X > posCoord2.X) return -1;
                        if (posCoord1.X == posCoord2.X) return posCoord1.Y.CompareTo(posCoord2.Y);
                        return 1;
                    }
                }
                else // Vertical direction bottom.
                {
                    // Horizontal direction left.
                    if (_horizontalDirection == HorizontalOrientation.Left)
                    {
                        if (posCoord1.X > posCoord2.X) return 1;
                        // Bottom flips the Y tie-break to descending and keeps the X direction of
                        // the matching top case.
                        if (posCoord1.X == posCoord2.X) return posCoord2.Y.CompareTo(posCoord1.Y);
                        return -1;
                    }
                    else // Horizontal direction right.
                    {
                        if (posCoord1.X > posCoord2.X) return -1;
                        if (posCoord1.X == posCoord2.X) return posCoord2.Y.CompareTo(posCoord1.Y);
                        return 1;
                    }
                }
            }
        }

        /// <summary>
        /// This overload is not part of IComparer&lt;Position&gt;; it compares the positions of the
        /// contents' wells using this comparer's settings.
        /// </summary>
        public int Compare(Content content1, Content content2)
        {
            return Compare(content1.Well.Position, content2.Well.Position);
        }

        /// <summary>
        /// Plates with different display coordinates are ordered by that coordinate alone, whatever
        /// the positions' own coordinates are.
        /// </summary>
        public static int ComparePos(Position pos1, Position pos2)
        {
            // Position at the same plate.
            if (pos1.Plate.DisplayCoordinate == pos2.Plate.DisplayCoordinate)
            {
                // Both positions share a plate display coordinate here, so the first position's
                // plate supplies the orientation and both directions.
                PositionComparer comparer = new PositionComparer(
                    pos1.Plate.PlateOrientation, pos1.Plate.VerticalDirection,
                    pos1.Plate.HorizontalDirection);
                return comparer.Compare(pos1, pos2);
            }
            // Position at different plates.
            return pos1.Plate.DisplayCoordinate.CompareTo(pos2.Plate.DisplayCoordinate);
        }

        /// <summary>
        /// Gives the same ordering for contents, using the positions of their wells.
        /// </summary>
        public static int ComparePos(Content content1, Content content2)
        {
            return ComparePos(content1.Well.Position, content2.Well.Position);
        }
    }
}
