/*
 * Mutable holder for a single integer Z value, set in the constructor and changeable through Z.
 */
namespace Draviza.Piro.RobotService
{
    public class PositionZ
    {
        int _z;

        public PositionZ(int z)
        {
            _z = z;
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
    }
}
