// Stand-in for RobotStudio's SDK: quantities and the measuring units they are shown in (SI to display units).
using System;
using System.Globalization;

namespace RobotStudio.API.Internal
{
    /// <summary>A physical quantity; values are kept in SI and shown in its active measuring unit.</summary>
    public class QuantityEx
    {
        private QuantityEx(MeasuringUnit unit)
        {
            ActiveMeasuringUnit = unit;
        }

        public static QuantityEx None { get; } = new QuantityEx(new MeasuringUnit("", 1.0));
        public static QuantityEx Length { get; } = new QuantityEx(new MeasuringUnit("mm", 1000.0));
        public static QuantityEx Angle { get; } = new QuantityEx(new MeasuringUnit("deg", 180.0 / Math.PI));
        public static QuantityEx Velocity { get; } = new QuantityEx(new MeasuringUnit("mm/s", 1000.0));
        public static QuantityEx AngularVelocity { get; } = new QuantityEx(new MeasuringUnit("deg/s", 180.0 / Math.PI));

        public MeasuringUnit ActiveMeasuringUnit { get; }
    }

    /// <summary>A display unit: display value = SI value * factor.</summary>
    public class MeasuringUnit
    {
        private readonly double factor;

        internal MeasuringUnit(string displayName, double factor)
        {
            DisplayName = displayName;
            this.factor = factor;
        }

        public string DisplayName { get; }

        public double ConvertFromSI(double value) => value * factor;

        /// <summary>The value in this unit with two decimals, in the current culture.</summary>
        public string ConvertFromSIToDisplayString(double value) => ConvertFromSI(value).ToString("0.00", CultureInfo.CurrentCulture);

        /// <summary>Parses a number in this unit (current culture) and returns it in SI; throws FormatException if it is not a number.</summary>
        public double ConvertToSIFromDisplayString(string value) => double.Parse(value.Trim(), NumberStyles.Float, CultureInfo.CurrentCulture) / factor;
    }
}
