#region

using System.Collections.Generic;

using WW.Math;
using WW.Math.Geometry;

#endregion

namespace Draviza.Piro.Domain.Elevation
{
    /// <summary>
    /// Represents the limits of a elevation with a rectangle.
    /// </summary>
    public class PlateElevationRectangle : PlateElevation
    {
        #region Fields

        private readonly Rectangle2D _rectangle2D;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the PlateElevationRectangle class.
        /// </summary>
        /// <param name="rectangle2D">The rectangle2D as inner limit of the elevation.</param>
        /// <param name="height">Height of this elevation in pipetting field.</param>
        public PlateElevationRectangle(Rectangle2D rectangle2D, int height)
            : base(height)
        {
            _rectangle2D = rectangle2D;
        }

        #endregion

        /// <summary>
        /// Determines whether transport line segments intersect with the elevation rectangle.
        /// </summary>
        /// <param name="transportLineSegments">The transport line segments to be proved.</param>
        /// <param name="fluidPlate">The fluid plate on which the elevation is specified.</param>
        /// <returns>True, if transport line segments intersect with the elevation rectangle.
        /// Otherwise, false.</returns>
        public override bool Intersects(List<Segment2D> transportLineSegments, FluidPlate fluidPlate)
        {
            // Get edges of elevation as line segments.
            List<Segment2D> globalRectangleSegments = GetLineSegmentsOfGlobalRectangle(fluidPlate);

            // Check if one of global rectangle segments intersects a transport line segment.
            foreach (Segment2D transportLineSegment in transportLineSegments)
            {
                foreach (Segment2D segment in globalRectangleSegments)
                {
                    if (Segment2D.Intersects(segment, transportLineSegment))
                    {
                        // If one segment intersects, the elevation intersects a transport line segment. Stop checking.
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Gets global coordinates of rectangle as line segments.
        /// </summary>
        /// <param name="fluidPlate">The fluid plate which the elevation is defined on.</param>
        /// <returns>A list of segments defining the four sides of the rectangle.</returns>
        private List<Segment2D> GetLineSegmentsOfGlobalRectangle(FluidPlate fluidPlate)
        {
            // Get rectangle with global coordinates.
            Rectangle2D rectangle = GetElevationRectangleWithGlobalCoordinates(fluidPlate);

            // Get corner points of rectangle to be able establish line segments.
            Point2D corner1 = new Point2D(rectangle.Corner1.X, rectangle.Corner1.Y);
            // The other two corners mix the X and Y of the stored corners so the four edges close
            // in order 1-2-3-4-1.
            Point2D corner2 = new Point2D(rectangle.Corner2.X, rectangle.Corner1.Y);
            Point2D corner3 = new Point2D(rectangle.Corner2.X, rectangle.Corner2.Y);
            Point2D corner4 = new Point2D(rectangle.Corner1.X, rectangle.Corner2.Y);

            return new List<Segment2D>{new Segment2D(corner1, corner2), new Segment2D(corner2, corner3), new Segment2D(corner3, corner4), new Segment2D(corner4, corner1)};
        }

        /// <summary>
        /// Gets rectangle with global coordinates.
        /// </summary>
        /// <param name="fluidPlate">Fluid plate on which the elevation is defined.</param>
        /// <returns>The elevation with global coordinates.</returns>
        private Rectangle2D GetElevationRectangleWithGlobalCoordinates(FluidPlate fluidPlate)
        {
            // The plate position is made relative to the base plate reference point, e.g. plate at
            // X 120 with RefX 20 and a corner at 5 gives 105.
            double fluidPlateGlobalCoordinateX = fluidPlate.GlobalCoordinates.X - fluidPlate.BasePlate.RefX;
            double fluidPlateGlobalCoordinateY = fluidPlate.GlobalCoordinates.Y - fluidPlate.BasePlate.RefY;

            double corner1X = fluidPlateGlobalCoordinateX + _rectangle2D.Corner1.X;
            double corner1Y = fluidPlateGlobalCoordinateY + _rectangle2D.Corner1.Y;
            double corner2X = fluidPlateGlobalCoordinateX + _rectangle2D.Corner2.X;
            double corner2Y = fluidPlateGlobalCoordinateY + _rectangle2D.Corner2.Y;

            return new Rectangle2D(corner1X, corner1Y, corner2X, corner2Y);
        }

        /// <summary>
        /// Gets the rectangle as the inner limit of the elevation.
        /// </summary>
        public Rectangle2D Rectangle
        {
            get
            {
                return _rectangle2D;
            }
        }
    }
}
