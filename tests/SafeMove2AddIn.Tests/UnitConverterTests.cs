/*
 * Verifies angle and length conversions in both directions, each exact to 12 decimal places.
 */
using SafeMove2AddIn;
using Xunit;

namespace SafeMove2AddIn.Tests
{
    public class UnitConverterTests
    {
        [Fact]
        public void ConvertsAnglesAndLengthsBetweenControllerAndStationUnits()
        {
            Assert.Equal(System.Math.PI / 2, UnitConverter.ConvertDegreesToRadians(90), 12);
            Assert.Equal(180, UnitConverter.ConvertRadiansToDegrees(System.Math.PI), 12);
            Assert.Equal(0.25, UnitConverter.ConvertMilliMeterToMeter(250), 12);
            // Converting 0.25 m back must restore the 250 mm of the line above.
            Assert.Equal(250, UnitConverter.ConvertMeterToMilliMeter(0.25), 12);
        }
    }
}
