// Stands in for the WW.Math library (not served): the 2D point that Piro uses.
using System;

namespace WW.Math
{
    /// <summary>
    /// A point in the plane.
    /// </summary>
    [Serializable]
    public struct Point2D
    {
        public double X;
        public double Y;

        public Point2D(double x, double y)
        {
            X = x;
            Y = y;
        }

        public override string ToString()
        {
            return "(" + X + ", " + Y + ")";
        }
    }
}
