// Stands in for the WW.Math library (not served): a circle given by centre and radius.
using System;

namespace WW.Math.Geometry
{
    /// <summary>
    /// A circle given by its centre and radius.
    /// </summary>
    [Serializable]
    public class Circle2D
    {
        private readonly Point2D _center;
        private readonly double _radius;

        public Circle2D(double centerX, double centerY, double radius)
        {
            _center = new Point2D(centerX, centerY);
            _radius = radius;
        }

        public Point2D Center
        {
            get { return _center; }
        }

        public double Radius
        {
            get { return _radius; }
        }
    }
}
