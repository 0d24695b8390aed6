#region

using System;
using System.Collections.Generic;

using WW.Math;
using WW.Math.Geometry;

#endregion

namespace Draviza.Piro.Domain.Elevation
{
    /// <summary>
    /// Represents the limits of a elevation with a circle.
    /// </summary>
    [Serializable]
    public class PlateElevationCircle : PlateElevation
    {
        #region Fields

        private readonly Circle2D _circle2D;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the PlateElevationCircle class.
        /// </summary>
        /// <param name="circle2D">The circle as inner limit of the elevation, relative to the plate.</param>
        /// <param name="height">Height of this elevation in pipetting field.</param>
        public PlateElevationCircle(Circle2D circle2D, int height)
            : base(height)
        {
            _circle2D = circle2D;
        }

        #endregion

        /// <summary>
        /// Determines whether a transport line segment touches the elevation circle, i.e. passes
        /// the centre at a distance not greater than the radius.
        /// </summary>
        public override bool Intersects(List<Segment2D> transportLineSegments, FluidPlate fluidPlate)
        {
            // The centre is made global in the same way as the corners of a rectangle elevation.
            double centerX = fluidPlate.GlobalCoordinates.X - fluidPlate.BasePlate.RefX + _circle2D.Center.X;
            double centerY = fluidPlate.GlobalCoordinates.Y - fluidPlate.BasePlate.RefY + _circle2D.Center.Y;

            foreach (Segment2D segment in transportLineSegments)
            {
                if (GetDistance(segment.Start, segment.End, centerX, centerY) <= _circle2D.Radius)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Distance of the point (x, y) from the segment start-end.
        /// </summary>
        private static double GetDistance(Point2D start, Point2D end, double x, double y)
        {
            double dx = end.X - start.X;
            double dy = end.Y - start.Y;
            double lengthSquared = dx * dx + dy * dy;

            // Projection of the point onto the segment, clamped to its end points.
            double t = 0;
            if (lengthSquared > 0)
            {
                t = ((x - start.X) * dx + (y - start.Y) * dy) / lengthSquared;
                t = Math.Max(0, Math.Min(1, t));
            }

            double nearestX = start.X + t * dx;
            double nearestY = start.Y + t * dy;

            return Math.Sqrt((x - nearestX) * (x - nearestX) + (y - nearestY) * (y - nearestY));
        }

        /// <summary>
        /// Gets the circle as the inner limit of the elevation.
        /// </summary>
        public Circle2D Circle
        {
            get
            {
                return _circle2D;
            }
        }
    }
}
