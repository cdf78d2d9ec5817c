/*
 * A line-shaped region of interest whose endpoints live in StartPoint and EndPoint; their change
 * callbacks copy each value into resize control point 0 or 1, from which OnRender draws. With the
 * hover tool in the Creation state, mouse moves place the end point, snapped to the grid, clamped
 * to the image and optionally constrained by Shift. In the Selected state, or under the click
 * tool, a left press records the pressed element and position and captures the mouse, and later
 * moves shift one endpoint or the whole line. Releasing raises the last-draw event with figures
 * derived from the endpoints.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using static NationalInstruments.VisionCommon.Legacy;

namespace NationalInstruments.VisionCommon
{
    /// <summary>
    /// Relies on the constructor adding the start control point before the end one, since every
    /// lookup into ControlPointGroup uses the fixed indices 0 and 1 below.
    /// </summary>
    public class LineROI : ROIElement
    {
        #region Private Fileds

        /// <summary>
        /// Reference point for drag offsets: set to the mouse position on a left press, then set to
        /// the new endpoint after each endpoint move and advanced by the snapped offset after each
        /// pan.
        /// </summary>
        private Point _lastPosition = new Point(0, 0);
        /// <summary>
        /// The OriginalSource of the last left press, compared by reference with the two control
        /// points and with this to choose between moving the start, moving the end or panning; when
        /// it matches none of them a captured move changes no point.
        /// </summary>
        private Object _activeElement;

        #endregion

        #region Private Constants

        private const Int32 START_POINT_INDEX = 0;
        private const Int32 END_POINT_INDEX = 1;

        #endregion

        #region Dependency Properties

        /// <summary>
        /// Defaults to (0,0); AffectsRender schedules a re-render on change, and
        /// OnStartPointChanged mirrors the value into control point 0.
        /// </summary>
        public static readonly DependencyProperty StartPointProperty = DependencyProperty.Register("StartPoint", typeof(Point),
            typeof(LineROI), new FrameworkPropertyMetadata(new Point(0, 0), FrameworkPropertyMetadataOptions.AffectsRender, OnStartPointChanged));

        public static readonly DependencyProperty EndPointProperty = DependencyProperty.Register("EndPoint", typeof(Point),
            typeof(LineROI), new FrameworkPropertyMetadata(new Point(0, 0), FrameworkPropertyMetadataOptions.AffectsRender, OnEndPointChanged));
        #endregion

        #region Public Properties
        public override String ClassName
        {
            get { return "LineROI"; }
        }

        public Point StartPoint
        {
            get
            {
                return (Point)GetValue(StartPointProperty);
            }
            set
            {
                SetValue(StartPointProperty, value);
            }
        }

        public Point EndPoint
        {
            get
            {
                return (Point)GetValue(EndPointProperty);
            }
            set
            {
                SetValue(EndPointProperty, value);
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Both control points are resize handles bound to this element, with DisplayOffset 0.5,
        /// the same amount OnRender adds to each line end. The first one added becomes the start
        /// handle and the second the end handle.
        /// </summary>
        public LineROI()
        {
            var c1 = ControlPointFactory.CreateAndBind(ControlPointType.Resize, this);
            c1.DisplayOffset = 0.5;
            var c2 = ControlPointFactory.CreateAndBind(ControlPointType.Resize, this);
            c2.DisplayOffset = 0.5;

            ControlPointGroup.Add(c1);
            ControlPointGroup.Add(c2);

            MouseLeftButtonDown += OnLineROIMouseLeftButtonDown;
            MouseLeftButtonUp += OnLineROIMouseLeftButtonUp;
            MouseMove += OnLineROIMouseMove;
            MouseEnter += OnLineROIMouseEnter;
            MouseLeave += OnLineROIMouseLeave;
        }

        #endregion

        /// <summary>
        /// Moves both endpoints by the same amount, start first; unlike the mouse paths it applies
        /// no grid snapping or image-bound clamping. Each setter fires its change callback, so the
        /// control points follow.
        /// </summary>
        public override void Translate(Double shiftX, Double shiftY)
        {
            var newStartPoint = new Point(StartPoint.X + shiftX, StartPoint.Y + shiftY);
            var newEndPoint = new Point(EndPoint.X + shiftX, EndPoint.Y + shiftY);

            StartPoint = newStartPoint;
            EndPoint = newEndPoint;
        }

        #region Event Handlers
        /// <summary>
        /// OnRender reads the control point positions rather than the properties, so this copy is
        /// what makes a new StartPoint appear on screen; it assumes the group already holds control
        /// point 0.
        /// </summary>
        private static void OnStartPointChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LineROI)d).ControlPointGroup[START_POINT_INDEX].Position = (Point)e.NewValue;
        }

        private static void OnEndPointChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LineROI)d).ControlPointGroup[END_POINT_INDEX].Position = (Point)e.NewValue;
        }

        /// <summary>
        /// Under the hover tool, entering promotes Normal to Selected; a line in Creation is left
        /// unchanged.
        /// </summary>
        private void OnLineROIMouseEnter(Object sender, MouseEventArgs e)
        {
            if (IsHoverSelectToolActive)
            {
                if (CurrentState == State.Normal)
                {
                    CurrentState = State.Selected;
                }
            }
        }

        /// <summary>
        /// Reverses the hover promotion, but only from Selected; the cursor is cleared whatever
        /// tool is active, so the element falls back to the cursor inherited from its parent.
        /// </summary>
        private void OnLineROIMouseLeave(Object sender, MouseEventArgs e)
        {
            if (IsHoverSelectToolActive)
            {
                if (CurrentState == State.Selected)
                {
                    CurrentState = State.Normal;
                }
            }

            Cursor = null;
        }

        /// <summary>
        /// Three paths: the hover tool in Creation places the end point, while the hover tool in
        /// Selected and the click tool both set the cursor and, while the mouse is captured, apply
        /// a drag. The hover branch is tested first, so with both tool flags true the click branch
        /// never runs.
        /// </summary>
        private void OnLineROIMouseMove(Object sender, MouseEventArgs e)
        {
            if (IsHoverSelectToolActive)
            {
                if (CurrentState == State.Creation)
                {
                    // Snapping happens before bounds coercion, so the bounds step has the final
                    // say; the limits passed are the last pixel index on each axis, XBound - 1 and
                    // YBound - 1.
                    var cursorPosition = ROICalculations.SnapToGrid(e.GetPosition(this), ROIGridSizeX, ROIGridSizeY);
                    cursorPosition = ROICalculations.CoerceToImageBounds(cursorPosition, (XBound - 1U), (YBound - 1U));

                    // Leaves EndPoint unchanged while the cursor sits on the start point, which
                    // would give a zero-length line.
                    if (cursorPosition == StartPoint)
                    {
                        return;
                    }

                    if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                    {
                        // The angle is truncated to whole degrees and reduced modulo 90 so one
                        // band test covers every diagonal; for example 130 becomes 40 and falls in
                        // the band, while 100 becomes 10 and does not.
                        var angle = (Int32)ROICalculations.CalculateAngleBetweenDisplayPoints(StartPoint, cursorPosition);
                        angle %= 90;

                        // The diagonal snap is used only with a square grid; otherwise a diagonal
                        // request falls through to the horizontal or vertical choice below.
                        if ((angle > 35) && (angle < 55) && (ROIGridSizeX == ROIGridSizeY))
                        {
                            // The larger distance becomes the side of a square, keeping the
                            // cursor's direction on each axis; in a diagonal case, start (10,10)
                            // and cursor (14,15) give delta 5 and a candidate end of (15,15).
                            var deltaX = Math.Abs(cursorPosition.X - StartPoint.X);
                            var deltaY = Math.Abs(cursorPosition.Y - StartPoint.Y);
                            var delta = Math.Max(deltaX, deltaY);
                            var newCursorPosition = new Point(StartPoint.X + (cursorPosition.X < StartPoint.X ? (-1 * delta) : delta),
                                StartPoint.Y + (cursorPosition.Y < StartPoint.Y ? (-1 * delta) : delta));

                            var isOutOfBounds = false;

                            // UInt32.MaxValue marks an axis that stays inside the image, so the
                            // Math.Min below ignores it.
                            var horizontalDistance = (Double)UInt32.MaxValue;
                            if (newCursorPosition.X > XBound - 1U)
                            {
                                horizontalDistance = Math.Abs(XBound - 1U - StartPoint.X);
                                isOutOfBounds = true;
                            }
                            else if (newCursorPosition.X < 0)
                            {
                                horizontalDistance = Math.Abs(0 - StartPoint.X);
                                isOutOfBounds = true;
                            }

                            var verticalDistance = (Double)UInt32.MaxValue;
                            if (newCursorPosition.Y > YBound - 1U)
                            {
                                verticalDistance = Math.Abs(YBound - 1U - StartPoint.Y);
                                isOutOfBounds = true;
                            }
                            else if (newCursorPosition.Y < 0)
                            {
                                verticalDistance = Math.Abs(0 - StartPoint.Y);
                                isOutOfBounds = true;
                            }

                            // If either axis overshoots, the side shrinks to the start point's
                            // distance from the crossed edge, keeping 45 degrees; with XBound 20,
                            // start (15,10) and cursor (19,15), the candidate (20,15) passes 19,
                            // horizontal distance is 4 and the end becomes (19,14).
                            if (isOutOfBounds)
                            {
                                var sizeChange = Math.Min(horizontalDistance, verticalDistance);
                                newCursorPosition.X = StartPoint.X + (cursorPosition.X < StartPoint.X ? (-sizeChange) : sizeChange);
                                newCursorPosition.Y = StartPoint.Y + (cursorPosition.Y < StartPoint.Y ? (-sizeChange) : sizeChange);
                            }

                            EndPoint = newCursorPosition;
                        }
                        else if (Math.Abs(cursorPosition.X - StartPoint.X) > Math.Abs(cursorPosition.Y - StartPoint.Y))
                        {
                            var newEndPoint = new Point(cursorPosition.X, StartPoint.Y);
                            EndPoint = newEndPoint;
                        }
                        else
                        {
                            var newEndPoint = new Point(StartPoint.X, cursorPosition.Y);
                            EndPoint = newEndPoint;
                        }
                    }
                    else
                    {
                        EndPoint = cursorPosition;
                    }
                }
                else if (CurrentState == State.Selected)
                {
                    // Before a press only the cursor changes: over either handle a resize cursor
                    // chosen from the line's angle, elsewhere the four-way move cursor.
                    if (!IsMouseCaptured)
                    {
                        if (ControlPointGroup[START_POINT_INDEX].IsMouseOver || (ControlPointGroup[END_POINT_INDEX].IsMouseOver))
                        {
                            var angle = ROICalculations.CalculateAngleBetweenDisplayPoints(StartPoint, EndPoint);
                            Cursor = GetCursorFromAngle(angle);
                        }
                        else
                        {
                            Cursor = Cursors.SizeAll;
                        }
                    }
                    else
                    {
                        //Mouse is captured, we are either resizing or panning
                        if (_activeElement == ControlPointGroup[START_POINT_INDEX] || _activeElement == ControlPointGroup[END_POINT_INDEX])
                        {
                            // Resizing
                            var angle = ROICalculations.CalculateAngleBetweenDisplayPoints(StartPoint, EndPoint);
                            Cursor = GetCursorFromAngle(angle);
                        }
                        else
                        {
                            // Panning
                            Cursor = Cursors.SizeAll;
                        }
                    }

                    // The offset since _lastPosition is snapped to the grid; when it snaps to zero
                    // the handler returns without touching _lastPosition, so small moves keep
                    // counting from the same reference until they reach a grid step.
                    if (IsMouseCaptured)
                    {
                        var newPosition = e.GetPosition(this);
                        var offset = new Point(newPosition.X - _lastPosition.X, newPosition.Y - _lastPosition.Y);
                        offset = ROICalculations.SnapToGrid(offset, ROIGridSizeX, ROIGridSizeY);

                        if ((offset.X == 0) && (offset.Y == 0))
                        {
                            return;
                        }

                        if (_activeElement == ControlPointGroup[START_POINT_INDEX])
                        {
                            // Changing start point

                            var newStartPoint = new Point(StartPoint.X + offset.X, StartPoint.Y + offset.Y);

                            // A move that would put the start on the end point is dropped, leaving
                            // both the point and _lastPosition as they were.
                            if (newStartPoint != EndPoint)
                            {
                                // The reference becomes the new start point rather than the mouse
                                // position, so the next offset is measured from the handle itself.
                                _lastPosition = newStartPoint;
                                StartPoint = newStartPoint;
                            }
                        }
                        else if (_activeElement == ControlPointGroup[END_POINT_INDEX])
                        {
                            // Changing end point
                            var newEndPoint = new Point(EndPoint.X + offset.X, EndPoint.Y + offset.Y);

                            if (newEndPoint != StartPoint)
                            {
                                _lastPosition = newEndPoint;
                                EndPoint = newEndPoint;
                            }
                        }
                        else if (_activeElement == this)
                        {
                            // Moving ROI

                            var newLastPosition = new Point(_lastPosition.X + offset.X, _lastPosition.Y + offset.Y);

                            // The reference advances by the snapped offset, not to the mouse
                            // position, so any part of the move lost to snapping carries into the
                            // next event; both endpoints then shift by that offset.
                            _lastPosition = newLastPosition;

                            StartPoint = new Point(StartPoint.X + offset.X, StartPoint.Y + offset.Y);
                            EndPoint = new Point(EndPoint.X + offset.X, EndPoint.Y + offset.Y);
                        }
                    }
                }
            }
            else if (IsClickSelectToolActive)
            {
                if (!IsMouseCaptured)
                {
                    if (ControlPointGroup[START_POINT_INDEX].IsMouseOver || (ControlPointGroup[END_POINT_INDEX].IsMouseOver))
                    {
                        var angle = ROICalculations.CalculateAngleBetweenDisplayPoints(StartPoint, EndPoint);
                        Cursor = GetCursorFromAngle(angle);
                    }
                    else
                    {
                        Cursor = Cursors.SizeAll;
                    }
                }
                else
                {
                    //Mouse is captured, we are either resizing or panning
                    if (_activeElement == ControlPointGroup[START_POINT_INDEX] || _activeElement == ControlPointGroup[END_POINT_INDEX])
                    {
                        // Resizing
                        var angle = ROICalculations.CalculateAngleBetweenDisplayPoints(StartPoint, EndPoint);
                        Cursor = GetCursorFromAngle(angle);
                    }
                    else
                    {
                        // Panning
                        Cursor = Cursors.SizeAll;
                    }
                }

                if (IsMouseCaptured)
                {
                    var newPosition = e.GetPosition(this);
                    var offset = new Point(newPosition.X - _lastPosition.X, newPosition.Y - _lastPosition.Y);
                    offset = ROICalculations.SnapToGrid(offset, ROIGridSizeX, ROIGridSizeY);

                    if ((offset.X == 0) && (offset.Y == 0))
                    {
                        return;
                    }

                    if (_activeElement == ControlPointGroup[START_POINT_INDEX])
                    {
                        // Changing start point

                        var newStartPoint = new Point(StartPoint.X + offset.X, StartPoint.Y + offset.Y);

                        if (newStartPoint != EndPoint)
                        {
                            _lastPosition = newStartPoint;
                            StartPoint = newStartPoint;
                        }
                    }
                    else if (_activeElement == ControlPointGroup[END_POINT_INDEX])
                    {
                        // Changing end point
                        var newEndPoint = new Point(EndPoint.X + offset.X, EndPoint.Y + offset.Y);

                        if (newEndPoint != StartPoint)
                        {
                            _lastPosition = newEndPoint;
                            EndPoint = newEndPoint;
                        }
                    }
                    else if (_activeElement == this)
                    {
                        // Moving ROI
                        var newLastPosition = new Point(_lastPosition.X + offset.X, _lastPosition.Y + offset.Y);

                        _lastPosition = newLastPosition;

                        StartPoint = new Point(StartPoint.X + offset.X, StartPoint.Y + offset.Y);
                        EndPoint = new Point(EndPoint.X + offset.X, EndPoint.Y + offset.Y);
                    }
                }
            }
        }

        /// <summary>
        /// Under the hover tool a press starts a drag only in the Selected state; under the click
        /// tool a Normal line is first promoted to Selected, and every press records the source and
        /// position and captures the mouse.
        /// </summary>
        private void OnLineROIMouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
        {
            if (IsHoverSelectToolActive)
            {
                if (CurrentState == State.Selected)
                {
                    _activeElement = e.OriginalSource;
                    _lastPosition = e.GetPosition(this);
                    CaptureMouse();
                }
            }
            else if (IsClickSelectToolActive)
            {
                if (CurrentState == State.Normal)
                {
                    CurrentState = State.Selected;
                }
                _activeElement = e.OriginalSource;
                _lastPosition = e.GetPosition(this);
                CaptureMouse();
            }
        }

        /// <summary>
        /// In the hover tool's Creation state a release is accepted only if the line has length,
        /// switching to Selected, raising the event and releasing capture; a zero-length line stays
        /// in Creation with nothing raised. Every other release under either tool raises the event
        /// and releases capture, even when nothing moved.
        /// </summary>
        private void OnLineROIMouseLeftButtonUp(Object sender, MouseButtonEventArgs e)
        {
            if (IsHoverSelectToolActive)
            {
                if (CurrentState == State.Creation)
                {
                    if (StartPoint != EndPoint)
                    {
                        CurrentState = State.Selected;
                        UpdateLastROIDrawEvent(new LastEventArgs(GetLastDrawEventData()));
                        ReleaseMouseCapture();
                    }
                }
                else
                {
                    UpdateLastROIDrawEvent(new LastEventArgs(GetLastDrawEventData()));
                    ReleaseMouseCapture();
                }
            }
            else if (IsClickSelectToolActive)
            {
                UpdateLastROIDrawEvent(new LastEventArgs(GetLastDrawEventData()));
                ReleaseMouseCapture();
            }
        }
        #endregion
        #region Render Override

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            var p1 = ControlPointGroup[START_POINT_INDEX].Position;
            var p2 = ControlPointGroup[END_POINT_INDEX].Position;

            if (p1 == p2)
            {
                return;
            }

            // This will offset the ROI to make the a 1 pixel wide line using the ROI Coordinates
            p1.X += 0.5;
            p1.Y += 0.5;

            p2.X += 0.5;
            p2.Y += 0.5;

            Pen pen;
            // Each state picks its own brush; any other State value throws.
            switch (CurrentState)
            {
                case State.Creation:
                    var legacyCreationPen = new Pen(CreationBorder, CREATION_BORDER_WIDTH / ZoomLevel);
                    dc.DrawLine(legacyCreationPen, p1, p2);
                    break;
                case State.Normal:
                    var legacyPen = new Pen(NormalBorder, NORMAL_BORDER_WIDTH / ZoomLevel);
                    dc.DrawLine(legacyPen, p1, p2);
                    break;
                case State.Selected:
                    var legacyHitTestPen = new Pen(SelectedBorder, SELECTED_BORDER_WIDTH / ZoomLevel);
                    dc.DrawLine(legacyHitTestPen, p1, p2);
                    break;
                default:
                    throw new Exception("Unknown state for LineROI: " + CurrentState);
            }

            // A second, wide line in HitTestBorder, transparent by default, is drawn over the
            // visible one; a transparent stroke still takes hits, so it widens the area that
            // reacts to the mouse.
            pen = new Pen(HitTestBorder, HIT_TEST_BORDER_WIDTH / ZoomLevel);
            dc.DrawLine(pen, p1, p2);
        }

        #endregion

        /// <summary>
        /// Coordinates truncate to integers and the right and bottom edges get +1 so the end pixel
        /// lies inside; start (3.7,8) and end (10,2) give left 3, top 2, right 11, bottom 9, an 8
        /// by 7 rectangle.
        /// </summary>
        public override Rect GetBoundingRectangle()
        {
            var left = (Int32)Math.Min(StartPoint.X, EndPoint.X);
            var top = (Int32)Math.Min(StartPoint.Y, EndPoint.Y);
            var right = (Int32)Math.Max(StartPoint.X, EndPoint.X) + 1;
            var bottom = (Int32)Math.Max(StartPoint.Y, EndPoint.Y) + 1;

            return new Rect(new Point(left, top), new Point(right, bottom));
        }

        /// <summary>
        /// Packs the endpoints as x1, y1, x2, y2, truncated to integers, with contour type 0 and
        /// the line ROI type.
        /// </summary>
        public override Contour GetLegacyContour()
        {
			return new Contour
			{
				contourType = 0U,
				roiType = (uint)ROIType.Line,
				points = new System.Collections.Generic.List<int>() { (Int32)StartPoint.X, (Int32)StartPoint.Y, (Int32)EndPoint.X, (Int32)EndPoint.Y }
			};
        }

        /// <summary>
        /// Width and height are absolute differences and distance their hypotenuse; the angle
        /// negates the Y difference so it counts counterclockwise in WPF's downward-Y coordinates,
        /// in degrees from -180 to 180. Start (0,0) and end (3,-4) give width 3, height 4, distance
        /// 5 and angle about 53.13.
        /// </summary>
        public override LastEventData GetLastDrawEventData()
        {
            var width = (Single)Math.Abs(EndPoint.X - StartPoint.X);
            var height = (Single)Math.Abs(EndPoint.Y - StartPoint.Y);
            var distance = (Single)Math.Sqrt(width * width + height * height);
            var angle = (Single)(Math.Atan2(-(EndPoint.Y - StartPoint.Y), (EndPoint.X - StartPoint.X)) * 180 / Math.PI);

            return new LastEventData()
            {
                type = (int)LastEventType.DrawEvent,
                tool = (int)LastEventTool.LineROI,
				coordinates = new System.Collections.Generic.List<int>() { (Int32)StartPoint.X, (Int32)StartPoint.Y, (Int32)EndPoint.X, (Int32)EndPoint.Y },
				otherParameters = new System.Collections.Generic.List<float>() { width, height, angle, distance }
			};
        }
    }
}
