/*
 * Extension helpers convert joint positions and speeds between SafeMove units and SI units:
 * degrees and radians for rotating joints, millimetres and metres for the other joints. The
 * joint-aware methods ask the group's mechanism whether a joint rotates. Rotating results
 * converted to SafeMove units can be rounded to nine decimals.
 */
namespace SafeMove2AddIn.GUI.SafeMove_1.Utilities
{
    using SafeMoveConfigurations;
    using System;

    internal static class SafeMoveToSIUnitsConverter
    {
        /// <summary>
        /// A joint not contained in the group is returned unchanged.
        /// </summary>
        public static double ConvertJointValueToSI(this SafeMoveBase.ViewModels.MechanicalUnitGroupViewModel mechanicalUnitGroup, int jointId, double value)
        {
            if (!mechanicalUnitGroup.ContainsJoint(jointId))
            {
                return value;
            }

            if (mechanicalUnitGroup.GetMechanism(jointId).IsRotatingJoint(jointId))
            {
                return UnitConverter.ConvertDegreesToRadians(value);
            }
            return UnitConverter.ConvertMilliMeterToMeter(value);
        }

        /// <summary>
        /// Unlike the reverse conversion, this does not check ContainsJoint before calling
        /// GetMechanism. Only the degrees result is rounded; millimetres are returned as computed.
        /// </summary>
        public static double ConvertSIJointValueToSafeMove(this SafeMoveBase.ViewModels.MechanicalUnitGroupViewModel mechanicalUnitGroup, int jointId, double value, bool roundOffToFloat = true)
        {
            if (mechanicalUnitGroup.GetMechanism(jointId).IsRotatingJoint(jointId))
            {
                double retVal = UnitConverter.ConvertRadiansToDegrees(value);
                if (roundOffToFloat)
                {
                    retVal = RoundToFloat(retVal);
                }
                return retVal;
            }
            return UnitConverter.ConvertMeterToMilliMeter(value);
        }

        internal static double ConvertSISpeedToSafeMove(this double speed)
        {
            return speed * UnitConverter.MM_PER_METER;
        }

        internal static double ConvertSafeMoveSpeedToSI(this double speed)
        {
            return speed / UnitConverter.MM_PER_METER;
        }

        /// <summary>
        /// A joint not contained in the group is returned unchanged. Linear speeds are divided by
        /// MM_PER_METER.
        /// </summary>
        internal static double ConvertSafeMoveJointSpeedToSI(this SafeMoveBase.ViewModels.MechanicalUnitGroupViewModel mechanicalUnitGroup, int jointId, double speed)
        {
            if (!mechanicalUnitGroup.ContainsJoint(jointId))
            {
                return speed;
            }

            if (mechanicalUnitGroup.GetMechanism(jointId).IsRotatingJoint(jointId))
            {
                return UnitConverter.ConvertDegreesToRadians(speed);
            }
            return ConvertSafeMoveSpeedToSI(speed);
        }

        internal static double ConvertSIJointSpeedToSafeMove(this SafeMoveBase.ViewModels.MechanicalUnitGroupViewModel mechanicalUnitGroup, int jointId, double speed , bool roundOffToFloat=true)
        {
            if (mechanicalUnitGroup.GetMechanism(jointId).IsRotatingJoint(jointId))
            {
                double retVal = UnitConverter.ConvertRadiansToDegrees(speed);
                if (roundOffToFloat)
                {
                    return RoundToFloat(retVal);
                }
                return retVal;
            }
            return ConvertSISpeedToSafeMove(speed);
        }

        /// <summary>
        /// Passes null through; any value is divided by MM_PER_METER.
        /// </summary>
        internal static double? ConvertSafeMoveSpeedToSI(double? minSpeed)
        {
            if (minSpeed.HasValue)
            {
                return ConvertSafeMoveSpeedToSI(minSpeed.Value);
            }
            return null;
        }

        /// <summary>
        /// Rounds to nine decimals, so 89.99999999998 becomes 90.
        /// </summary>
        internal static double RoundToFloat(double value)
        {
            return Math.Round(value, 9);
        }
    }
}
