namespace SafeMove2AddIn
{
    /// <summary>
    /// Helper class with unit converting functions.
    /// </summary>
    internal static class UnitConverter
    {
        /// <summary>
        /// Millimeters per meter.
        /// </summary>
        public const double MM_PER_METER = 1000.0;

        /// <summary>
        /// Converts degrees into radians.
        /// </summary>
        /// <param name="degrees">The degrees.</param>
        /// <returns>Radians.</returns>
        public static double ConvertDegreesToRadians(this double degrees)
        {
            // For example, 180 degrees gives PI and 90 degrees gives about 1.5708 radians.
            return degrees * System.Math.PI / 180;
        }

        /// <summary>
        /// Converts radians into degrees.
        /// </summary>
        /// <param name="radians">The radians.</param>
        /// <returns>Degrees.</returns>
        public static double ConvertRadiansToDegrees(double radians)
        {
            // Unlike the other three helpers, this is a plain static method, not an extension
            // method. For example, PI/2 gives 90.
            return radians * 180 / System.Math.PI;
        }

        /// <summary>
        /// Converts millimeter to meter.
        /// </summary>
        /// <param name="mm">The mm.</param>
        /// <returns>The meter value.</returns>
        public static double ConvertMilliMeterToMeter(this double mm)
        {
            // For example, 250 mm gives 0.25 m.
            return mm / MM_PER_METER;
        }

        /// <summary>
        /// Converts meter to millimeter.
        /// </summary>
        /// <param name="m">The m.</param>
        /// <returns>The millimeter value.</returns>
        public static double ConvertMeterToMilliMeter(this double m)
        {
            // For example, 1.2 m gives 1200 mm.
            return m * MM_PER_METER;
        }
    }
}
