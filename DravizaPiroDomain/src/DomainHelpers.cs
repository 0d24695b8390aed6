using System;
using Draviza.Common.Utils;

namespace Draviza.Piro.Domain
{
    public static class DomainHelpers
    {

        /// <summary>
        /// Method to achieve validity in range
        /// </summary>
        /// <param name="value">The value to be verified</param>
        /// <param name="min">Minimum Value of Range</param>
        /// <param name="max"> Maximum Value of Range</param>
        /// <param name="old">Old Value</param>
        public static int SetValueInRange(Int32 value, Int32 min, Int32 max, Int32 old)
        {
            if (value < min)
            {
                return old;
            }

            if (value > max)
            {
                return old;
            }
            return value;

        }

        /// <summary>
        /// Method to achieve validity in range
        /// </summary>
        /// <param name="value">The value to be verified</param>
        /// <param name="min">Minimum Value of Range</param>
        /// <param name="max"> Maximum Value of Range</param>
        /// <param name="old">Old Value</param>
        public static double SetValueInRange(Double value, Double min, Double max, Double old)
        {
            // The checks go through DoubleHelpers so that the bound comparisons follow its
            // tolerance rules, not raw floating-point comparison.
            if (DoubleHelpers.IsLess(value, min))
            {
                return old;
            }

            if (DoubleHelpers.IsGreater(value, max))
            {
                return old;
            }
            return value;

        }

        /// <summary>
        /// Method to transform a coordinate (whichs value is zero at the tip end height) to a pump coordiante (with value zero at pump height)
        /// </summary>
        /// <param name="sourceIntValue">an int where value zero is tip end height</param>
        /// <param name="tip">the tip used to transform</param>
        /// <returns>a new int which refers to the robot coordinate system</returns>
        public static int toPumpCoordinate(this int sourceIntValue, Tip tip)
        {
            return tip.GetRobotPumpHeightForTipEndHeight(sourceIntValue);
        }

        /// <summary>
        /// Method to transform a coordinate (whichs value is zero at the pump height) to a tip end coordiante (with value zero at tip end height)
        /// </summary>
        /// <param name="sourceIntValue">an int where value zero is pump height</param>
        /// <param name="tip">the tip used to transform</param>
        /// <returns>a new int which refers to the tip end coordinate system</returns>
        public static int toTipEndCoordinate(this int sourceIntValue, Tip tip)
        {
            return tip.GetRobotTipEndHeightForPumpHeight(sourceIntValue);
        }

    }
}
