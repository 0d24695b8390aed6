/*
 * Mutable integer X, Y and Z position that converts to the domain Coordinates3D and down to a
 * PositionXY. It can be built from three ints, a Coordinates3D, another PositionXYZ, or a
 * two-dimensional Coordinates plus a separate Z.
 */
namespace Draviza.Piro.RobotService
{
    using Draviza.Piro.Domain;

    public class PositionXYZ
    {
        int _x;
        int _y;
        int _z;

        public PositionXYZ(int x, int y, int z)
        {
            _x = x;
            _y = y;
            _z = z;
        }

        public PositionXYZ(Coordinates3D c3D)
        {
            _x = c3D.X;
            _y = c3D.Y;
            _z = c3D.Z;
        }

        /// <summary>
        /// Copies the three int values, so later setter calls on either object leave the other
        /// unchanged.
        /// </summary>
        public PositionXYZ(PositionXYZ position)
        {
            _x = position.X;
            _y = position.Y;
            _z = position.Z;
        }

        /// <summary>
        /// X and Y come from the two-dimensional coordinates, and Z is supplied separately.
        /// </summary>
        public PositionXYZ(Coordinates xYCoordinates, int z)
        {
            _x = xYCoordinates.X;
            _y = xYCoordinates.Y;
            _z = z;
        }

        public int X
        {
            get
            {
                return _x;
            }

            set
            {
                _x = value;
            }
        }

        public int Y
        {
            get
            {
                return _y;
            }

            set
            {
                _y = value;
            }
        }

        public int Z
        {
            get
            {
                return _z;
            }

            set
            {
                _z = value;
            }
        }

        public Coordinates3D ToCoordinates3D()
        {
            return new Coordinates3D(this.X, this.Y, this.Z);
        }

        /// <summary>
        /// Z is dropped, and the result is a new object.
        /// </summary>
        public PositionXY ToPositionXY()
        {
            return new PositionXY(this.X, this.Y);
        }

        /// <summary>
        /// For example, X 1, Y 2 and Z 3 give X: 1, Y: 2, Z: 3.
        /// </summary>
        public override string ToString()
        {
            return "X: " + this.X + ", Y: " + this.Y + ", Z: " + this.Z;
        }
    }
}
