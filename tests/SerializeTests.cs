/*
 * Checks how the UserDefinedPalette text is read into RGB arrays and written back. It also covers
 * the results for empty, null and malformed input.
 */
using System;
using NationalInstruments.VisionCommon;
using Xunit;

namespace NationalInstruments.VisionCommon.Tests
{
    /// <summary>
    /// The user palette strings of DisplayControl's UserDefinedPalette properties.
    /// </summary>
    public class SerializeTests
    {
        [Fact]
        public void DeserializeUserDefinedPaletteReadsEachColour()
        {
            // Colours are separated by ':' and their components by ';' in red, green, blue order.
            RGB[] palette = Serialize.DeserializeUserDefinedPalette("1;2;3:4;5;6");

            Assert.Equal(2, palette.Length);
            Assert.Equal(new byte[] { 1, 2, 3 }, new[] { palette[0].Red, palette[0].Green, palette[0].Blue });
            Assert.Equal(new byte[] { 4, 5, 6 }, new[] { palette[1].Red, palette[1].Green, palette[1].Blue });
        }

        [Fact]
        public void SerializedPaletteReadsBackEqual()
        {
            RGB[] palette = { new RGB { Red = 255, Green = 0, Blue = 7 }, new RGB { Red = 1, Green = 2, Blue = 3 } };

            string serialized = Serialize.SerializeUserDefinedPalette(palette);

            // The writer uses plain decimal numbers with no padding and no trailing separator.
            Assert.Equal("255;0;7:1;2;3", serialized);
            Assert.Equal(palette, Serialize.DeserializeUserDefinedPalette(serialized));
        }

        [Fact]
        public void EmptyPaletteStringGivesNoColours()
        {
            Assert.Empty(Serialize.DeserializeUserDefinedPalette(""));
            // A null string gives an empty palette, just as an empty string does.
            Assert.Empty(Serialize.DeserializeUserDefinedPalette(null));
            Assert.Equal("", Serialize.SerializeUserDefinedPalette(new RGB[0]));
        }

        [Fact]
        public void MalformedPaletteStringThrows()
        {
            // A component above 255 does not fit a byte, so reading it throws OverflowException
            // instead of being clamped.
            Assert.Throws<OverflowException>(() => Serialize.DeserializeUserDefinedPalette("1;2;256"));
            // A colour with only two components fails when the third is read.
            Assert.Throws<IndexOutOfRangeException>(() => Serialize.DeserializeUserDefinedPalette("1;2"));
        }
    }
}
