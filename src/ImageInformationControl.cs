/*
 * Builds the one-line text that describes the displayed image. Callers assign an ImageInfoPieces
 * holding size, zoom, type, pixel and ROI strings, and the InfoPieces change callback joins the
 * pieces whose Show flag is true into InfoText. The static GetROIInfo turns one ROI and a cursor
 * position into a short coordinate string, choosing a formatter by the ROI's exact runtime type.
 * The Show flags are read only while joining, so changing one alters InfoText only at the next
 * InfoPieces assignment. Numbers use N0 or N2 formatting, which follows the current culture's
 * separators.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Text;

namespace NationalInstruments.VisionCommon
{
    /// <summary>
    /// Information control class that displays information about the image
    /// displayed in the <see cref="ImageRenderWindow" />. This includes
    /// the size of the image, the pixel value at the cursor location,
    /// the type of the image, and ROI information.
    /// </summary>
    public class ImageInformationControl : Control
    {
        #region Dependency Properties

        public static readonly DependencyProperty ShowImageSizeProperty = DependencyProperty.Register("ShowImageSize", typeof(bool), typeof(ImageInformationControl), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowImageTypeProperty = DependencyProperty.Register("ShowImageType", typeof(bool), typeof(ImageInformationControl), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowPixelValueProperty = DependencyProperty.Register("ShowPixelValue", typeof(bool), typeof(ImageInformationControl), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowROIInfoProperty = DependencyProperty.Register("ShowROIInfo", typeof(bool), typeof(ImageInformationControl), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowZoomValueProperty = DependencyProperty.Register("ShowZoomValue", typeof(bool), typeof(ImageInformationControl), new PropertyMetadata(true));
        /// <summary>
        /// Holds the joined text written by OnInfoPiecesChanged; a value set directly here is
        /// replaced on the next InfoPieces change.
        /// </summary>
        public static readonly DependencyProperty InfoTextProperty = DependencyProperty.Register("InfoText", typeof(string), typeof(ImageInformationControl), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// The callback fires only when a different object is assigned, because ImageInfoPieces
        /// keeps default reference equality; editing fields of the current instance leaves InfoText
        /// unchanged, so each update needs a new instance.
        /// </summary>
        public static readonly DependencyProperty InfoPiecesProperty = DependencyProperty.Register("InfoPieces", typeof(ImageInfoPieces), typeof(ImageInformationControl), new FrameworkPropertyMetadata(null, OnInfoPiecesChanged));

        #endregion
        #region DependencyProperty Accessors

        public bool ShowImageSize
        {
            get { return (bool)GetValue(ShowImageSizeProperty); }
            set { SetValue(ShowImageSizeProperty, value); }
        }

        public bool ShowImageType
        {
            get { return (bool)GetValue(ShowImageTypeProperty); }
            set { SetValue(ShowImageTypeProperty, value); }
        }

        public bool ShowPixelValue
        {
            get { return (bool)GetValue(ShowPixelValueProperty); }
            set { SetValue(ShowPixelValueProperty, value); }
        }

        public bool ShowROIInfo
        {
            get { return (bool)GetValue(ShowROIInfoProperty); }
            set { SetValue(ShowROIInfoProperty, value); }
        }

        public bool ShowZoomValue
        {
            get { return (bool)GetValue(ShowZoomValueProperty); }
            set { SetValue(ShowZoomValueProperty, value); }
        }

        public string InfoText
        {
            get { return (string)GetValue(InfoTextProperty); }
            set { SetValue(InfoTextProperty, value); }
        }

        public ImageInfoPieces InfoPieces
        {
            get { return (ImageInfoPieces)GetValue(InfoPiecesProperty); }
            set { SetValue(InfoPiecesProperty, value); }
        }
        #endregion

        /// <summary>
        /// Points the default style key at this type, so WPF looks up the theme style keyed by
        /// ImageInformationControl instead of the base Control style.
        /// </summary>
        static ImageInformationControl()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageInformationControl),
                new FrameworkPropertyMetadata(typeof(ImageInformationControl)));
        }

        public ImageInformationControl()
        {
            // Replacing the null default fires OnInfoPiecesChanged at once, so InfoText starts as
            // five empty pieces each followed by a space, which is five spaces when every flag is
            // true.
            InfoPieces = new ImageInfoPieces();
        }

        /// <summary>
        /// Creates a string of ROI information for the given ROI and mouse position within the ROI Toolbox coordinate system.
        /// </summary>
        /// <param name="roi"> Current ROI being evaluated.</param>
        /// <param name="cursorPosition"> Cursor position with respect to ROI Toolbox display coordinate space.</param>
        /// <returns>ROI information string.</returns>
        public static string GetROIInfo(ROIElement roi, Point cursorPosition)
        {
            // Compares exact runtime types, so a subclass of any listed ROI falls through to the
            // exception, and a null roi throws at this first GetType call. Only the freehand
            // branch uses cursorPosition.
            if (roi.GetType() == typeof(PointROI))
            {
                return CreateRoiInfo(roi as PointROI);
            }
            if (roi.GetType() == typeof(LineROI))
            {
                return CreateRoiInfo(roi as LineROI);
            }
            if (roi.GetType() == typeof(RectangleROI))
            {
                return CreateRoiInfo(roi as RectangleROI);
            }
            if (roi.GetType() == typeof(RotatedRectangleROI))
            {
                return CreateRoiInfo(roi as RotatedRectangleROI);
            }
            if (roi.GetType() == typeof(PolylineROI))
            {
                return CreateRoiInfo(roi as PolylineROI);
            }
            if (roi.GetType() == typeof(FreehandROI))
            {
                return CreateRoiInfo(roi as FreehandROI, cursorPosition);
            }
            if (roi.GetType() == typeof(EllipseROI))
            {
                return CreateRoiInfo(roi as EllipseROI);
            }
            if (roi.GetType() == typeof(AnnulusROI))
            {
                return CreateRoiInfo(roi as AnnulusROI);
            }
            // Any ROI type without a branch above ends here with a plain Exception carrying the
            // type name.
            throw new Exception("Unknown ROI of type " + roi.GetType().ToString());
        }

        private static void OnInfoPiecesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ImageInformationControl dControl = (ImageInformationControl)d;
            // NewValue is null if InfoPieces is cleared, and CreateStringFromPieces then throws on
            // the first field it reads while any Show flag is true.
            ImageInfoPieces pieces = (ImageInfoPieces)e.NewValue;
            dControl.InfoText = dControl.CreateStringFromPieces(pieces);
        }

        /// <summary>
        /// Forms the information displayed in the control from the InfoPieces dependency
        /// property using the associated Show properties.
        /// </summary>
        /// <param name="pieces">The InfoPieces</param>
        /// <returns>The text to display</returns>
        private string CreateStringFromPieces(ImageInfoPieces pieces)
        {
            // Pieces go in a fixed order (size, zoom, type, pixel value, ROI), each followed by
            // one space, so the result ends in a space; a size of "640x480" and a zoom of "2x"
            // with the other flags off give "640x480 2x ".
            StringBuilder builder = new StringBuilder();
            if (ShowImageSize)
            {
                builder.Append(pieces.imageSize);
                builder.Append(" ");
            }
            if (ShowZoomValue)
            {
                builder.Append(pieces.zoomValue);
                builder.Append(" ");
            }
            if (ShowImageType)
            {
                builder.Append(pieces.imageType);
                builder.Append(" ");
            }
            if (ShowPixelValue)
            {
                builder.Append(pieces.pixelValue);
                builder.Append(" ");
            }
            if (ShowROIInfo)
            {
                builder.Append(pieces.roiInfo);
                builder.Append(" ");
            }
            return builder.ToString();
        }

        private static string CreateRoiInfo(PointROI roi)
        {
            Point position = roi.Position;
            // N0 rounds each coordinate to a whole number with group separators, so (12.6, 1500.2)
            // shows as (13,1,500) under an en-US culture.
            return string.Format("({0:N0},{1:N0})", position.X, position.Y);
        }

        private static string CreateRoiInfo(LineROI roi)
        {
            Point start = roi.StartPoint;
            Point end = roi.EndPoint;

            // Both values come from ROICalculations and appear to two decimals inside the brackets
            // after the two end points.
            double lineLength = ROICalculations.GetDistance(start, end);
            double vectorAngle = ROICalculations.CalculateAngleBetweenDisplayPoints(start, end);

            return string.Format("({0:N0},{1:N0})->({2:N0},{3:N0})  [{4:N2},{5:N2}°]",
                start.X, start.Y, end.X, end.Y, lineLength, vectorAngle);
        }

        private static string CreateRoiInfo(RectangleROI roi)
        {
            Point topLeft = roi.TopLeft;
            Point bottomRight = roi.BottomRight;

            // Abs makes the size independent of corner order, and the int cast truncates, so it
            // can differ by one from the rounded corners: X values 10.2 and 30.9 print as 10 and
            // 31, but the width is 20.
            int width = (int)Math.Abs(bottomRight.X - topLeft.X);
            int height = (int)Math.Abs(bottomRight.Y - topLeft.Y);

            return string.Format("({0:N0},{1:N0})->({2:N0},{3:N0})  {4:N0}x{5:N0}",
                topLeft.X, topLeft.Y, bottomRight.X, bottomRight.Y, width, height);
        }

        private static string CreateRoiInfo(RotatedRectangleROI roi)
        {
            Point topLeft = roi.TopLeft;
            Point bottomRight = roi.BottomRight;

            int width = (int)Math.Abs(bottomRight.X - topLeft.X);
            int height = (int)Math.Abs(bottomRight.Y - topLeft.Y);
            double angle = roi.RotationAngle;

            // Prints only the top-left corner, the truncated size and the rotation angle to two
            // decimals; BottomRight serves only to derive the size.
            return string.Format("({0:N0},{1:N0})  {2:N0}x{3:N0}  [{4:N2}°]",
                topLeft.X, topLeft.Y, width, height, angle);
        }

        private static string CreateRoiInfo(PolylineROI roi)
        {
            bool isOverControlPoint = false;
            int index = 0;

            // Stops at the first control point that has the mouse over it or holds mouse capture
            // within it; capture keeps the match even after the cursor leaves the point's area.
            for (index = 0; index < roi.ControlPointGroup.Count; index++)
            {
                if (roi.ControlPointGroup[index].IsMouseOver ||
                   roi.ControlPointGroup[index].IsMouseCaptureWithin)
                {
                    isOverControlPoint = true;
                    break;
                }
            }

            // index is meaningful only when a match was found; otherwise the loop leaves it equal
            // to Count.
            if (isOverControlPoint)
            {
                Point cp = roi.ControlPointGroup[index].Position;
                // The hovered point is paired with its predecessor, or with the second point when
                // it is the first; with points 0 to 3 and the mouse on point 2, the segment runs
                // from point 2 back to point 1. A one-point group throws here when that point is
                // hovered.
                Point otherPoint = index == 0 ? roi.ControlPointGroup[1].Position :
                                        roi.ControlPointGroup[index - 1].Position;

                double lineLength = ROICalculations.GetDistance(cp, otherPoint);
                double vectorAngle = ROICalculations.CalculateAngleBetweenDisplayPoints(cp, otherPoint);

                return string.Format("({0:N0},{1:N0})->({2:N0},{3:N0})  [{4:N2},{5:N2}°]",
                    cp.X, cp.Y, otherPoint.X, otherPoint.Y, lineLength, vectorAngle);
            }
            else
            {
                // With no point under the mouse, the text spans the first point to the last; an
                // empty group makes First throw InvalidOperationException.
                Point start = roi.ControlPointGroup.First().Position;
                Point end = roi.ControlPointGroup.Last().Position;

                double lineLength = ROICalculations.GetDistance(start, end);
                double vectorAngle = ROICalculations.CalculateAngleBetweenDisplayPoints(start, end);

                return string.Format("({0:N0},{1:N0})->({2:N0},{3:N0})  [{4:N2},{5:N2}°]",
                    start.X, start.Y, end.X, end.Y, lineLength, vectorAngle);
            }
        }

        private static string CreateRoiInfo(FreehandROI roi, Point mousePosition)
        {
            // During creation the text spans the first and last drawn points, and First or Last
            // throws if Points is empty; in any other state only the floored cursor position is
            // shown, for example (12.7, 3.2) gives (12,3).
            if (roi.CurrentState == FreehandROI.State.Creation)
            {
                Point start = roi.Points.First();
                Point end = roi.Points.Last();

                return string.Format("({0:N0},{1:N0})->({2:N0},{3:N0})", start.X, start.Y, end.X, end.Y);
            }
            return string.Format("({0:N0},{1:N0})", Math.Floor(mousePosition.X), Math.Floor(mousePosition.Y));
        }

        private static string CreateRoiInfo(EllipseROI roi)
        {
            Point center = roi.Center;
            // The radii are unsigned integers and are shown as radiusX x radiusY, not as a full
            // width and height.
            uint radiusX = roi.RadiusX;
            uint radiusY = roi.RadiusY;

            return string.Format("({0:N0},{1:N0})  {2:N0}x{3:N0}", center.X, center.Y, radiusX, radiusY);
        }

        private static string CreateRoiInfo(AnnulusROI roi)
        {
            Point center = roi.Center;
            uint innerRadius = roi.InnerRadius;
            uint outerRadius = roi.OuterRadius;
            double startAngle = roi.StartAngle;
            double endAngle = roi.EndAngle;

            // Shows the inner radius by the outer radius, then the start and end angles to two
            // decimals.
            return string.Format("({0:N0},{1:N0})  {2:N0}x{3:N0}  [{4:N2}°,{5:N2}°]",
                center.X, center.Y, innerRadius, outerRadius, startAngle, endAngle);
        }

        #region ImageInfoPieces class

        /// <summary>
        /// Class to make updates to the controls information piecewise.
        /// </summary>
        public class ImageInfoPieces
        {
            /// <summary>
            /// The public fields default to empty, so an unset piece adds nothing but its trailing
            /// space while its flag is on.
            /// </summary>
            public string imageSize = string.Empty;
            public string imageType = string.Empty;
            public string pixelValue = string.Empty;
            public string roiInfo = string.Empty;
            public string zoomValue = string.Empty;
        }
        #endregion
    }
}
