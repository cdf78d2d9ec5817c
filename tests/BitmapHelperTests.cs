/*
 * Checks the pixel buffers that BitmapHelper's test image generators return. Each buffer is
 * compared as a row-major array against values worked out from the image size and the count
 * argument.
 */
using NationalInstruments.VisionCommon;
using Xunit;

namespace NationalInstruments.VisionCommon.Tests
{
    /// <summary>
    /// The pixel buffers behind BitmapHelper's test bitmaps.
    /// </summary>
    public class BitmapHelperTests
    {
        [Fact]
        public void GrayRampAddsColumnRowAndCountModulo256()
        {
            // Each pixel is column + row + count, so the 4 by 3 ramp with count 0 runs 0..3, then
            // 1..4, then 2..5.
            byte[] pixels = BitmapHelper.GenerateTestImageGray8(4, 3, 0);

            Assert.Equal(12, pixels.Length);
            Assert.Equal(new byte[] { 0, 1, 2, 3, 1, 2, 3, 4, 2, 3, 4, 5 }, pixels);
            // Column 260 of a 300 wide row wraps to 260 mod 256 = 4.
            Assert.Equal(4, BitmapHelper.GenerateTestImageGray8(300, 1, 0)[260]);
            // Index 5 is row 1, column 1, so with count 5 the value is 1 + 1 + 5 = 7.
            Assert.Equal(7, BitmapHelper.GenerateTestImageGray8(4, 3, 5)[5]);
        }

        [Fact]
        public void RgbaRampRepeatsTheGrayValueWithOpaqueAlpha()
        {
            byte[] pixels = BitmapHelper.GenerateTestImageRGBA(2, 2, 1);

            // With count 1 the 2 by 2 gray values are 1, 2, 2, 3, and each is written as three
            // equal bytes followed by 255.
            Assert.Equal(new byte[] { 1, 1, 1, 255, 2, 2, 2, 255, 2, 2, 2, 255, 3, 3, 3, 255 }, pixels);
        }

        [Fact]
        public void CheckerboardAlternatesBetween255And230()
        {
            byte[] pixels = BitmapHelper.GenerateCheckerboardTestImageGray8(3, 2);

            // The two rows are 255, 230, 255 and then 230, 255, 230, so neighbouring pixels differ
            // in both directions.
            Assert.Equal(new byte[] { 255, 230, 255, 230, 255, 230 }, pixels);
        }
    }
}
