using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace NationalInstruments.VisionCommon
{
	/// <summary>
	/// Inputs to DrawText().
	/// </summary>
	enum FontCode
	{
		UserSpecified = 0,
		
		Application = 1,
		
		System = 2,
		
		Dialog = 3
	}
	
	/// <summary>
	/// Inputs to DrawText().
	/// </summary>
	enum FontStyleE
	{
		/// <summary>
		/// These are bit flags and can be combined with OR. For example, Bold | Italic is 0x3. The
		/// value is passed through TextOverlayData.Style as an int.
		/// </summary>
		Bold = 0x1,
		
		Italic = 0x2,
		
		Underline = 0x4,
		
		Outline = 0x8,
		
		Shadow = 0x10,
		
		Strikeout = 0x20,
		
		DrawBox = 0x40
	}
}

/// <summary>
/// Inputs to DrawText().
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
internal struct TextOverlayData
{  
	/// <summary>
	/// Field order and types define the native layout under sequential layout with 8-byte packing.
	/// Reordering or retyping any field changes the offsets that unmanaged code reads.
	/// </summary>
	internal IntPtr TextToOverlay;
	internal IntPtr FontFace;
	internal int FontCode;      // one of the FontCode's above
	/// <summary>
	/// Size is an int here, so it is four bytes wide in this layout.
	/// </summary>
	internal int Size;	    // is turned into  int = (IntPtr)Size
	internal int Style;	    // FontStyle
	
	internal int HAlignment;    // one of TextHAlignment enum below
	internal int VAlignment;    // one of TextVAlignment enum below
	internal double ScaleX;
	internal double ScaleY;
	internal double OriginX;
	internal double OriginY;
	internal double Rotation;	    // of text against the origin, counterclockwise, 0 is horizontal 
	internal IntPtr ForeColor;
	internal IntPtr BackColor;
}

/// <summary>
/// Bitmap overlays are commonly used with a color bitmap for an original image and a 
/// destination color image.  This structure is a 32 bit color image.  Indices: 0 blue, 1 green, 2 red.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
internal struct BitmapOverlayData
{  
	/// <summary>
	/// Under Pack 8, the two ints fill the first 8 bytes, so TopLeftX starts at offset 8 with no
	/// padding.
	/// </summary>
	internal int BitmapRows;
	internal int BitmapCols;
	internal double TopLeftX;
	internal double TopLeftY;
	internal IntPtr BitmapPtr;
}

/// <summary>
/// Inputs to DrawHook_Proc().  The ShapeType enum is used to determine how to interpret nonShapeOverlayData:
/// ShapeType.None: Type is actually BitmapOverlayData
/// ShapeType.Text: Type is actually TextOverlayData
/// from: IMAQ_2.IMAQ.DrawHook_Proc
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
internal struct OverlayData
{
	/// <summary>
	/// NumPoints tells how many entries Points holds. OverlayType and DrawMode carry the integer
	/// values of the OverlayType and DrawMode enums.
	/// </summary>
	internal int NumPoints;
	internal int OverlayType;
	internal int DrawMode;
	internal IntPtr Points;
	internal IntPtr Color;
	/// <summary>
	/// How this pointer is read depends on OverlayType. Text means TextOverlayData, and ShapeNone
	/// or Bitmap means BitmapOverlayData.
	/// </summary>
	internal IntPtr NonShapeOverlayData;
}

namespace NationalInstruments.VisionCommon
{
    /// <summary>
	/// Specifies how to horizontally align text.
	/// </summary>
	enum TextHAlignment
	{
		/// <summary>
		/// Aligns text to the left.
		/// </summary>
		Left = 0,
		
		/// <summary>
		/// Aligns text to the center.
		/// </summary>
		Center,
		
		/// <summary>
		/// Aligns text to the right.
		/// </summary>
		Right
	}
	
	/// <summary>
	/// Specifies how to vertically align text.
	/// </summary>
	enum TextVAlignment
	{
		/// <summary>
		/// Aligns text to the bottom.
		/// </summary>
		Bottom = 0,
		
		/// <summary>
		/// Aligns text to the top.
		/// </summary>
		Top,
		
		/// <summary>
		/// Aligns text to the baseline.
		/// </summary>
		Baseline
	}
}
