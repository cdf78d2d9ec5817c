using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace NationalInstruments.VisionCommon
{
    /// <summary>
    /// Builds the palettes that BitmapHelper applies to indexed images, and the native copy of a
    /// user palette for 16 bit images.
    /// </summary>
    internal static class PaletteHelper
    {
        /// <summary>
        /// Number of entries in an 8 bit palette.
        /// </summary>
        private const int PALETTE_SIZE = 256;

        /// <summary>
        /// Stops of the temperature palette: position in [0, 1], then red, green and blue.
        /// </summary>
        private static readonly double[][] TemperatureStops =
        {
            new double[] { 0.0, 0, 0, 0 },
            new double[] { 0.3125, 255, 0, 0 },
            new double[] { 0.75, 255, 255, 0 },
            new double[] { 0.84375, 255, 255, 255 },
            new double[] { 1.0, 0, 0, 255 }
        };

        /// <summary>
        /// Gets the 256 colour palette of a standard palette type, as PaletteType describes it.
        /// </summary>
        /// <param name="paletteType">Binary, Gradient, Rainbow or Temperature.</param>
        /// <returns>The palette.</returns>
        internal static BitmapPalette GetPalette(PaletteType paletteType)
        {
            List<Color> colors = new List<Color>(PALETTE_SIZE);

            for (int index = 0; index < PALETTE_SIZE; index++)
            {
                double value = index / (double)(PALETTE_SIZE - 1);

                switch (paletteType)
                {
                    case PaletteType.Binary:
                        // 0 is black and every other value is white.
                        colors.Add(index == 0 ? Colors.Black : Colors.White);
                        break;
                    case PaletteType.Gradient:
                        // From black at 0 to red at 1.
                        colors.Add(Color.FromRgb((byte)index, 0, 0));
                        break;
                    case PaletteType.Rainbow:
                        // One turn of hue, so both 0 and 1 are red and magenta comes just before 1.
                        colors.Add(FromHue(value * 360.0));
                        break;
                    case PaletteType.Temperature:
                        colors.Add(FromStops(TemperatureStops, value));
                        break;
                    default:
                        throw new ArgumentException("No standard palette for " + paletteType, "paletteType");
                }
            }

            return new BitmapPalette(colors);
        }

        /// <summary>
        /// Creates a 256 colour palette from a user palette. Entries past 256 are dropped and
        /// missing entries are black.
        /// </summary>
        /// <param name="userPalette">The user palette.</param>
        /// <returns>The palette.</returns>
        internal static BitmapPalette CreateUserPalette(RGB[] userPalette)
        {
            List<Color> colors = new List<Color>(PALETTE_SIZE);

            for (int index = 0; index < PALETTE_SIZE; index++)
            {
                if (index < userPalette.Length)
                {
                    colors.Add(Color.FromRgb(userPalette[index].Red, userPalette[index].Green, userPalette[index].Blue));
                }
                else
                {
                    colors.Add(Colors.Black);
                }
            }

            return new BitmapPalette(colors);
        }

        /// <summary>
        /// Copies a user palette to one block of unmanaged memory, entry after entry, for the
        /// native writer of 16 bit images. The caller frees it with Marshal.FreeHGlobal.
        /// </summary>
        /// <param name="userPalette">The user palette.</param>
        /// <returns>The unmanaged block.</returns>
        internal static IntPtr ConvertUserPalette16ToNative(RGB[] userPalette)
        {
            int entrySize = Marshal.SizeOf(typeof(RGB));
            IntPtr nativePalette = Marshal.AllocHGlobal(userPalette.Length * entrySize);

            for (int index = 0; index < userPalette.Length; index++)
            {
                Marshal.StructureToPtr(userPalette[index], nativePalette + (index * entrySize), false);
            }

            return nativePalette;
        }

        /// <summary>
        /// Gets the fully saturated, full brightness colour of a hue in degrees.
        /// </summary>
        private static Color FromHue(double hue)
        {
            double sector = (hue % 360.0) / 60.0;
            byte rising = (byte)Math.Round(255 * (sector - Math.Floor(sector)));
            byte falling = (byte)(255 - rising);

            switch ((int)sector)
            {
                case 0:
                    return Color.FromRgb(255, rising, 0);
                case 1:
                    return Color.FromRgb(falling, 255, 0);
                case 2:
                    return Color.FromRgb(0, 255, rising);
                case 3:
                    return Color.FromRgb(0, falling, 255);
                case 4:
                    return Color.FromRgb(rising, 0, 255);
                default:
                    return Color.FromRgb(255, 0, falling);
            }
        }

        /// <summary>
        /// Interpolates linearly between the two stops that enclose the value.
        /// </summary>
        private static Color FromStops(double[][] stops, double value)
        {
            int upper = 1;
            while (upper < stops.Length - 1 && value > stops[upper][0])
            {
                upper++;
            }

            double[] low = stops[upper - 1];
            double[] high = stops[upper];
            double fraction = (value - low[0]) / (high[0] - low[0]);

            return Color.FromRgb(
                (byte)Math.Round(low[1] + ((high[1] - low[1]) * fraction)),
                (byte)Math.Round(low[2] + ((high[2] - low[2]) * fraction)),
                (byte)Math.Round(low[3] + ((high[3] - low[3]) * fraction)));
        }
    }
}
