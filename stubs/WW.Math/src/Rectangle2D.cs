// Stands in for the WW.Math library (not served): an axis-aligned rectangle given by two corners.
using System;

namespace WW.Math.Geometry
{
    /// <summary>
    /// An axis-aligned rectangle given by two opposite corners, kept as handed over.
    /// </summary>
    [Serializable]
    public class Rectangle2D
    {
        private readonly Point2D _corner1;
        private readonly Point2D _corner2;

        public Rectangle2D(double corner1X, double corner1Y, double corner2X, double corner2Y)
        {
            _corner1 = new Point2D(corner1X, corner1Y);
            _corner2 = new Point2D(corner2X, corner2Y);
        }

        public Point2D Corner1
        {
            get { return _corner1; }
        }

        public Point2D Corner2
        {
            get { return _corner2; }
        }
    }
}
