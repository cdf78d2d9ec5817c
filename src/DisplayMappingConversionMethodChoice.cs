using System;

namespace NationalInstruments.VisionCommon
{
    /// <summary>
    /// Specifies the type of transformation used by a <see cref="DisplayWindow"/> for converting 
    /// a channel or image to display using a <see cref="PaletteType.Gray"/> palette.
    /// <para>Used by <see cref="DisplayMappingSettings"/> for specifying the
    /// <see cref="DisplayWindow.DisplayMapping"/> property.</para> 
    /// </summary>
    public enum DisplayMappingConversionMethodChoice
    {

        /// <summary>
        /// The brightness and contrast are derived from the global minimum and maximum pixel 
        /// values of the image. 
        /// </summary>
        /// <seealso cref="DisplayMappingSettings.DisplayRange"/>
        /// <seealso cref="DisplayMappingSettings.Method"/>
        FullDynamic_OBSOLETE = 0,

        /// <summary>
        /// The brightness and contrast are derived from a given subset of the 16-bit integer dynamic range. 
        /// </summary>
        /// <seealso cref="DisplayMappingSettings.Method"/>
        Downshift_OBSOLETE = 1,

        /// <summary>
        /// The brightness and contrast are derived from a specified display range.
        /// </summary>
        /// <seealso cref="DisplayMappingSettings.DisplayRange"/>
        /// <seealso cref="DisplayMappingSettings.Method"/>
        GivenRange_OBSOLETE = 2,

        /// <summary>
        /// The brightness and contrast are derived from the minimum and maximum values of the most significant 90% 
        /// of pixels, which adapts to the pixel values of each image.
        /// </summary>
        /// <seealso cref="DisplayMappingSettings.Method"/>
        NinetyDynamic_OBSOLETE = 3,

        /// <summary>
        /// The brightness and contrast are derived from the human readable version of the 16-bit integer dynamic range. 
		/// The <see cref="DisplayMappingSettings.Slope"/> and <see cref="DisplayMappingSettings.Intercept"/> settings are calculated
		/// based upon a 10:90 percent settings and are rounded to a whole number.
        /// </summary>
        /// <seealso cref="DisplayMappingSettings.Method"/>
        GivenPercentRange_OBSOLETE = 4,

        /// <summary>
        /// Uses <see cref="FullDynamic"/> when the image <see cref="Image.Type"/> is <see cref="ImageType.IMAGE_U8"/>.
		/// Uses <see cref="Downshift"/> when the image <see cref="Image.Type"/> is <see cref="ImageType.IMAGE_U16"/>.
        /// </summary>
        /// <seealso cref="DisplayMappingSettings.DisplayRange"/>
        /// <seealso cref="DisplayMappingSettings.Method"/>
        Default = 10,

        /// <summary>
		/// The brightness and contrast are derived Downshift, but every pixel is shifted by the range. If the range is 12 bits,
		/// the brightness is 4.
		/// </summary>
		/// <seealso cref="DisplayMappingSettings.Method"/>
		MostSignificantBits = 11,

        /// <summary>
        /// The brightness and contrast are derived from the global minimum and maximum pixel 
        /// values of the image. 
        /// </summary>
        /// <seealso cref="DisplayMappingSettings.DisplayRange"/>
        /// <seealso cref="DisplayMappingSettings.Method"/>
        FullDynamic = 12, 

        /// <summary>
        /// The brightness and contrast are derived from a given subset of the 16-bit integer dynamic range. 
        /// </summary>
        /// <seealso cref="DisplayMappingSettings.Method"/>
        Downshift = 13, 

        /// <summary>
        /// The brightness and contrast are derived from a specified display range.
        /// </summary>
        /// <seealso cref="DisplayMappingSettings.DisplayRange"/>
        /// <seealso cref="DisplayMappingSettings.Method"/>
        GivenRange = 14,

        /// <summary>
        /// The brightness and contrast are derived from the minimum and maximum values of the most significant 90% 
        /// of pixels, which adapts to the pixel values of each image.
        /// </summary>
        /// <seealso cref="DisplayMappingSettings.Method"/>
        NinetyPercentDynamic = 15,

        /// <summary>
        /// The brightness and contrast are derived from the human readable version of the 16-bit integer dynamic range. 
		/// The <see cref="DisplayMappingSettings.Slope"/> and <see cref="DisplayMappingSettings.Intercept"/> settings are calculated
		/// based upon a user controlled setting and are rounded to by default to whole numbers.
        /// </summary>
        /// <seealso cref="DisplayMappingSettings.Method"/>
        GivenPercentageRange = 16
    }
}
