namespace NationalInstruments.VisionCommon
{
	/// <summary>
	/// Specifies the shape of the overlay.
	/// </summary>
	internal enum OverlayType
	{
		/// <summary>
		/// Indicates the overlay shape is a line.
		/// </summary>
		ShapeLine = 0,
		
		/// <summary>
		/// Indicates the overlay shape is a rectangle.
		/// </summary>
		ShapeRectangle,
		
		/// <summary>
		/// Indicates the overlay shape is an oval.
		/// </summary>
		ShapeOval,
		
		/// <summary>
		/// Indicates the overlay shape is a point.
		/// </summary>
		ShapePoint,
		
		/// <summary>
		/// Indicates the overlay shape is a polygon.
		/// </summary>
		ShapePolygon,
		
		/// <summary>
		/// Indicates the overlay shape is a polyline.
		/// </summary>
		ShapePolyLine,
		/// <summary>
		/// Indicates the overlay shape is an annulus.
		/// </summary>
		ShapeAnnulus,
		
        /// <summary>
        /// Indicates the overlay shape is a rotated rectangle.
        /// </summary>
        ShapeRotatedRectangle,
        
        /// <summary>
        /// Indicates the overlay is of a bitmap type, in which case 
        /// only the nonShapeData object is meaningful, cast as a BitmapOverlayData object.
        /// </summary>
        ShapeNone = -1,
        
        /// <summary>
        /// Indicates the overlay shape is an arc.
        /// </summary>
        ShapeArc = -2,
        
        /// <summary>
        /// Indicates the overlay shape is a cross.
        /// </summary>
        ShapeCross = -3,
		
		/// <summary>
		/// Indicates the overlay is text type, in which case 
		/// only the nonShapeData object is meaningful, cast as a TextOverlayData object.
		/// </summary>
		Text = 100,
		
		/// <summary>
		/// Indicates the overlay is an image type, in which case 
		/// only the nonShapeData object is meaningful, cast as a BitmapOverlayData object.
		/// </summary>
		Bitmap = 200
		
	}

    /// <summary>
    /// Indicates the style of the background of an <see cref= "IMAQ_W.Image">Image</see> displayed by a 
    /// <see cref="DisplayWindow">DisplayWindow</see>.
    /// </summary>
    public enum BackgroundFillStyle
    {
        /// <summary>
        /// Specifies the default style.
        /// </summary>
        Default = 0,

        /// <summary>
        /// Specifies Solid style.
        /// </summary>
        Solid = 1, 

        /// <summary>
        /// Specifies Hatch style.
        /// </summary>
        Hatch = 2 
    }

    /// <summary>
    /// Specifies the file type ids that the vision engine's IDC_SaveImage takes.
    /// </summary>
    internal enum FileType
    {
        /// <summary>
        /// Windows bitmap file.
        /// </summary>
        FileTypeBMP = 1,

        /// <summary>
        /// JPEG file.
        /// </summary>
        FileTypeJPEG,

        /// <summary>
        /// JPEG 2000 file.
        /// </summary>
        FileTypeJPEG2000,

        /// <summary>
        /// PNG file.
        /// </summary>
        FileTypePNG,

        /// <summary>
        /// PNG file that also holds the vision information of the image.
        /// </summary>
        FileTypePNGWithVisionInfo,

        /// <summary>
        /// TIFF file.
        /// </summary>
        FileTypeTIFF
    }
}
