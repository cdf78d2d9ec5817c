/*
 * Lets the user draw and edit a polyline region of interest on an image, with the shape kept as a
 * list of points in image coordinates. Each point is mirrored into a resize control point by the
 * collection-changed handler, and rendering, bounds and the legacy contour all read those control
 * points. During creation the last point is a preview that follows the mouse, each click commits
 * it and appends a new one, and a double click or a click near the start point removes the preview
 * and switches to the selected state. In the selected state a captured drag moves either the whole
 * shape or one vertex, depending on which element received the mouse-down. Releasing the button
 * outside creation publishes the bounding box and coordinates as the last draw event.
 */
using static NationalInstruments.VisionCommon.Legacy;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace NationalInstruments.VisionCommon
{
    /// <summary>
    /// Selects a polyline or a closed polyline (polygon or freehand depending on the current tool) from an image. 
    /// </summary>
    public class PolylineROI : ROIElement
    {
        #region Statics

        #region Properties

        /// <summary>
        /// Gets the identifier for the <see cref="ClosedShape"/> dependency property. 
        /// </summary>
        public static readonly DependencyProperty ClosedShapeProperty =
            DependencyProperty.Register(
                    "ClosedShape",
                    typeof(bool),
                    typeof(PolylineROI),
                    new FrameworkPropertyMetadata
                    {
                        DefaultValue = false,
                        AffectsRender = true,
                    });

        /// <summary>
        /// Read-only key registered under the name "PointsGroup"; its default is null, so the
        /// constructor must install a collection before any point is read.
        /// </summary>
        private static readonly DependencyPropertyKey PointsPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "PointsGroup",
                typeof(ObservableCollection<Point>),
                typeof(PolylineROI),
                new FrameworkPropertyMetadata
                {
                    DefaultValue = null,
                    AffectsRender = true
                });

        /// <summary>
        /// Gets the identifier for the <see cref="Points"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PointsProperty = PointsPropertyKey.DependencyProperty;

        #endregion

        #endregion

        #region Fields

        /// <summary>
        /// Mouse position, in this element's coordinates, that the next drag step measures its
        /// shift from; it only advances by snapped amounts, so sub-grid motion keeps building up
        /// against it.
        /// </summary>
        private Point _lastPosition = new Point(0, 0);

        /// <summary>
        /// Indexes of the first two points, used for the direction of the first segment and to
        /// detect the untouched starting state where both coincide.
        /// </summary>
        private const int START_POINT_INDEX = 0;
        private const int SECOND_POINT_INDEX = 1;

        /// <summary>
        /// Target of the current drag: this element to move the whole shape, one control point to
        /// move a single vertex, or null once creation ends; MouseMove compares it by reference, so
        /// any other source moves nothing.
        /// </summary>
        private object _activeElement;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the class name.
        /// </summary>       
        public override string ClassName
        {
            get
            {
                return "PolylineROI";
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the shape is closed.
        /// </summary>
        /// <remarks>
        /// Set to true to close the shape by connecting the end point to the start point automatically. 
        /// Set to false to keep the shape open. The default value is false.  
        /// </remarks>
        public bool ClosedShape
        {
            get { return (bool)GetValue(ClosedShapeProperty); }
            set { SetValue(ClosedShapeProperty, value); }
        }

        /// <summary>
        /// Gets the points in image coordinates that define the shape.
        /// </summary>
        public ObservableCollection<System.Windows.Point> Points
        {
            get
            {
                return (ObservableCollection<Point>)GetValue(PointsProperty);
            }
            protected set
            {
                // A read-only dependency property can only be written through its key.
                SetValue(PointsPropertyKey, value);
            }
        }

        #endregion

        #region Constructions

        /// <summary> 
        /// Initializes a new instance of the <see cref="PolylineROI"/> class.
        /// </summary>
        public PolylineROI()
        {
            // The handler is attached before the two starting points are added, so each Add also
            // creates its control point; the two coincident points at the origin act as start
            // point and preview point, and OnRender draws nothing while they coincide.
            Points = new ObservableCollection<Point>();
            Points.CollectionChanged += OnPointsCollectionChanged;
            Points.Add(new Point(0, 0));
            Points.Add(new Point(0, 0));

            // Add Event Handlers           
            PreviewMouseLeftButtonDown += OnPolylineROIPreviewMouseLeftButtonDown;
            MouseLeftButtonDown += OnPolylineROIMouseLeftButtonDown;
            MouseLeftButtonUp += OnPolylineROIMouseLeftButtonUp;
            MouseMove += OnPolylineROIMouseMove;
            MouseEnter += OnPolylineROIMouseEnter;
            MouseLeave += OnPolylineROIMouseLeave;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Translating the ROI by x and y offsets.
        /// </summary>
        /// <param name="shiftX">The x offset used to move the ROI. In image coordinates</param>
        /// <param name="shiftY">The y offset used to move the ROI. In image coordinates</param>
        public override void Translate(double shiftX, double shiftY)
        {
            // Each point is replaced in place, so every assignment raises a single-item Replace
            // and moves the matching control point; the new positions are not clamped to the image
            // bounds.
            for (int index = 0; index < Points.Count; index++)
            {
                Point newPoint = new Point(Points[index].X + shiftX, Points[index].Y + shiftY);
                Points[index] = newPoint;
            }
        }

        /// <summary>
        /// Keeps ControlPointGroup aligned index for index with Points. An Add appends new control
        /// points at the end, which matches because Points.Add appends too; a single-item Replace
        /// only moves the control point at the same index; any other change, such as RemoveAt,
        /// rebuilds every control point from Points.
        /// </summary>
        private void OnPointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewStartingIndex != -1)
            {
                foreach (Point pt in e.NewItems)
                {
                    var controlPoint = ControlPointFactory.CreateAndBind(ControlPointType.Resize, this);
                    // The display offset of .5 is the same half-pixel offset OnRender adds to each
                    // segment end.
                    controlPoint.DisplayOffset = .5;
                    controlPoint.Position = pt;
                    ControlPointGroup.Add(controlPoint);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Replace && e.NewStartingIndex != -1 && e.NewItems.Count == 1)
            {
                Point pt = (Point)e.NewItems[0];
                // Relies on Points and ControlPointGroup sharing indexes, so replacing Points[3]
                // moves ControlPointGroup[3].
                ControlPointGroup[e.NewStartingIndex].Position = pt;
            }
            else
            {
                // For example, removing the preview point from four points rebuilds three fresh
                // control points at the remaining positions.
                ControlPointGroup.Clear();
                foreach (Point pt in Points)
                {
                    var controlPoint = ControlPointFactory.CreateAndBind(ControlPointType.Resize, this);
                    controlPoint.DisplayOffset = .5;
                    controlPoint.Position = pt;
                    ControlPointGroup.Add(controlPoint);
                }
            }

            // Rendering reads control point positions, so every change to the points needs a
            // redraw.
            InvalidateVisual();
        }

        #region Private Methods

        #region MouseHandle Methods

        private void OnPolylineROIMouseEnter(object sender, MouseEventArgs e)
        {
            // With the hover tool, entering a shape in the normal state selects it at once; the
            // click tool waits for a mouse-down instead.
            if (IsHoverSelectToolActive)
            {
                if (CurrentState == State.Normal)
                {
                    CurrentState = State.Selected;
                }
            }
            else if (IsClickSelectToolActive)
            {
                //Do nothing.
            }
        }

        private void OnPolylineROIMouseLeave(object sender, MouseEventArgs e)
        {
            if (IsHoverSelectToolActive)
            {
                // Only the selected state reverts to normal, so leaving the shape while it is
                // still being created does not interrupt creation.
                if (CurrentState == State.Selected)
                {
                    CurrentState = State.Normal;
                }
            }
            else if (IsClickSelectToolActive)
            {
                //Do nothing.
            }

            // Clearing the cursor lets the cursor of the parent show again outside the shape.
            this.Cursor = null;
        }

        /// <summary>
        /// With the hover tool, the creation state moves the preview point and the selected state
        /// sets the cursor and drags; the click tool branch further down only sets the cursor and
        /// drags, since it has no creation path.
        /// </summary>
        private void OnPolylineROIMouseMove(object sender, MouseEventArgs e)
        {
            if (IsHoverSelectToolActive)
            {
                if (CurrentState == State.Creation)
                {
                    // Grid snap the position.
                    Point position = ROICalculations.SnapToGrid(e.GetPosition(this), ROIGridSizeX, ROIGridSizeY);

                    // Coerce the position to image bounds.                                        
                    position = ROICalculations.CoerceToImageBounds(position, XBound - 1, YBound - 1);

                    // Points[Count - 2] is the last committed vertex and Points[Count - 1] is the
                    // preview; if the cursor snaps onto the committed vertex, the preview is left
                    // where it was.
                    var previousPoint = Points[Points.Count - 2];
                    if (position == previousPoint)
                    {
                        return;
                    }

                    // While Shift is held, the preview segment is constrained to a 45-degree
                    // diagonal or to a horizontal or vertical line.
                    if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                    {
                        var displayZero = Points[Points.Count - 2];
                        int angle = (int)ROICalculations.CalculateAngleBetweenDisplayPoints(displayZero, position);
                        // Taking the remainder by 90 folds every quadrant into one range: an angle
                        // of 135 becomes 45 and counts as diagonal, while 100 becomes 10 and goes
                        // to the horizontal or vertical branch.
                        angle %= 90;

                        // The diagonal is only used when both grid sizes are equal; otherwise even
                        // a near-diagonal angle falls back to the horizontal or vertical snap.
                        if (angle > 35 && angle < 55 && ROIGridSizeX == ROIGridSizeY)
                        {
                            double deltaX = Math.Abs(position.X - displayZero.X);
                            double deltaY = Math.Abs(position.Y - displayZero.Y);
                            // The larger delta becomes the side of a square: from (10,10) to
                            // (14,17) the deltas are 4 and 7, so the diagonal point is (17,17).
                            double size = Math.Max(deltaX, deltaY);

                            Point pointOnSquare = new Point(displayZero.X + ((position.X < displayZero.X) ? -size : size),
                                                            displayZero.Y + ((position.Y < displayZero.Y) ? -size : size));

                            // Both limits start far above any image size, so an axis that stays in
                            // bounds never wins the Math.Min below.
                            double diffXToLimit = uint.MaxValue;
                            double diffYToLimit = uint.MaxValue;
                            bool offBounds = false;

                            if (pointOnSquare.X > XBound - 1)
                            {
                                diffXToLimit = Math.Abs(XBound - 1 - displayZero.X);
                                offBounds = true;
                            }
                            else if (pointOnSquare.X < 0)
                            {
                                diffXToLimit = Math.Abs(0 - displayZero.X);
                                offBounds = true;
                            }

                            if (pointOnSquare.Y > YBound - 1)
                            {
                                diffYToLimit = Math.Abs(YBound - 1 - displayZero.Y);
                                offBounds = true;
                            }
                            else if (pointOnSquare.Y < 0)
                            {
                                diffYToLimit = Math.Abs(0 - displayZero.Y);
                                offBounds = true;
                            }

                            if (offBounds)
                            {
                                // The diagonal is shortened to the nearest exceeded edge, which
                                // keeps it at 45 degrees: with XBound 20, anchor (15,10) and
                                // candidate (22,17), diffXToLimit is 4 and the point becomes
                                // (19,14).
                                double minSize = Math.Min(diffXToLimit, diffYToLimit);

                                pointOnSquare.X = displayZero.X + ((position.X < displayZero.X) ? -minSize : minSize);
                                pointOnSquare.Y = displayZero.Y + ((position.Y < displayZero.Y) ? -minSize : minSize);
                            }

                            Points[Points.Count - 1] = pointOnSquare;
                        }
                        else
                        {
                            // Figure out if we're drawing horizontally or vertically
                            double horizontalComponent = Math.Abs(position.X - displayZero.X);
                            double verticalComponent = Math.Abs(position.Y - displayZero.Y);
                            // The larger component wins and a tie goes vertical: from (10,10) to
                            // (18,13) the preview becomes (18,10).
                            if (horizontalComponent > verticalComponent)
                            {
                                Point horizontalPoint = new Point(position.X, displayZero.Y);
                                Points[Points.Count - 1] = horizontalPoint;
                            }
                            else
                            {
                                Point verticalPoint = new Point(displayZero.X, position.Y);
                                Points[Points.Count - 1] = verticalPoint;
                            }
                        }
                    }
                    else
                    {
                        // Without Shift, the preview point simply follows the snapped and clamped
                        // cursor.
                        Points[Points.Count - 1] = position;
                    }
                }
                else if (CurrentState == State.Selected)
                {
                    // Not dragging yet: hovering a control point shows a resize cursor based on
                    // the direction of the segment that ends at that vertex, with vertex 0 using
                    // the segment from vertex 1 to vertex 0; anywhere else shows the move cursor.
                    if (!IsMouseCaptured)
                    {
                        bool pointFound = false;
                        for (int offset = 0; offset < ControlPointGroup.Count; offset++)
                        {
                            if (ControlPointGroup[offset].IsMouseOver)
                            {
                                double angle = 0.0;
                                if (offset == 0)
                                {
                                    angle = ROICalculations.CalculateAngleBetweenDisplayPoints(
                                        ControlPointGroup[SECOND_POINT_INDEX].Position, ControlPointGroup[START_POINT_INDEX].Position);
                                }
                                else
                                {
                                    angle = ROICalculations.CalculateAngleBetweenDisplayPoints(
                                        ControlPointGroup[offset - 1].Position, ControlPointGroup[offset].Position);
                                }
                                this.Cursor = GetCursorFromAngle(angle);
                                pointFound = true;
                            }
                        }

                        if (!pointFound)
                        {
                            this.Cursor = Cursors.SizeAll;
                        }
                    }
                    else
                    {
                        // While captured, the cursor follows the dragged control point rather than
                        // IsMouseOver, so it stays the same even when the pointer runs ahead of
                        // the vertex.
                        bool pointFound = false;
                        for (int offset = 0; offset < ControlPointGroup.Count; offset++)
                        {
                            if (_activeElement == ControlPointGroup[offset])
                            {

                                double angle = 0.0;
                                if (offset == 0)
                                {
                                    angle = ROICalculations.CalculateAngleBetweenDisplayPoints(
                                        ControlPointGroup[SECOND_POINT_INDEX].Position, ControlPointGroup[START_POINT_INDEX].Position);
                                }
                                else
                                {
                                    angle = ROICalculations.CalculateAngleBetweenDisplayPoints(
                                        ControlPointGroup[offset - 1].Position, ControlPointGroup[offset].Position);
                                }
                                this.Cursor = GetCursorFromAngle(angle);
                                pointFound = true;
                            }
                        }

                        if (!pointFound)
                        {
                            this.Cursor = Cursors.SizeAll;
                        }
                    }

                    if (IsMouseCaptured)
                    {
                        Point newPosition = e.GetPosition(this);
                        var shift = new Point(newPosition.X - _lastPosition.X,
                                              newPosition.Y - _lastPosition.Y);
                        // The shift is snapped, not the raw position, so the shape moves in whole
                        // grid steps.
                        shift = ROICalculations.SnapToGrid(shift, ROIGridSizeX, ROIGridSizeY);

                        // A shift that snaps to zero returns without touching _lastPosition, so
                        // small motions add up until they reach a grid step.
                        if (shift.X == 0 && shift.Y == 0)
                        {
                            return;
                        }

                        // Whole-shape drag: _lastPosition advances only by the snapped shift, so
                        // any remainder carries over into the next move; moved points are not
                        // clamped to the image.
                        if (_activeElement == this)
                        {
                            var updatedPosition = new Point(_lastPosition.X + shift.X, _lastPosition.Y + shift.Y);
                            _lastPosition = updatedPosition;
                            for (int index = 0; index < Points.Count; index++)
                            {
                                Point newPoint = new Point(Points[index].X + shift.X, Points[index].Y + shift.Y);
                                Points[index] = newPoint;
                            }
                        }
                        else
                        {
                            // Vertex drag: the dragged control point is found by reference, and
                            // its index is also the Points index to replace; a Replace only moves
                            // a position, so ControlPointGroup is not rebuilt during this loop.
                            for (int index = 0; index < ControlPointGroup.Count; index++)
                            {
                                if (_activeElement == ControlPointGroup[index])
                                {
                                    Point pos = new Point(ControlPointGroup[index].Position.X + shift.X, ControlPointGroup[index].Position.Y + shift.Y);
                                    // After the first step, _lastPosition holds the snapped vertex
                                    // position rather than the mouse position, so later shifts are
                                    // measured from the vertex.
                                    _lastPosition = ROICalculations.SnapToGrid(pos, ROIGridSizeX, ROIGridSizeY);
                                    Points[index] = pos;
                                }
                            }
                        }
                    }
                }
            }
            else if (IsClickSelectToolActive)
            {
                // The click tool repeats the selected-state cursor and drag logic of the hover
                // tool, but without checking the state.
                if (!IsMouseCaptured)
                {
                    bool pointFound = false;
                    for (int offset = 0; offset < ControlPointGroup.Count; offset++)
                    {
                        if (ControlPointGroup[offset].IsMouseOver)
                        {
                            double angle = 0.0;
                            if (offset == 0)
                            {
                                angle = ROICalculations.CalculateAngleBetweenDisplayPoints(
                                    ControlPointGroup[SECOND_POINT_INDEX].Position, ControlPointGroup[START_POINT_INDEX].Position);
                            }
                            else
                            {
                                angle = ROICalculations.CalculateAngleBetweenDisplayPoints(
                                    ControlPointGroup[offset - 1].Position, ControlPointGroup[offset].Position);
                            }
                            this.Cursor = GetCursorFromAngle(angle);
                            pointFound = true;
                        }
                    }

                    if (!pointFound)
                    {
                        this.Cursor = Cursors.SizeAll;
                    }
                }
                else
                {
                    bool pointFound = false;
                    for (int offset = 0; offset < ControlPointGroup.Count; offset++)
                    {
                        if (_activeElement == ControlPointGroup[offset])
                        {
                            double angle = 0.0;
                            if (offset == 0)
                            {
                                angle = ROICalculations.CalculateAngleBetweenDisplayPoints(
                                    ControlPointGroup[SECOND_POINT_INDEX].Position, ControlPointGroup[START_POINT_INDEX].Position);
                            }
                            else
                            {
                                angle = ROICalculations.CalculateAngleBetweenDisplayPoints(
                                    ControlPointGroup[offset - 1].Position, ControlPointGroup[offset].Position);
                            }
                            this.Cursor = GetCursorFromAngle(angle);
                            pointFound = true;
                        }
                    }

                    if (!pointFound)
                    {
                        this.Cursor = Cursors.SizeAll;
                    }
                }

                if (IsMouseCaptured)
                {
                    Point newPosition = e.GetPosition(this);
                    var shift = new Point(newPosition.X - _lastPosition.X,
                                          newPosition.Y - _lastPosition.Y);
                    shift = ROICalculations.SnapToGrid(shift, ROIGridSizeX, ROIGridSizeY);

                    if (shift.X == 0 && shift.Y == 0)
                    {
                        return;
                    }

                    if (_activeElement == this)
                    {
                        var updatedPosition = new Point(_lastPosition.X + shift.X, _lastPosition.Y + shift.Y);
                        _lastPosition = updatedPosition;

                        for (int index = 0; index < Points.Count; index++)
                        {
                            Point newPoint = new Point(Points[index].X + shift.X, Points[index].Y + shift.Y);
                            Points[index] = newPoint;
                        }
                    }
                    else
                    {
                        for (int index = 0; index < ControlPointGroup.Count; index++)
                        {
                            if (_activeElement == ControlPointGroup[index])
                            {
                                Point pos = new Point(ControlPointGroup[index].Position.X + shift.X, ControlPointGroup[index].Position.Y + shift.Y);
                                _lastPosition = ROICalculations.SnapToGrid(pos, ROIGridSizeX, ROIGridSizeY);
                                Points[index] = pos;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles single clicks: with the hover tool during creation it commits a vertex or closes
        /// the shape, and in the selected state it starts a drag; with the click tool it selects
        /// and starts a drag.
        /// </summary>
        private void OnPolylineROIMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IsHoverSelectToolActive)
            {
                if (CurrentState == State.Creation)
                {
                    // Create a new polyline point

                    if (e.ClickCount >= 2)
                    {
                        //Ignore double clicks.
                        return;
                    }

                    // Snapping and clamping here match what MouseMove applied to the preview
                    // point.
                    if (Points.Count >= 2)
                    {
                        // Grid snap the position.
                        Point position = ROICalculations.SnapAndCoerceToImageBounds(
                            e.GetPosition(this), ROIGridSizeX, ROIGridSizeY, XBound - 1, YBound - 1);

                        // A click on the last committed vertex is ignored, so no zero-length
                        // segment is added.
                        if (position == Points[Points.Count - 2])
                        {
                            return;
                        }

                        // For closed polylines, we need to detect when the next click is the starting
                        // point and ignore that new point.
                        if (Points.Count > 2
                            && ClosedShape
                            && IsNearStartPoint(position))
                        {
                            _activeElement = null;
                            // Remove the preview points.
                            // It is important to call 'RemoveAt' (which raises 'CollectionChanged')
                            // rather than '= null', because otherwise we miss synchronizing this
                            // collection with the corresponding ControlPoints collection.
                            Points.RemoveAt(Points.Count - 1); // End Point
                            CurrentState = State.Selected;
                            return;
                        }
                        else
                        {
                            // The current last point, which MouseMove has been moving as the
                            // preview, stays as a committed vertex, and the clicked position
                            // becomes the new preview that the next MouseMove repositions.
                            Points.Add(position);
                            _activeElement = ControlPointGroup.Last();
                            _lastPosition = e.GetPosition(this);
                        }
                    }
                }
                // This is not an else branch: a click that just added a vertex leaves the state as
                // creation and skips it, so dragging only starts in the selected state.
                if (CurrentState == State.Selected)
                {
                    // Drag the ROI.                    
                    _activeElement = e.OriginalSource;
                    _lastPosition = e.GetPosition(this);
                    CaptureMouse();
                }
            }
            else if (IsClickSelectToolActive)
            {
                // With the click tool a single press both selects the shape and starts dragging
                // it.
                if (CurrentState == State.Normal)
                {
                    CurrentState = State.Selected;
                }
                _activeElement = e.OriginalSource;
                _lastPosition = e.GetPosition(this);
                CaptureMouse();
            }
        }

        private void OnPolylineROIMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (IsHoverSelectToolActive)
            {
                // Clicks during creation only add vertices, so no draw event is reported and no
                // capture is released until creation has ended.
                if (CurrentState != State.Creation)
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

        /// <summary>
        /// Occurs just before the initial mouse-left-button down event fires. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPolylineROIPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Double click.
            if (e.ClickCount >= 2)
            {
                // The first click of the pair has already run MouseLeftButtonDown and added a new
                // preview point at the clicked position.
                if (CurrentState == State.Creation)
                {
                    // If the first point is the same as the second point, then this was a double click.  
                    // Just ignore the double click, point selection will keep the shape open.  This scenario can only occur when ClosedShape = false.
                    // If the first point is different than the second point, then this is a double click and the first point only 
                    // needs to be removed.  This scenario can only occur when ClosedShape = true.
                    if (Points[START_POINT_INDEX] == Points[SECOND_POINT_INDEX])
                    {
                        e.Handled = true;
                        return;
                    }

                    // Don't remove the start point.
                    if (Points.Count > 2)
                    {
                        Points.RemoveAt(Points.Count - 1);
                    }
                    // The drag target is cleared so that a later move cannot act on the removed
                    // preview point.
                    _activeElement = null;
                    CurrentState = State.Selected;
                }

                // Handle the event to prevent it propagating to the child control points.
                // The 'PreviewMouseLeftButtonDown' events are tunneling events so we should catch
                // them before they pass on to the child control points when double clicking
                // to close a shape.
                e.Handled = true;
            }
        }


        /// <summary>
        /// Tests a square box around the start point, edges included, whose half-width is 12 /
        /// ZoomLevel so that it stays the same size on screen: at zoom 2 and start (100,100), any
        /// position from 94 to 106 on both axes counts.
        /// </summary>
        private bool IsNearStartPoint(System.Windows.Point pixelPosition)
        {
            double threshold = 12 / ZoomLevel;
            var startPoint = Points[START_POINT_INDEX];
            if (pixelPosition.X >= startPoint.X - threshold &&
                pixelPosition.X <= startPoint.X + threshold &&
                pixelPosition.Y >= startPoint.Y - threshold &&
                pixelPosition.Y <= startPoint.Y + threshold)
            {
                return true;
            }
            return false;
        }
        #endregion

        #region Rendering methods

        /// <summary>
        /// Draws the polyline segments and their hit-test outline.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            // Two control points at the same position is the starting state from the constructor,
            // where there is no segment to draw yet.
            base.OnRender(dc);
            if (ControlPointGroup.Count == 2 &&
               (ControlPointGroup[START_POINT_INDEX].Position == ControlPointGroup[SECOND_POINT_INDEX].Position))
            {
                return;
            }

            // Pen widths are divided by ZoomLevel so the lines keep a fixed on-screen width at
            // every zoom.
            Pen hitTestPen = new Pen(HitTestBorder, HIT_TEST_BORDER_WIDTH / ZoomLevel);
            Pen drawPen;
            switch (CurrentState)
            {
                case State.Creation:
                    drawPen = new Pen(CreationBorder, CREATION_BORDER_WIDTH / ZoomLevel);
                    break;
                case State.Normal:
                    drawPen = new Pen(NormalBorder, NORMAL_BORDER_WIDTH / ZoomLevel);
                    break;
                case State.Selected:
                    drawPen = new Pen(SelectedBorder, SELECTED_BORDER_WIDTH / ZoomLevel);
                    break;
                default:
                    throw new Exception("Unknown state for PolylineROI: " + CurrentState);
            }

            // Each segment is drawn twice, once with the visible pen for the current state and
            // once with the hit-test pen; the +.5 moves each end to the center of its pixel.
            for (int index = 0; index < ControlPointGroup.Count - 1; index++)
            {
                Point startPoint = new Point(ControlPointGroup[index].Position.X + .5, (ControlPointGroup[index].Position.Y + .5));
                Point endPoint = new Point(ControlPointGroup[index + 1].Position.X + .5, (ControlPointGroup[index + 1].Position.Y + .5));
                dc.DrawLine(drawPen, startPoint, endPoint);
                dc.DrawLine(hitTestPen, startPoint, endPoint);
            }

            // Close the loop when not creating it.
            if (ClosedShape && CurrentState != State.Creation)
            {
                Point startPoint = new Point(ControlPointGroup.Last().Position.X + .5, ControlPointGroup.Last().Position.Y + .5);
                Point endPoint = new Point(ControlPointGroup[START_POINT_INDEX].Position.X + .5, ControlPointGroup[START_POINT_INDEX].Position.Y + .5);
                dc.DrawLine(drawPen, startPoint, endPoint);
                dc.DrawLine(hitTestPen, startPoint, endPoint);
            }
        }
        #endregion

        /// <summary>
        /// Returns the bounding rectangle in image coordinates.
        /// </summary>
        public override Rect GetBoundingRectangle()
        {
            // The int casts truncate, and one is added to each maximum so the rectangle covers the
            // last pixel: points (2,3) and (5,1) give the corners (2,1) and (6,4), which is 4 wide
            // and 3 high.
            int minX = int.MaxValue;
            int minY = int.MaxValue;
            int maxX = int.MinValue;
            int maxY = int.MinValue;
            foreach (var controlPoint in ControlPointGroup)
            {
                minX = (int)Math.Min(minX, controlPoint.Position.X);
                minY = (int)Math.Min(minY, controlPoint.Position.Y);
                maxX = (int)Math.Max(maxX, controlPoint.Position.X);
                maxY = (int)Math.Max(maxY, controlPoint.Position.Y);
            }

            return new Rect(new Point(minX, minY), new Point(maxX + 1, maxY + 1));
        }
        #endregion

        /// <summary>
        /// This allows ROI Element to convert to a legacy Contour Object.
        /// </summary>
        public override Contour GetLegacyContour()
        {
            // Coordinates are written as flat x, y pairs in vertex order and truncated to int; a
            // closed shape repeats its first vertex at the end.
            Contour contour = new Contour();
            contour.contourType = 0;
            contour.roiType = ((ClosedShape) ? (uint)ROIType.ClosedPolyline : (uint)ROIType.OpenPolyline);
            contour.points = new List<int>();

            foreach (var controlPoint in ControlPointGroup)
            {
                contour.points.Add((int)controlPoint.Position.X);
                contour.points.Add((int)controlPoint.Position.Y);
            }

            if (ClosedShape)
            {
                contour.points.Add((int)ControlPointGroup.First().Position.X);
                contour.points.Add((int)ControlPointGroup.First().Position.Y);
            }
            return contour;
        }

        /// <summary>
        /// Returns LastEventData.
        /// </summary>
        public override LastEventData GetLastDrawEventData()
        {
            Rect bounds = GetBoundingRectangle();

            float width = (float)bounds.Width;
            float height = (float)bounds.Height;

            // The capacity is four bounding values, two per point, plus two more for the repeated
            // first point when closed: three points give 12 when closed and 10 when open.
            List<int> positionInfo = new List<int>(ClosedShape ? 4 + (Points.Count * 2) + 2 : 4 + (Points.Count * 2));

            // The list starts with left, top, right and bottom of the bounding rectangle, where
            // right and bottom lie one past the last covered pixel.
            positionInfo.Add((int)bounds.TopLeft.X);
            positionInfo.Add((int)bounds.TopLeft.Y);
            positionInfo.Add((int)bounds.BottomRight.X);
            positionInfo.Add((int)bounds.BottomRight.Y);

            // The vertex coordinates come from Points, while the bounds come from the control
            // points; both hold the same positions in the same order.
            foreach (var point in Points)
            {
                positionInfo.Add((int)point.X);
                positionInfo.Add((int)point.Y);
            }

            if (ClosedShape)
            {
                positionInfo.Add((int)Points.First().X);
                positionInfo.Add((int)Points.First().Y);
            }

            // Width and height travel separately as floats in otherParameters, next to the integer
            // coordinate list.
            return new LastEventData()
            {
                type = (int)LastEventType.DrawEvent,
                tool = (int)(ClosedShape ? LastEventTool.ClosedPolylineROI : LastEventTool.PolylineROI),
                coordinates = positionInfo,
                otherParameters = new List<float> { width, height }
            };
        }
        #endregion
    }
}
