namespace NationalInstruments.VisionCommon
{    /// <summary>
	/// Specifies interactive tool in the toolbar.
	/// </summary>
	public enum ToolbarTool
	{
	    /// <summary>
	    /// This tool does not perform any action.
	    /// </summary>
	    None = 0,
	
		/// <summary>
		/// Zooms to the next zoom level.
		/// </summary>
		ZoomIn,
	
		/// <summary>
		/// Zooms to the previous zoom level.
		/// </summary>
		ZoomOut,
	
		/// <summary>
		/// Sets the current zoom level to be 100%.
		/// </summary>
		ZoomToOneHundred,
	
		/// <summary>
		/// Zooms to fit the visible portion of the current image.
		/// </summary>
		ZoomToFit,
	
		// Mouse cursor tool.
		/// <summary>
		/// Enable selection tool.
		/// </summary>
		Selection,
	
		/// <summary>
		/// Pan the image.
		/// </summary>
		Pan,
	
		/// <summary>
		/// Define a point-shaped ROI.
		/// </summary>
		PointROI,
	
		/// <summary>
		/// Define a line-shaped ROI.
		/// </summary>
		LineROI,
	
		/// <summary>
		/// Define a rectangle-shaped ROI.
		/// </summary>
		RectangleROI,
	
		/// <summary>
		/// Define a rotated rectangle-shaped ROI.
		/// </summary>
		RotatedRectangleROI,
	
		/// <summary>
		/// Define an open polyline-shaped ROI.
		/// </summary>
		PolylineROI,
	
		/// <summary>
		/// Define a closed polyline-shaped ROI.
		/// </summary>
		ClosedPolylineROI,
	
		/// <summary>
		/// Define an open freehand-shaped ROI.
		/// </summary>
		FreehandROI,
	
		/// <summary>
		/// Define a closed freehand-shaped ROI.
		/// </summary>
		ClosedFreehandROI,
	
		/// <summary>
		/// Define an ellipse-shaped ROI.
		/// </summary>
		EllipseROI,
	
		/// <summary>
		/// Define an annulus-shaped ROI.
		/// </summary>
		AnnulusROI,
	
		/// <summary>
		/// Clear the current ROI.
		/// </summary>
		ClearROI,
	
		/// <summary>
		/// Save the image.
		/// </summary>
		SaveImage,
	
		/// <summary>
		/// Zoom to a rectangular selection.
		/// </summary>
		ZoomRectangularSelection
	}
}
