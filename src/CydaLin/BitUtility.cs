namespace CydaLin
{
    /// <summary>
    /// Bit helpers on the packed masks (block states, directions, marching-square tiles); each
    /// returns the changed value rather than changing it in place.
    /// </summary>
    public static class BitUtility
    {
        public static int SetBit(this int value, int bit, bool set)
        {
            return set ? value | (1 << bit) : value & ~(1 << bit);
        }

        public static bool GetBit(this int value, int bit)
        {
            return (value & (1 << bit)) != 0;
        }

        public static bool GetBit(this sbyte value, int bit)
        {
            return (value & (1 << bit)) != 0;
        }

        /// <summary>
        /// The bits from start (included) to end (left out), shifted down to bit 0.
        /// </summary>
        public static int GetBitRange(this int value, int start, int end)
        {
            return (value >> start) & ((1 << (end - start)) - 1);
        }

        public static sbyte SetBit1(this sbyte value, int bit)
        {
            return (sbyte)(value | (1 << bit));
        }

        public static byte SetBit1(this byte value, int bit)
        {
            return (byte)(value | (1 << bit));
        }
    }
}
