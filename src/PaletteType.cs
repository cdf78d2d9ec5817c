namespace NationalInstruments.VisionCommon
{
	/// <summary>
	/// Specifies the palette used in a grayscale image.
	/// </summary>
	public enum PaletteType
	{
		/// <summary>
		/// Gray palette.
        /// <para><img src="../Gray.png" /></para>
		/// 0.0 corresponds to black and 1.0 corresponds to white.
		/// </summary>
		Gray = 0,
		
        /// <summary>
		/// Binary palette.
        /// <para><img src="../Binary.png" /></para>
		/// Pixel values equal to 0.0 are displayed as black; all other pixel values are displayed as white.
		/// </summary>
		Binary,
		
        /// <summary>
		/// Gradient palette.
        /// <para><img src="../Gradient.png" /></para>
		/// 0.0 corresponds to black, 1.0 corresponds to red, and intermediate values correspond to colors between red and black.
		/// </summary>
		Gradient,
		
        /// <summary>
		/// Rainbow palette.
        /// <para><img src="../Rainbow.png" /></para>
		/// 0.0 corresponds to red and 1.0 corresponds to magenta. A pixel value of 0.0 or 1.0 is displayed as red.
		/// </summary>
		Rainbow,
		
		/// <summary>
		/// Temperature palette.
        /// <para><img src="../Temperature.png" /></para>
		/// 0.0 corresponds to black, 0.3125 corresponds to red, 0.75 corresponds to yellow, 0.84375 corresponds to white, and 1.0
		/// corresponds to blue.
		/// </summary>
		Temperature,
		
		/// <summary>
		/// User-defined palette.
        /// <para><img src="../User.png" /></para>
		/// Uses the User Defined Palette property to create a palette
		/// </summary>
		User,

        /// <summary>
        /// 16-bit binary palette.
        /// </summary>
        Binary16Bit,

		/// <summary>
		/// 16-bit gradient palette.
		/// </summary>
		Gradient16Bit,

		/// <summary>
		/// 16-bit rainbow palette.
		/// </summary>
		Rainbow16Bit,

		/// <summary>
		/// 16-bit temperature palette.
		/// </summary>
		Temperature16Bit,

        /// <summary>
        /// 16-bit user-defined palette.
        /// </summary>
        User16Bit
	}
}
