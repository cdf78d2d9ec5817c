using System;
using System.Runtime.InteropServices;

namespace NationalInstruments.VisionCommon
{
	/// <summary>
	/// Atomic pixel data type, Vision analysis functions pass a pixel in different formats.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
	public struct PixelInfo
	{//not the real shape, but for marshalling only - these floats are really temporary structures
		/// <summary>
		/// Four floats with 8-byte packing make a 16-byte block. Only the size and layout matter
		/// for marshalling, and the meaning of the fields depends on the pixel format.
		/// </summary>
		internal float field1;
		internal float field2;
		internal float field3;
		internal float field4;
	};

	/// <summary>
	/// Information about an image.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 8)]
	public struct ImageInfo 
	{

		/// <summary>
		/// Width of the image in pixels.
		/// </summary>
		public int imageWidth;

		/// <summary>
		/// Height of the image in pixels.
		/// </summary>
		public int imageHeight;
		
		/// <summary>
		/// Length of rows beginning in pixels.
		/// Stride is also known as Pitch.
		/// Typically imageStride is equal to imageWidth rounded to a multiple of 4, but it can be larger in extreme cases, like when removing
		/// image region at image origin, etc.
		/// </summary>
		public int imageStride;

		/// <summary>
		/// Type of iamge data.
		/// </summary>
		public ImageType imageType;
	}

    /// <summary>
    /// RGB color represented by an 8-bit wide channels.  
    /// </summary>
    public struct RGB
    {
        /// <summary>
        /// Gets or sets the red component.
        /// </summary>
        /// <seealso cref="RGB"/>
        public byte Red;

        /// <summary>
        /// Gets or sets the green component.
        /// </summary>
        /// <seealso cref="RGB"/>
        public byte Green;

        /// <summary>
        /// Gets or sets the blue component.
        /// </summary>
        /// <seealso cref="RGB"/>
        public byte Blue;
    }

    /// <summary>
    /// Colour of an overlay, as native code stores it: one byte each for blue, green, red and alpha.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BgraColor
    {
        /// <summary>
        /// Blue component.
        /// </summary>
        public byte B;

        /// <summary>
        /// Green component.
        /// </summary>
        public byte G;

        /// <summary>
        /// Red component.
        /// </summary>
        public byte R;

        /// <summary>
        /// Alpha component.
        /// </summary>
        public byte Alpha;
    }

    /// <summary>
    /// Display mapping settings passed by value to native code when the image is written to the bitmap.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct DisplayMappingMarshallStruct
    {
        /// <summary>
        /// Initializes the settings with the given method and no range or shift.
        /// </summary>
        /// <param name="method">The display mapping method.</param>
        public DisplayMappingMarshallStruct(DisplayMappingConversionMethodChoice method)
        {
            displayMappingMethod = method;
            min = 0;
            max = 0;
            shift = 0;
        }

        /// <summary>
        /// The display mapping method.
        /// </summary>
        public DisplayMappingConversionMethodChoice displayMappingMethod;

        /// <summary>
        /// Value mapped to 0 by the given range methods.
        /// </summary>
        public int min;

        /// <summary>
        /// Value mapped to 255 by the given range methods.
        /// </summary>
        public int max;

        /// <summary>
        /// Number of bits shifted by the downshift method.
        /// </summary>
        public int shift;
    }
}
