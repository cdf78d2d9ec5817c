using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace NationalInstruments.VisionCommon
{
    /// <summary>
    /// Represents an ellipse region that may exist on an image or chart.
    /// </summary>
    public class EllipseROI : ROIElement
    {
        /// <summary>
        /// The index of the top ControlPoint.
        /// </summary>
        private const int TOP_INDEX = 0;

        /// <summary>
        /// The index of the botum ControlPoint.
        /// </summary>
        private const int BOTTOM_INDEX = 1;

        /// <summary>
        /// The index of the left ControlPoint.
        /// </summary>
        private const int LEFT_INDEX = 2;

        /// <summary>
        /// The index of the right ControlPoint.
        /// </summary>
        private const int RIGHT_INDEX = 3;

        /// <summary>
        /// The index of the center ControlPoint.
        /// </summary>
        private const int CENTER_INDEX = 4;

        /// <summary>
        /// This DependencyProperty keeps track of the horizontal radius of the ellipse.
        /// Thus, it will never be a negative number.
        /// </summary>
        public static readonly DependencyProperty RadiusXProperty =
            DependencyProperty.Register(
                "RadiusX",
                typeof(uint),
                typeof(EllipseROI),
            new FrameworkPropertyMetadata(
                    0u,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    new PropertyChangedCallback(OnRadiusXChanged)));

        /// <summary>
        /// This DependencyProperty keeps track of the vertical radius of the ellipse.
        /// Thus, it will never be a negative number.
        /// </summary>
        public static readonly DependencyProperty RadiusYProperty =
            DependencyProperty.Register(
                "RadiusY",
                typeof(uint),
                typeof(EllipseROI),
            new FrameworkPropertyMetadata(
                    0u,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    new PropertyChangedCallback(OnRadiusYChanged)));

        /// <summary>
        /// This DependencyProperty keeps track of the center position of the ellipse.
        /// </summary>
        public static readonly DependencyProperty CenterProperty =
            DependencyProperty.Register(
                "Center",
                typeof(Point),
                typeof(EllipseROI),
            new FrameworkPropertyMetadata(
                    new Point(0, 0),
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    new PropertyChangedCallback(OnCenterChanged)));

        /// <summary>
        /// This record keeps track of the previous position of the mouse when it was down.
        /// </summary>
        private Point _lastPosition = new Point(0, 0);

        /// <summary>
        /// Tracks which UI element was pressed when the user executed a mouse down 
        /// on the left button.
        /// </summary>
        private Object _activeElement = null;

        /// <summary>
        /// The string description of this ROI
        /// </summary>
        public override string ClassName
        {
            get { return "EllipseROI"; }
        }

        /// <summary>
        /// Gets or sets the "horizontal" radius of this ellispe.
        /// </summary>
        public uint RadiusX
        {
            get
            {
                return (uint)GetValue(RadiusXProperty);
            }
            set
            {
                SetValue(RadiusXProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the "vertical" radius of this ellispe.
        /// </summary>
        public uint RadiusY
        {
            get
            {
                return (uint)GetValue(RadiusYProperty);
            }
            set
            {
                SetValue(RadiusYProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the center of this ellipse.
        /// </summary>
        public Point Center
        {
            get
            {
                return (Point)GetValue(CenterProperty);
            }
            set
            {
                SetValue(CenterProperty, value);
            }
        }

        /// <summary>
        /// Initializes a new instance of the EllipseROI class
        /// The Size and Brush properites should be set to something other than a null
        /// value before using this EllipseROI.
        /// </summary>
        public EllipseROI()
        {
            //Four for resizing. One for moving.
            ControlPointBase top = ControlPointFactory.CreateAndBind(ControlPointType.Resize, this);
            // The order of the Add calls below must match TOP_INDEX through CENTER_INDEX, because
            // every lookup in this class reaches control points by those indices.
            ControlPointBase bottom = ControlPointFactory.CreateAndBind(ControlPointType.Resize, this);
            ControlPointBase left = ControlPointFactory.CreateAndBind(ControlPointType.Resize, this);
            ControlPointBase right = ControlPointFactory.CreateAndBind(ControlPointType.Resize, this);
            ControlPointBase center = ControlPointFactory.CreateAndBind(ControlPointType.Move, this);

            // Index 0 is top, 1 bottom, 2 left, 3 right, 4 centre. Reordering these calls without
            // changing the constants would swap handles.
            ControlPointGroup.Add(top);
            ControlPointGroup.Add(bottom);
            ControlPointGroup.Add(left);
            ControlPointGroup.Add(right);
            ControlPointGroup.Add(center);

            // All interaction is routed through these handlers. The control points are children of
            // this element, so presses on them arrive here with the handle as OriginalSource.
            MouseLeftButtonDown += new MouseButtonEventHandler(OnEllipseROIMouseLeftButtonDown);
            MouseLeftButtonUp += new MouseButtonEventHandler(OnEllipseROIMouseLeftButtonUp);
            MouseMove += new MouseEventHandler(OnEllipseROIMouseMove);
            MouseEnter += new MouseEventHandler(OnEllipseROIMouseEnter);
            MouseLeave += new MouseEventHandler(OnEllipseROIMouseLeave);
        }

        /// <summary>
        /// Moves this ROI element by the specified amount.
        /// </summary>
        /// <param name="shiftX">The amount in the x direction to move by.</param>
        /// <param name="shiftY">The amount in the y direction to move by.</param>
        public override void Translate(double shiftX, double shiftY)
        {
            // Assigning through Center, not the control points, lets OnCenterChanged move all five
            // control points together.
            Point new_pos = new Point(Center.X + shiftX, Center.Y + shiftY);
            Center = new_pos;
        }

        /// <summary>
        /// Update the control points' positions on the horizontal axis when the radius changes.
        /// </summary>
        /// <param name="d">Dependency Object this property lives on.</param>
        /// <param name="e">The arguments for the depencendy property changed event.</param>
        private static void OnRadiusXChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EllipseROI ell = (EllipseROI)d;
            uint rad_x = (uint)e.NewValue;
            // The centre control point is read, not Center; OnCenterChanged keeps the two equal.
            // Example: centre (50, 40) and RadiusX 12 put left at (38, 40) and right at (62, 40).
            Point center = ell.ControlPointGroup[CENTER_INDEX].Position;
            Point left = new Point(center.X - rad_x, center.Y);
            Point right = new Point(center.X + rad_x, center.Y);
            ell.ControlPointGroup[LEFT_INDEX].Position = left;
            ell.ControlPointGroup[RIGHT_INDEX].Position = right;
        }

        /// <summary>
        /// Update the control points' positions on the vertical axis when the radius changes.
        /// </summary>
        /// <param name="d">Dependency Object this property lives on.</param>
        /// <param name="e">The arguments for the depencendy property changed event.</param>
        private static void OnRadiusYChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EllipseROI ell = (EllipseROI)d;
            uint rad_y = (uint)e.NewValue;
            // The centre control point is read, not Center. Example: centre (50, 40) and RadiusY 5
            // put top at (50, 35) and bottom at (50, 45).
            Point center = ell.ControlPointGroup[CENTER_INDEX].Position;
            Point top = new Point(center.X, center.Y - rad_y);
            Point bottom = new Point(center.X, center.Y + rad_y);
            ell.ControlPointGroup[TOP_INDEX].Position = top;
            ell.ControlPointGroup[BOTTOM_INDEX].Position = bottom;
        }

        /// <summary>
        /// Update the control points' positions when the Center changes.
        /// </summary>
        /// <param name="d">Dependency Object this property lives on.</param>
        /// <param name="e">The arguments for the depencendy property changed event.</param>
        private static void OnCenterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EllipseROI ell = (EllipseROI)d;
            Point new_center = (Point)e.NewValue;
            // All four edge points are rebuilt from the current radii, so a move keeps the shape's
            // size. The centre point is set last; the radius callbacks read it, but nothing here
            // depends on that order.
            Point top = new Point(new_center.X, new_center.Y - ell.RadiusY);
            Point bottom = new Point(new_center.X, new_center.Y + ell.RadiusY);
            Point left = new Point(new_center.X - ell.RadiusX, new_center.Y);
            Point right = new Point(new_center.X + ell.RadiusX, new_center.Y);
            ell.ControlPointGroup[TOP_INDEX].Position = top;
            ell.ControlPointGroup[BOTTOM_INDEX].Position = bottom;
            ell.ControlPointGroup[LEFT_INDEX].Position = left;
            ell.ControlPointGroup[RIGHT_INDEX].Position = right;
            ell.ControlPointGroup[CENTER_INDEX].Position = new_center;
        }

        /// <summary>
        /// When the mouse enters the ellipse, give it select mode.
        /// </summary>
        /// <param name="sender">Object that raised this event.</param>
        /// <param name="e">Arguments for this event type.</param>
        private void OnEllipseROIMouseEnter(object sender, MouseEventArgs e)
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
        /// When the mouse leaves the ellipse, lift off the selected mode.
        /// </summary>
        /// <param name="sender">Object that raised this event.</param>
        /// <param name="e">Arguments for this event type.</param>
        private void OnEllipseROIMouseLeave(object sender, MouseEventArgs e)
        {
            if (IsHoverSelectToolActive)
            {
                if (CurrentState == State.Selected)
                {
                    CurrentState = State.Normal;
                }
            }

            // Clearing the cursor on every leave, in any tool mode, lets the element fall back to
            // the inherited cursor.
            Cursor = null;
        }

        /// <summary>
        /// Handles the effects of whether this element receives a 'mouse enter/leave/move event.
        /// if the ellipse is in creation mode
        ///		and the shift modifier key is pressed:
        ///			the ellipse is set to be a circle.
        ///		set the ellipse to have the new radii.
        /// if the ellipse is in selected mode,
        ///		and the left mouse button is still down (IsMouseCaptured)
        ///		and the element that got pressed down is one of the edges
        ///			set the ellipse to have the new radius.
        ///		and the element that got pressed down is the center
        ///			set the center position of the ellipse.
        /// </summary>
        /// <param name="sender">Object that raised this event.</param>
        /// <param name="e">Arguments for this event type.</param>
        private void OnEllipseROIMouseMove(object sender, MouseEventArgs e)
        {
            if (IsHoverSelectToolActive)
            {
                if (CurrentState == State.Creation)
                {
                    // Snap the user's mouse position to the grid
                    Point new_position = ROICalculations.SnapToGrid(e.GetPosition(this), ROIGridSizeX, ROIGridSizeY);

                    // Make sure the the element does not go past the image boundaries.
                    new_position = 
                        ROICalculations.CoerceToImageBounds(new_position, XBound - 1, YBound - 1);

                    // If the new radii in either direction will be zero, return without making those radii.
                    if (new_position.X == Center.X || new_position.Y == Center.Y)
                        return;

                    //if the modifier key is pressed and we are in creation mode, 
                    //then make both radii equal to the larger of the two
                    //*note: making RadiusX = RadiusY ensures a perfect cirlce is drawn*
                    if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                    {
                        // The cast to uint drops any fraction, and Abs makes the drag direction
                        // irrelevant. Example: centre (10, 10) and pointer (17, 13) give xDiff 7
                        // and yDiff 3, so both radii become 7.
                        uint xDiff = (uint)Math.Abs(new_position.X - ControlPointGroup[CENTER_INDEX].Position.X);
                        uint yDiff = (uint)Math.Abs(new_position.Y - ControlPointGroup[CENTER_INDEX].Position.Y);
                        uint maxValue = Math.Max(xDiff, yDiff);

                        RadiusX = maxValue;
                        RadiusY = maxValue;
                    }
                    else
                    {
                        // Each radius is the distance from the centre on its own axis. Example:
                        // centre (10, 10) and pointer (4, 22) give RadiusX 6 and RadiusY 12.
                        RadiusX = (uint)Math.Abs(new_position.X - ControlPointGroup[CENTER_INDEX].Position.X);
                        RadiusY = (uint)Math.Abs(new_position.Y - ControlPointGroup[CENTER_INDEX].Position.Y);
                    }
                }
                else if (CurrentState == State.Selected)
                {
                    if (!IsMouseCaptured)
                    {
                        // Without capture, the cursor only previews which action a press would
                        // start; nothing is moved.
                        if ((ControlPointGroup[TOP_INDEX].IsMouseOver) || (ControlPointGroup[BOTTOM_INDEX].IsMouseOver))
                        {
                            Cursor = Cursors.SizeNS;
                        }
                        else if ((ControlPointGroup[RIGHT_INDEX].IsMouseOver) || (ControlPointGroup[LEFT_INDEX].IsMouseOver))
                        {
                            Cursor = Cursors.SizeWE;
                        }
                        else if (ControlPointGroup[CENTER_INDEX].IsMouseOver)
                        {
                            Cursor = Cursors.SizeAll;
                        }
                        else
                        {
                            Cursor = Cursors.SizeAll;
                        }
                    }
                    else
                    {
                        // While captured, the cursor follows the handle that was pressed, not what
                        // is under the pointer, so it stays steady if the pointer slides off the
                        // handle.
                        if ((_activeElement == ControlPointGroup[TOP_INDEX]) || (_activeElement == ControlPointGroup[BOTTOM_INDEX]))
                        {
                            Cursor = Cursors.SizeNS;
                        }
                        else if ((_activeElement == ControlPointGroup[RIGHT_INDEX]) || (_activeElement == ControlPointGroup[LEFT_INDEX]))
                        {
                            Cursor = Cursors.SizeWE;
                        }
                        else if (_activeElement == ControlPointGroup[CENTER_INDEX])
                        {
                            Cursor = Cursors.SizeAll;
                        }
                        else
                        {
                            Cursor = Cursors.SizeAll;
                        }

                        if (IsMouseCaptured)
                        {
                            //Calculate how much the ellipse will be increased or decreased by.
                            Point new_position = e.GetPosition(this);
                            Point snap_position = ROICalculations.SnapToGrid(new_position, ROIGridSizeX, ROIGridSizeY);
                            // The step is taken from the raw pointer minus the last recorded
                            // position and is snapped only afterwards. The radius, however, is
                            // taken from the snapped pointer position.
                            Point difference = new Point(new_position.X - _lastPosition.X,
                                                         new_position.Y - _lastPosition.Y);

                            // Make sure we don't go a fraction of a pixel.
                            difference = ROICalculations.SnapToGrid(difference, ROIGridSizeX, ROIGridSizeY);

                            // If there's no actual change, return. This is most performant, and it's useful
                            // to Center when making small resize of 2-3 pixels.
                            if (difference.X == 0 && difference.Y == 0)
                            {
                                return;
                            }

                            // If the new radii in either direction will be zero, return without making those radii.
                            if (_activeElement == ControlPointGroup[TOP_INDEX] || _activeElement == ControlPointGroup[BOTTOM_INDEX])
                            {
                                // A top or bottom handle only reacts to vertical movement; purely
                                // horizontal motion is ignored.
                                if(difference.Y == 0)
                                    return;

                                // The radius is the distance from the snapped pointer to the
                                // centre, so dragging past the centre to the other side flips the
                                // handle without making the radius negative.
                                uint new_radius_y = (uint)Math.Abs(snap_position.Y - ControlPointGroup[CENTER_INDEX].Position.Y);

                                // _lastPosition advances only when the radius is accepted. A drag
                                // onto the centre line keeps the old reference point, so the next
                                // step is measured from the last good position.
                                if(new_radius_y != 0)
                                { 
                                    _lastPosition = snap_position;
                                    RadiusY = new_radius_y;
                                }
                            }
                            else if (_activeElement == ControlPointGroup[LEFT_INDEX] || _activeElement == ControlPointGroup[RIGHT_INDEX])
                            {
                                // A left or right handle only reacts to horizontal movement.
                                if (difference.X == 0)
                                    return;

                                uint new_radius_x = (uint)Math.Abs(snap_position.X - ControlPointGroup[CENTER_INDEX].Position.X);

                                if (new_radius_x != 0)
                                { 
                                    _lastPosition = snap_position;
                                    RadiusX = new_radius_x;
                                }
                            }
                            else if (_activeElement == ControlPointGroup[CENTER_INDEX])
                            {
                                // A centre-handle drag moves by the snapped step. The next step is
                                // then measured from the new centre point, not from the pointer.
                                Point new_center = new Point(ControlPointGroup[CENTER_INDEX].Position.X + difference.X,
                                                             ControlPointGroup[CENTER_INDEX].Position.Y + difference.Y);

                                if (new_center != ControlPointGroup[CENTER_INDEX].Position)
                                {
                                    _lastPosition = new_center;
                                    Center = new_center;
                                }
                            }
                            else
                            {
                                // A drag on the body (the hit-test band) moves the centre by the
                                // same snapped step. The reference point advances by that same
                                // step, so the offset between pointer and grab point is kept
                                // across moves.
                                Point new_center = new Point(ControlPointGroup[CENTER_INDEX].Position.X + difference.X,
                                                             ControlPointGroup[CENTER_INDEX].Position.Y + difference.Y);

                                if (new_center != ControlPointGroup[CENTER_INDEX].Position)
                                {
                                    _lastPosition.X = _lastPosition.X + difference.X;
                                    _lastPosition.Y = _lastPosition.Y + difference.Y;
                                    Center = new_center;
                                }
                            }
                        }
                    }
                }
            }
            else if (IsClickSelectToolActive)
            {
                // In click-select mode the same resize and move logic runs without checking
                // CurrentState. The button-down handler has already made the element Selected and
                // captured the mouse.
                if (!IsMouseCaptured)
                {
                    if ((ControlPointGroup[TOP_INDEX].IsMouseOver) || (ControlPointGroup[BOTTOM_INDEX].IsMouseOver))
                    {
                        Cursor = Cursors.SizeNS;
                    }
                    else if ((ControlPointGroup[RIGHT_INDEX].IsMouseOver) || (ControlPointGroup[LEFT_INDEX].IsMouseOver))
                    {
                        Cursor = Cursors.SizeWE;
                    }
                    else if (ControlPointGroup[CENTER_INDEX].IsMouseOver)
                    {
                        Cursor = Cursors.SizeAll;
                    }
                    else
                    {
                        Cursor = Cursors.SizeAll;
                    }
                }
                else
                {
                    if ((_activeElement == ControlPointGroup[TOP_INDEX]) || (_activeElement == ControlPointGroup[BOTTOM_INDEX]))
                    {
                        Cursor = Cursors.SizeNS;
                    }
                    else if ((_activeElement == ControlPointGroup[RIGHT_INDEX]) || (_activeElement == ControlPointGroup[LEFT_INDEX]))
                    {
                        Cursor = Cursors.SizeWE;
                    }
                    else if (_activeElement == ControlPointGroup[CENTER_INDEX])
                    {
                        Cursor = Cursors.SizeAll;
                    }
                    else
                    {
                        Cursor = Cursors.SizeAll;
                    }

                    if (IsMouseCaptured)
                    {
                        //Calculate how much the ellipse will be increased or decreased by.
                        Point new_position = e.GetPosition(this);
                        Point snap_position = ROICalculations.SnapToGrid(new_position, ROIGridSizeX, ROIGridSizeY);
                        Point difference = new Point(new_position.X - _lastPosition.X,
                                                     new_position.Y - _lastPosition.Y);

                        // Make sure we don't go a fraction of a pixel.
                        difference = ROICalculations.SnapToGrid(difference, ROIGridSizeX, ROIGridSizeY);

                        // If there's no actual change, return. This is most performant, and it's useful
                            // to Center when making small resize of 2-3 pixels.
                        if (difference.X == 0 && difference.Y == 0)
                        {
                            return;
                        }

                        // If the new radii in either direction will be zero, return without making those radii.
                        if (_activeElement == ControlPointGroup[TOP_INDEX] || _activeElement == ControlPointGroup[BOTTOM_INDEX])
                        {
                            if(difference.Y == 0)
                                return;

                            uint new_radius_y = (uint)Math.Abs(snap_position.Y - ControlPointGroup[CENTER_INDEX].Position.Y);

                            if(new_radius_y != 0)
                            { 
                                _lastPosition = snap_position;
                                RadiusY = new_radius_y;
                            }
                        }
                        else if (_activeElement == ControlPointGroup[LEFT_INDEX] || _activeElement == ControlPointGroup[RIGHT_INDEX])
                        {
                            if (difference.X == 0)
                                return;

                            uint new_radius_x = (uint)Math.Abs(snap_position.X - ControlPointGroup[CENTER_INDEX].Position.X);

                            if (new_radius_x != 0)
                            { 
                                _lastPosition = snap_position;
                                RadiusX = new_radius_x;
                            }
                        }
                        else if (_activeElement == ControlPointGroup[CENTER_INDEX])
                        {
                            Point new_center = new Point(ControlPointGroup[CENTER_INDEX].Position.X + difference.X,
                                                            ControlPointGroup[CENTER_INDEX].Position.Y + difference.Y);

                            if (new_center != ControlPointGroup[CENTER_INDEX].Position)
                            {
                                _lastPosition = new_center;
                                Center = new_center;
                            }
                        }
                        else
                        {
                            Point new_center = new Point(ControlPointGroup[CENTER_INDEX].Position.X + difference.X,
                                                            ControlPointGroup[CENTER_INDEX].Position.Y + difference.Y);

                            if (new_center != ControlPointGroup[CENTER_INDEX].Position)
                            {
                                _lastPosition.X = _lastPosition.X + difference.X;
                                _lastPosition.Y = _lastPosition.Y + difference.Y;
                                Center = new_center;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles the effects of whether this element receives a 'mouse left button down'event.
        /// if the ellipse is selected and the left mouse button is pressed
        ///		capture the mouse.
        ///		record the state of which element got pressed when mouse was pressed down on the ellipse.
        /// </summary>
        /// <param name="sender">Object that raised this event.</param>
        /// <param name="e">Arguments for this event type.</param>
        private void OnEllipseROIMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IsHoverSelectToolActive)
            {
                if (CurrentState == State.Selected)
                {
                    // OriginalSource identifies the handle that was pressed. It is compared by
                    // reference against the control points during every move until the next press.
                    _activeElement = e.OriginalSource;
                    _lastPosition = e.GetPosition(this);
                    CaptureMouse();
                }
            }
            else if (IsClickSelectToolActive)
            {
                // In click-select mode a press both selects and captures, so a drag can start with
                // a single click.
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
        /// Handles the effects of whether this element receives a 'mouse left button up'event.
        /// if the ellipse is currently in creation mode and has both radii greater than 0
        ///		set the state equal to selected
        ///		update the last ROI Draw event with the users mouse up coordinates
        ///		release the mouse capture
        /// if the ellipse is in any other mode
        ///		update the last ROI Draw event with the users mouse up coordinates
        ///		release the mouse capture
        /// </summary>
        /// <param name="sender">Object that raised this event.</param>
        /// <param name="e">Arguments for this event type.</param>
        private void OnEllipseROIMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (IsHoverSelectToolActive)
            {
                //if we are in creation mode and both radii are greater than 0
                if (CurrentState == State.Creation)
                {
                    // If either radius is still zero on release, nothing happens here: the state
                    // stays Creation and capture is not released, so the shape is not committed.
                    if (RadiusX != 0 && RadiusY != 0)
                    {
                        //set the state equal to selected
                        CurrentState = State.Selected;

                        //store the last draw event's data and release the capture
                        UpdateLastROIDrawEvent(new Legacy.LastEventArgs(GetLastDrawEventData()));

                        ReleaseMouseCapture();
                        return;
                    }
                }
                else
                {
                    // Outside creation mode every release publishes the current geometry, even if
                    // nothing moved.
                    UpdateLastROIDrawEvent(new Legacy.LastEventArgs(GetLastDrawEventData()));

                    //releases the capture
                    ReleaseMouseCapture();
                    return;
                }
            }
            else if (IsClickSelectToolActive)
            {
                UpdateLastROIDrawEvent(new Legacy.LastEventArgs(GetLastDrawEventData()));
                
                ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// Overrides the protected OnRender function from FrameworkElement
        /// this function will only be called when invalidaterender is called
        /// this function is responsible for drawing the ROIElement to hardware memory.
        /// </summary>
        /// <param name="dc">DrawContext to render this ROI onto.</param>
        protected override void OnRender(DrawingContext dc)
        {
            //First call base
            base.OnRender(dc);

            //Do nothing unless we have non zero radii. Will get errors for drawing otherwise.
            if (RadiusX == 0 || RadiusY == 0)
                return;

            switch (CurrentState)
            {
                case State.Creation:
                    // Dividing by ZoomLevel keeps the outline about one screen pixel wide at any
                    // zoom. Example: at zoom 4 the pen is 0.25 units.
                    Pen cpen = new Pen(CreationBorder, CREATION_BORDER_WIDTH / ZoomLevel);
                    dc.DrawEllipse(null, cpen, ControlPointGroup[CENTER_INDEX].Position, RadiusX, RadiusY);
                    break;
                case State.Normal:
                    Pen npen = new Pen(NormalBorder, NORMAL_BORDER_WIDTH / ZoomLevel);
                    dc.DrawEllipse(null, npen, ControlPointGroup[CENTER_INDEX].Position, RadiusX, RadiusY);
                    break;
                case State.Selected:
                    Pen spen = new Pen(SelectedBorder, SELECTED_BORDER_WIDTH / ZoomLevel);
                    dc.DrawEllipse(null, spen, ControlPointGroup[CENTER_INDEX].Position, RadiusX, RadiusY);
                    break;
                default:
                    // Any state outside these three is treated as an error rather than drawn.
                    throw new Exception("Unknown state for EllipseROI: " + CurrentState);
            }

            // A wide stroke drawn after the visible outline gives the mouse a band of about 15
            // screen pixels to grab. What that band looks like depends on HitTestBorder.
            Pen grab_for_hittest = new Pen(HitTestBorder, HIT_TEST_BORDER_WIDTH / ZoomLevel);
            dc.DrawEllipse(null, grab_for_hittest, ControlPointGroup[CENTER_INDEX].Position, RadiusX, RadiusY);
        }

        /// <summary>
        /// Gets a bounding rectangle for the element. This rectangle is relative
        /// to its parent.
        /// </summary>
        /// <returns>Returns a Rectangle object representing a bounding rectangle for the ROI element.</returns>
        public override Rect GetBoundingRectangle()
        {
            // The +1 makes the right and bottom edges inclusive of the last pixel. Example: centre
            // (10, 10) with RadiusX 3 spans x 7 to 14, a width of 7, which is 2 × 3 + 1.
            return new Rect(new Point(Center.X - RadiusX, Center.Y - RadiusY), 
                new Point((Center.X + RadiusX) + 1, (Center.Y + RadiusY) + 1));
        }

        /// <summary>
        /// Gets a Legacy.Contour object that represents the ROIElement.
        /// </summary>
        /// <returns>Returns the Legacy.Contour object mapped to this ROIElement.</returns>
        public override Legacy.Contour GetLegacyContour()
        {
            // The contour carries only the bounding rectangle; the ellipse is implied by the roi
            // type code, not stored as points.
            Rect bounding_rect = GetBoundingRectangle();
            return new Legacy.Contour()
            {
                contourType = 0u,
                roiType = (uint)Legacy.ROIType.Ellipse,
                points = Legacy.RectToList(bounding_rect),
            };
        }

        /// <summary>
        /// Gets a Legacy.LastEventData object that represents the ROIElement.
        /// This object contains the ROI type and the Draw Type of this ROIElement,
        /// its bounding coordinates and its radii.
        /// </summary>
        /// <returns>Returns the Legacy.LastEventData object mapped to this ROIElement.</returns>
        public override Legacy.LastEventData GetLastDrawEventData()
        {
            // The radii follow the bounding coordinates, as two floats in X, Y order.
            return new Legacy.LastEventData()
            {
                type = (int)Legacy.LastEventType.DrawEvent,
                tool = (int)Legacy.LastEventTool.EllipseROI,
                coordinates = Legacy.RectToList(GetBoundingRectangle()),
                otherParameters = new List<float> { RadiusX, RadiusY },
            };
        }
    }
}
