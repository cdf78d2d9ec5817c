using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace NationalInstruments.VisionCommon
{
    /// <summary>
    /// Point ROI
    /// Defined by a point
    /// Has a single control point at its center
    /// </summary>
    public class PointROI : ROIElement
    {
        /// <summary>
        /// Point ROI class name for serialization
        /// </summary>
        public override string ClassName
        {
            get { return "PointROI"; }
        }
        /// <summary>
        /// Identifies the Position dependency property.
        /// </summary>
        public static readonly DependencyProperty PositionProperty =
            DependencyProperty.Register("Position", typeof(Point), typeof(PointROI),
                new FrameworkPropertyMetadata(new Point(0, 0),
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    OnPositionChanged));
        /// <summary>
        /// Point ROI position relative to image
        /// </summary>
        public Point Position
        {
            get { return (Point)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }
        private Point _lastPosition = new Point(0,0);
        private Point _lastMousePosition = new Point(0, 0);

        /// <summary>
        /// Constructor
        /// Create the control point, put it into the control point group and set the mouse events
        /// </summary>
        public PointROI()
        {
            var move = ControlPointFactory.CreateAndBind(ControlPointType.Move, this);
            // The offset of 0.5 puts the control point on the center of the pixel, matching the
            // +0.5 used for the crosshair lines in OnRender.
            move.DisplayOffset = 0.5;
            move.SelectedBorder = System.Windows.Media.Brushes.Transparent;

            ControlPointGroup.Add(move);
            this.MouseLeftButtonDown += OnPointROIMouseLeftButtonDown;
            this.MouseLeftButtonUp += OnPointROIMouseLeftButtonUp;
            this.MouseMove += OnPointROIMouseMove;
            this.MouseEnter += OnPointROIMouseEnter;
            this.MouseLeave += OnPointROIMouseLeave;
        }

        /// <summary>
        /// Translate the entire ROI by the given amount in each dimension
        /// </summary>
        /// <param name="shiftX">Amount to translate in X dimension</param>
        /// <param name="shiftY">Amount to translate in Y dimension</param>
        public override void Translate(double shiftX, double shiftY)
        {
            // Translate goes through Position, so the control point and the rendering follow
            // through OnPositionChanged.
            Point position = new Point(Position.X + shiftX, Position.Y + shiftY);
            Position = position;
        }

        /// <summary>
        /// OnPositionChanged 
        /// A change in position will trigger a change to the control point
        /// </summary>
        /// <param name="d">Dependecy Object</param>
        /// <param name="e">Dependecy Arguments Event</param>
        private static void OnPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PointROI pointROI = (PointROI)d;
            // The single control point created in the constructor is always at index 0; it is kept
            // at the same position so that OnRender, which reads the control point, draws the
            // crosshairs where Position is.
            pointROI.ControlPointGroup.ElementAt(0).Position = (Point)e.NewValue;
        }

        /// <summary>
        /// On mouse enter the ROI becomes selected if in the hover mode
        /// </summary>
        /// <param name="sender">Mouse event sender</param>
        /// <param name="e">Mouse event arguments</param>
        private void OnPointROIMouseEnter(object sender, MouseEventArgs e)
        {
            if (this.IsHoverSelectToolActive)
            {
                if (this.CurrentState == ROIElement.State.Normal)
                {
                    this.CurrentState = ROIElement.State.Selected;
                }
            }
        }

        /// <summary>
        /// OnMouseLeave
        /// The element's state returns to normal and the cursor state is reset
        /// </summary>
        /// <param name="sender">Event Sender</param>
        /// <param name="e">Event Arguments</param>
        private void OnPointROIMouseLeave(object sender, MouseEventArgs e)
        {
            if (this.IsHoverSelectToolActive)
            {
                if (this.CurrentState == ROIElement.State.Selected)
                {
                    this.CurrentState = ROIElement.State.Normal;
                }
            }
            // Resetting the cursor here undoes the SizeAll cursor that was set during mouse move.
            this.Cursor = null;
        }

        /// <summary>
        /// On mouse move while it is being created the ROI will follow the mouse position
        /// </summary>
        /// <param name="sender">Mouse event sender</param>
        /// <param name="e">Mouse event arguments</param>
        private void OnPointROIMouseMove(object sender, MouseEventArgs e)
         {
            if (this.IsHoverSelectToolActive == true)
            { 
                // Update the current selection
                if (this.CurrentState == ROIElement.State.Creation)
                {
                    // In hover mode, a point being drawn follows the pointer, snapped to the grid
                    // and kept inside the image.
                    Point point = ROICalculations.SnapToGrid(e.GetPosition(this), this.ROIGridSizeX, this.ROIGridSizeY);
                    // Coercing to XBound - 1 and YBound - 1 keeps the point on the last valid
                    // pixel index; the 1-pixel bounding rectangle then still lies within the
                    // image.
                    point = ROICalculations.CoerceToImageBounds(point, this.XBound - 1, this.YBound - 1);

                    // Only assigning on a real change avoids raising OnPositionChanged and a
                    // re-render for every mouse move within the same grid cell.
                    if (point != this.Position)
                    {
                        this.Position = point;
                    }
                }
                else if (this.CurrentState == ROIElement.State.Selected)
                {
                    this.Cursor = Cursors.SizeAll;
                    if (this.IsMouseCaptured == true)
                    {
                        Point Position = e.GetPosition(this);
                        // The change is measured from the mouse position at button down, not from
                        // the previous move event, and added to the position at button down.
                        // Snapping this total change keeps the point on the grid without drift
                        // across many small moves; the result stays inside the image, as during
                        // creation.
                        Point mouseChange = new Point(Position.X - this._lastMousePosition.X, Position.Y - this._lastMousePosition.Y);
                        // Snapping the change, not the absolute mouse position, keeps the point's
                        // offset from the grid that it had when the drag began.
                        mouseChange = ROICalculations.SnapToGrid(mouseChange, this.ROIGridSizeX, this.ROIGridSizeY);

                        // A change that snaps to zero leaves the point where it is, so small
                        // movements below one grid step do not move it.
                        if (mouseChange.X != 0 || mouseChange.Y != 0)
                        {
                            Point updatedPosition = new Point(this._lastPosition.X + mouseChange.X, this._lastPosition.Y + mouseChange.Y);
                            updatedPosition = ROICalculations.CoerceToImageBounds(updatedPosition, this.XBound - 1, this.YBound - 1);
                            if (this.Position != updatedPosition)
                            {
                                this.Position = updatedPosition;
                            }
                        }
                    }
                }
            }
            else if (this.IsClickSelectToolActive == true)
            {
                // Test if moved
                this.Cursor = Cursors.SizeAll;
                if (this.IsMouseCaptured == true)
                {
                    Point Position = e.GetPosition(this);
                    // Same drag rule as in the hover branch: the total change since button down is
                    // snapped and added to the position at button down.
                    Point mouseChange = new Point(Position.X - this._lastMousePosition.X, Position.Y - this._lastMousePosition.Y);
                    mouseChange = ROICalculations.SnapToGrid(mouseChange, this.ROIGridSizeX, this.ROIGridSizeY);

                    if (mouseChange.X != 0 || mouseChange.Y != 0)
                    {
                        Point updatedPosition = new Point(this._lastPosition.X + mouseChange.X, this._lastPosition.Y + mouseChange.Y);
                        updatedPosition = ROICalculations.CoerceToImageBounds(updatedPosition, this.XBound - 1, this.YBound - 1);
                        if (this.Position != updatedPosition)
                        {
                            this.Position = updatedPosition;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// On mouse press the ROI gets a new state depending on its current state
        /// </summary>
        /// <param name="sender">Mouse event sender</param>
        /// <param name="e">Mouse event arguments</param>
        private void OnPointROIMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.IsHoverSelectToolActive == true)
            {
                if (this.CurrentState == ROIElement.State.Selected)
                {
                    // The position and the mouse position at button down are the reference for the
                    // drag calculation in OnPointROIMouseMove. Capture keeps move events coming in
                    // when the pointer leaves the small crosshair area.
                    this._lastPosition = this.Position;
                    this._lastMousePosition = e.GetPosition(this);
                    this.CaptureMouse();
                }
            }
            else if (this.IsClickSelectToolActive == true)
            {
                // In click mode, the first press both selects the point and starts a drag.
                if (this.CurrentState == ROIElement.State.Normal)
                {
                    this.CurrentState = ROIElement.State.Selected;
                    this._lastPosition = this.Position;
                    this._lastMousePosition = e.GetPosition(this);
                    this.CaptureMouse();
                }
                else if (this.CurrentState == ROIElement.State.Selected)
                {
                    this._lastPosition = this.Position;
                    this._lastMousePosition = e.GetPosition(this);
                    this.CaptureMouse();
                }
            }
        }

        /// <summary>
        /// On mouse release a ROI being created becomes selected in the hover mode and the last draw event is reported.
        /// </summary>
        /// <param name="sender">Mouse event sender</param>
        /// <param name="e">Mouse event arguments</param>
        private void OnPointROIMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.IsHoverSelectToolActive == true)
            {
                // In hover mode, a point still being drawn when the button is released becomes
                // Selected, so the click that drew it fixes it.
                if (this.CurrentState == ROIElement.State.Creation)
                {
                    this.CurrentState = ROIElement.State.Selected;
                }
            }

            // The draw event is reported on every button release, even if the point did not move.
            UpdateLastROIDrawEvent(new NationalInstruments.VisionCommon.Legacy.LastEventArgs(this.GetLastDrawEventData()));

            // Capture is released after the event is reported; the release is harmless when the
            // mouse was not captured.
            this.ReleaseMouseCapture();
        }

        /// <summary>
        /// Draw the point ROI
        /// The drawing contents for this ROI are cross hairs centered on the given position.
        /// The origin point (0, 0) is located in the top left corner of the ROI
        /// </summary>
        /// <param name="dc">Drawing context</param>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            Point center = ControlPointGroup.ElementAt(0).Position;
            // The crosshairs are four 3-unit arms with a 2-unit gap around the pixel center at (X
            // + 0.5, Y + 0.5). For X = 10, the left arm runs from 6.5 to 9.5 and the right arm
            // from 11.5 to 14.5.
            Point verticalUpperStart = new Point(center.X - 3.5, center.Y + 0.5);
            Point verticalUpperEnd = new Point(verticalUpperStart.X + 3, verticalUpperStart.Y);
            Point verticalLowerStart = new Point(center.X + 1.5, center.Y + 0.5);
            Point verticalLowerEnd = new Point(verticalLowerStart.X + 3, verticalLowerStart.Y);
            Point horizontalUpperStart = new Point(center.X + 0.5, center.Y - 3.5);
            Point horizontalUpperEnd = new Point(horizontalUpperStart.X, horizontalUpperStart.Y + 3);
            Point horizontalLowerStart = new Point(center.X + 0.5, center.Y + 1.5);
            Point horizontalLowerEnd = new Point(horizontalLowerStart.X, horizontalLowerStart.Y + 3);


            switch (this.CurrentState)
            {
                case ROIElement.State.Creation:
                    // draw horizontal and vertical lines
                    Pen tempCreationPen = new Pen(this.CreationBorder, CREATION_BORDER_WIDTH / this.ZoomLevel);
                    // During creation, each pair of arms is drawn as one full line across the
                    // center, with no gap.
                    dc.DrawLine(tempCreationPen, horizontalUpperStart, horizontalLowerEnd);
                    dc.DrawLine(tempCreationPen, verticalUpperStart, verticalLowerEnd); 
                    break;
                case ROIElement.State.Normal:
                    Pen tempNormalPen = new Pen(this.NormalBorder, NORMAL_BORDER_WIDTH / this.ZoomLevel);
                    dc.DrawLine(tempNormalPen, verticalUpperStart, verticalUpperEnd);
                    dc.DrawLine(tempNormalPen, verticalLowerStart, verticalLowerEnd);
                    dc.DrawLine(tempNormalPen, horizontalUpperStart, horizontalUpperEnd);
                    dc.DrawLine(tempNormalPen, horizontalLowerStart, horizontalLowerEnd);
                    break;
                case ROIElement.State.Selected:
                    Pen tempSelectPen = new Pen(this.SelectedBorder, SELECTED_BORDER_WIDTH / this.ZoomLevel);
                    dc.DrawLine(tempSelectPen, verticalUpperStart, verticalUpperEnd);
                    dc.DrawLine(tempSelectPen, verticalLowerStart, verticalLowerEnd);
                    dc.DrawLine(tempSelectPen, horizontalUpperStart, horizontalUpperEnd);
                    dc.DrawLine(tempSelectPen, horizontalLowerStart, horizontalLowerEnd);
                    break;
                default:
                    // incorrect state throw new Exception
                    throw new Exception("Unknown state for PointROI: " + this.CurrentState);
            }
        }

        /// <summary>
        /// Gets the bounding rectangle of the Point ROI in image coordinates.
        /// </summary>
        /// <returns>The bounding rectangle in image coordinates.</returns>
        public override Rect GetBoundingRectangle()
        {
            // The rectangle covers the single pixel at Position, so a point at (5, 7) gives a
            // rectangle from (5, 7) to (6, 7) by (6, 8).
            return new Rect(new Point(this.Position.X, this.Position.Y),
                                               new Point(this.Position.X + 1, this.Position.Y + 1));// X +1 and Y +1 prevents a zero area Rect object.
        }

        /// <summary>
        /// Gets the 'Legacy' Contour that corresponds the current Point ROI. This method is deprecated. 
        /// </summary>
        /// <returns>'Legacy' data object that represents the current Point ROI.</returns>
        public override Legacy.Contour GetLegacyContour()
        {
            // Convert me to a contour
            return new Legacy.Contour()
            {
                contourType = 0,
                roiType = (uint)Legacy.ROIType.Point,
                points = new System.Collections.Generic.List<int>() { (int)this.Position.X, (int)this.Position.Y }
            };
        }

        /// <summary>
        /// Gets the 'Legacy' LastEventData that corresponds to the last draw event for Point ROI.
        /// </summary>
        /// <returns>'Legacy' data object that represents the last Point ROI draw event.</returns>
        public override Legacy.LastEventData GetLastDrawEventData()
        {
            return new Legacy.LastEventData()
            {
                type = (int)Legacy.LastEventType.DrawEvent,
                tool = (int)Legacy.LastEventTool.PointROI,
                coordinates = new System.Collections.Generic.List<int>() { (int)Position.X, (int)Position.Y },
                otherParameters = new System.Collections.Generic.List<float>() { 1, 1 }
            };
        }

    }

}
