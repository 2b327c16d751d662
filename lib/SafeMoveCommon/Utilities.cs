/*
 * Holds a generic clamp for any IComparable value.
 */
using System;

namespace SafeMoveCommon
{
    public static class Utilities
    {
        /// <summary>Clamps <paramref name="value"/> into [<paramref name="min"/>, <paramref name="max"/>].</summary>
        public static T LimitValue<T>(T min, T max, T value) where T : IComparable<T>
        {
            if (value.CompareTo(min) < 0)
                return min;
            // Example: LimitValue(0, 10, 12) passes the min test and returns 10 here, while 7
            // falls through unchanged.
            if (value.CompareTo(max) > 0)
                return max;
            return value;
        }
    }
}
