using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace NationalInstruments.VisionCommon
{
    /// <summary>
    /// BitmapHelper class
    /// </summary>
    public class BitmapHelper
    {
        #region Enumeration

        /// <summary>
        /// Enabled palette
        /// </summary>
        private enum EnabledPalette
        {
            None,
            Standard8Bit,
            Userdefined8Bit,
            Standard16Bit,
            Userdefined16Bit
        }

        #endregion

        #region Dll Entry Points

        /// <summary>
        /// RMX lock the image
        /// </summary>
        /// <param name="GRImage">Image pointer</param>
        /// <returns>Error code</returns>
        [DllImport("nivissvc.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ReadLockOnImage(IntPtr GRImage);

        /// <summary>
        /// Gets the image information
        /// </summary>
        /// <param name="GRImage">RMX image pointer</param>
        /// <param name="imageInfoPtr">Stores image information</param>
        /// <param name="pNgOverlay">Overlay data</param>
        /// <param name="numOverlays">Number of overlays</param>
        /// <returns>Error code</returns>
        [DllImport("nivissvc.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int GetIMAQImageInfo(IntPtr GRImage, ref ImageInfo imageInfoPtr, ref IntPtr pNgOverlay, ref int numOverlays);

        /// <summary>
        /// Gets the coloumn, row and pixel value of the mouse position
        ///in the image GRImage
        /// </summary>
        /// <param name="GRImage">RMX image pointer</param>
        /// <param name="xpos">mouse pointer  column position in the image widget</param>
        /// <param name="ypos">mouse pointer row position in the image widget</param>
        /// <param name="pixelInfo">pixel info</param>
        /// <param name="imageType">image type</param>
        /// <returns>Error code</returns>
        [DllImport("nivissvc.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetImagePixelValue(IntPtr GRImage, int xpos, int ypos, ref PixelInfo pixelInfo, ref ImageType imageType);

        /// <summary>
        /// Writes the image to the bitmap. Also conversion happens to other image types to RGB32
        /// </summary>
        /// <param name="GRImage">RMX image pointer</param>
        /// <param name="wbPtr">Writeable bitmap pointer</param>
        /// <param name="backBufferStride">stride</param>
        /// <param name="paletteType">type of palette</param>
        /// <param name="userPalette16Bit">native user palette for 16 bit images</param>
        /// <param name="userPaletteLength">size of the user palette in bytes</param>
        /// <param name="displayMapping">display mapping</param>
        [DllImport("nivissvc.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void WriteToBitmap(IntPtr GRImage, IntPtr wbPtr, int backBufferStride, int paletteType, IntPtr userPalette16Bit, int userPaletteLength, DisplayMappingMarshallStruct displayMapping);

        /// <summary>
        /// RMX unlocking the image
        /// </summary>
        /// <param name="GRImage">RMX image pointer</param>
        /// <returns>Error code</returns>
        [DllImport("nivissvc.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int UnlockReadLockOnImage(IntPtr GRImage);

        /// <summary>
        /// Disposes the overlay data created with GetIMAQImageInfo
        /// </summary>
        /// <param name="pOverlay">The pointer to overlay data</param>
        /// <param name="numOverlays">Number of overlays</param>
        [DllImport("nivissvc.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DisposeOverlayData(ref IntPtr pOverlay, int numOverlays);

        /// <summary>
        /// Creates RMX image of 8 bit gray type
        /// </summary>
        /// <param name="imageName">RMX uid</param>
        /// <param name="GRImage">RMX image pointer</param>
        /// <returns>Error code</returns>
        [DllImport("nivissvc.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int IDC_CreateImage(string imageName, ref IntPtr GRImage);

        /// <summary>
        /// Copies Image from source to destination.
        /// </summary>
        /// <param name="sourceImageName">RMX uid of source</param>
        /// <param name="GRImage">RMX image pointer of destination</param>
        /// <returns>Error code</returns>
        [DllImport("nivissvc.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int IDC_CopyImage(string sourceImageName, IntPtr GRImage);

        /// <summary>
        /// Copies Image from source to destination.
        /// </summary>
        /// <param name="src">RMX pointer of source</param>
        /// <param name="dest">RMX pointer destination</param>
        /// <returns>Error code</returns>
        [DllImport("nivissvc.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int IDC_CopyImage2(IntPtr src, IntPtr dest);

        /// <summary>
        /// Disposes the image
        /// </summary>
        /// <param name="GRImage">imaqImage</param>
        /// <returns>Error code</returns>
        [DllImport("nivissvc.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int IDC_DisposeImage(IntPtr GRImage);

        /// <summary>
        /// IDC_DisposeDFIRImages
        /// </summary>
        /// <param name="IDCGuidImageName">IDCGuidImageName</param>
        /// <returns>Error code</returns>
        [DllImport("nivissvc.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int IDC_DisposeDFIRImages(string IDCGuidImageName);

        /// <summary>
        /// IDC_DisposeImageByName
        /// </summary>
        /// <param name="IDCGuidImageName">IDCGuidImageName</param>
        /// <returns>Error code</returns>
        [DllImport("nivissvc.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int IDC_DisposeImageByName(string IDCGuidImageName);

        /// <summary>
        /// Writes RMX image to a file of PNG, BMP or TSV format
        /// </summary>
        /// <param name="GRImage">RMX image pointer</param>
        /// <param name="filepath">file path</param>
        /// <param name="filetype">File type</param>
        /// <returns>Error code</returns>
        [DllImport("nivissvc.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int IDC_SaveImage(IntPtr GRImage, string filepath, int filetype);

        /// <summary>
        /// Returns the RMX image pointer for the given RMX uid name
        /// </summary>
        /// <param name="guidImageName">RMX uid name</param>
        /// <param name="guidImagePtr">RMX image pointer</param>
        /// <returns>Error code</returns>
        [DllImport("nivissvc.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int IDC_GetPrivateImageByName(string guidImageName, ref IntPtr guidImagePtr);

        /// <summary>
        /// IDC_IsValidImage
        /// </summary>
        /// <param name="guidImagePtr">guidImagePtr</param>
        /// <returns>Error code</returns>
        [DllImport("nivissvc.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int IDC_IsValidImage(IntPtr guidImagePtr);

        /// <summary>
        /// IDC_GetImageType
        /// </summary>
        /// <param name="guidImagePtr">guidImagePtr</param>
        /// <returns>Error code</returns>
        [DllImport("nivissvc.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int IDC_GetImageType(IntPtr guidImagePtr);

        /// <summary>
        /// IDC_LockTerminal
        /// </summary>
        /// <param name="idcGuidImageName">idcGuidImageName</param>
        /// <returns>Error code</returns>
        [DllImport("nivissvc.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int IDC_LockTerminal(string idcGuidImageName);

        /// <summary>
        /// IDC_UnLockTerminal
        /// </summary>
        /// <param name="idcGuidImageName">idcGuidImageName</param>
        /// <returns>Error code</returns>
        [DllImport("nivissvc.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int IDC_UnLockTerminal(string idcGuidImageName);

        /// <summary>
        /// Checks the RMX image by checking RMX ui
        /// </summary>
        /// <param name="idcGuidImageName">RMX uid</param>
        /// <param name="idcGuid">IDC guid</param>
        /// <returns>Error code</returns>
        [DllImport("nivissvc.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int IDC_CheckImage(string idcGuidImageName, ref IntPtr idcGuid);

        #endregion

        /// <summary>
        /// image information
        /// </summary>
        private ImageInfo imageInfo;

        /// <summary>
        /// Overlay data of the last queried image
        /// </summary>
        public IntPtr NgOverlay;

        /// <summary>
        /// Native copy of the 16 bit user palette
        /// </summary>
        public IntPtr PassUserPalette16ToNative;

        /// <summary>
        /// Number of overlays of the last queried image
        /// </summary>
        internal int NumOfOverlays;

        /// <summary>
        /// Gets the image bitmap
        /// </summary>
        /// <param name="GRImage">RMX image pointer</param>
        /// <param name="paletteType">gray ,binary ,user etc</param>
        /// <param name="userPaletteLUT">default is null, else user palette array</param>
        /// <param name="displayMapping">display mapping</param>
        /// <param name="writeableBmap">writable bitmap</param>
        /// <param name="previousPaletteType">previous palette used</param>
        /// <param name="forceCreateNewBitmap">force creates a new buffer in TRUE case</param>
        internal void CreateImageBitmap(IntPtr GRImage, PaletteType paletteType, RGB[] userPaletteLUT, DisplayMappingMarshallStruct displayMapping, ref WriteableBitmap writeableBmap, ref PaletteType previousPaletteType, bool forceCreateNewBitmap)
        {
            // A DPI of 96 makes one device independent unit equal one pixel. The size checks below
            // rely on this.
            const int XDPI = 96;
            const int YDPI = 96;
            BitmapPalette bitmapPalette = null;
            // These defaults apply when the image type matches no case, giving an unpaletted Gray8
            // bitmap.
            PixelFormat pixelFormat = PixelFormats.Gray8;
            EnabledPalette enabledPalette = EnabledPalette.None;
            // This stays 0 unless a 16 bit user palette is converted for native code.
            int userPaletteLength = 0;
            /// setting the pixelformat and palette based on image type and pallete type,
            /// So conditions need to be satisfied before the pixel is to be drawn
            /// 1.Pixel format
            /// 2.Palette

            /// Get IMAQ Image Information. Validate the image at the same time
            if ((GetIMAQImageInfo(GRImage, ref imageInfo, ref NgOverlay, ref NumOfOverlays) == 1) ||
                (imageInfo.imageHeight == 0) || (imageInfo.imageWidth == 0))
            {
                writeableBmap = null;
                return;
            }

            // This maps the requested palette onto a palette family. A user palette with a null or
            // empty LUT falls back to None, and the image is then drawn as plain gray.
            switch (paletteType)
            {
                case PaletteType.Gray:
                    enabledPalette = EnabledPalette.None;
                    break;
                case PaletteType.Binary:
                case PaletteType.Gradient:
                case PaletteType.Rainbow:
                case PaletteType.Temperature:
                    enabledPalette = EnabledPalette.Standard8Bit;
                    break;
                case PaletteType.User:
                    if (userPaletteLUT != null && userPaletteLUT.Length != 0)
                    {
                        enabledPalette = EnabledPalette.Userdefined8Bit;
                        // A WriteableBitmap's palette is fixed when it is constructed. Reusing the
                        // old bitmap would keep the previous LUT, so a new one must be created
                        // whenever a user palette is applied.
                        forceCreateNewBitmap = true; // in this case new viz lut palette is applied.So if reused old wb is copied.We need to avoid this
                    }
                    else
                    {
                        enabledPalette = EnabledPalette.None;
                    }
                    break;
                case PaletteType.Binary16Bit:
                case PaletteType.Gradient16Bit:
                case PaletteType.Rainbow16Bit:
                case PaletteType.Temperature16Bit:
                    enabledPalette = EnabledPalette.Standard16Bit;
                    break;
                case PaletteType.User16Bit:
                    if (userPaletteLUT != null && userPaletteLUT.Length != 0)
                    {
                        enabledPalette = EnabledPalette.Userdefined16Bit;
                        // As with the 8 bit user palette, the bitmap is rebuilt so that a new LUT
                        // is never drawn with the previous one.
                        forceCreateNewBitmap = true; // in this case new viz lut palette is applied.So if reused old wb is copied.We need to avoid this
                    }
                    else
                    {
                        enabledPalette = EnabledPalette.None;
                    }
                    break;
                default:
                    break;
            }
            // The pixel format and palette depend on both the image type and the palette family.
            // Colour and 64 bit RGB images are always Bgr32 with no palette. Only I16 and U16
            // images can use the 16 bit palettes, which native code expands into Bgr32 pixels.
            switch (imageInfo.imageType)
            {
                /// Setting the PixelFormat and palettes for IMAGE_U8
                case ImageType.IMAGE_U8:
                    switch (enabledPalette)
                    {
                        case EnabledPalette.Standard8Bit:
                            pixelFormat = PixelFormats.Indexed8;
                            bitmapPalette = PaletteHelper.GetPalette(paletteType);
                            break;
                        case EnabledPalette.Userdefined8Bit:
                            pixelFormat = PixelFormats.Indexed8;
                            bitmapPalette = PaletteHelper.CreateUserPalette(userPaletteLUT);
                            break;
                        default:
                            pixelFormat = PixelFormats.Gray8;
                            bitmapPalette = null;
                            break;
                    }
                    break;
                /// Setting the PixelFormat and palettes for IMAGE_I16
                case ImageType.IMAGE_I16:
                    switch (enabledPalette)
                    {
                        case EnabledPalette.Standard8Bit:
                            pixelFormat = PixelFormats.Indexed8;
                            bitmapPalette = PaletteHelper.GetPalette(paletteType);
                            break;
                        case EnabledPalette.Userdefined8Bit:
                            pixelFormat = PixelFormats.Indexed8;
                            bitmapPalette = PaletteHelper.CreateUserPalette(userPaletteLUT);
                            break;
                        case EnabledPalette.Standard16Bit:
                            pixelFormat = PixelFormats.Bgr32;
                            bitmapPalette = null;
                            break;
                        case EnabledPalette.Userdefined16Bit:
                            pixelFormat = PixelFormats.Bgr32;
                            bitmapPalette = null;
                            // The unmanaged buffer allocated here is released straight after
                            // WriteToBitmap in this method.
                            PassUserPalette16ToNative = PaletteHelper.ConvertUserPalette16ToNative(userPaletteLUT);
                            // Byte size of the user palette handed to native code. It is the entry
                            // count times the marshalled size of one RGB entry, so 256 entries of
                            // 4 bytes each give 1024.
                            userPaletteLength = (userPaletteLUT.Length) * Marshal.SizeOf(userPaletteLUT[0]);
                            break;
                        default:
                            pixelFormat = PixelFormats.Gray8;
                            // With no usable palette the type is reset to Gray. The native writer
                            // then renders plain grayscale, and the next call compares against
                            // Gray rather than against the requested palette.
                            paletteType = PaletteType.Gray;
                            bitmapPalette = null;
                            break;

                    }
                    break;
                /// Setting the PixelFormat and palettes for IMAGE_SGL
                case ImageType.IMAGE_SGL:
                    switch (enabledPalette)
                    {
                        case EnabledPalette.Standard8Bit:
                            pixelFormat = PixelFormats.Indexed8;
                            bitmapPalette = PaletteHelper.GetPalette(paletteType);
                            break;
                        case EnabledPalette.Userdefined8Bit:
                            pixelFormat = PixelFormats.Indexed8;
                            bitmapPalette = PaletteHelper.CreateUserPalette(userPaletteLUT);
                            break;
                        default:
                            pixelFormat = System.Windows.Media.PixelFormats.Gray8;
                            bitmapPalette = null;
                            break;
                    }
                    break;
                /// Setting the PixelFormat and palettes for IMAGE_COMPLEX
                case ImageType.IMAGE_COMPLEX:
                    switch (enabledPalette)
                    {
                        case EnabledPalette.Standard8Bit:
                            pixelFormat = PixelFormats.Indexed8;
                            bitmapPalette = PaletteHelper.GetPalette(paletteType);
                            break;
                        case EnabledPalette.Userdefined8Bit:
                            pixelFormat = PixelFormats.Indexed8;
                            bitmapPalette = PaletteHelper.CreateUserPalette(userPaletteLUT);
                            break;
                        default:
                            pixelFormat = PixelFormats.Gray8;
                            bitmapPalette = null;
                            break;
                    }
                    break;
                /// Setting the PixelFormat and palettes for IMAGE_RGB32
                case ImageType.IMAGE_RGB32:
                    pixelFormat = PixelFormats.Bgr32;
                    bitmapPalette = null;
                    break;
                /// Setting the PixelFormat and palettes for IMAGE_HSL32
                case ImageType.IMAGE_HSL32:
                    pixelFormat = PixelFormats.Bgr32;
                    bitmapPalette = null;
                    break;
                /// Setting the PixelFormat and palettes for IMAGE_RGB_U64
                case ImageType.IMAGE_RGB_U64:
                {
                    pixelFormat = PixelFormats.Bgr32;
                    bitmapPalette = null;
                }
                break;
                /// Setting the PixelFormat and palettes for IMAGE_U16
                case ImageType.IMAGE_U16:
                    switch (enabledPalette)
                    {
                        case EnabledPalette.Standard8Bit:
                            pixelFormat = PixelFormats.Indexed8;
                            bitmapPalette = PaletteHelper.GetPalette(paletteType);
                            break;
                        case EnabledPalette.Userdefined8Bit:
                            pixelFormat = PixelFormats.Indexed8;
                            bitmapPalette = PaletteHelper.CreateUserPalette(userPaletteLUT);
                            break;
                        case EnabledPalette.Standard16Bit:
                            pixelFormat = PixelFormats.Bgr32;
                            bitmapPalette = null;
                            break;
                        case EnabledPalette.Userdefined16Bit:
                            pixelFormat = PixelFormats.Bgr32;
                            bitmapPalette = null;
                            // The unmanaged buffer allocated here is released straight after
                            // WriteToBitmap in this method.
                            PassUserPalette16ToNative = PaletteHelper.ConvertUserPalette16ToNative(userPaletteLUT);
                            userPaletteLength = (userPaletteLUT.Length) * Marshal.SizeOf(userPaletteLUT[0]);
                            break;
                        default:
                            pixelFormat = PixelFormats.Gray8;
                            // With no usable palette the type is reset to Gray. The native writer
                            // then renders plain grayscale, and the next call compares against
                            // Gray rather than against the requested palette.
                            paletteType = PaletteType.Gray;
                            bitmapPalette = null;
                            break;
                    }
                    break;
                default:
                    break;
            }

            /// 2.Creation of writable bitmap
            // if writablebitmap is NULL ,just create the writablebitmap.This happens first time only when actual bitmap gets allocated
            if (writeableBmap == null)
            {
                writeableBmap = new WriteableBitmap(imageInfo.imageWidth, imageInfo.imageHeight, XDPI, YDPI, pixelFormat, bitmapPalette);
            }
            // If its not the first time , there are 3 cases:
            // 1. ForceCreateNewBitmap is true where we should reallocate the new buffer
            // 2. imageheight,width , palette, pixelformat are different
            // 3. Event forced us to create a new image buffer of same old dimensions.We should check this flag before
            // deciding to take old image
            else if (forceCreateNewBitmap || (writeableBmap.Width != imageInfo.imageWidth) || (writeableBmap.Height != imageInfo.imageHeight)
                || (writeableBmap.Format != pixelFormat) || (paletteType != previousPaletteType))
            {
                writeableBmap = new WriteableBitmap(imageInfo.imageWidth, imageInfo.imageHeight, XDPI, YDPI, pixelFormat, bitmapPalette);
            }


            // The bitmap must be locked before its back buffer is written, and it stays locked
            // until the dirty rectangle has been added.
            writeableBmap.Lock();
            // 3. get the writablebmp back buffer pointer
            IntPtr wbPtr = writeableBmap.BackBuffer;
            // 4. get back buffer stride
            int backBufferStride = writeableBmap.BackBufferStride;
            // 5. Write to bitmap

            WriteToBitmap(GRImage, wbPtr, backBufferStride, (int)paletteType, PassUserPalette16ToNative, userPaletteLength, displayMapping);
            // The native copy of the 16 bit palette is only needed for the duration of
            // WriteToBitmap. Resetting the field to zero keeps a later call from passing or
            // freeing a stale pointer. When no user palette was converted the pointer is already
            // zero, and freeing zero does nothing.
            Marshal.FreeHGlobal(PassUserPalette16ToNative);
            PassUserPalette16ToNative = IntPtr.Zero;

            // 6. Invalidate the full image      
            writeableBmap.AddDirtyRect(new Int32Rect(0, 0, imageInfo.imageWidth, imageInfo.imageHeight));
            // 7. Unlock the buffer
            writeableBmap.Unlock();
            // The palette is recorded after a successful write so that the next call can tell
            // whether the bitmap has to be rebuilt.
            previousPaletteType = paletteType;
        }

        public static WriteableBitmap GetDefaultBitmap()
        {
            // This is a 640 by 480 Bgr32 placeholder at 96 DPI with no palette.
            return new WriteableBitmap(640, 480, 96, 96, PixelFormats.Bgr32, null);
        }

        public class VisualHost : UIElement
        {
            public Visual Visual { get; set; }

            // Provide a required override for the VisualChildrenCount property.
            protected override int VisualChildrenCount
            {
                // The host exposes at most one child, the assigned visual, so WPF can measure and
                // render it.
                get { return (Visual == null) ? 0 : 1; }
            }

            // Provide a required override for the GetVisualChild method.
            protected override Visual GetVisualChild(int index)
            {
                // The index is ignored because there is never more than one child.
                return Visual;
            }
        }

        internal DrawingVisual DrawOverlays(double zoomLevel = -1)
        {
            // This uses the overlay pointer and count stored by the last CreateImageBitmap call.
            // It must therefore run after that call and before the next one replaces them.
            List<OverlayData> overlayDataList = OverlayUtility.MarshalData(NgOverlay, NumOfOverlays);

            DrawingVisual drawingVisual = new DrawingVisual();

            DrawingContext dc = drawingVisual.RenderOpen();

            foreach (OverlayData overlayData in overlayDataList)
            {
                OverlayType shapeType = (OverlayType)overlayData.OverlayType;
                switch (shapeType)
                {
                    case OverlayType.Bitmap:
                        // Bitmap and text overlays take only their non-shape data and are drawn
                        // independently of the zoom level.
                        DrawOverlay.DrawBitmap(overlayData.NonShapeOverlayData, dc);
                        break;

                    case OverlayType.Text:
                        DrawOverlay.DrawText(overlayData.NonShapeOverlayData, dc);
                        break;

                    case OverlayType.ShapePoint:
                        // Shape overlays get the zoom level, which defaults to -1 when the caller
                        // gives none.
                        DrawOverlay.DrawPoints(overlayData, dc, zoomLevel);
                        break;

                    case OverlayType.ShapeLine:
                        DrawOverlay.DrawLine(overlayData, dc, zoomLevel);
                        break;

                    case OverlayType.ShapeRectangle:
                        DrawOverlay.DrawRectangle(overlayData, dc, zoomLevel);
                        break;

                    case OverlayType.ShapeOval:
                        DrawOverlay.DrawOval(overlayData, dc, zoomLevel);
                        break;

                    case OverlayType.ShapePolyLine:
                        DrawOverlay.DrawPolyLine(overlayData, dc, zoomLevel);
                        break;

                    case OverlayType.ShapePolygon:
                        DrawOverlay.DrawPolygon(overlayData, dc, zoomLevel);
                        break;

                    case OverlayType.ShapeAnnulus:
                        DrawOverlay.DrawAnnulus(overlayData, dc, zoomLevel);
                        break;

                    case OverlayType.ShapeArc:
                        DrawOverlay.DrawArc(overlayData, dc, zoomLevel);
                        break;

                    case OverlayType.ShapeRotatedRectangle:
                        DrawOverlay.DrawRotatedRectangle(overlayData, dc, zoomLevel);
                        break;
                }
            }

            // The drawing context must be closed before the visual can render what was drawn into
            // it.
            dc.Close();

            // The native overlay data is released only after every overlay has been marshalled and
            // drawn. A second DrawOverlays call before the next CreateImageBitmap would work on
            // data that has already been disposed.
            DisposeOverlayData(ref NgOverlay, NumOfOverlays);

            return drawingVisual;

        }


        #region Test Bitmap

        /// <summary>
        /// Create a test bitmap.
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="pixelFormat"></param>
        /// <returns></returns>
        public static WriteableBitmap CreateTestImageBitmap(int width, int height, PixelFormat pixelFormat)
        {
            // Only a zero dimension is rejected here. Any other size goes straight to the
            // WriteableBitmap constructor.
            if ((width == 0) || (height == 0))
            {
                throw new Exception("Cannot create a bitmap of 0 width or 0 height");
            }

            WriteableBitmap writeableBmap = new WriteableBitmap(width, height, 96, 96, pixelFormat, null);

            if (pixelFormat == PixelFormats.Gray8)
            {
                byte[] pixels = GenerateTestImageGray8(width, height, 0);
                // The stride in bytes equals the width because Gray8 uses one byte per pixel.
                writeableBmap.WritePixels(new Int32Rect(0, 0, width, height), pixels, width, 0);
            }
            else if (pixelFormat == PixelFormats.Bgra32)
            {
                byte[] pixels = GenerateTestImageRGBA(width, height, 0);
                // The stride is four times the width because Bgra32 uses four bytes per pixel.
                writeableBmap.WritePixels(new Int32Rect(0, 0, width, height), pixels, width * 4, 0);
            }
            else
            {
                // Only Gray8 and Bgra32 have generators.
                throw new Exception("Pixel format not supported for CreateTestImageBitmap()");
            }

            return writeableBmap;

        }

        /// <summary>
        /// Create a test bitmap.
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="pixelFormat"></param>
        /// <returns></returns>
        public static WriteableBitmap CreateCheckerboardTestImageBitmap(int width, int height, PixelFormat pixelFormat)
        {
            if ((width == 0) || (height == 0))
            {
                throw new Exception("Cannot create a bitmap of 0 width or 0 height");
            }

            WriteableBitmap writeableBmap = new WriteableBitmap(width, height, 96, 96, pixelFormat, null);



            if (pixelFormat == PixelFormats.Gray8)
            {
                byte[] pixels = GenerateCheckerboardTestImageGray8(width, height);
                writeableBmap.WritePixels(new Int32Rect(0, 0, width, height), pixels, width, 0);
            }
            else
            {
                // Only Gray8 has a checkerboard generator.
                throw new Exception("Pixel format not supported for CreateTestImageBitmap()");
            }

            return writeableBmap;

        }

        /// <summary>
        /// Create a test buffer.
        /// </summary>
        /// <param name="imgWidth"></param>
        /// <param name="imgHeight"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static byte[] GenerateTestImageGray8(int imgWidth, int imgHeight, int count)
        {
            byte[] imgBuffer = new byte[imgWidth * imgHeight];

            for (int i = 0; i < imgBuffer.Length; i++)
            {
                int row = i / imgWidth;
                // This is a diagonal ramp where the value is (column + row + count) mod 256. For
                // example, with width 4, i = 5 is row 1, column 1, giving 2 when count is 0. The
                // ramp wraps every 256 steps, and count shifts the whole pattern.
                imgBuffer[i] = (byte)((i % imgWidth + row + count) % 256);

            }

            return imgBuffer;
        }



        /// <summary>
        /// Create a test image.
        /// </summary>
        /// <param name="imgWidth"></param>
        /// <param name="imgHeight"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static byte[] GenerateTestImageRGBA(int imgWidth, int imgHeight, int count)
        {
            byte[] imgBuffer = new byte[imgWidth * imgHeight * 4];

            for (int i = 0; i < imgBuffer.Length; i += 4)
            {
                // i advances four bytes per pixel, so i / 4 is the pixel index. The same ramp as
                // the Gray8 generator is used.
                int row = i / 4 / imgWidth;
                byte val = (byte)((i / 4 % imgWidth + row + count) % 256);
                // Equal blue, green and red bytes give a gray pixel in Bgra32 order, and an alpha
                // of 255 makes it opaque.
                imgBuffer[i] = val;
                imgBuffer[i + 1] = val;
                imgBuffer[i + 2] = val;
                imgBuffer[i + 3] = 255;
            }

            return imgBuffer;
        }

        /// <summary>
        /// Create a test image.
        /// </summary>
        /// <param name="imgWidth"></param>
        /// <param name="imgHeight"></param>
        /// <returns></returns>
        public static byte[] GenerateCheckerboardTestImageGray8(int imgWidth, int imgHeight)
        {
            byte[] imgBuffer = new byte[imgWidth * imgHeight];

            for (int i = 0; i < imgBuffer.Length; i++)
            {
                int row = i / imgWidth;
                int col = i % imgWidth;
                Boolean brightPixel = false;

                // A pixel is bright when its row and column have the same parity. Pixel (0,0) and
                // pixel (1,1) get 255, while pixel (0,1) gets 230.
                if (col % 2 == 0)
                {
                    if (row % 2 == 0)
                    {
                        brightPixel = true;
                    }
                    else
                    {
                        brightPixel = false;
                    }
                }
                else
                {
                    if (row % 2 == 0)
                    {
                        brightPixel = false;
                    }
                    else
                    {
                        brightPixel = true;
                    }
                }


                if (brightPixel)
                {
                    // The bright squares hold 255, so the contrast with 230 is slight.
                    imgBuffer[i] = 255;
                }
                else
                {
                    imgBuffer[i] = 230;
                }
            }

            return imgBuffer;
        }

        #endregion

    }
}
