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
            if (value.CompareTo(max) > 0)
                return max;
            return value;
        }
    }

    /// <summary>SafeMove unit conventions: the configuration holds mm and mm/s, the GUI m and m/s.</summary>
    public static class UnitConversionExtensions
    {
        public static double ConvertMilliMeterToMeter(this double mm)
        {
            return mm / 1000.0;
        }

        public static double ConvertMeterToMilliMeter(this double m)
        {
            return m * 1000.0;
        }

        public static double ConvertSafeMoveSpeedToSI(this double mmPerSecond)
        {
            return mmPerSecond / 1000.0;
        }
    }
}
