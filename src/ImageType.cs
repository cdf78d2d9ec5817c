using System;

namespace NationalInstruments.VisionCommon
{
	/// <summary>
	/// Specifies the image type of an image.
	/// </summary>
	public enum ImageType
	{
		/// <summary>
		/// None-specific image.
		/// </summary>
		IMAGE_U8 = 0,
        
        /// <summary>
        /// Not implmented.
        /// </summary>
		IMAGE_I16,
        
        /// <summary>
        /// Single-precision floating point image.
        /// </summary>
		IMAGE_SGL,
        
        /// <summary>
        /// Not implmented.
        /// </summary>
		IMAGE_COMPLEX,
        
        /// <summary>
        /// RGB 32-bit.
        /// </summary>
        IMAGE_RGB32,

        /// <summary>
        /// HSL 32-bit.
        /// </summary>
		IMAGE_HSL32,

        /// <summary>
        /// RGB 64-bit.
        /// </summary>
		IMAGE_RGB_U64,
        
        /// <summary>
        /// None-specific image.
        /// </summary>
        IMAGE_U16
	}
}
