// Stands in for the WW.Math library (not served): a line segment between two points.
using System;

namespace WW.Math.Geometry
{
    /// <summary>
    /// A line segment between two points.
    /// </summary>
    [Serializable]
    public class Segment2D
    {
        private readonly Point2D _start;
        private readonly Point2D _end;

        public Segment2D(Point2D start, Point2D end)
        {
            _start = start;
            _end = end;
        }

        public Point2D Start
        {
            get { return _start; }
        }

        public Point2D End
        {
            get { return _end; }
        }

        /// <summary>
        /// True when the two segments have at least one point in common; touching end points and
        /// overlapping collinear segments count.
        /// </summary>
        public static bool Intersects(Segment2D a, Segment2D b)
        {
            if (a == null)
                throw new ArgumentNullException("a");
            if (b == null)
                throw new ArgumentNullException("b");

            double d1 = Cross(b._start, b._end, a._start);
            double d2 = Cross(b._start, b._end, a._end);
            double d3 = Cross(a._start, a._end, b._start);
            double d4 = Cross(a._start, a._end, b._end);

            // The end points of each segment lie strictly on both sides of the other one.
            if (((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) &&
                ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0)))
            {
                return true;
            }

            // An end point on the other segment (this also covers collinear overlaps).
            if (d1 == 0 && OnSegment(b._start, b._end, a._start)) return true;
            if (d2 == 0 && OnSegment(b._start, b._end, a._end)) return true;
            if (d3 == 0 && OnSegment(a._start, a._end, b._start)) return true;
            if (d4 == 0 && OnSegment(a._start, a._end, b._end)) return true;

            return false;
        }

        /// <summary>
        /// Z component of (q - p) x (r - p): positive when r lies left of the line p-q.
        /// </summary>
        private static double Cross(Point2D p, Point2D q, Point2D r)
        {
            return (q.X - p.X) * (r.Y - p.Y) - (q.Y - p.Y) * (r.X - p.X);
        }

        /// <summary>
        /// For a point r on the line p-q: whether it lies within the bounding box of p and q.
        /// </summary>
        private static bool OnSegment(Point2D p, Point2D q, Point2D r)
        {
            return r.X >= System.Math.Min(p.X, q.X) && r.X <= System.Math.Max(p.X, q.X) &&
                   r.Y >= System.Math.Min(p.Y, q.Y) && r.Y <= System.Math.Max(p.Y, q.Y);
        }
    }
}
