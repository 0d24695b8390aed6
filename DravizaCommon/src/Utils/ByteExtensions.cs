namespace Draviza.Common.Utils
{
    /// <summary>
    /// Bit access on a byte; bit 0 is the lowest bit, a range is given by its first bit and its
    /// number of bits (bits past bit 7 count as zero).
    /// </summary>
    public static class ByteExtensions
    {
        public static bool GetBit(this byte value, int bit)
        {
            return ((value >> bit) & 1) == 1;
        }

        public static byte SetBit(this byte value, int bit, bool state)
        {
            return state ? (byte)(value | (1 << bit)) : (byte)(value & ~(1 << bit));
        }

        public static byte GetBitRange(this byte value, int firstBit, int bitCount)
        {
            return (byte)((value >> firstBit) & ((1 << bitCount) - 1));
        }

        public static byte SetBitRange(this byte value, int firstBit, int bitCount, byte rangeValue)
        {
            int mask = ((1 << bitCount) - 1) << firstBit;
            return (byte)((value & ~mask) | ((rangeValue << firstBit) & mask));
        }
    }
}
