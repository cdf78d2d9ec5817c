namespace NationalInstruments.VisionCommon
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Collections.Generic;
    using System.Windows.Media;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Helpers shared by the overlay drawers: reading overlay records out of native memory, turning
    /// a record's point buffer and colour into managed values, and converting arc angles into WPF
    /// arc end points.
    /// </summary>
    internal static class OverlayUtility
    {
        /// <summary>
        /// Marshal Unmanagedoverlays data to Managed overlays data
        /// </summary>
        /// <param name="unmanagedOverlaysData">Unmanaged overlays data array in the type of pointer</param>
        /// <param name="numOverlays">The number of overlays</param>
        /// <returns>Returns the managed overlays data as a list</returns>
        [SuppressMessage("Microsoft.Reliability", "CA2001:AvoidCallingProblematicMethods", MessageId = "System.Runtime.InteropServices.Marshal.DestroyStructure(System.IntPtr,System.Type)", Justification = "Removing this call is acceptable.  OverlayData is a simple structure that will not consume memory.")]
        internal static List<OverlayData> MarshalData(IntPtr unmanagedOverlaysData, int numOverlays)
        {
            // The stride between records is the marshalled size of OverlayData, so the native
            // array must use the same layout and packing as the managed struct.
            int overlayStructLengthInBytes = Marshal.SizeOf(typeof(OverlayData));
            var overlaysData = new List<OverlayData>(numOverlays);

            // A numOverlays of zero returns an empty list; a negative count makes the List
            // constructor throw before any memory is read.
            for (int overlayNum = 0; overlayNum < numOverlays; overlayNum += 1)
            {
                overlaysData.Add((OverlayData)Marshal.PtrToStructure(unmanagedOverlaysData, typeof(OverlayData)));
                // IntPtr addition moves the pointer on by whole records, so record n is read from
                // base + n * stride.
                unmanagedOverlaysData += overlayStructLengthInBytes;
            }

            return overlaysData;
        }

        /// <summary>
        /// Get the points' position, pen color and brush color
        /// </summary>
        /// <param name="overlay">overlay data</param>
        /// <param name="points">points positions</param>
        /// <param name="valid">if points are valid</param>
        /// <param name="color">pen color</param>
        /// <param name="brush">brush color</param>
        internal static void ShapeInit(OverlayData overlay, ref double[] points, ref bool valid, ref Color color, ref SolidColorBrush brush)
        {
            // Points are copied only when the caller sized the array to NumPoints; otherwise the
            // array keeps its prior contents and CheckPoints scans those instead.
            if (points.Length == overlay.NumPoints)
            {
                Marshal.Copy(overlay.Points, points, 0, overlay.NumPoints);
            }

            int newNumPoints = overlay.NumPoints;
            // When points are rejected, colour and brush keep their previous values, and callers
            // must test valid before using them.
            valid = CheckPoints(ref points, overlay.NumPoints, overlay.OverlayType, ref newNumPoints);
            
            if (!valid)
            {
                return;
            }

            BgraColor overlayColor = (BgraColor)Marshal.PtrToStructure(overlay.Color, typeof(BgraColor));
            color = Color.FromArgb(overlayColor.Alpha, overlayColor.R, overlayColor.G, overlayColor.B);
            brush = new SolidColorBrush(color);
            
            // A frozen brush can be shared across render threads and can no longer change, so it
            // is frozen before being handed out.
            if (brush.CanFreeze)
            {
                brush.Freeze();
            }
        }

        /// <summary>
        /// Get the points' position, pen color and brush color
        /// </summary>
        /// <param name="overlay">overlay data</param>
        /// <param name="points">points positions</param>
        /// <param name="numPointsC">the number of usable points</param>
        /// <param name="valid">if points are valid</param>
        /// <param name="color">pen color</param>
        /// <param name="brush">brush color</param>
        internal static void ShapeInit(OverlayData overlay, ref double[] points, ref int numPointsC, ref bool valid, ref Color color, ref SolidColorBrush brush)
        {
            // Same as the overload above, except the caller also receives the usable point count,
            // which CheckPoints may trim for polygon and polyline types.
            if (points.Length == overlay.NumPoints)
            {
                Marshal.Copy(overlay.Points, points, 0, overlay.NumPoints);
            }

            numPointsC = overlay.NumPoints;
            valid = CheckPoints(ref points, overlay.NumPoints, overlay.OverlayType, ref numPointsC);

            if (!valid)
            {
                return;
            }

            BgraColor overlayColor = (BgraColor)Marshal.PtrToStructure(overlay.Color, typeof(BgraColor));
            color = Color.FromArgb(overlayColor.Alpha, overlayColor.R, overlayColor.G, overlayColor.B);
            brush = new SolidColorBrush(color);

            if (brush.CanFreeze)
            {
                brush.Freeze();
            }
        }

        /// <summary>
        /// Get arc control points from start angle and end angle
        /// </summary>
        /// <param name="center">center point</param>
        /// <param name="radiusX">horizontal radius</param>
        /// <param name="radiusY">vertical radius</param>
        /// <param name="inStartAngle">start angle of arc segment, in thousandths of a degree</param>
        /// <param name="inEndAngle">end angle of arc segment, in thousandths of a degree</param>
        /// <param name="start">start control point of arc</param>
        /// <param name="end">end control point of arc</param>
        /// <param name="large">whether the arc is the large one</param>
        internal static void GetArcData(Point center, double radiusX, double radiusY, double inStartAngle, double inEndAngle, ref Point start, ref Point end, ref bool large)
        {
            // Angles arrive in thousandths of a degree and are mirrored (360 - a) because screen Y
            // grows downward. For example, 90000 becomes 360 - 90 = 270.
            double startAngle = 360 - inStartAngle / 1000;
            double endAngle = 360 - inEndAngle / 1000;
            double _startAngle = 0;
            double _endAngle = 0;

            // A negative result is brought back into range by a single +360, so input over 720
            // degrees still comes out negative.
            if (startAngle < 0)
            {
                _startAngle = startAngle + 360;
            }
            else
            {
                _startAngle = startAngle % 360;
            }

            if (endAngle < 0)
            {
                _endAngle = endAngle + 360;
            }
            else
            {
                _endAngle = endAngle % 360;
            }

            // This keeps the end angle at or past the start. For example, a start of 300 and an
            // end of 30 gives an end of 390.
            if (_endAngle < _startAngle)
            {
                _endAngle += 360;
            }

            // The large-arc flag depends on the sweep measured from the mirrored angles, and it is
            // inverted when the input start lies past the input end.
            if (inStartAngle > inEndAngle)
            {
                large = Math.Abs(endAngle - startAngle) % 360 < 180;
            }
            else
            {
                large = Math.Abs(endAngle - startAngle) % 360 < 180 ? false : true;
            }

            // The end points lie on the axis-aligned ellipse: x uses cos with radiusX and y uses
            // sin with radiusY, measured from the center.
            double startPointX = center.X + radiusX * Math.Cos(_startAngle * Math.PI / 180);
            double startPointY = center.Y + radiusY * Math.Sin(_startAngle * Math.PI / 180);

            double endPointX = center.X + radiusX * Math.Cos(_endAngle * Math.PI / 180);
            double endPointY = center.Y + radiusY * Math.Sin(_endAngle * Math.PI / 180);

            start = new Point(startPointX, startPointY);
            end = new Point(endPointX, endPointY);
        }

        /// <summary>
        /// ensure the length of points-list, which should be correct
        /// </summary>
        /// <param name="points">array of points</param>
        /// <param name="numPoints">the number of points</param>
        /// <param name="shapeType">the type of shape</param>
        /// <param name="newNumPoints">the correct number of points</param>
        /// <returns>status</returns>
        private static bool CheckPoints(ref double[] points, int numPoints, int shapeType, ref int newNumPoints)
        {
            // Coordinates equal to int.MaxValue, int.MinValue or NaN count as invalid. Only the
            // first such index matters.
            int errorIndex = -1;
            for (int index = 0; index < numPoints; index += 1)
            {
                if ((points[index] == int.MaxValue) || (points[index] == int.MinValue) || (double.IsNaN(points[index])))
                {
                    errorIndex = index;
                    break;
                }
            }

            if (errorIndex != -1)
            {
                // For polygons and polylines, a bad value at index 4 or later truncates the buffer
                // to the last whole x,y pair. For example, an error at index 7 leaves 6 values, or
                // 3 points. Any other bad value rejects the whole shape.
                if ((shapeType == (int)OverlayType.ShapePolyLine || shapeType == (int)OverlayType.ShapePolygon) && (errorIndex >= 4))
                {
                    newNumPoints = errorIndex - (errorIndex % 2);
                }
                else
                {
                    return false;
                }
            }

            return true;
        }
    }
}
