/*
 * Bit-count helpers; OnlyOneBitSet is true only when exactly one bit is set, so zero gives false.
 */
using UnityEngine;

namespace Assets.Scripts.Utils
{
    public class BitmaskUtil
    {
        public static bool OnlyOneBitSet(int mask)
        {
            return CountSetBits(mask) == 1;
        }

        public static int CountSetBits(int mask)
        {
            // Parallel bit count: sums bits in pairs, then nibbles; multiplying by 0x1010101
            // gathers the byte sums into the top byte, e.g. 0b1011 yields 3.
            mask = mask - ((mask >> 1) & 0x55555555);
            mask = (mask & 0x33333333) + ((mask >> 2) & 0x33333333);
            return (((mask + (mask >> 4)) & 0xF0F0F0F) * 0x1010101) >> 24;
        }
    }
}
