/*
 * Draws and edits an axis-aligned rectangular region of interest on a WPF element, held in two
 * dependency properties, TopLeft and BottomRight. A change to either property runs a callback that
 * moves the five control points (four corners and a center) onto the rectangle, and OnRender draws
 * the outline from those points rather than from the properties. Mouse handlers drive editing: in
 * hover mode during Creation, moving the mouse sets BottomRight from the grid-snapped cursor. When
 * Selected in hover mode, or in click-select mode, a left-button press records which control point
 * or side was hit and captures the mouse, and later moves turn grid-snapped deltas into new corner
 * values. Releasing the button reports the last draw event, then swaps coordinates so TopLeft is
 * no greater than BottomRight on either axis.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace NationalInstruments.VisionCommon
{
    /// <summary>
    /// Corner and center positions exist both in TopLeft/BottomRight and in the control point
    /// positions; only the property change callbacks keep the points in step, so other code should
    /// set the properties rather than move corner points directly.
    /// </summary>
    public class RectangleROI : ROIElement
    {
        /// <summary>
        /// AffectsRender makes every change request a new OnRender pass, and OnTopLeftChanged moves
        /// the points that share the top or left edge.
        /// </summary>
        public static readonly DependencyProperty TopLeftProperty =
            DependencyProperty.Register("TopLeft", typeof (Point), typeof (RectangleROI),
                new FrameworkPropertyMetadata(new Point(0, 0), FrameworkPropertyMetadataOptions.AffectsRender,
                    OnTopLeftChanged));

        /// <summary>
        /// The bottom-right control point is positioned only by this property's callback; the
        /// TopLeft callback never touches it.
        /// </summary>
        public static readonly DependencyProperty BottomRightProperty =
            DependencyProperty.Register("BottomRight", typeof (Point), typeof (RectangleROI),
                new FrameworkPropertyMetadata(new Point(0, 0), FrameworkPropertyMetadataOptions.AffectsRender,
                    OnBottomRightChanged));

        /// <summary>
        /// Reference point for drag deltas. A press sets it to the cursor. After each accepted
        /// corner or center move it becomes that point's new position; for side drags it is
        /// advanced by the snapped delta instead.
        /// </summary>
        private Point _lastPosition = new Point(0, 0);
        /// <summary>
        /// OriginalSource of the last left-button press, compared by reference with the five
        /// control points and with this to choose what a drag moves; any other source matches no
        /// drag branch, so nothing moves.
        /// </summary>
        private object _activeElement;
        /// <summary>
        /// Side of the outline hit at press time; read only when _activeElement is this.
        /// </summary>
        private Side _activeSide;

        public RectangleROI()
        {
            // The Add order below must match the index constants TOP_LEFT_INDEX through
            // CENTER_INDEX (0 to 4); reordering the calls would make every index lookup in this
            // class address the wrong point.
            ControlPointBase topLeftResizePoint = ControlPointFactory.CreateAndBind(ControlPointType.Resize, this);
            ControlPointBase topRightResizePoint = ControlPointFactory.CreateAndBind(ControlPointType.Resize, this);
            ControlPointBase bottomLeftResizePoint = ControlPointFactory.CreateAndBind(ControlPointType.Resize, this);
            ControlPointBase bottomRightResizePoint = ControlPointFactory.CreateAndBind(ControlPointType.Resize, this);
            ControlPointBase movePoint = ControlPointFactory.CreateAndBind(ControlPointType.Move, this);
            ControlPointGroup.Add(topLeftResizePoint);
            ControlPointGroup.Add(topRightResizePoint);
            ControlPointGroup.Add(bottomLeftResizePoint);
            ControlPointGroup.Add(bottomRightResizePoint);
            ControlPointGroup.Add(movePoint);

            // Press, move and release together implement creation and dragging; enter and leave
            // implement hover selection.
            MouseLeftButtonDown += OnRectangleROIMouseLeftButtonDown;
            MouseLeftButtonUp += OnRectangleROIMouseLeftButtonUp;
            MouseMove += OnRectangleROIMouseMove;

            MouseEnter += OnRectangleROIMouseEnter;
            MouseLeave += OnRectangleROIMouseLeave;
        }

        public override string ClassName
        {
            get { return "RectangleROI"; }
        }

        public Point TopLeft
        {
            get { return (Point) GetValue(TopLeftProperty); }
            set { SetValue(TopLeftProperty, value); }
        }

        public Point BottomRight
        {
            get { return (Point) GetValue(BottomRightProperty); }
            set { SetValue(BottomRightProperty, value); }
        }

        /// <summary>
        /// TopLeft is set first, so its callback briefly computes the center against the old right
        /// and bottom edges; setting BottomRight then recomputes it from the updated points,
        /// leaving all five consistent. Example: corners (10,10)-(30,20) shifted by (5,-5) give
        /// (15,5)-(35,15) with center (25,10).
        /// </summary>
        public override void Translate(double shiftX, double shiftY)
        {
            var newTopLeft = new Point(TopLeft.X + shiftX, TopLeft.Y + shiftY);
            var newBottomRight = new Point(BottomRight.X + shiftX, BottomRight.Y + shiftY);
            TopLeft = newTopLeft;
            BottomRight = newBottomRight;
        }

        /// <summary>
        /// Point is a struct, so each Position read is a copy; the copies are edited and then all
        /// written back at the end, and editing them alone would move nothing. Example: top-right
        /// (50,20), bottom-left (10,60), new TopLeft (0,0) gives top-right (50,0), bottom-left
        /// (0,60), center (25,30).
        /// </summary>
        private static void OnTopLeftChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var rectangleRoi = (RectangleROI) d;
            var newTopLeft = (Point) e.NewValue;

            Point topRightPoint = rectangleRoi.ControlPointGroup[TOP_RIGHT_INDEX].Position;
            topRightPoint.Y = newTopLeft.Y;

            Point bottomLeftPoint = rectangleRoi.ControlPointGroup[BOTTOM_LEFT_INDEX].Position;
            bottomLeftPoint.X = newTopLeft.X;

            Point centerPoint = rectangleRoi.ControlPointGroup[CENTER_INDEX].Position;
            centerPoint.X = (newTopLeft.X + topRightPoint.X)/2;
            centerPoint.Y = (newTopLeft.Y + bottomLeftPoint.Y)/2;

            rectangleRoi.ControlPointGroup[TOP_LEFT_INDEX].Position = newTopLeft;
            rectangleRoi.ControlPointGroup[TOP_RIGHT_INDEX].Position = topRightPoint;
            rectangleRoi.ControlPointGroup[BOTTOM_LEFT_INDEX].Position = bottomLeftPoint;
            rectangleRoi.ControlPointGroup[CENTER_INDEX].Position = centerPoint;
        }

        /// <summary>
        /// Mirror of OnTopLeftChanged for the right and bottom edges, with the center averaging the
        /// new values against the left edge (bottom-left X) and top edge (top-right Y). Example:
        /// bottom-left (0,60), top-right (50,0), new BottomRight (80,40) gives top-right (80,0),
        /// bottom-left (0,40), center (40,20).
        /// </summary>
        private static void OnBottomRightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var rectangleRoi = (RectangleROI) d;
            var newBottomRight = (Point) e.NewValue;

            Point topRightPoint = rectangleRoi.ControlPointGroup[TOP_RIGHT_INDEX].Position;
            topRightPoint.X = newBottomRight.X;

            Point bottomLeftPoint = rectangleRoi.ControlPointGroup[BOTTOM_LEFT_INDEX].Position;
            bottomLeftPoint.Y = newBottomRight.Y;

            Point centerPoint = rectangleRoi.ControlPointGroup[CENTER_INDEX].Position;
            centerPoint.X = (newBottomRight.X + bottomLeftPoint.X)/2;
            centerPoint.Y = (topRightPoint.Y + newBottomRight.Y)/2;

            rectangleRoi.ControlPointGroup[TOP_RIGHT_INDEX].Position = topRightPoint;
            rectangleRoi.ControlPointGroup[BOTTOM_LEFT_INDEX].Position = bottomLeftPoint;
            rectangleRoi.ControlPointGroup[BOTTOM_RIGHT_INDEX].Position = newBottomRight;
            rectangleRoi.ControlPointGroup[CENTER_INDEX].Position = centerPoint;
        }

        /// <summary>
        /// Hover selection promotes only a Normal ROI, so one in Creation is left in that state.
        /// </summary>
        private void OnRectangleROIMouseEnter(object sender, MouseEventArgs e)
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
        /// Only Selected is demoted. The cursor override is cleared in either tool mode, so resize
        /// cursors set during moves do not remain after the pointer leaves.
        /// </summary>
        private void OnRectangleROIMouseLeave(object sender, MouseEventArgs e)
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
        /// Outside Creation, the hover Selected branch and the click-select branch repeat the same
        /// cursor and drag steps; a change to one usually needs the same change in the other. The
        /// click-select branch runs with no CurrentState check.
        /// </summary>
        private void OnRectangleROIMouseMove(object sender, MouseEventArgs e)
        {
            if (IsHoverSelectToolActive)
            {
                if (CurrentState == State.Creation)
                {
                    // Snapping comes before the bounds call, so the stored corner is the bounded
                    // form of the snapped cursor.
                    Point currentPosition = ROICalculations.SnapToGrid(e.GetPosition(this), ROIGridSizeX, ROIGridSizeY);
                    currentPosition = ROICalculations.CoerceToImageBounds(currentPosition,
                        XBound - 1, YBound - 1);
                    // A cursor level with TopLeft on either axis would give zero width or height,
                    // so such moves are ignored and BottomRight keeps its last value.
                    if (currentPosition.X == TopLeft.X || currentPosition.Y == TopLeft.Y)
                        return;
                    // With Shift held the shape is forced square. The side length is the larger of
                    // the two distances, and its sign on each axis follows the cursor's side of
                    // TopLeft. Example: TopLeft (10,10) and cursor (30,15) give distances 20 and
                    // 5, side 20, BottomRight (30,30).
                    if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                    {
                        var xDelta = Math.Abs(currentPosition.X - TopLeft.X);
                        double yDelta = Math.Abs(currentPosition.Y - TopLeft.Y);
                        double minDelta = Math.Max(xDelta, yDelta);

                        BottomRight = new Point(TopLeft.X + (currentPosition.X < TopLeft.X ? -minDelta : +minDelta),
                            TopLeft.Y + (currentPosition.Y < TopLeft.Y ? -minDelta : +minDelta));
                    }
                    else
                    {
                        // Without Shift the cursor becomes the corner directly, so sizing left of
                        // or above TopLeft gives inverted corners that the release handler later
                        // reorders.
                        BottomRight = currentPosition;
                    }
                }
                else if (CurrentState == State.Selected)
                {
                    // While captured, the cursor follows what was grabbed at press time, so it
                    // stays the same even after the pointer leaves a small control point;
                    // otherwise it follows what is under the pointer.
                    if (IsMouseCaptured)
                    {
                        if ((_activeElement == ControlPointGroup[TOP_LEFT_INDEX]) || (_activeElement == ControlPointGroup[BOTTOM_RIGHT_INDEX]))
                            Cursor = Cursors.SizeNWSE;
                        else if ((_activeElement == ControlPointGroup[TOP_RIGHT_INDEX]) || (_activeElement == ControlPointGroup[BOTTOM_LEFT_INDEX]))
                            Cursor = Cursors.SizeNESW;
                        else if (_activeElement == ControlPointGroup[CENTER_INDEX])
                            Cursor = Cursors.SizeAll;
                        else if ((_activeSide == Side.Top) || (_activeSide == Side.Bottom))
                            Cursor = Cursors.SizeNS;
                        else
                            Cursor = Cursors.SizeWE;
                    }
                    else
                    {
                        if (ControlPointGroup[TOP_LEFT_INDEX].IsMouseOver || ControlPointGroup[BOTTOM_RIGHT_INDEX].IsMouseOver)
                            Cursor = Cursors.SizeNWSE;
                        else if (ControlPointGroup[TOP_RIGHT_INDEX].IsMouseOver || ControlPointGroup[BOTTOM_LEFT_INDEX].IsMouseOver)
                            Cursor = Cursors.SizeNESW;
                        else if (ControlPointGroup[CENTER_INDEX].IsMouseOver)
                            Cursor = Cursors.SizeAll;
                        else
                        {
                            // No corner or center is under the pointer, so DetermineHitSide names
                            // the edge to choose a vertical or horizontal arrow.
                            Side hitSide = DetermineHitSide(e.GetPosition(this));
                            if ((hitSide == Side.Top) || (hitSide == Side.Bottom))
                                Cursor = Cursors.SizeNS;
                            else
                                Cursor = Cursors.SizeWE;
                        }
                    }

                    if (IsMouseCaptured)
                    {
                        // The delta is measured from _lastPosition and then snapped, so a small
                        // movement may come out as zero and be ignored until the cursor has gone
                        // further.
                        Point cp = e.GetPosition(this);
                        var _delta = new Point(cp.X - _lastPosition.X, cp.Y - _lastPosition.Y);
                        _delta = ROICalculations.SnapToGrid(_delta, ROIGridSizeX, ROIGridSizeY);

                        if ((_delta.X == 0) && (_delta.Y == 0))
                            return;
                        // Each corner branch rejects a move that lands exactly on the opposite
                        // edge's line, which would give zero width or height. Moving past that
                        // line is allowed, and the release handler reorders the corners.
                        if (_activeElement == ControlPointGroup[TOP_LEFT_INDEX])
                        {
                            Point newTopLeft = new Point(ControlPointGroup[TOP_LEFT_INDEX].Position.X + _delta.X,
                                ControlPointGroup[TOP_LEFT_INDEX].Position.Y + _delta.Y);
                            if ((newTopLeft.X == ControlPointGroup[TOP_RIGHT_INDEX].Position.X) ||
                                (newTopLeft.Y == ControlPointGroup[BOTTOM_LEFT_INDEX].Position.Y))
                                return;
                            // _lastPosition becomes the corner itself, so the next delta is
                            // measured from the corner rather than from the pointer.
                            _lastPosition = newTopLeft;
                            TopLeft = newTopLeft;
                        }
                        else if (_activeElement == ControlPointGroup[TOP_RIGHT_INDEX])
                        {
                            // A top-right drag has no property of its own: its Y becomes the top
                            // edge (TopLeft.Y) and its X the right edge (BottomRight.X). Example:
                            // TopLeft (10,10), BottomRight (50,40) and delta (5,-5) give TopLeft
                            // (10,5) and BottomRight (55,40).
                            Point newTopRight = new Point(ControlPointGroup[TOP_RIGHT_INDEX].Position.X + _delta.X,
                                ControlPointGroup[TOP_RIGHT_INDEX].Position.Y + _delta.Y);
                            if ((newTopRight.X == ControlPointGroup[TOP_LEFT_INDEX].Position.X) ||
                                (newTopRight.Y == ControlPointGroup[BOTTOM_RIGHT_INDEX].Position.Y))
                                return;
                            _lastPosition = newTopRight;

                            Point newTopLeft = new Point(TopLeft.X, newTopRight.Y);
                            Point newBottomRight = new Point(newTopRight.X, BottomRight.Y);

                            TopLeft = newTopLeft;
                            BottomRight = newBottomRight;
                        }
                        else if (_activeElement == ControlPointGroup[BOTTOM_LEFT_INDEX])
                        {
                            // Bottom-left likewise splits into the left edge (TopLeft.X) and the
                            // bottom edge (BottomRight.Y).
                            Point newBottomLeft = new Point(ControlPointGroup[BOTTOM_LEFT_INDEX].Position.X + _delta.X,
                                ControlPointGroup[BOTTOM_LEFT_INDEX].Position.Y + _delta.Y);
                            if ((newBottomLeft.X == ControlPointGroup[BOTTOM_RIGHT_INDEX].Position.X) ||
                                (newBottomLeft.Y == ControlPointGroup[TOP_LEFT_INDEX].Position.Y))
                                return;
                            _lastPosition = newBottomLeft;

                            Point newTopLeft = new Point(newBottomLeft.X, TopLeft.Y);
                            Point newBottomRight = new Point(BottomRight.X, newBottomLeft.Y);

                            TopLeft = newTopLeft;
                            BottomRight = newBottomRight;
                        }
                        else if (_activeElement == ControlPointGroup[BOTTOM_RIGHT_INDEX])
                        {
                            Point newBottomRight = new Point(ControlPointGroup[BOTTOM_RIGHT_INDEX].Position.X + _delta.X,
                                ControlPointGroup[BOTTOM_RIGHT_INDEX].Position.Y + _delta.Y);
                            if ((newBottomRight.X == ControlPointGroup[BOTTOM_LEFT_INDEX].Position.X) ||
                                (newBottomRight.Y == ControlPointGroup[TOP_RIGHT_INDEX].Position.Y))
                                return;
                            _lastPosition = newBottomRight;
                            BottomRight = newBottomRight;
                        }
                        else if (_activeElement == ControlPointGroup[CENTER_INDEX])
                        {
                            // Moving the center shifts both corners by the same delta, keeping the
                            // size. An all-zero delta has already returned, so this equality check
                            // stops the move only when adding the delta leaves the stored center
                            // unchanged.
                            Point newCenter = new Point(ControlPointGroup[CENTER_INDEX].Position.X + _delta.X,
                                ControlPointGroup[CENTER_INDEX].Position.Y + _delta.Y);
                            if (newCenter == ControlPointGroup[CENTER_INDEX].Position)
                                return;
                            _lastPosition = newCenter;

                            Point newTopLeft = new Point(TopLeft.X + _delta.X, TopLeft.Y + _delta.Y);
                            Point newBottomRight = new Point(BottomRight.X + _delta.X, BottomRight.Y + _delta.Y);
                            TopLeft = newTopLeft;
                            BottomRight = newBottomRight;
                        }
                        else if (_activeElement == this)
                        {
                            // Body drags move the single edge chosen at press time. A delta on the
                            // other axis does not move that edge but is still added to
                            // _lastPosition, unlike the corner branches, which reset _lastPosition
                            // to the moved point.
                            switch (_activeSide)
                            {
                                case Side.Top:
                                    // The edge may not land on the opposite edge, which would give
                                    // zero height.
                                    if (_delta.Y == 0)
                                        return;
                                    Point newTopLeft = new Point(TopLeft.X, TopLeft.Y + _delta.Y);
                                    if (newTopLeft.Y == BottomRight.Y)
                                        return;
                                    TopLeft = newTopLeft;

                                    _lastPosition.X += _delta.X;
                                    _lastPosition.Y += _delta.Y;
                                    break;
                                case Side.Bottom:
                                    if (_delta.Y == 0)
                                        return;
                                    Point newBottomRight = new Point(BottomRight.X, BottomRight.Y + _delta.Y);
                                    if (newBottomRight.Y == TopLeft.Y)
                                        return;
                                    BottomRight = newBottomRight;

                                    _lastPosition.X += _delta.X;
                                    _lastPosition.Y += _delta.Y;
                                    break;
                                case Side.Left:
                                    if (_delta.X == 0)
                                        return;
                                    Point newTopLeft2 = new Point(TopLeft.X + _delta.X, TopLeft.Y);
                                    if (newTopLeft2.X == BottomRight.X)
                                        return;
                                    TopLeft = newTopLeft2;

                                    _lastPosition.X += _delta.X;
                                    _lastPosition.Y += _delta.Y;
                                    break;
                                case Side.Right:
                                    if (_delta.X == 0)
                                        return;
                                    Point newBottomRight2 = new Point(BottomRight.X + _delta.X, BottomRight.Y);
                                    if (newBottomRight2.X == TopLeft.X)
                                        return;
                                    BottomRight = newBottomRight2;

                                    _lastPosition.X += _delta.X;
                                    _lastPosition.Y += _delta.Y;
                                    break;
                            }
                        }
                    }
                }
            }
            else if (IsClickSelectToolActive)
            {
                // Click-select mode uses the same cursor choice as the hover Selected branch.
                if (IsMouseCaptured)
                {
                    if ((_activeElement == ControlPointGroup[TOP_LEFT_INDEX]) || (_activeElement == ControlPointGroup[BOTTOM_RIGHT_INDEX]))
                        Cursor = Cursors.SizeNWSE;
                    else if ((_activeElement == ControlPointGroup[TOP_RIGHT_INDEX]) || (_activeElement == ControlPointGroup[BOTTOM_LEFT_INDEX]))
                        Cursor = Cursors.SizeNESW;
                    else if (_activeElement == ControlPointGroup[CENTER_INDEX])
                        Cursor = Cursors.SizeAll;
                    else if ((_activeSide == Side.Top) || (_activeSide == Side.Bottom))
                        Cursor = Cursors.SizeNS;
                    else
                        Cursor = Cursors.SizeWE;
                }
                else
                {
                    if (ControlPointGroup[TOP_LEFT_INDEX].IsMouseOver || ControlPointGroup[BOTTOM_RIGHT_INDEX].IsMouseOver)
                        Cursor = Cursors.SizeNWSE;
                    else if (ControlPointGroup[TOP_RIGHT_INDEX].IsMouseOver || ControlPointGroup[BOTTOM_LEFT_INDEX].IsMouseOver)
                        Cursor = Cursors.SizeNESW;
                    else if (ControlPointGroup[CENTER_INDEX].IsMouseOver)
                        Cursor = Cursors.SizeAll;
                    else
                    {
                        Side hitSide = DetermineHitSide(e.GetPosition(this));
                        if ((hitSide == Side.Top) || (hitSide == Side.Bottom))
                            Cursor = Cursors.SizeNS;
                        else
                            Cursor = Cursors.SizeWE;
                    }
                }

                // Drag application matches the hover branch: snapped delta from _lastPosition,
                // collapse checks against the opposite edge, and the same _lastPosition updates.
                if (IsMouseCaptured)
                {
                    Point cp = e.GetPosition(this);
                    var _delta = new Point(cp.X - _lastPosition.X, cp.Y - _lastPosition.Y);
                    _delta = ROICalculations.SnapToGrid(_delta, ROIGridSizeX, ROIGridSizeY);

                    if ((_delta.X == 0) && (_delta.Y == 0))
                        return;
                    if (_activeElement == ControlPointGroup[TOP_LEFT_INDEX])
                    {
                        Point newTopLeft = new Point(ControlPointGroup[TOP_LEFT_INDEX].Position.X + _delta.X,
                            ControlPointGroup[TOP_LEFT_INDEX].Position.Y + _delta.Y);
                        if ((newTopLeft.X == ControlPointGroup[TOP_RIGHT_INDEX].Position.X) ||
                            (newTopLeft.Y == ControlPointGroup[BOTTOM_LEFT_INDEX].Position.Y))
                            return;
                        _lastPosition = newTopLeft;
                        TopLeft = newTopLeft;
                    }
                    else if (_activeElement == ControlPointGroup[TOP_RIGHT_INDEX])
                    {
                        Point newTopRight = new Point(ControlPointGroup[TOP_RIGHT_INDEX].Position.X + _delta.X,
                            ControlPointGroup[TOP_RIGHT_INDEX].Position.Y + _delta.Y);
                        if ((newTopRight.X == ControlPointGroup[TOP_LEFT_INDEX].Position.X) ||
                            (newTopRight.Y == ControlPointGroup[BOTTOM_RIGHT_INDEX].Position.Y))
                            return;
                        _lastPosition = newTopRight;

                        // Same split as in the hover branch: the new Y goes to the top edge and
                        // the new X to the right edge.
                        Point newTopLeft = new Point(TopLeft.X, newTopRight.Y);
                        Point newBottomRight = new Point(newTopRight.X, BottomRight.Y);

                        TopLeft = newTopLeft;
                        BottomRight = newBottomRight;
                    }
                    else if (_activeElement == ControlPointGroup[BOTTOM_LEFT_INDEX])
                    {
                        Point newBottomLeft = new Point(ControlPointGroup[BOTTOM_LEFT_INDEX].Position.X + _delta.X,
                            ControlPointGroup[BOTTOM_LEFT_INDEX].Position.Y + _delta.Y);
                        if ((newBottomLeft.X == ControlPointGroup[BOTTOM_RIGHT_INDEX].Position.X) ||
                            (newBottomLeft.Y == ControlPointGroup[TOP_LEFT_INDEX].Position.Y))
                            return;
                        _lastPosition = newBottomLeft;

                        Point newTopLeft = new Point(newBottomLeft.X, TopLeft.Y);
                        Point newBottomRight = new Point(BottomRight.X, newBottomLeft.Y);

                        TopLeft = newTopLeft;
                        BottomRight = newBottomRight;
                    }
                    else if (_activeElement == ControlPointGroup[BOTTOM_RIGHT_INDEX])
                    {
                        Point newBottomRight = new Point(ControlPointGroup[BOTTOM_RIGHT_INDEX].Position.X + _delta.X,
                            ControlPointGroup[BOTTOM_RIGHT_INDEX].Position.Y + _delta.Y);
                        if ((newBottomRight.X == ControlPointGroup[BOTTOM_LEFT_INDEX].Position.X) ||
                            (newBottomRight.Y == ControlPointGroup[TOP_RIGHT_INDEX].Position.Y))
                            return;
                        _lastPosition = newBottomRight;
                        BottomRight = newBottomRight;
                    }
                    else if (_activeElement == ControlPointGroup[CENTER_INDEX])
                    {
                        Point newCenter = new Point(ControlPointGroup[CENTER_INDEX].Position.X + _delta.X,
                            ControlPointGroup[CENTER_INDEX].Position.Y + _delta.Y);
                        if (newCenter == ControlPointGroup[CENTER_INDEX].Position)
                            return;
                        _lastPosition = newCenter;

                        Point newTopLeft = new Point(TopLeft.X + _delta.X, TopLeft.Y + _delta.Y);
                        Point newBottomRight = new Point(BottomRight.X + _delta.X, BottomRight.Y + _delta.Y);
                        TopLeft = newTopLeft;
                        BottomRight = newBottomRight;
                    }
                    else if (_activeElement == this)
                    {
                        // As in the hover branch, only the active side's axis moves the edge,
                        // while _lastPosition advances on both axes.
                        switch (_activeSide)
                        {
                            case Side.Top:
                                if (_delta.Y == 0)
                                    return;
                                Point newTopLeft = new Point(TopLeft.X, TopLeft.Y + _delta.Y);
                                if (newTopLeft.Y == BottomRight.Y)
                                    return;
                                TopLeft = newTopLeft;

                                _lastPosition.X += _delta.X;
                                _lastPosition.Y += _delta.Y;
                                break;
                            case Side.Bottom:
                                if (_delta.Y == 0)
                                    return;
                                Point newBottomRight = new Point(BottomRight.X, BottomRight.Y + _delta.Y);
                                if (newBottomRight.Y == TopLeft.Y)
                                    return;
                                BottomRight = newBottomRight;

                                _lastPosition.X += _delta.X;
                                _lastPosition.Y += _delta.Y;
                                break;
                            case Side.Left:
                                if (_delta.X == 0)
                                    return;
                                Point newTopLeft2 = new Point(TopLeft.X + _delta.X, TopLeft.Y);
                                if (newTopLeft2.X == BottomRight.X)
                                    return;
                                TopLeft = newTopLeft2;

                                _lastPosition.X += _delta.X;
                                _lastPosition.Y += _delta.Y;
                                break;
                            case Side.Right:
                                if (_delta.X == 0)
                                    return;
                                Point newBottomRight2 = new Point(BottomRight.X + _delta.X, BottomRight.Y);
                                if (newBottomRight2.X == TopLeft.X)
                                    return;
                                BottomRight = newBottomRight2;

                                _lastPosition.X += _delta.X;
                                _lastPosition.Y += _delta.Y;
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hover mode starts a drag only on an ROI that is already Selected, which entering with
        /// the pointer provides. Both modes record what was pressed and where, then capture the
        /// mouse so that moves and the release keep arriving here while the pointer is off the
        /// element.
        /// </summary>
        private void OnRectangleROIMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IsHoverSelectToolActive)
            {
                if (CurrentState == State.Selected)
                {
                    _activeElement = e.OriginalSource;
                    _lastPosition = e.GetPosition(this);
                    // A side is needed only when the press landed on the ROI itself; presses on a
                    // control point leave _activeSide as it was.
                    if (_activeElement == this)
                    {
                        _activeSide = DetermineHitSide(e.GetPosition(this));
                    }
                    CaptureMouse();
                }
            }
            else if (IsClickSelectToolActive)
            {
                if (CurrentState == State.Normal)
                    CurrentState = State.Selected;
                _activeElement = e.OriginalSource;
                _lastPosition = e.GetPosition(this);
                if (_activeElement == this)
                {
                    _activeSide = DetermineHitSide(e.GetPosition(this));
                }
                CaptureMouse();
            }
        }

        /// <summary>
        /// In hover Creation, a release with TopLeft still equal to BottomRight (a click without
        /// sizing) does nothing, leaving the ROI in Creation; a sized rectangle becomes Selected.
        /// In every other case the release reports the draw and frees the mouse.
        /// </summary>
        private void OnRectangleROIMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (IsHoverSelectToolActive)
            {
                if (CurrentState == State.Creation)
                {
                    if (TopLeft != BottomRight)
                    {
                        CurrentState = State.Selected;
                        UpdateLastROIDrawEvent(new Legacy.LastEventArgs(GetLastDrawEventData()));
                        ReleaseMouseCapture();
                    }
                }
                else
                {
                    UpdateLastROIDrawEvent(new Legacy.LastEventArgs(GetLastDrawEventData()));
                    ReleaseMouseCapture();
                }
            }
            else if (IsClickSelectToolActive)
            {
                UpdateLastROIDrawEvent(new Legacy.LastEventArgs(GetLastDrawEventData()));
                ReleaseMouseCapture();
            }

            // Corner and side drags may carry a corner past its opposite, so coordinates are put
            // back in order one axis at a time. Example: TopLeft (50,10), BottomRight (20,40)
            // becomes TopLeft (20,10), BottomRight (50,40). Each assignment runs its change
            // callback, so the control points follow.
            if (TopLeft.X > BottomRight.X)
            {
                double x = TopLeft.X;
                TopLeft = new Point(BottomRight.X, TopLeft.Y);
                BottomRight = new Point(x, BottomRight.Y);
            }
            if (TopLeft.Y > BottomRight.Y)
            {
                double y = TopLeft.Y;
                TopLeft = new Point(TopLeft.X, BottomRight.Y);
                BottomRight = new Point(BottomRight.X, y);
            }
        }

        /// <summary>
        /// Positions of the points in ControlPointGroup, matching the constructor's Add order.
        /// </summary>
        private const int TOP_LEFT_INDEX = 0;
        private const int TOP_RIGHT_INDEX = 1;
        private const int BOTTOM_LEFT_INDEX = 2;
        private const int BOTTOM_RIGHT_INDEX = 3;
        private const int CENTER_INDEX = 4;

        /// <summary>
        /// Splits the plane into quadrants around the center point, then compares the pointer's
        /// distance to that quadrant's corner on each axis. A larger X distance means the
        /// horizontal edge (Top or Bottom); otherwise, including ties, the vertical edge. Example:
        /// TopLeft (0,0), BottomRight (100,50), center (50,25) and pointer (90,2) fall in the upper
        /// right; corner (100,0) gives distances 10 and 2, so Top.
        /// </summary>
        private Side DetermineHitSide(Point mousePosition)
        {
            if (mousePosition.X > ControlPointGroup[CENTER_INDEX].Position.X)
            {
                if (mousePosition.Y < ControlPointGroup[CENTER_INDEX].Position.Y)
                {
                    var rightUpper = new Point(BottomRight.X, TopLeft.Y);
                    double xDelta = Math.Abs(mousePosition.X - rightUpper.X);
                    double yDelta = Math.Abs(mousePosition.Y - rightUpper.Y);
                    return xDelta > yDelta ? Side.Top : Side.Right;
                }
                else
                {
                    Point rightLower = BottomRight;
                    double xDelta = Math.Abs(mousePosition.X - rightLower.X);
                    double yDelta = Math.Abs(mousePosition.Y - rightLower.Y);
                    return xDelta > yDelta ? Side.Bottom : Side.Right;
                }
            }
            else
            {
                if (mousePosition.Y < ControlPointGroup[CENTER_INDEX].Position.Y)
                {
                    Point leftUpper = TopLeft;
                    double xDelta = Math.Abs(mousePosition.X - leftUpper.X);
                    double yDelta = Math.Abs(mousePosition.Y - leftUpper.Y);
                    return xDelta > yDelta ? Side.Top : Side.Left;
                }
                else
                {
                    var leftLower = new Point(TopLeft.X, BottomRight.Y);
                    double xDelta = Math.Abs(mousePosition.X - leftLower.X);
                    double yDelta = Math.Abs(mousePosition.Y - leftLower.Y);
                    return xDelta > yDelta ? Side.Bottom : Side.Left;
                }
            }
        }

        /// <summary>
        /// Draws from the control point positions, which the change callbacks keep in step with
        /// TopLeft and BottomRight.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            Point topLeft = ControlPointGroup[TOP_LEFT_INDEX].Position;
            Point topRight = ControlPointGroup[TOP_RIGHT_INDEX].Position;
            Point bottomLeft = ControlPointGroup[BOTTOM_LEFT_INDEX].Position;
            Point bottomRight = ControlPointGroup[BOTTOM_RIGHT_INDEX].Position;

            // Equal top-left and bottom-right mean a zero-size rectangle, for which neither the
            // visible outline nor the hit-test outline is drawn.
            if (topLeft == bottomRight)
                return;

            switch (CurrentState)
            {
                case State.Creation:
                    // Every pen width is divided by ZoomLevel, so at ZoomLevel 2 a border is drawn
                    // at half its constant width in the ROI's coordinates.
                    var creationPen = new Pen(CreationBorder, (CREATION_BORDER_WIDTH / ZoomLevel));
                    dc.DrawLine(creationPen, topLeft, topRight);
                    dc.DrawLine(creationPen, topRight, bottomRight);
                    dc.DrawLine(creationPen, bottomRight, bottomLeft);
                    dc.DrawLine(creationPen, bottomLeft, topLeft);
                    break;
                case State.Normal:
                    var normalPen = new Pen(NormalBorder, NORMAL_BORDER_WIDTH / ZoomLevel);
                    dc.DrawLine(normalPen, topLeft, topRight);
                    dc.DrawLine(normalPen, topRight, bottomRight);
                    dc.DrawLine(normalPen, bottomRight, bottomLeft);
                    dc.DrawLine(normalPen, bottomLeft, topLeft);
                    break;
                case State.Selected:
                    var selectedPen = new Pen(SelectedBorder, SELECTED_BORDER_WIDTH / ZoomLevel);
                    dc.DrawLine(selectedPen, topLeft, topRight);
                    dc.DrawLine(selectedPen, topRight, bottomRight);
                    dc.DrawLine(selectedPen, bottomRight, bottomLeft);
                    dc.DrawLine(selectedPen, bottomLeft, topLeft);
                    break;
                // Any state other than these three throws, so a new State value needs its own case
                // here.
                default:
                    throw new Exception("Unknown state for RectangleROI: "
                                        + CurrentState);
            }
            
            // Drawn in every state after the visible border. WPF hit-tests drawn strokes when the
            // brush is not null, so this outline sets the band along the edges where a press
            // reaches the ROI itself, the case the handlers test with _activeElement == this.
            var hitTestPen = new Pen(HitTestBorder, HIT_TEST_BORDER_WIDTH / ZoomLevel);
            dc.DrawLine(hitTestPen, topLeft, topRight);
            dc.DrawLine(hitTestPen, topRight, bottomRight);
            dc.DrawLine(hitTestPen, bottomRight, bottomLeft);
            dc.DrawLine(hitTestPen, bottomLeft, topLeft);
        }

        /// <summary>
        /// A Rect built from two points spans both whatever their order, so inverted corners still
        /// give a proper rectangle before the release handler reorders them.
        /// </summary>
        public override Rect GetBoundingRectangle()
        {
            return new Rect(new Point(TopLeft.X, TopLeft.Y), new Point(BottomRight.X, BottomRight.Y));
        }

        /// <summary>
        /// The contour's points are produced from the bounding rectangle, not from the raw corner
        /// properties.
        /// </summary>
        public override Legacy.Contour GetLegacyContour()
        {
            return new Legacy.Contour()
            {
                contourType = 0,
                roiType = (uint)Legacy.ROIType.Rectangle,
                points = Legacy.RectToList(this.GetBoundingRectangle())
            };
        }

        /// <summary>
        /// Width and height are signed differences, BottomRight minus TopLeft, narrowed to float,
        /// while coordinates come from the bounding rectangle. Example: TopLeft (10,20),
        /// BottomRight (40,60) gives width 30 and height 40.
        /// </summary>
        public override Legacy.LastEventData GetLastDrawEventData()
        {
            float width = (float)(this.BottomRight.X - this.TopLeft.X);
            float height = (float)(this.BottomRight.Y - this.TopLeft.Y);

            return new Legacy.LastEventData()
            {
                type = (int)Legacy.LastEventType.DrawEvent,
                tool = (int)Legacy.LastEventTool.RectangleROI,
                coordinates = Legacy.RectToList(this.GetBoundingRectangle()),
                otherParameters = new List<float>() { width, height },
            };
        }

        /// <summary>
        /// Edge of the rectangle, returned by DetermineHitSide and held in _activeSide for body
        /// drags and the cursor shown while captured.
        /// </summary>
        private enum Side
        {
            Top,
            Bottom,
            Left,
            Right
        }
    }
}
