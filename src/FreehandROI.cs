using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using NationalInstruments.VisionCommon;

namespace NationalInstruments.VisionCommon
{
    public class FreehandROI : ROIElement
    {
        /// <summary>
        /// Identifies the ClosedShape dependency property.
        /// </summary>
        public static readonly DependencyProperty ClosedShapeProperty
                = DependencyProperty.Register("ClosedShape", typeof(bool), typeof(FreehandROI),
                    new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Identifies the PointsGroup dependency property.
        /// </summary>
        private static readonly DependencyPropertyKey PointsPropertyKey
            = DependencyProperty.RegisterReadOnly("PointsGroup", typeof(ObservableCollection<Point>), typeof(FreehandROI),
                    new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty PointsProperty = PointsPropertyKey.DependencyProperty;

        private Point _lastPosition = new Point(0, 0);
        private const double PIXELS_FOR_NEW_SHIFT_DIRECTION = 5.0;

        private enum ShiftDrawState
        {
            None,
            XOnly,
            YOnly
        }

        private ShiftDrawState _lastShiftDrawState;

        public FreehandROI()
        {
            // Points is assigned through the read-only key, so outside code can change the
            // collection's contents but cannot replace it.
            Points = new ObservableCollection<Point>();

            // Monitor the Points collection for changed
            Points.CollectionChanged += OnPointsCollectionChanged;
            // Add the first point
            Points.Add(new Point(0, 0));
            // Catch mouse button down events on the FreehandROI
            this.MouseLeftButtonDown += OnFreehandROIMouseLeftButtonDown;
            // Catch mouse button up events on the FreehandROI
            this.MouseLeftButtonUp += OnFreehandROIMouseLeftButtonUp;
            // Catch mouse move events within the bounds of the FreehandROI
            this.MouseMove += OnFreehandROIMouseMove;
            // Catch mouse enter events on this FreehandROI
            this.MouseEnter += OnFreehandROIMouseEnter;
            // Catch mouse leave events on this FreehandROI
            this.MouseLeave += OnFreehandROIMouseLeave;

        }

        public override string ClassName
        {
            get
            {
                return "FreehandROI";
            }
        }

        public bool ClosedShape
        {
            get
            {
                return ((bool)GetValue(ClosedShapeProperty));
            }
            set
            {
                SetValue(ClosedShapeProperty, value);
            }
        }

        public ObservableCollection<Point> Points
        {
            get
            {
                return ((ObservableCollection<Point>)GetValue(PointsProperty));
            }
            protected set
            {
                SetValue(PointsPropertyKey, value);
            }
        }

        public override void Translate(double shiftX, double shiftY)
        {
            for (int i = 0; i < Points.Count; i++)
            {
                // This shift has no snapping or bounds coercion, so callers must keep the result
                // inside the image.
                Point adjustedPoint = new Point(Points[i].X + shiftX, Points[i].Y + shiftY);
                Points[i] = adjustedPoint;
            }
        }

        private void OnPointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Force the line to be displayed
            InvalidateVisual();
        }

        private void OnFreehandROIMouseEnter(object sender, MouseEventArgs e)
        {

            if (IsHoverSelectToolActive)
            {
                if (CurrentState == ROIElement.State.Normal)
                {
                    CurrentState = ROIElement.State.Selected;
                }
            }
        }

        private void OnFreehandROIMouseLeave(object sender, MouseEventArgs e)
        {
            if (IsHoverSelectToolActive)
            {
                if (CurrentState == ROIElement.State.Selected)
                {
                    CurrentState = ROIElement.State.Normal;
                }
            }
            // The cursor is cleared on every leave in any mode, undoing the SizeAll set during a
            // move.
            this.Cursor = null;
        }

        private void OnFreehandROIMouseMove(object sender, MouseEventArgs e)
        {
            // We need to add a point whenever the mouse is moved
            if (IsHoverSelectToolActive)
            {
                if (CurrentState == ROIElement.State.Creation)
                {
                    // Get the last added point (this is a dynamically updated point)
                    Point lastPoint = Points.Last();
                    // Take the current mouse position and snap it to the grid, then coerce it to lie
                    // inside the image bounds
                    Point currentPoint = ROICalculations.SnapToGrid(e.GetPosition(this), ROIGridSizeX, ROIGridSizeY);
                    // The point is limited to bounds minus one, which keeps every recorded vertex
                    // on a valid pixel index inside the image.
                    currentPoint = ROICalculations.CoerceToImageBounds(currentPoint, XBound - 1, YBound - 1);
                    // If the mouse hasn't actually moved from the last position, don't do anything
                    if (currentPoint == lastPoint)
                        return;

                    // If the shift key is down, lock the draw direction
                    if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                    {
                        // Figure out our shift draw direction if we haven't yet
                        if (_lastShiftDrawState == ShiftDrawState.None)
                        {
                            double xDiff = Math.Abs(currentPoint.X - lastPoint.X);
                            double yDiff = Math.Abs(currentPoint.Y - lastPoint.Y);
                            // On a tie, including a purely diagonal move, the lock chooses YOnly.
                            if (xDiff > yDiff)
                            {
                                _lastShiftDrawState = ShiftDrawState.XOnly;
                            }
                            else
                            {
                                _lastShiftDrawState = ShiftDrawState.YOnly;
                            }
                        }

                        // Fix the next point's y value at the last point's value
                        if (_lastShiftDrawState == ShiftDrawState.XOnly)
                        {
                            // Check for a direction switch
                            if (Math.Abs(currentPoint.Y - lastPoint.Y) > PIXELS_FOR_NEW_SHIFT_DIRECTION)
                            {
                                _lastShiftDrawState = ShiftDrawState.YOnly;
                            }
                            // The point is flattened even on the move that triggers the switch.
                            // The new axis first takes effect on the next move.
                            currentPoint.Y = lastPoint.Y;
                        }
                        else
                        {
                            if (Math.Abs(currentPoint.X - lastPoint.X) > PIXELS_FOR_NEW_SHIFT_DIRECTION)
                            {
                                _lastShiftDrawState = ShiftDrawState.XOnly;
                            }
                            currentPoint.X = lastPoint.X;
                        }
                        Points.Add(currentPoint);
                    }
                    else
                    {
                        // Releasing Shift clears the lock, so the next Shift stroke picks its
                        // direction again from its own first movement.
                        _lastShiftDrawState = ShiftDrawState.None;
                        // Add a new point at the end of the list to serve as the next line end point
                        Points.Add(currentPoint);
                    }
                }
                else if (CurrentState == ROIElement.State.Selected)
                {
                    this.Cursor = Cursors.SizeAll;
                    if (this.IsMouseCaptured)
                    {
                        // Figure out how far the mouse moved
                        Point newPos = e.GetPosition(this);
                        Point shiftedMousePos = new Point((newPos.X - _lastPosition.X), (newPos.Y - _lastPosition.Y));
                        shiftedMousePos = ROICalculations.SnapToGrid(shiftedMousePos, ROIGridSizeX, ROIGridSizeY);

                        // The ROI only moves after the drag has covered at least one grid step.
                        // Smaller motion is kept by leaving _lastPosition unchanged, so it
                        // accumulates.
                        if ((shiftedMousePos.X != 0) || (shiftedMousePos.Y != 0))
                        {
                            // Shift the ROI
                            for (int i = 0; i < Points.Count; i++)
                            {
                                // Each shifted point is snapped again, so the points stay on the
                                // grid even if a grid step does not divide the offset evenly.
                                Points[i] = ROICalculations.SnapToGrid(new Point(Points[i].X + shiftedMousePos.X, Points[i].Y + shiftedMousePos.Y), ROIGridSizeX, ROIGridSizeY);
                            }
                            // Reset the last position to the SNAPPED value of the current position, so that the user must move more before the shifting
                            // begins
                            Point snappedLastPos = new Point(_lastPosition.X + shiftedMousePos.X, _lastPosition.Y + shiftedMousePos.Y);
                            _lastPosition = ROICalculations.SnapToGrid(snappedLastPos, ROIGridSizeX, ROIGridSizeY);
                        }
                    }
                }
            }
            else if (IsClickSelectToolActive)
            {
                this.Cursor = Cursors.SizeAll;
                if (this.IsMouseCaptured)
                {
                    // Figure out how far the mouse moved
                    Point newPos = e.GetPosition(this);
                    Point shiftedMousePos = new Point((newPos.X - _lastPosition.X), (newPos.Y - _lastPosition.Y));
                    shiftedMousePos = ROICalculations.SnapToGrid(shiftedMousePos, ROIGridSizeX, ROIGridSizeY);

                    if ((shiftedMousePos.X != 0) || (shiftedMousePos.Y != 0))
                    {
                        // Shift the ROI
                        for (int i = 0; i < Points.Count; i++)
                        {
                            Points[i] = ROICalculations.SnapToGrid(new Point(Points[i].X + shiftedMousePos.X, Points[i].Y + shiftedMousePos.Y), ROIGridSizeX, ROIGridSizeY);
                        }
                        // Reset the last position to the SNAPPED value of the current position, so that the user must move more before the shifting
                        // begins
                        Point snappedLastPos = new Point(_lastPosition.X + shiftedMousePos.X, _lastPosition.Y + shiftedMousePos.Y);
                        _lastPosition = ROICalculations.SnapToGrid(snappedLastPos, ROIGridSizeX, ROIGridSizeY);
                    }
                }
            }

        }

        private void OnFreehandROIMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Toggle between "Normal" and "Selected" states
            if (IsHoverSelectToolActive)
            {
                if (CurrentState == ROIElement.State.Selected)
                {
                    // Capturing the mouse keeps move events coming while the pointer is outside
                    // the shape's hit area, which a drag needs. The button-up handler releases it.
                    _lastPosition = e.GetPosition(this);
                    this.CaptureMouse();
                }
            }
            else if (IsClickSelectToolActive)
            {
                // In click-select mode the first click both selects the shape and starts a drag.
                if (CurrentState == ROIElement.State.Normal)
                {
                    CurrentState = ROIElement.State.Selected;

                    _lastPosition = e.GetPosition(this);
                    this.CaptureMouse();
                }
                else if (CurrentState == ROIElement.State.Selected)
                {
                    _lastPosition = e.GetPosition(this);
                    this.CaptureMouse();
                }
            }
        }

        private void OnFreehandROIMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Final mouse click on the freehand
            if (IsHoverSelectToolActive)
            {
                // Outside creation, any button-up in hover mode reports the current shape. This
                // also happens after a drag.
                if (CurrentState == ROIElement.State.Creation)
                {
                    // If there is more than 1 point, then the user is placing the last point and the creation phase is complete
                    // Otherwise, the creation cycle is starting the first time
                    if (Points.Count > 1)
                    {
                        CurrentState = ROIElement.State.Selected;
                        UpdateLastROIDrawEvent(new Legacy.LastEventArgs(this.GetLastDrawEventData()));
                        // Drop out of the mouse-capture state
                        this.ReleaseMouseCapture();
                    }

                }
                else
                {
                    UpdateLastROIDrawEvent(new Legacy.LastEventArgs(this.GetLastDrawEventData()));
                    // Drop out of the mouse-capture state
                    this.ReleaseMouseCapture();
                }
            }
            else if (IsClickSelectToolActive)
            {
                // This reports on every button-up, even if the shape did not move.
                UpdateLastROIDrawEvent(new Legacy.LastEventArgs(this.GetLastDrawEventData()));
                this.ReleaseMouseCapture();
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            // Exit if there is only a single point to render
            if (Points.Count < 2)
                return;

            // The outer pen is used as part of the "hit test" area
            Pen outerPen = new Pen(HitTestBorder, (HIT_TEST_BORDER_WIDTH / ZoomLevel));
            // The inner pen is used to colorally distinguish this FreehandROI
            Pen innerPen;
            switch (CurrentState)
            {
                case ROIElement.State.Creation:
                    innerPen = new Pen(CreationBorder, (CREATION_BORDER_WIDTH / ZoomLevel));
                    break;
                case ROIElement.State.Normal:
                    innerPen = new Pen(NormalBorder, (NORMAL_BORDER_WIDTH / ZoomLevel));
                    break;
                case ROIElement.State.Selected:
                    innerPen = new Pen(SelectedBorder, (SELECTED_BORDER_WIDTH / ZoomLevel));
                    break;
                default:
                    // Any state beyond these three makes rendering throw.
                    throw new Exception("Unknown state for FreehandROI: " + CurrentState);
            }
            // Draw the line segments
            for (int i = 0; i < Points.Count - 1; i++)
            {
                // Half-pixel offset so that it draws as a crisp line (for 1-pixel width pens)
                Point startPoint = new Point(Points[i].X + 0.5, Points[i].Y + 0.5);
                Point endPoint = new Point(Points[i + 1].X + 0.5, Points[i + 1].Y + 0.5);
                dc.DrawLine(innerPen, startPoint, endPoint);
                dc.DrawLine(outerPen, startPoint, endPoint);
            }

            // Draw the closing chord, if it is needed
            if (ClosedShape && (CurrentState != State.Creation))
            {
                // Half-pixel offset so that it draws as a crisp line (for 1-pixel width pens)
                Point startPoint = new Point(Points.Last().X + 0.5, Points.Last().Y + 0.5);
                Point endPoint = new Point(Points.First().X + 0.5, Points.First().Y + 0.5);
                dc.DrawLine(innerPen, startPoint, endPoint);
                dc.DrawLine(outerPen, startPoint, endPoint);
            }
        }

        public override Rect GetBoundingRectangle()
        {
            // The extremes start at Int32.MaxValue and Int32.MinValue, so any real coordinate
            // replaces them. Points is never empty after construction, so these sentinels never
            // reach the result.
            int xMin = Int32.MaxValue;
            int yMin = Int32.MaxValue;
            int xMax = Int32.MinValue;
            int yMax = Int32.MinValue;

            foreach (Point pt in Points)
            {
                // Each coordinate is cast to int after the comparison, so a fractional coordinate
                // is truncated toward zero. For example, 3.7 becomes 3.
                xMin = (int)Math.Min(xMin, pt.X);
                yMin = (int)Math.Min(yMin, pt.Y);
                xMax = (int)Math.Max(xMax, pt.X);
                yMax = (int)Math.Max(yMax, pt.Y);
            }


            // The right and bottom edges are exclusive, so one is added to each maximum. Points at
            // x 2..5 and y 3..3 give a rect from (2,3) to (6,4), which is 4 wide and 1 high.
            return new Rect(new Point(xMin, yMin), new Point(xMax + 1, yMax + 1));
        }

        public override Legacy.Contour GetLegacyContour()
        {
            Legacy.Contour contour = new Legacy.Contour();

            contour.contourType = 0;
            contour.roiType = (uint)(this.ClosedShape ? Legacy.ROIType.ClosedFreehand : Legacy.ROIType.OpenFreehand);

            contour.points = new List<int>();
            foreach (Point pt in Points)
            {
                contour.points.Add((int)pt.X);
                contour.points.Add((int)pt.Y);
            }
            // Add last point again
            contour.points.Add((int)Points.Last().X);
            contour.points.Add((int)Points.Last().Y);
            if (this.ClosedShape)
            {
                // Add first point
                contour.points.Add((int)Points.First().X);
                contour.points.Add((int)Points.First().Y);
            }
            return contour;
        }

        public override Legacy.LastEventData GetLastDrawEventData()
        {
            Legacy.LastEventData lastEventData = new Legacy.LastEventData();

            var boundingRectangle = GetBoundingRectangle();
            var ringWidth = (float)boundingRectangle.Width;
            var ringHeight = (float)boundingRectangle.Height;

            // Capacity is 4 bounding-box values, two per point, two for the repeated last point,
            // and two more for the first point when closed. With 3 points and ClosedShape true,
            // that is 4 + 6 + 2 + 2 = 14 ints.
            List<int> coordinates = new List<int>(this.ClosedShape ? (4 + Points.Count * 2 + 2 + 2) : (4 + Points.Count * 2 + 2));
            // Add bounding rectangle
            coordinates.Add((int)boundingRectangle.TopLeft.X);
            coordinates.Add((int)boundingRectangle.TopLeft.Y);
            coordinates.Add((int)boundingRectangle.BottomRight.X);
            coordinates.Add((int)boundingRectangle.BottomRight.Y);

            foreach (Point pt in Points)
            {
                coordinates.Add((int)pt.X);
                coordinates.Add((int)pt.Y);
            }
            // Add last point again
            coordinates.Add((int)Points.Last().X);
            coordinates.Add((int)Points.Last().Y);
            if (this.ClosedShape)
            {
                // Add first point
                coordinates.Add((int)Points.First().X);
                coordinates.Add((int)Points.First().Y);
            }

            // The bounding width and height go in otherParameters as floats, alongside the integer
            // coordinate list.
            lastEventData.type = (int)Legacy.LastEventType.DrawEvent; 
			lastEventData.tool = (int)(this.ClosedShape ? Legacy.LastEventTool.ClosedFreenandROI : Legacy.LastEventTool.FreehandROI);
            lastEventData.coordinates = coordinates;
            lastEventData.otherParameters = new List<float> { ringWidth, ringHeight };

            return lastEventData;
        }
    }
}
