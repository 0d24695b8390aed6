/*
 * Mutable integer X and Y pair, built either from two values or from the X and Y of a
 * Coordinates3D.
 */
namespace Draviza.Piro.RobotService
{
    using Draviza.Piro.Domain;

    public class PositionXY
    {
        int _x;
        int _y;

        public PositionXY(int x, int y)
        {
            _x = x;
            _y = y;
        }

        /// <summary>
        /// Only X and Y are copied, and the Z of the coordinates is dropped.
        /// </summary>
        public PositionXY(Coordinates3D coordinates3D)
        {
            _x = coordinates3D.X;
            _y = coordinates3D.Y;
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
    }
}
