/*
 * Draws overlay shapes, text and bitmaps, each described by a structure in unmanaged memory, onto
 * a WPF DrawingContext. Each shape method first calls OverlayUtility.ShapeInit, which copies the
 * overlay's coordinate buffer and color. ShapeInit rejects the shape, or for polygons and
 * polylines truncates it, when the buffer holds int.MaxValue, int.MinValue or NaN, and the method
 * returns early on rejection. Coordinates get a half-pixel shift, outline pens widen to 1/zoom
 * below zoom 1, and DrawMode picks outline, solid fill or half-opacity fill. Arcs and annuli take
 * their end points from OverlayUtility.GetArcData, with angles in thousandths of a degree. The
 * last color, brush, validity flag and pen live in static fields that every shape call overwrites,
 * while DrawText and DrawBitmap read their own structures and use none of that state.
 */
namespace NationalInstruments.VisionCommon
{
    using System;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Globalization;
    using System.Runtime.InteropServices;
    using System.Diagnostics.CodeAnalysis;

    internal static class DrawOverlay
    {
        /// <summary>
        /// Color of the most recent valid shape, written by ShapeInit through a ref argument; a
        /// call that fails validation leaves the previous shape's value in place.
        /// </summary>
        private static Color _color;
        /// <summary>
        /// Frozen solid brush built from that color; it backs every pen and every fill in the shape
        /// methods.
        /// </summary>
        private static SolidColorBrush _brush;
        /// <summary>
        /// Outcome of the latest ShapeInit check; each shape method returns before drawing when it
        /// is false, so a stale _brush from an earlier shape is never drawn with.
        /// </summary>
        private static bool _valid;
        /// <summary>
        /// Every branch that draws with this field first assigns a new frozen pen, so neither the
        /// initial empty pen nor a pen from an earlier call is ever used.
        /// </summary>
        private static Pen _pen = new Pen();
        /// <summary>
        /// Added to coordinates so that a 1-unit stroke at integer coordinate x covers x to x+1
        /// instead of straddling two pixels; a vertical line given at x = 3 is drawn at 3.5.
        /// </summary>
        private const double CENTER_ALIGN_PIXEL_SHIFT = 0.5;

        /// <summary>
        /// Draw a line on drawing context
        /// </summary>
        /// <param name="overlay">overlay data</param>
        /// <param name="drawingContext">drawing context</param>
        /// <param name="zoomLevel">zoom level of image</param>
        internal static void DrawLine(OverlayData overlay, DrawingContext drawingContext, double zoomLevel = -1)
        {
            // Sized to NumPoints so ShapeInit's length check passes and the whole buffer is
            // copied; a line reads the first four values as x1, y1, x2, y2.
            double[] points = new double[overlay.NumPoints];
            double penThickness = 1.0;
            // For every shape except polygons and polylines, a marker value anywhere in the buffer
            // makes the shape invalid.
            OverlayUtility.ShapeInit(overlay, ref points, ref _valid, ref _color, ref _brush);

            if (!_valid)
            {
                return;
            }

            Point startPoint = new Point(points[0] + CENTER_ALIGN_PIXEL_SHIFT, points[1] + CENTER_ALIGN_PIXEL_SHIFT);
            Point endPoint = new Point(points[2] + CENTER_ALIGN_PIXEL_SHIFT, points[3] + CENTER_ALIGN_PIXEL_SHIFT);

            // Below zoom 1 the pen widens to 1/zoom, so zoom 0.5 gives width 2 and zoom 0.2 gives
            // width 5; a zoom of 1 or more, or the default -1, keeps width 1.
            if (zoomLevel > 0.0 && zoomLevel < 1)
            {
                penThickness = 1 / zoomLevel;
            }

            // The pen is frozen, which makes it read-only and lets the drawing context keep it
            // without tracking changes.
            _pen = new Pen(_brush, penThickness);
            if (_pen.CanFreeze)
            {
                _pen.Freeze();
            }

            drawingContext.DrawLine(_pen, startPoint, endPoint);
        }

        /// <summary>
        /// Draw a rectangle on drawing context
        /// </summary>
        /// <param name="overlay">overlay data</param>
        /// <param name="drawingContext">drawing context</param>
        /// <param name="zoomLevel">zoom level of image</param>
        internal static void DrawRectangle(OverlayData overlay, DrawingContext drawingContext, double zoomLevel = -1)
        {
            double[] points = new double[overlay.NumPoints];
            double penThickness = 1.0;
            OverlayUtility.ShapeInit(overlay, ref points, ref _valid, ref _color, ref _brush);

            if (!_valid)
            {
                return;
            }

            Point startPoint = new Point(points[0] + CENTER_ALIGN_PIXEL_SHIFT, points[1] + CENTER_ALIGN_PIXEL_SHIFT);
            Point endPoint = new Point(points[2] + CENTER_ALIGN_PIXEL_SHIFT, points[3] + CENTER_ALIGN_PIXEL_SHIFT);
            // A Rect built from two points takes the smaller and larger coordinates itself, so the
            // corners may come in either order; both corners get the same shift, so width and
            // height equal the raw differences.
            Rect rect = new Rect(startPoint, endPoint);
            DrawMode drawmode = (DrawMode)overlay.DrawMode;

            // Only the three listed modes draw; any other DrawMode value leaves the rectangle
            // undrawn.
            switch (drawmode)
            {
                // Outline only: transparent fill and a zoom-scaled pen.
                case DrawMode.DrawFrame:
                    if (zoomLevel > 0.0 && zoomLevel < 1)
                    {
                        penThickness = 1 / zoomLevel;
                    }

                    _pen = new Pen(_brush, penThickness);
                    if (_pen.CanFreeze)
                    {
                        _pen.Freeze();
                    }

                    drawingContext.DrawRectangle(Brushes.Transparent, _pen, rect);
                    break;
                // Filled and edged with the same brush; the edge pen stays 1 wide at every zoom.
                case DrawMode.DrawFill:
                    _pen = new Pen(_brush, 1);
                    if (_pen.CanFreeze)
                    {
                        _pen.Freeze();
                    }

                    drawingContext.DrawRectangle(_brush, _pen, rect);
                    break;
                case DrawMode.DrawGrayOutFill:
                    _pen = new Pen(_brush, 1);
                    if (_pen.CanFreeze)
                    {
                        _pen.Freeze();
                    }

                    // Opacity 0.5 applies to everything drawn until the matching Pop, letting the
                    // image show through the fill; without the Pop later overlays would be faded
                    // too.
                    drawingContext.PushOpacity(0.5);
                    drawingContext.DrawRectangle(_brush, _pen, rect);
                    drawingContext.Pop();
                    break;
            }
        }

        /// <summary>
        /// Draw an oval on drawing context
        /// </summary>
        /// <param name="overlay">overlay data</param>
        /// <param name="drawingContext">drawing context</param>
        /// <param name="zoomLevel">zoom level of image</param>
        internal static void DrawOval(OverlayData overlay, DrawingContext drawingContext, double zoomLevel = -1)
        {
            double[] points = new double[overlay.NumPoints];
            double penThickness = 1.0;
            OverlayUtility.ShapeInit(overlay, ref points, ref _valid, ref _color, ref _brush);

            if (!_valid)
            {
                return;
            }

            // The four values are opposite corners of the bounding box: for 10, 20, 30, 60 the
            // center is (20.5, 40.5) with radii 10 and 20, and Math.Abs keeps radii positive when
            // the corners come reversed.
            Point center = new Point(((points[0] + points[2]) / 2) + CENTER_ALIGN_PIXEL_SHIFT, ((points[1] + points[3]) / 2) + CENTER_ALIGN_PIXEL_SHIFT);
            double radiusX = Math.Abs((points[2] - points[0]) / 2);
            double radiusY = Math.Abs((points[3] - points[1]) / 2);
            DrawMode drawmode = (DrawMode)overlay.DrawMode;

            // Same three modes, pen widths and half-opacity rule as DrawRectangle; other values
            // draw nothing.
            switch (drawmode)
            {
                case DrawMode.DrawFrame:
                    if (zoomLevel > 0.0 && zoomLevel < 1)
                    {
                        penThickness = 1 / zoomLevel;
                    }

                    _pen = new Pen(_brush, penThickness);
                    if (_pen.CanFreeze)
                    {
                        _pen.Freeze();
                    }

                    drawingContext.DrawEllipse(Brushes.Transparent, _pen, center, radiusX, radiusY);
                    break;
                case DrawMode.DrawFill:
                    _pen = new Pen(_brush, 1);
                    if (_pen.CanFreeze)
                    {
                        _pen.Freeze();
                    }

                    drawingContext.DrawEllipse(_brush, _pen, center, radiusX, radiusY);
                    break;
                case DrawMode.DrawGrayOutFill:
                    _pen = new Pen(_brush, 1);
                    if (_pen.CanFreeze)
                    {
                        _pen.Freeze();
                    }

                    drawingContext.PushOpacity(0.5);
                    drawingContext.DrawEllipse(_brush, _pen, center, radiusX, radiusY);
                    drawingContext.Pop();
                    break;
            }
        }
        
        /// <summary>
        /// Draw points on drawing context
        /// </summary>
        /// <param name="overlay">overlay data</param>
        /// <param name="drawingContext">drawing context</param>
        /// <param name="zoomLevel">zoom level of image</param>
        internal static void DrawPoints(OverlayData overlay, DrawingContext drawingContext, double zoomLevel = -1)
        {
            double[] points = new double[overlay.NumPoints];
            OverlayUtility.ShapeInit(overlay, ref points, ref _valid, ref _color, ref _brush);

            if (!_valid)
            {
                return;
            }

            // Each x, y pair becomes a filled 1 by 1 square with no outline that covers exactly
            // that pixel, so no half-pixel shift is added and zoomLevel is not read. The bound
            // NumPoints - 1 drops a trailing unpaired value: with 5 values, i takes 0 and 2 and
            // index 4 is ignored.
            for (int i = 0; i < overlay.NumPoints - 1; i += 2)
            {
                drawingContext.DrawRectangle(_brush, null, new Rect(points[i], points[i + 1], 1, 1));
            }
        }

        /// <summary>
        /// Draw a polygon on drawing context
        /// </summary>
        /// <param name="overlay">overlay data</param>
        /// <param name="drawingContext">drawing context</param>
        /// <param name="zoomLevel">zoom level of image</param>
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "0", Justification = "Parameter that is out of the range in this switch will not be considered.")]
        internal static void DrawPolygon(OverlayData overlay, DrawingContext drawingContext, double zoomLevel = -1)
        {
            double[] points = new double[overlay.NumPoints];
            int numPointsC = 0;
            double penThickness = 1.0;
            // This overload also returns numPointsC, the count of values to use: NumPoints
            // normally, or the buffer cut back to the last whole pair before a marker value at
            // index 4 or later.
            OverlayUtility.ShapeInit(overlay, ref points, ref numPointsC, ref _valid, ref _color, ref _brush);

            if (!_valid)
            {
                return;
            }

            DrawMode drawmode = (DrawMode)overlay.DrawMode;
            // Only DrawFrame and DrawFill are handled here; DrawGrayOutFill and any other value
            // draw nothing for polygons.
            switch (drawmode)
            {
                case DrawMode.DrawFrame:
                    if (zoomLevel > 0.0 && zoomLevel < 1)
                    {
                        penThickness = 1 / zoomLevel;
                    }

                    _pen = new Pen(_brush, penThickness);
                    if (_pen.CanFreeze)
                    {
                        _pen.Freeze();
                    }

                    // Joins consecutive vertices, with i stopping before numPointsC - 3 so that i
                    // + 3 stays in range. With 8 values (4 vertices) i takes 0, 2 and 4, drawing
                    // three edges, and no edge is added from the last vertex back to the first.
                    for (int i = 0; i < numPointsC - 3; i += 2)
                    {
                        drawingContext.DrawLine(_pen, new Point(points[i] + CENTER_ALIGN_PIXEL_SHIFT, points[i + 1] + CENTER_ALIGN_PIXEL_SHIFT), new Point(points[i + 2] + CENTER_ALIGN_PIXEL_SHIFT, points[i + 3] + CENTER_ALIGN_PIXEL_SHIFT));
                    }

                    break;
                case DrawMode.DrawFill:
                    PathGeometry pathGeometry = new PathGeometry();
                    PathFigure pathFigure = new PathFigure();
                    // Every vertex, the start point included, takes the half-pixel shift.
                    pathFigure.StartPoint = new Point(points[0] + CENTER_ALIGN_PIXEL_SHIFT, points[1] + CENTER_ALIGN_PIXEL_SHIFT);
                    // Adds a segment to every vertex after the first; the bound numPointsC - 1
                    // skips an unpaired trailing value.
                    for (int i = 2; i < numPointsC - 1; i += 2)
                    {
                        pathFigure.Segments.Add(new LineSegment(new Point(points[i] + CENTER_ALIGN_PIXEL_SHIFT, points[i + 1] + CENTER_ALIGN_PIXEL_SHIFT), true));
                    }

                    // The figure is left open but filled; WPF fills an open figure as though it
                    // were closed, while the stroke leaves out the closing edge.
                    pathFigure.IsClosed = false;
                    pathFigure.IsFilled = true;
                    // With EvenOdd, areas that a self-crossing outline encloses twice stay
                    // unfilled.
                    pathGeometry.FillRule = FillRule.EvenOdd;
                    // Freezing comes after all segments are added, because a frozen figure can no
                    // longer be changed.
                    if (pathFigure.CanFreeze)
                    {
                        pathFigure.Freeze();
                    }

                    pathGeometry.Figures.Add(pathFigure);
                    if (pathGeometry.CanFreeze)
                    {
                        pathGeometry.Freeze();
                    }

                    // penThickness is still 1 here, since only the DrawFrame branch applies zoom
                    // scaling.
                    _pen = new Pen(_brush, penThickness);
                    if (_pen.CanFreeze)
                    {
                        _pen.Freeze();
                    }

                    drawingContext.DrawGeometry(_brush, _pen, pathGeometry);
                    break;
            }
        }
        
        /// <summary>
        /// Draw a polyLine on drawing context
        /// </summary>
        /// <param name="overlay">overlay data</param>
        /// <param name="drawingContext">drawing context</param>
        /// <param name="zoomLevel">zoom level of image</param>
        internal static void DrawPolyLine(OverlayData overlay, DrawingContext drawingContext, double zoomLevel = -1)
        {
            double[] points = new double[overlay.NumPoints];
            int numPointsC = 0;
            double penThickness = 1.0D;
            OverlayUtility.ShapeInit(overlay, ref points, ref numPointsC, ref _valid, ref _color, ref _brush);

            if (!_valid)
            {
                return;
            }

            // DrawMode is not read; every polyline is stroked, with the same zoom scaling as
            // DrawLine.
            if (zoomLevel > 0.0 && zoomLevel < 1)
            {
                penThickness = 1 / zoomLevel;
            }

            _pen = new Pen(_brush, penThickness);
            if (_pen.CanFreeze)
            {
                _pen.Freeze();
            }

            // Draws numPointsC / 2 - 1 connected segments and no closing edge. With a marker at
            // index 7 of 10 values, numPointsC is 6, so i takes 0 and 2 and the line runs through
            // only the first three points.
            for (int i = 0; i < numPointsC - 3; i += 2)
            {
                drawingContext.DrawLine(_pen, new Point(points[i] + CENTER_ALIGN_PIXEL_SHIFT, points[i + 1] + CENTER_ALIGN_PIXEL_SHIFT), new Point(points[i + 2] + CENTER_ALIGN_PIXEL_SHIFT, points[i + 3] + CENTER_ALIGN_PIXEL_SHIFT));
            }
        }

        /// <summary>
        /// Draw an Annulus on drawing context
        /// </summary>
        /// <param name="overlay">overlay data</param>
        /// <param name="drawingContext">drawing context</param>
        /// <param name="zoomLevel">zoom level of image</param>
        internal static void DrawAnnulus(OverlayData overlay, DrawingContext drawingContext, double zoomLevel = -1)
        {
            double[] points = new double[overlay.NumPoints];
            double penThickness = 1.0;
            OverlayUtility.ShapeInit(overlay, ref points, ref _valid, ref _color, ref _brush);

            if (!_valid)
            {
                return;
            }

            // Only the center takes the half-pixel shift; values 2 and 3 are radii, and 4 and 5
            // are the start and end angles in thousandths of a degree.
            Point center = new Point(points[0] + CENTER_ALIGN_PIXEL_SHIFT, points[1] + CENTER_ALIGN_PIXEL_SHIFT);
            double innerRadius = points[2];
            double outerRadius = points[3];
            double startAngle = points[4];
            double endAngle = points[5];

            if (zoomLevel > 0.0 && zoomLevel < 1)
            {
                penThickness = 1 / zoomLevel;
            }

            _pen = new Pen(_brush, penThickness);
            if (_pen.CanFreeze)
            {
                _pen.Freeze();
            }

            Brush transparentBrush = Brushes.Transparent;

            // The full-ring test converts the thousandths to degrees first, as DrawArc does, so
            // only a sweep of whole turns counts. The full ring is drawn as two circles joined by
            // a seam line on the positive X axis.
            if ((Math.Abs(endAngle - startAngle) / 1000) % 360 == 0)
            {
                // Angles 0 and 360000 give 360 degrees and remainder 0, so this branch runs; equal
                // start and end angles also give 0 and draw the full ring, while a sweep of 90500
                // gives 90.5 and takes the arc branch.
                drawingContext.DrawEllipse(transparentBrush, _pen, center, innerRadius, innerRadius);
                drawingContext.DrawEllipse(transparentBrush, _pen, center, outerRadius, outerRadius);
                drawingContext.DrawLine(_pen, new Point(center.X + innerRadius, center.Y), new Point(center.X + outerRadius, center.Y));
            }
            else
            {
                PathGeometry pathGeometry = new PathGeometry();
                PathFigure innerFigure = new PathFigure();
                PathFigure outerFigure = new PathFigure();
                Point start = new Point();
                Point end = new Point();
                // GetArcData places angle a at (cos a, -sin a) from the center, so angles increase
                // counterclockwise on screen, matching this sweep direction.
                SweepDirection sweepDirection = SweepDirection.Counterclockwise;
                // Only an initial value; GetArcData assigns large on every call.
                bool large = true;

                // With start 0 and end 90000, GetArcData returns start at (cx + r, cy), end at
                // (cx, cy - r), and large false, because the 90-degree span is under 180.
                OverlayUtility.GetArcData(center, innerRadius, innerRadius, startAngle, endAngle, ref start, ref end, ref large);
                // Copied now because the second GetArcData call overwrites start, end and large;
                // the copies become the inner ends of the two radial edges.
                Point innerStart = start;
                Point innerEnd = end;

                innerFigure.StartPoint = start;
                ArcSegment innerArc = new ArcSegment(end, new Size(innerRadius, innerRadius), 0, large, sweepDirection, true);
                innerFigure.Segments.Add(innerArc);
                if (innerFigure.CanFreeze)
                {
                    innerFigure.Freeze();
                }

                // large comes out the same as for the inner arc, because it depends only on the
                // angles.
                OverlayUtility.GetArcData(center, outerRadius, outerRadius, startAngle, endAngle, ref start, ref end, ref large);
                Point outerStart = start;
                Point outerEnd = end;
                outerFigure.StartPoint = start;
                ArcSegment outerArc = new ArcSegment(end, new Size(outerRadius, outerRadius), 0, large, sweepDirection, true);
                outerFigure.Segments.Add(outerArc);
                if (outerFigure.CanFreeze)
                {
                    outerFigure.Freeze();
                }

                // Both arcs share one geometry, so a single DrawGeometry strokes them with the
                // same pen, and the transparent fill leaves the area between them unpainted.
                pathGeometry.Figures.Add(innerFigure);
                pathGeometry.Figures.Add(outerFigure);

                if (pathGeometry.CanFreeze)
                {
                    pathGeometry.Freeze();
                }

                drawingContext.DrawGeometry(transparentBrush, _pen, pathGeometry);
                // These two radial lines close the ends of the sector, joining the matching start
                // and end points of the inner and outer arcs.
                drawingContext.DrawLine(_pen, innerStart, outerStart);
                drawingContext.DrawLine(_pen, innerEnd, outerEnd);
            }
        }

        /// <summary>
        /// Draw a rotated rectangle on drawing context
        /// </summary>
        /// <param name="overlay">overlay data</param>
        /// <param name="drawingContext">drawing context</param>
        /// <param name="zoomLevel">zoom level of image</param>
        internal static void DrawRotatedRectangle(OverlayData overlay, DrawingContext drawingContext, double zoomLevel = -1)
        {
            double[] points = new double[overlay.NumPoints];
            double penThickness = 1.0D;
            OverlayUtility.ShapeInit(overlay, ref points, ref _valid, ref _color, ref _brush);

            if (!_valid)
            {
                return;
            }

            Point startPoint = new Point(points[0] + CENTER_ALIGN_PIXEL_SHIFT, points[1] + CENTER_ALIGN_PIXEL_SHIFT);
            Point endPoint = new Point(points[2] + CENTER_ALIGN_PIXEL_SHIFT, points[3] + CENTER_ALIGN_PIXEL_SHIFT);
            // The rectangle is built unrotated from the two corners; the rotation is applied about
            // its center afterwards.
            Rect rect = new Rect(startPoint, endPoint);

            if (zoomLevel > 0.0 && zoomLevel < 1)
            {
                penThickness = 1 / zoomLevel;
            }

            _pen = new Pen(_brush, penThickness);
            if (_pen.CanFreeze)
            {
                _pen.Freeze();
            }

            // RotateTransform turns clockwise on screen, so 360 - a turns the rectangle a degrees
            // counterclockwise, the same direction as the arc angles; points[4] = 30000 gives a
            // transform angle of 330 about the rectangle's center.
            Brush transparentBrush = Brushes.Transparent;

            // the rotate angle is points[4] / 1000 degrees
            drawingContext.PushTransform(new RotateTransform(360 - points[4] / 1000, (startPoint.X + endPoint.X) / 2, (startPoint.Y + endPoint.Y) / 2));
            drawingContext.DrawRectangle(transparentBrush, _pen, rect);
            // Removes the rotation pushed above so later overlays are drawn unrotated; the push
            // and pop must stay paired.
            drawingContext.Pop();
        }

        /// <summary>
        /// Draw an Arc on drawing context
        /// </summary>
        /// <param name="overlay">overlay data</param>
        /// <param name="drawingContext">drawing context</param>
        /// <param name="zoomLevel">zoom level of image</param>
        internal static void DrawArc(OverlayData overlay, DrawingContext drawingContext, double zoomLevel = -1)
        {
            double[] points = new double[overlay.NumPoints];
            double penThickness = 1.0;
            OverlayUtility.ShapeInit(overlay, ref points, ref _valid, ref _color, ref _brush);

            if (!_valid)
            {
                return;
            }

            // Values 0 to 3 are bounding-box corners as in DrawOval, and 4 and 5 are the start and
            // end angles in thousandths of a degree.
            Point center = new Point(((points[0] + points[2]) / 2) + CENTER_ALIGN_PIXEL_SHIFT, ((points[1] + points[3]) / 2) + CENTER_ALIGN_PIXEL_SHIFT);
            double radiusX = Math.Abs((points[2] - points[0]) / 2);
            double radiusY = Math.Abs((points[3] - points[1]) / 2);
            double startAngle = points[4];
            double endAngle = points[5];

            // A sweep of whole turns, including equal angles, draws the complete ellipse. The sign
            // of the difference does not matter: for 0 and 360000, -360 % 360 is negative zero,
            // which equals 0.
            if (((startAngle - endAngle) / 1000) % 360 == 0)
            {
                DrawMode drawmode = (DrawMode)overlay.DrawMode;

                // Same three modes and pen rules as DrawOval; other values draw nothing.
                switch (drawmode)
                {
                    case DrawMode.DrawFrame:
                        if (zoomLevel > 0.0 && zoomLevel < 1)
                        {
                            penThickness = 1 / zoomLevel;
                        }

                        _pen = new Pen(_brush, penThickness);
                        if (_pen.CanFreeze)
                        {
                            _pen.Freeze();
                        }

                        drawingContext.DrawEllipse(Brushes.Transparent, _pen, center, radiusX, radiusY);
                        break;
                    case DrawMode.DrawFill:
                        _pen = new Pen(_brush, 1);
                        if (_pen.CanFreeze)
                        {
                            _pen.Freeze();
                        }

                        drawingContext.DrawEllipse(_brush, _pen, center, radiusX, radiusY);
                        break;
                    case DrawMode.DrawGrayOutFill:
                        _pen = new Pen(_brush, 1);
                        if (_pen.CanFreeze)
                        {
                            _pen.Freeze();
                        }

                        drawingContext.PushOpacity(0.5);
                        drawingContext.DrawEllipse(_brush, _pen, center, radiusX, radiusY);
                        drawingContext.Pop();
                        break;
                }
            }
            else
            {
                PathGeometry pathGeometry = new PathGeometry();
                PathFigure pathFigure = new PathFigure();
                Point start = new Point();
                Point end = new Point();
                SweepDirection sweepDirection = SweepDirection.Counterclockwise;
                bool large = true;
                // For a partial arc, GetArcData supplies the end points and the large-arc flag.
                // The figure starts with only the arc, and each mode below adds to it before
                // freezing it.
                OverlayUtility.GetArcData(center, radiusX, radiusY, startAngle, endAngle, ref start, ref end, ref large);
                pathFigure.StartPoint = start;
                ArcSegment arcSegment = new ArcSegment(end, new Size(radiusX, radiusY), 0, large, sweepDirection, true);
                pathFigure.Segments.Add(arcSegment);
                
                DrawMode drawmode = (DrawMode)overlay.DrawMode;

                switch (drawmode)
                {
                    case DrawMode.DrawFrame:
                        if (zoomLevel > 0.0 && zoomLevel < 1)
                        {
                            penThickness = 1 / zoomLevel;
                        }

                        _pen = new Pen(_brush, penThickness);
                        if (_pen.CanFreeze)
                        {
                            _pen.Freeze();
                        }

                        // The frame keeps only the arc, so no chord or radius is stroked.
                        if (pathFigure.CanFreeze)
                        {
                            pathFigure.Freeze();
                        }

                        pathGeometry.Figures.Add(pathFigure);

                        if (pathGeometry.CanFreeze)
                        {
                            pathGeometry.Freeze();
                        }

                        drawingContext.DrawGeometry(Brushes.Transparent, _pen, pathGeometry);
                        break;
                    case DrawMode.DrawFill:
                        _pen = new Pen(_brush, 1);
                        if (_pen.CanFreeze)
                        {
                            _pen.Freeze();
                        }

                        // A line from the arc's end back to the center turns the figure into a pie
                        // wedge, which the fill closes back to the arc's start.
                        LineSegment lineSegment = new LineSegment(new Point(center.X, center.Y), true);
                        pathFigure.Segments.Add(lineSegment);

                        if (pathFigure.CanFreeze)
                        {
                            pathFigure.Freeze();
                        }

                        pathGeometry.Figures.Add(pathFigure);
                        if (pathGeometry.CanFreeze)
                        {
                            pathGeometry.Freeze();
                        }

                        drawingContext.DrawGeometry(_brush, _pen, pathGeometry);
                        break;
                    case DrawMode.DrawGrayOutFill:
                        _pen = new Pen(_brush, 1);
                        if (_pen.CanFreeze)
                        {
                            _pen.Freeze();
                        }

                        // As in DrawFill, the wedge is completed with a line to the center, then
                        // drawn at half opacity between PushOpacity and Pop.
                        LineSegment lineSegment1 = new LineSegment(new Point(center.X, center.Y), true);
                        pathFigure.Segments.Add(lineSegment1);
                        if (pathFigure.CanFreeze)
                        {
                            pathFigure.Freeze();
                        }

                        pathGeometry.Figures.Add(pathFigure);
                        if (pathGeometry.CanFreeze)
                        {
                            pathGeometry.Freeze();
                        }

                        drawingContext.PushOpacity(0.5);
                        drawingContext.DrawGeometry(_brush, _pen, pathGeometry);
                        drawingContext.Pop();
                        break;
                }
            }
        }

        /// <summary>
        /// Draw some text on drawing context
        /// </summary>
        /// <param name="unmanagedText">unmanaged text data</param>
        /// <param name="drawingContext">drawing context</param>
        internal static void DrawText(IntPtr unmanagedText, DrawingContext drawingContext)
        {
            // The structure is copied from the pointer, and its text, font-face and color fields
            // are themselves pointers that are dereferenced below.
            TextOverlayData textForOverlay = (TextOverlayData)Marshal.PtrToStructure(unmanagedText, typeof(TextOverlayData));
            string overlayText = Marshal.PtrToStringAnsi(textForOverlay.TextToOverlay);
            // A null text pointer gives a null string, and then nothing is drawn.
            if (overlayText != null)
            {
                string fontFace = Marshal.PtrToStringAnsi(textForOverlay.FontFace);
                int fontCode = textForOverlay.FontCode;
                BgraColor overlayForeColor = (BgraColor)Marshal.PtrToStructure(textForOverlay.ForeColor, typeof(BgraColor));
                BgraColor overlayBackColor = (BgraColor)Marshal.PtrToStructure(textForOverlay.BackColor, typeof(BgraColor));
                // The origin takes the same half-pixel shift as shape coordinates.
                Point overlayPoint = new Point(textForOverlay.OriginX + CENTER_ALIGN_PIXEL_SHIFT, textForOverlay.OriginY + CENTER_ALIGN_PIXEL_SHIFT);
                Color textColor = Color.FromArgb(overlayForeColor.Alpha, overlayForeColor.R, overlayForeColor.G, overlayForeColor.B);
                Color boundingRectColor = Color.FromArgb(overlayBackColor.Alpha, overlayBackColor.R, overlayBackColor.G, overlayBackColor.B);

                Typeface typeface;
                double fontSize;
                // Application and Dialog give Arial 12, System gives Arial 20, and UserSpecified
                // uses the given face (Arial when none is given) at the given size. Any other code
                // falls back to Arial 12.
                switch ((FontCode)fontCode)
                {
                    case FontCode.Application:
                        typeface = new Typeface("Arial");
                        fontSize = 12.0;
                        break;
                    case FontCode.Dialog:
                        typeface = new Typeface("Arial");
                        fontSize = 12.0;
                        break;
                    case FontCode.System:
                        typeface = new Typeface("Arial");
                        fontSize = 20.0;
                        break;
                    case FontCode.UserSpecified:
                        if (fontFace != null)
                        {
                            typeface = new Typeface(fontFace);
                        }
                        else
                        {
                            typeface = new Typeface("Arial");
                        }

                        fontSize = textForOverlay.Size;
                        break;
                    default:
                        typeface = new Typeface("Arial");
                        fontSize = 12.0;
                        break;
                }

                // Only the user-specified branch can produce a size of zero or less, and such a
                // size falls back to 12.
                if (fontSize <= 0.0)
                {
                    fontSize = 12.0;
                }

                // The culture is fixed to en-US, so the text layout does not depend on the
                // machine's culture settings.
                FormattedText formattedText = new FormattedText(
                    overlayText,
                    System.Globalization.CultureInfo.GetCultureInfo("en-US"),
                    FlowDirection.LeftToRight,
                    typeface,
                    fontSize,
                    new SolidColorBrush(textColor));

                // Style bits apply only to user-specified fonts: bold selects Bold weight and its
                // absence Medium, italic selects Italic, and strikeout and underline add
                // decorations that can combine.
                if (fontCode == (int)FontCode.UserSpecified)
                {
                    FontStyle fontStyle = new FontStyle();
                    FontWeight fontWeight = new FontWeight();
                    fontWeight = ((textForOverlay.Style & (int)FontStyleE.Bold) != 0) ? FontWeights.Bold : FontWeights.Medium;
                    fontStyle = ((textForOverlay.Style & (int)FontStyleE.Italic) != 0) ? FontStyles.Italic : FontStyles.Normal;
                    TextDecorationCollection textDecorations = new TextDecorationCollection();
                    if ((textForOverlay.Style & (int)FontStyleE.Strikeout) != 0)
                    {
                        textDecorations.Add(TextDecorations.Strikethrough);
                    }

                    if ((textForOverlay.Style & (int)FontStyleE.Underline) != 0)
                    {
                        textDecorations.Add(TextDecorations.Underline);
                    }

                    formattedText.SetFontWeight(fontWeight);
                    formattedText.SetFontStyle(fontStyle);
                    formattedText.SetTextDecorations(textDecorations);
                }

                // left is the x of the text box's left edge and is read only for the DrawBox
                // rectangle; the text itself is drawn at overlayPoint with the chosen
                // TextAlignment. For text 60 wide at x 100.5, Center gives left 70.5 and Right
                // gives 40.5.
                double left = overlayPoint.X;
                switch ((TextHAlignment)textForOverlay.HAlignment)
                {
                    case TextHAlignment.Left:
                        {
                            formattedText.TextAlignment = TextAlignment.Left;
                            break;
                        }

                    case TextHAlignment.Center:
                        {
                            formattedText.TextAlignment = TextAlignment.Center;
                            left = overlayPoint.X - formattedText.Width / 2;
                            break;
                        }

                    case TextHAlignment.Right:
                        {
                            formattedText.TextAlignment = TextAlignment.Right;
                            left = overlayPoint.X - formattedText.Width;
                            break;
                        }

                    default:
                        {
                            break;
                        }
                }

                // Bottom lifts the origin by the full text height and Baseline by the baseline
                // offset; other values leave y unchanged. The adjusted origin is used for the
                // background, the box, the text and the rotation center.
                switch ((TextVAlignment)textForOverlay.VAlignment)
                {
                    case TextVAlignment.Bottom:
                        {
                            overlayPoint.Y = overlayPoint.Y - formattedText.Height;
                            break;
                        }

                    case TextVAlignment.Baseline:
                        {
                            overlayPoint.Y = overlayPoint.Y - formattedText.Baseline;
                            break;
                        }

                    default:
                        {
                            break;
                        }
                }

                // The highlight geometry covers the laid-out text at the adjusted origin and is
                // filled below with the background color as a backdrop; it may be null, so the
                // freeze is guarded.
                Geometry geometry = formattedText.BuildHighlightGeometry(overlayPoint);

                if (geometry != null && geometry.CanFreeze)
                {
                    geometry.Freeze();
                }

                // Create a pen to draw a border around the text.
                Pen pen = new Pen(new SolidColorBrush(boundingRectColor), 1);

                if (pen.CanFreeze)
                {
                    pen.Freeze();
                }

                // User-specified text turns by 360 - Rotation, which is read directly as degrees
                // rather than thousandths. The same condition guards the Pop below so the push and
                // pop stay paired.
                if (fontCode == (int)FontCode.UserSpecified)
                {
                    drawingContext.PushTransform(new RotateTransform(360 - textForOverlay.Rotation, overlayPoint.X, overlayPoint.Y));
                }

                // The DrawBox bit adds an outline as wide and tall as the text, starting at left
                // and at the adjusted y.
                if ((textForOverlay.Style & (int)FontStyleE.DrawBox) != 0)
                {
                    drawingContext.DrawRectangle(Brushes.Transparent, pen, new Rect(new Point(left, overlayPoint.Y), new Size(formattedText.Width, formattedText.Height)));
                }

                // Drawing order is box, then filled backdrop, then text, so the text ends up on
                // top.
                drawingContext.DrawGeometry(new SolidColorBrush(boundingRectColor), pen, geometry);
                drawingContext.DrawText(formattedText, overlayPoint);

                if (fontCode == (int)FontCode.UserSpecified)
                {
                    drawingContext.Pop();
                }
            }
        }

        /// <summary>
        /// Draw a image on drawing context
        /// </summary>
        /// <param name="unmanagedBitmap">unmanaged bitmap data</param>
        /// <param name="drawingContext">drawing context</param>
        internal static void DrawBitmap(IntPtr unmanagedBitmap, DrawingContext drawingContext)
        {
            // The bitmap description is read from the pointer; the pixels are Bgra32, 4 bytes
            // each, with rows packed together without padding.
            BitmapOverlayData bitmapForOverlay = (BitmapOverlayData)Marshal.PtrToStructure(unmanagedBitmap, typeof(BitmapOverlayData));
            // The stride is cols * 4 and the buffer size is cols * rows * 4, so a 100 by 50 bitmap
            // has a stride of 400 and 20000 bytes.
            BitmapSource bitmapSource = BitmapSource.Create(bitmapForOverlay.BitmapCols, bitmapForOverlay.BitmapRows, 72, 72, PixelFormats.Bgra32, null, bitmapForOverlay.BitmapPtr, bitmapForOverlay.BitmapCols * bitmapForOverlay.BitmapRows * 4, bitmapForOverlay.BitmapCols * 4);
            // The destination is cols by rows units at the given top-left with no half-pixel
            // shift, so the 72 DPI given at creation does not change the drawn size.
            drawingContext.DrawImage(bitmapSource, new Rect(new Point(bitmapForOverlay.TopLeftX, bitmapForOverlay.TopLeftY), new Size(bitmapForOverlay.BitmapCols, bitmapForOverlay.BitmapRows)));
        }
    }
}
