namespace NationalInstruments.VisionCommon
{
	/// <summary>
	/// Specifies the drawing mode for the overlay's shapes.
	/// </summary>
	internal enum DrawMode
	{
		/// <summary>
		/// Outlines the shapes.
		/// </summary>
		DrawFrame = 0,
		
		/// <summary>
		/// Fills the interiors of the shapes with white pixel values.
		/// </summary>
		DrawFill,
		
		/// <summary>
		/// Fills the interiors of the shapes with gray pixel values.
		/// </summary>
		DrawGrayOutFill,
		
		/// <summary>
		/// Inverts the pixel intensities for the outlines of all shapes. Inverts the pixel intensities for the outlines for
        /// lines, rectangles, rings, rotated rectangles, and ovals.
		/// </summary>
		DrawInvertFrame,
		
		/// <summary>
		/// Inverts the pixel intensities for the fills of all shapes.
		/// </summary>
		DrawInvertFill
	}

	
}
