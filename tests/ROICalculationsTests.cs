/*
 * Checks how angles are wrapped into [0, 360) and how the smaller angle between two directions is
 * found.
 */
using Xunit;

namespace NationalInstruments.VisionCommon.Tests
{
    /// <summary>
    /// The angle rules that the annulus and rotated rectangle ROIs rest on.
    /// </summary>
    public class ROICalculationsTests
    {
        [Fact]
        public void AnglesAreBroughtInto360AndComparedTheShortWay()
        {
            Assert.Equal(330.0, ROICalculations.CoerceDegreesTo360(-30.0));
            Assert.Equal(5.0, ROICalculations.CoerceDegreesTo360(725.0), 9);
            Assert.Equal(0.0, ROICalculations.CoerceDegreesTo360(-720.0));
            // -1e-15 plus 360 rounds to exactly 360, and the second check then brings it back to
            // 0.
            Assert.Equal(0.0, ROICalculations.CoerceDegreesTo360(-1e-15));

            Assert.Equal(20.0, ROICalculations.DifferenceOfAngles(350.0, 10.0));
            Assert.Equal(20.0, ROICalculations.DifferenceOfAngles(10.0, 350.0));
            // 90 minus 270 wraps to 180, which is not above 180, so it is kept as the answer.
            Assert.Equal(180.0, ROICalculations.DifferenceOfAngles(90.0, 270.0));
        }
    }
}
