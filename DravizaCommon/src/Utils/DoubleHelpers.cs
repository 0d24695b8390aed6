using System;

namespace Draviza.Common.Utils
{
    /// <summary>
    /// Compares doubles with a tolerance, so that rounding noise does not decide a comparison.
    /// </summary>
    public static class DoubleHelpers
    {
        public const double Epsilon = 1e-9;

        public static bool IsLess(double value, double other)
        {
            return value < other - Epsilon;
        }

        public static bool IsGreater(double value, double other)
        {
            return value > other + Epsilon;
        }
    }
}
