/*
 * Draws and edits an annular sector region of interest on an image: a ring between an inner and an
 * outer radius, cut between a start and an end angle. Five dependency properties hold the shape,
 * and each change callback recomputes the six control points from the current values. OnRender,
 * hit testing and the bounding-box methods rebuild the geometry from those same values. Mouse
 * handlers, split between a hover-select and a click-select tool, record what was pressed and turn
 * each grid-snapped move into new radii, angles or center. The results are handed on as a legacy
 * contour and a last-draw-event record.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace NationalInstruments.VisionCommon
{
    /// <summary>
    /// Ring-sector ROI whose control points sit in ControlPointGroup at fixed indices. Angles are
    /// in degrees and grow counterclockwise on screen as RotatePoint applies them. The arc is drawn
    /// clockwise from StartAngle down to EndAngle, and equal angles mean a full ring in rendering,
    /// hit testing and bounding.
    /// </summary>
    public class AnnulusROI : ROIElement
    {
        // INTERACTION
        private const int CENTER_INDEX = 0;
        /// <summary>
        /// These are indices into ControlPointGroup. The constructor's Add calls produce exactly
        /// this order (center, interior move, outer start, outer end, inner start, inner end), so
        /// reordering either side sends every handle lookup to the wrong point.
        /// </summary>
        private const int INTERIOR_MOVE_INDEX = 1;
        private const int OUTER_START_INDEX = 2;
        private const int OUTER_END_INDEX = 3;
        private const int INNER_START_INDEX = 4;
        private const int INNER_END_INDEX = 5;

        /// <summary>
        /// Holds whatever received the last left-button press, either a control point or this ROI
        /// itself. During a drag it is compared by reference against the control points to choose
        /// what to edit.
        /// </summary>
        private object _activeElement;
        /// <summary>
        /// Records the region of the ROI's own geometry hit at press time. It is read only when
        /// _activeElement is this ROI, and it is kept for the whole drag, so the edited part
        /// doesn't switch as the pointer crosses into other regions. It starts as OuterArc, the
        /// enum's default value.
        /// </summary>
        private Part _activePart;

        /// <summary>
        /// Type name reported through the ROIElement base.
        /// </summary>
        public override string ClassName => "AnnulusROI";

        /// <summary>
        /// Inner radius in image units. The drag code keeps it strictly below OuterRadius, but a
        /// direct set is not checked here. Equal radii make OnRender draw nothing.
        /// </summary>
        public uint InnerRadius
        {
            get
            {
                return (uint)GetValue(InnerRadiusProperty);
            }

            set
            {
                SetValue(InnerRadiusProperty, value);
            }
        }

        /// <summary>
        /// Outer radius in image units. Setting it moves the outer start, outer end and interior
        /// move handles through OnOuterRadiusChanged.
        /// </summary>
        public uint OuterRadius
        {
            get
            {
                return (uint)GetValue(OuterRadiusProperty);
            }

            set
            {
                SetValue(OuterRadiusProperty, value);
            }
        }

        /// <summary>
        /// Degrees, stored only after CoerceRotationAngle runs. A read therefore returns the
        /// coerced value rounded to three decimals, which need not equal what was set.
        /// </summary>
        public double StartAngle
        {
            get
            {
                return (double)GetValue(StartAngleProperty);
            }

            set
            {
                SetValue(StartAngleProperty, value);
            }
        }

        /// <summary>
        /// End of the clockwise sweep that starts at StartAngle. When it equals StartAngle, the
        /// shape is treated as a full ring.
        /// </summary>
        public double EndAngle
        {
            get
            {
                return (double)GetValue(EndAngleProperty);
            }

            set
            {
                SetValue(EndAngleProperty, value);
            }
        }

        /// <summary>
        /// Logical center in image units. Rendering and arc-handle placement add 0.5 to each
        /// coordinate, but the bounding box, hit testing, drag math and legacy contour all use it
        /// unshifted.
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
        /// Holds the unsnapped pointer position of the press or of the last move that changed the
        /// shape. Drags snap both it and the current position and use the difference as a
        /// grid-sized step.
        /// </summary>
        private Point _lastPosition = new Point(0, 0);

        /// <summary>
        /// Creates four resize handles for the arc ends and two move handles, then adds them in the
        /// order the index constants encode. Only the center handle gets DisplayOffset 0.5. No
        /// handle is positioned here: positions are set only by the property-changed callbacks,
        /// which WPF does not run for default values.
        /// </summary>
        public AnnulusROI()
        {
            // Create the control points for the ROI: center, interior move and 4 arc ends
            ControlPointBase outerArcStart = ControlPointFactory.CreateAndBind(ControlPointType.Resize, this);
            ControlPointBase outerArcEnd = ControlPointFactory.CreateAndBind(ControlPointType.Resize, this);
            ControlPointBase innerArcStart = ControlPointFactory.CreateAndBind(ControlPointType.Resize, this);
            ControlPointBase innerArcEnd = ControlPointFactory.CreateAndBind(ControlPointType.Resize, this);

            ControlPointBase moveCenterControlPoint = ControlPointFactory.CreateAndBind(ControlPointType.Move, this);
            moveCenterControlPoint.DisplayOffset = 0.5;
            ControlPointBase moveInteriorControlPoint = ControlPointFactory.CreateAndBind(ControlPointType.Move, this);

            ControlPointGroup.Add(moveCenterControlPoint);
            ControlPointGroup.Add(moveInteriorControlPoint);
            ControlPointGroup.Add(outerArcStart);
            ControlPointGroup.Add(outerArcEnd);
            ControlPointGroup.Add(innerArcStart);
            ControlPointGroup.Add(innerArcEnd);

            // Hook up the mouse handling
            MouseLeftButtonDown += OnAnnulusROIMouseLeftButtonDown;
            MouseLeftButtonUp += OnAnnulusROIMouseLeftButtonUp;
            MouseMove += OnAnnulusROIMouseMove;
            MouseEnter += OnAnnulusROIMouseEnter;
            MouseLeave += OnAnnulusROIMouseLeave;
        }

        /// <summary>
        /// Shifts only Center. OnCenterChanged then moves all six handles, while the radii and
        /// angles stay as they are. No grid snapping or image-bounds clamping is applied to the
        /// shift.
        /// </summary>
        public override void Translate(double shiftX, double shiftY)
        {
            Point newCenter = new Point(Center.X + shiftX, Center.Y + shiftY);
            Center = newCenter;
        }


        /// <summary>
        /// Registered as uint with default 0. AffectsRender requests a new OnRender pass on each
        /// change, and OnInnerRadiusChanged repositions the inner handles and the interior move
        /// handle.
        /// </summary>
        public static readonly DependencyProperty InnerRadiusProperty =
          DependencyProperty.Register("InnerRadius",
                                    typeof(uint),
                                    typeof(AnnulusROI),
                                    new FrameworkPropertyMetadata(
                                        (uint)0,
                                        FrameworkPropertyMetadataOptions.AffectsRender,
                                        OnInnerRadiusChanged));

        /// <summary>
        /// Same registration as the inner radius. Both defaults are 0, so a new ROI draws nothing
        /// until the radii differ.
        /// </summary>
        public static readonly DependencyProperty OuterRadiusProperty =
          DependencyProperty.Register("OuterRadius",
                                    typeof(uint),
                                    typeof(AnnulusROI),
                                    new FrameworkPropertyMetadata(
                                        (uint)0,
                                        FrameworkPropertyMetadataOptions.AffectsRender,
                                        OnOuterRadiusChanged));

        /// <summary>
        /// Both angle properties share CoerceRotationAngle. Coercion runs before the changed
        /// callback, so the callbacks and OnRender only ever see coerced, rounded angles.
        /// </summary>
        public static readonly DependencyProperty StartAngleProperty =
          DependencyProperty.Register("StartAngle",
                                    typeof(double),
                                    typeof(AnnulusROI),
                                    new FrameworkPropertyMetadata(
                                        0.0,
                                        FrameworkPropertyMetadataOptions.AffectsRender,
                                        OnStartAngleChanged,
                                        CoerceRotationAngle));

        public static readonly DependencyProperty EndAngleProperty =
          DependencyProperty.Register("EndAngle",
                                    typeof(double),
                                    typeof(AnnulusROI),
                                    new FrameworkPropertyMetadata(
                                        0.0,
                                        FrameworkPropertyMetadataOptions.AffectsRender,
                                        OnEndAngleChanged,
                                        CoerceRotationAngle));

        /// <summary>
        /// Its callback recomputes every handle, because each handle is placed relative to the
        /// center.
        /// </summary>
        public static readonly DependencyProperty CenterProperty =
          DependencyProperty.Register("Center",
                                    typeof(Point),
                                    typeof(AnnulusROI),
                                    new FrameworkPropertyMetadata(
                                        new Point(0, 0),
                                        FrameworkPropertyMetadataOptions.AffectsRender,
                                        OnCenterChanged));

        /// <summary>
        /// Normalizes the angle through ROICalculations.CoerceDegreesTo360 and then rounds it to
        /// three decimals; for example, a normalized 45.12349 is stored as 45.123. This matches the
        /// thousandths-of-a-degree scale that GetLegacyContour uses when it multiplies angles by
        /// 1000 and truncates them to int.
        /// </summary>
        private static object CoerceRotationAngle(DependencyObject d, object baseValue)
        {
            return Math.Round(ROICalculations.CoerceDegreesTo360((double)baseValue), 3);
        }

        /// <summary>
        /// Places both inner handles at the new radius: it takes a point newValue units to the
        /// right of the corrected center and rotates it by each angle. For example, with a
        /// corrected center of (10.5, 10.5) and newValue 4, the point before rotation is (14.5,
        /// 10.5). The interior move handle is recomputed with the new inner radius and the current
        /// outer radius, because its radius is their mean.
        /// </summary>
        private static void OnInnerRadiusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AnnulusROI roi = (AnnulusROI)d;

            uint newValue = (uint)e.NewValue;

            // Update the points
            Point correctedCenter = new Point(roi.Center.X + 0.5, roi.Center.Y + 0.5);
            Point startPoint = new Point(correctedCenter.X + newValue, correctedCenter.Y);
            startPoint = ROICalculations.RotatePoint(startPoint, correctedCenter, roi.StartAngle);
            Point endPoint = new Point(correctedCenter.X + newValue, correctedCenter.Y);
            endPoint = ROICalculations.RotatePoint(endPoint, correctedCenter, roi.EndAngle);

            roi.ControlPointGroup[INNER_START_INDEX].Position = startPoint;
            roi.ControlPointGroup[INNER_END_INDEX].Position = endPoint;
            roi.ControlPointGroup[INTERIOR_MOVE_INDEX].Position = CalculateInteriorMovePosition(roi.StartAngle, roi.EndAngle, correctedCenter, newValue, roi.OuterRadius);
        }

        /// <summary>
        /// Uses the same construction as OnInnerRadiusChanged, but moves the outer start and end
        /// handles. The new outer value comes from the event args, and InnerRadius is read from the
        /// object.
        /// </summary>
        private static void OnOuterRadiusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AnnulusROI roi = (AnnulusROI)d;

            uint newValue = (uint)e.NewValue;

            // Update the points
            Point correctedCenter = new Point(roi.Center.X + 0.5, roi.Center.Y + 0.5);
            Point startPoint = new Point(correctedCenter.X + newValue, correctedCenter.Y);
            startPoint = ROICalculations.RotatePoint(startPoint, correctedCenter, roi.StartAngle);
            Point endPoint = new Point(correctedCenter.X + newValue, correctedCenter.Y);
            endPoint = ROICalculations.RotatePoint(endPoint, correctedCenter, roi.EndAngle);

            roi.ControlPointGroup[OUTER_START_INDEX].Position = startPoint;
            roi.ControlPointGroup[OUTER_END_INDEX].Position = endPoint;
            roi.ControlPointGroup[INTERIOR_MOVE_INDEX].Position = CalculateInteriorMovePosition(roi.StartAngle, roi.EndAngle, correctedCenter, roi.InnerRadius, newValue);
        }

        /// <summary>
        /// Rotates the inner and outer start handles to the new angle and leaves the end handles
        /// alone. The interior move handle moves too, because it sits midway along the sweep. The
        /// angle has already been coerced, since coercion precedes this callback.
        /// </summary>
        private static void OnStartAngleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AnnulusROI roi = (AnnulusROI)d;
            double newValue = (double)e.NewValue;

            // Update the points
            Point correctedCenter = new Point(roi.Center.X + 0.5, roi.Center.Y + 0.5);
            Point innerPoint = new Point(correctedCenter.X + roi.InnerRadius, correctedCenter.Y);
            innerPoint = ROICalculations.RotatePoint(innerPoint, correctedCenter, newValue);
            Point outerPoint = new Point(correctedCenter.X + roi.OuterRadius, correctedCenter.Y);
            outerPoint = ROICalculations.RotatePoint(outerPoint, correctedCenter, newValue);

            roi.ControlPointGroup[INNER_START_INDEX].Position = innerPoint;
            roi.ControlPointGroup[OUTER_START_INDEX].Position = outerPoint;
            roi.ControlPointGroup[INTERIOR_MOVE_INDEX].Position = CalculateInteriorMovePosition(newValue, roi.EndAngle, correctedCenter, roi.InnerRadius, roi.OuterRadius);
        }

        /// <summary>
        /// Mirrors OnStartAngleChanged for the inner and outer end handles, using the current
        /// StartAngle for the interior move handle.
        /// </summary>
        private static void OnEndAngleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AnnulusROI roi = (AnnulusROI)d;
            double newValue = (double)e.NewValue;

            // Update the points
            Point correctedCenter = new Point(roi.Center.X + 0.5, roi.Center.Y + 0.5);
            Point innerPoint = new Point(correctedCenter.X + roi.InnerRadius, correctedCenter.Y);
            innerPoint = ROICalculations.RotatePoint(innerPoint, correctedCenter, newValue);
            Point outerPoint = new Point(correctedCenter.X + roi.OuterRadius, correctedCenter.Y);
            outerPoint = ROICalculations.RotatePoint(outerPoint, correctedCenter, newValue);

            roi.ControlPointGroup[INNER_END_INDEX].Position = innerPoint;
            roi.ControlPointGroup[OUTER_END_INDEX].Position = outerPoint;
            roi.ControlPointGroup[INTERIOR_MOVE_INDEX].Position = CalculateInteriorMovePosition(roi.StartAngle, newValue, correctedCenter, roi.InnerRadius, roi.OuterRadius);
        }

        /// <summary>
        /// Rebuilds all six handles. The four arc handles use the center plus 0.5 in each axis, so
        /// they land on the arcs OnRender draws. The center handle instead goes to the grid-snapped
        /// logical center, without the 0.5 shift.
        /// </summary>
        private static void OnCenterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AnnulusROI roi = (AnnulusROI)d;
            Point newValue = (Point)e.NewValue;

            // Update the points
            Point correctedCenter = new Point(newValue.X + 0.5, newValue.Y + 0.5);
            Point outerStart = new Point(correctedCenter.X + roi.OuterRadius, correctedCenter.Y);
            outerStart = ROICalculations.RotatePoint(outerStart, correctedCenter, roi.StartAngle);
            Point outerEnd = new Point(correctedCenter.X + roi.OuterRadius, correctedCenter.Y);
            outerEnd = ROICalculations.RotatePoint(outerEnd, correctedCenter, roi.EndAngle);
            Point innerStart = new Point(correctedCenter.X + roi.InnerRadius, correctedCenter.Y);
            innerStart = ROICalculations.RotatePoint(innerStart, correctedCenter, roi.StartAngle);
            Point innerEnd = new Point(correctedCenter.X + roi.InnerRadius, correctedCenter.Y);
            innerEnd = ROICalculations.RotatePoint(innerEnd, correctedCenter, roi.EndAngle);

            roi.ControlPointGroup[CENTER_INDEX].Position = ROICalculations.SnapToGrid(newValue, roi.ROIGridSizeX, roi.ROIGridSizeY);
            roi.ControlPointGroup[OUTER_START_INDEX].Position = outerStart;
            roi.ControlPointGroup[OUTER_END_INDEX].Position = outerEnd;
            roi.ControlPointGroup[INNER_START_INDEX].Position = innerStart;
            roi.ControlPointGroup[INNER_END_INDEX].Position = innerEnd;
            roi.ControlPointGroup[INTERIOR_MOVE_INDEX].Position = CalculateInteriorMovePosition(roi.StartAngle, roi.EndAngle, correctedCenter, roi.InnerRadius, roi.OuterRadius);
        }

        /// <summary>
        /// Places the interior move handle halfway between the radii and halfway along the sweep;
        /// for example, inner 10 and outer 30 give radius 20. Because the sweep runs clockwise from
        /// start down to end, the plain mean of the two angles marks its middle only when start
        /// &gt; end. For start 300 and end 60, the sweep covers 240 degrees through 180, and the
        /// mean is 180. For start 60 and end 300, the sweep wraps from 60 down through 0 to 300;
        /// the mean is 180, and subtracting 180 gives 0, the true middle.
        /// </summary>
        private static Point CalculateInteriorMovePosition(double startAngle, double endAngle, Point center, uint innerRadius, uint outerRadius)
        {
            // Take the center of the two radius
            double radius = (innerRadius + outerRadius) / 2.0;

            // Take the angle halfway between the two angles
            double angle = (startAngle + endAngle) / 2;

            // Check the direction of the angle change between start and end
            if (endAngle >= startAngle)
            {
                // Clockwise
                angle = angle - 180;
                // For equal angles (a full ring) the mean is the shared angle, so subtracting 180
                // puts the handle opposite the single connector line. For example, both angles at
                // 90 give -90 before wrapping.
                angle = ROICalculations.CoerceDegreesTo360(angle);
            }

            // Uses the same rotate-from-+X construction as the arc handles. The center passed in
            // is already the corrected one.
            Point tempPoint = new Point(center.X + radius, center.Y);
            tempPoint = ROICalculations.RotatePoint(tempPoint, center, angle);

            return tempPoint;
        }

        /// <summary>
        /// Acts only under the hover-select tool: entering a Normal ROI selects it. Other states,
        /// including Creation, are left unchanged.
        /// </summary>
        private void OnAnnulusROIMouseEnter(object sender, MouseEventArgs e)
        {
            if (IsHoverSelectToolActive)
            {
                if (CurrentState == State.Normal)
                {
                    CurrentState = ROIElement.State.Selected;
                    return;
                }
            }
        }

        /// <summary>
        /// Under the hover tool, leaving the ROI deselects it, but only from Selected. The cursor
        /// is cleared in every case, so a handle cursor set in OnAnnulusROIMouseMove does not stay
        /// after the pointer leaves.
        /// </summary>
        private void OnAnnulusROIMouseLeave(object sender, MouseEventArgs e)
        {
            if (IsHoverSelectToolActive)
            {
                if (CurrentState == State.Selected)
                {
                    CurrentState = ROIElement.State.Normal;
                }
            }

            Cursor = null;
        }

        /// <summary>
        /// Runs two near-identical paths, one per selection tool. Each path first picks a cursor:
        /// from what is under the pointer, or, while captured, from what was pressed. While
        /// captured, it then turns the snapped pointer into new shape values. Only the hover path
        /// handles Creation sizing and the Shift modifier.
        /// </summary>
        private void OnAnnulusROIMouseMove(object sender, MouseEventArgs e)
        {
            if (IsHoverSelectToolActive)
            {
                // Sizes a new ROI around a Center that is already set. The pointer is snapped,
                // clamped to the image, and its distance to Center becomes the outer radius, with
                // the inner radius at half. For example, a distance of 41.7 casts to 41, and 41 /
                // 2 gives an inner radius of 20 by integer division.
                if (CurrentState == ROIElement.State.Creation)
                {
                    Point mousePosition = ROICalculations.SnapToGrid(e.GetPosition(this), ROIGridSizeX, ROIGridSizeY);
                    mousePosition = ROICalculations.CoerceToImageBounds(mousePosition, XBound - 1, YBound - 1);
                    uint radius = (uint)ROICalculations.GetDistance(Center, mousePosition);

                    // A zero radius would make both radii 0, and OnRender draws nothing when the
                    // radii are equal. In that case the last nonzero size is kept.
                    if (radius > 0)
                    {
                        OuterRadius = radius;
                        InnerRadius = radius / 2;
                    }
                }

                else if (CurrentState == ROIElement.State.Selected)
                {
                    // When not dragging, the cursor reflects what is under the pointer. Control
                    // points are tested before the body, so a handle wins wherever it overlaps the
                    // arcs.
                    if (!IsMouseCaptured)
                    {
                        if (ControlPointGroup[INNER_START_INDEX].IsMouseOver)
                        {
                            // Each handle gets a fixed offset for its resize cursor: inner start
                            // +45, inner end -45, outer start -45, outer end +45. The captured
                            // branch and the click-select path use the same mapping.
                            Cursor = GetCursorFromAngle(StartAngle + 45);
                        }

                        else if (ControlPointGroup[INNER_END_INDEX].IsMouseOver)
                        {
                            Cursor = GetCursorFromAngle(EndAngle - 45);
                        }

                        else if (ControlPointGroup[OUTER_START_INDEX].IsMouseOver)
                        {
                            Cursor = GetCursorFromAngle(StartAngle - 45);
                        }

                        else if (ControlPointGroup[OUTER_END_INDEX].IsMouseOver)
                        {
                            Cursor = GetCursorFromAngle(EndAngle + 45);
                        }

                        else if ((ControlPointGroup[CENTER_INDEX].IsMouseOver) || (ControlPointGroup[INTERIOR_MOVE_INDEX].IsMouseOver))
                        {
                            Cursor = Cursors.SizeAll;
                        }

                        else
                        {
                            // Over the ROI body but no handle, the two arcs take a cursor from the
                            // pointer's own angle about Center through GetCursorFromAngleParallel.
                            // The connectors use the angle of their edge.
                            Part part = DetermineHitPart(e.GetPosition(this));

                            if ((part == Part.InnerArc) || (part == Part.OuterArc))
                            {
                                double angle = ROICalculations.CalculateAngleBetweenDisplayPoints(Center, e.GetPosition(this));
                                Cursor = GetCursorFromAngleParallel(angle);
                            }

                            else if (part == Part.ArcConnectorStart)
                            {
                                Cursor = GetCursorFromAngle(StartAngle);
                            }

                            else
                            {
                                // Any part not handled above is ArcConnectorEnd, since
                                // DetermineHitPart returns only the four Part values.
                                Cursor = GetCursorFromAngle(EndAngle);
                            }
                        }
                    }

                    // Mouse is captured
                    else
                    {
                        // While captured, the cursor follows the pressed element or part rather
                        // than what is under the pointer now. It therefore stays steady when the
                        // drag moves ahead of the handle.
                        if (_activeElement == ControlPointGroup[INNER_START_INDEX])
                        {
                            Cursor = GetCursorFromAngle(StartAngle + 45);
                        }

                        else if (_activeElement == ControlPointGroup[INNER_END_INDEX])
                        {
                            Cursor = GetCursorFromAngle(EndAngle - 45);
                        }

                        else if (_activeElement == ControlPointGroup[OUTER_START_INDEX])
                        {
                            Cursor = GetCursorFromAngle(StartAngle - 45);
                        }

                        else if (_activeElement == ControlPointGroup[OUTER_END_INDEX])
                        {
                            Cursor = GetCursorFromAngle(EndAngle + 45);
                        }

                        else if ((_activeElement == ControlPointGroup[CENTER_INDEX]) || (_activeElement == ControlPointGroup[INTERIOR_MOVE_INDEX]))
                        {
                            Cursor = Cursors.SizeAll;
                        }

                        else if (_activePart == Part.InnerArc || _activePart == Part.OuterArc)
                        {
                            double angle = ROICalculations.CalculateAngleBetweenDisplayPoints(Center, e.GetPosition(this));
                            Cursor = GetCursorFromAngleParallel(angle);
                        }

                        else if (_activePart == Part.ArcConnectorStart)
                        {
                            Cursor = GetCursorFromAngle(StartAngle);
                        }

                        else
                        {
                            Cursor = GetCursorFromAngle(EndAngle);
                        }
                        
                        //handle transformation
                        if (IsMouseCaptured)
                        {
                            // The drag step is measured between the grid-snapped previous and
                            // current positions, so the center moves in whole grid steps.
                            Point previousPosition = _lastPosition;
                            Point currentPosition = e.GetPosition(this);
                            Point snaptoGridCurrent = ROICalculations.SnapToGrid(currentPosition, ROIGridSizeX, ROIGridSizeY);
                            Point snaptoGridPrev = ROICalculations.SnapToGrid(previousPosition, ROIGridSizeX, ROIGridSizeY);

                            Point shiftInformation = new Point(snaptoGridCurrent.X - snaptoGridPrev.X, snaptoGridCurrent.Y - snaptoGridPrev.Y);

                            // If no grid line was crossed, the method returns before _lastPosition
                            // is updated. Slow motion then accumulates from the older position
                            // until it spans a grid step, instead of being lost one small move at
                            // a time.
                            if ((shiftInformation.X == 0) && (shiftInformation.Y == 0))
                            {
                                return;
                            }

                            // Update the radius and angles
                            uint radius = (uint)ROICalculations.GetDistance(Center, snaptoGridCurrent);
                            // These are the radius and angle of the snapped pointer about the
                            // logical Center. The cast to uint truncates, so a distance of 12.9
                            // becomes 12.
                            double angle = ROICalculations.CalculateAngleBetweenDisplayPoints(Center, snaptoGridCurrent);

                            // The inner handles change InnerRadius only while the new value stays
                            // below OuterRadius, which keeps inner < outer so OnRender keeps
                            // drawing. The angle on the handle's side always follows the pointer.
                            if (_activeElement == ControlPointGroup[INNER_START_INDEX])
                            {
                                if (radius < OuterRadius)
                                {
                                    // Prevent negative lengths
                                    InnerRadius = radius;
                                }

                                StartAngle = angle;

                                // Shift adjust
                                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                                {
                                    // With Shift held, both angles become equal, which every
                                    // method here treats as a full ring.
                                    EndAngle = angle;
                                }
                            }

                            else if (_activeElement == ControlPointGroup[INNER_END_INDEX])
                            {
                                if (radius < OuterRadius)
                                {
                                    // Prevent negative lengths
                                    InnerRadius = radius;
                                }

                                EndAngle = angle;

                                // Shift adjust
                                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                                {
                                    StartAngle = angle;
                                }
                            }

                            else if (_activeElement == ControlPointGroup[OUTER_START_INDEX])
                            {
                                // The outer handles mirror the inner rule: OuterRadius changes
                                // only while it stays above InnerRadius.
                                if (radius > InnerRadius)
                                {
                                    // Prevent negative lengths
                                    OuterRadius = radius;
                                }

                                StartAngle = angle;

                                // Shift adjust
                                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                                {
                                    EndAngle = angle;
                                }
                            }

                            else if (_activeElement == ControlPointGroup[OUTER_END_INDEX])
                            {
                                if (radius > InnerRadius)
                                {
                                    // Prevent negative lengths
                                    OuterRadius = radius;
                                }

                                EndAngle = angle;

                                // Shift adjust
                                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                                {
                                    StartAngle = angle;
                                }
                            }

                            else if (_activeElement == ControlPointGroup[CENTER_INDEX])
                            {
                                // Update the center position
                                Point newCenter = new Point(
                                    Center.X + shiftInformation.X,
                                    Center.Y + shiftInformation.Y);

                                // Moving by the snapped delta, rather than to the pointer, keeps
                                // the offset between the grab point and Center. The ROI therefore
                                // doesn't jump when the drag starts away from the center.
                                Center = newCenter;
                            }

                            else if (_activeElement == ControlPointGroup[INTERIOR_MOVE_INDEX])
                            {
                                // Update the center position
                                Point newCenter = new Point(
                                    Center.X + shiftInformation.X,
                                    Center.Y + shiftInformation.Y);

                                // The interior handle moves the whole ROI the same way the center
                                // handle does, by the snapped delta.
                                Center = newCenter;
                            }

                            else if (_activeElement == this)
                            {
                                // For a body drag, _activePart (fixed at press time) decides the
                                // edit. A connector sets its own angle the way the arc-end handles
                                // do, while an arc changes only its radius, under the same
                                // ordering rules.
                                if (_activePart == Part.ArcConnectorStart)
                                {
                                    StartAngle = angle;

                                    // Shift adjust
                                    if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                                    {
                                        EndAngle = angle;
                                    }
                                }

                                else if (_activePart == Part.ArcConnectorEnd)
                                {
                                    EndAngle = angle;

                                    // Shift adjust
                                    if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                                    {
                                        StartAngle = angle;
                                    }
                                }

                                else if (_activePart == Part.InnerArc)
                                {
                                    if (radius < OuterRadius)
                                    {
                                        // Prevent negative lengths
                                        InnerRadius = radius;
                                    }
                                }

                                else
                                {
                                    // The remaining part is OuterArc, which also covers presses
                                    // anywhere beyond the outer band.
                                    if (radius > InnerRadius)
                                    {
                                        // Prevent negative lengths
                                        OuterRadius = radius;
                                    }
                                }
                            }

                            // Stored unsnapped, so the next move snaps both positions afresh.
                            _lastPosition = currentPosition;
                        }
                    }
                }
            }

            // Click Select code path
            else if (IsClickSelectToolActive)
            {
                // Click-select path: the cursor choice and drag edits match the hover path, but
                // there is no Creation sizing, and Shift has no effect, so the start and end
                // angles always move independently.
                if (!IsMouseCaptured)
                {
                    if (ControlPointGroup[INNER_START_INDEX].IsMouseOver)
                    {
                        Cursor = GetCursorFromAngle(StartAngle + 45);
                    }

                    else if (ControlPointGroup[INNER_END_INDEX].IsMouseOver)
                    {
                        Cursor = GetCursorFromAngle(EndAngle - 45);
                    }

                    else if (ControlPointGroup[OUTER_START_INDEX].IsMouseOver)
                    {
                        Cursor = GetCursorFromAngle(StartAngle - 45);
                    }

                    else if (ControlPointGroup[OUTER_END_INDEX].IsMouseOver)
                    {
                        Cursor = GetCursorFromAngle(EndAngle + 45);
                    }

                    else if ((ControlPointGroup[CENTER_INDEX].IsMouseOver) || (ControlPointGroup[INTERIOR_MOVE_INDEX].IsMouseOver))
                    {
                        Cursor = Cursors.SizeAll;
                    }

                    else
                    {
                        Part part = DetermineHitPart(e.GetPosition(this));

                        if ((part == Part.InnerArc) || (part == Part.OuterArc))
                        {
                            double angle = ROICalculations.CalculateAngleBetweenDisplayPoints(Center, e.GetPosition(this));
                            Cursor = GetCursorFromAngleParallel(angle);
                        }

                        else if (part == Part.ArcConnectorStart)
                        {
                            Cursor = GetCursorFromAngle(StartAngle);
                        }

                        else
                        {
                            Cursor = GetCursorFromAngle(EndAngle);
                        }
                    }
                }

                // Mouse is captured
                else
                {
                    if (_activeElement == ControlPointGroup[INNER_START_INDEX])
                    {
                        Cursor = GetCursorFromAngle(StartAngle + 45);
                    }

                    else if (_activeElement == ControlPointGroup[INNER_END_INDEX])
                    {
                        Cursor = GetCursorFromAngle(EndAngle - 45);
                    }

                    else if (_activeElement == ControlPointGroup[OUTER_START_INDEX])
                    {
                        Cursor = GetCursorFromAngle(StartAngle - 45);
                    }

                    else if (_activeElement == ControlPointGroup[OUTER_END_INDEX])
                    {
                        Cursor = GetCursorFromAngle(EndAngle + 45);
                    }

                    else if ((_activeElement == ControlPointGroup[CENTER_INDEX]) || (_activeElement == ControlPointGroup[INTERIOR_MOVE_INDEX]))
                    {
                        Cursor = Cursors.SizeAll;
                    }

                    else if (_activePart == Part.InnerArc || _activePart == Part.OuterArc)
                    {
                        double angle = ROICalculations.CalculateAngleBetweenDisplayPoints(Center, e.GetPosition(this));
                        Cursor = GetCursorFromAngleParallel(angle);
                    }

                    else if (_activePart == Part.ArcConnectorStart)
                    {
                        Cursor = GetCursorFromAngle(StartAngle);
                    }

                    else
                    {
                        Cursor = GetCursorFromAngle(EndAngle);
                    }
                    
                    //handle transformation
                    if (IsMouseCaptured)
                    {
                        // Uses the same snapped-delta step as the hover path, including the early
                        // return that keeps _lastPosition until a grid step accumulates.
                        Point previousPosition = _lastPosition;
                        Point currentPosition = e.GetPosition(this);
                        Point snaptoGridCurrent = ROICalculations.SnapToGrid(currentPosition, ROIGridSizeX, ROIGridSizeY);
                        Point snaptoGridPrev = ROICalculations.SnapToGrid(previousPosition, ROIGridSizeX, ROIGridSizeY);

                        Point shiftInformation = new Point(snaptoGridCurrent.X - snaptoGridPrev.X, snaptoGridCurrent.Y - snaptoGridPrev.Y);

                        if ((shiftInformation.X == 0) && (shiftInformation.Y == 0))
                        {
                            return;
                        }

                        // Update the radius and angles
                        uint radius = (uint)ROICalculations.GetDistance(Center, snaptoGridCurrent);
                        double angle = ROICalculations.CalculateAngleBetweenDisplayPoints(Center, snaptoGridCurrent);

                        if (_activeElement == ControlPointGroup[INNER_START_INDEX])
                        {
                            if (radius < OuterRadius)
                            {
                                // Prevent negative lengths
                                InnerRadius = radius;
                            }

                            StartAngle = angle;

                        }

                        else if (_activeElement == ControlPointGroup[INNER_END_INDEX])
                        {
                            if (radius < OuterRadius)
                            {
                                // Prevent negative lengths
                                InnerRadius = radius;
                            }

                            EndAngle = angle;
                        }

                        else if (_activeElement == ControlPointGroup[OUTER_START_INDEX])
                        {
                            if (radius > InnerRadius)
                            {
                                // Prevent negative lengths
                                OuterRadius = radius;
                            }

                            StartAngle = angle;

                        }

                        else if (_activeElement == ControlPointGroup[OUTER_END_INDEX])
                        {
                            if (radius > InnerRadius)
                            {
                                // Prevent negative lengths
                                OuterRadius = radius;
                            }

                            EndAngle = angle;
                            
                        }

                        else if (_activeElement == ControlPointGroup[CENTER_INDEX])
                        {
                            // Update the center position
                            Point newCenter = new Point(
                                Center.X + shiftInformation.X,
                                Center.Y + shiftInformation.Y);

                            Center = newCenter;
                        }

                        else if (_activeElement == ControlPointGroup[INTERIOR_MOVE_INDEX])
                        {
                            // Update the center position
                            Point newCenter = new Point(
                                Center.X + shiftInformation.X,
                                Center.Y + shiftInformation.Y);

                            Center = newCenter;
                        }

                        else if (_activeElement == this)
                        {
                            // Connector drags set only their own angle here.
                            if (_activePart == Part.ArcConnectorStart)
                            {
                                StartAngle = angle;

                            }

                            else if (_activePart == Part.ArcConnectorEnd)
                            {
                                EndAngle = angle;

                            }

                            else if (_activePart == Part.InnerArc)
                            {
                                if (radius < OuterRadius)
                                {
                                    // Prevent negative lengths
                                    InnerRadius = radius;
                                }
                            }

                            else
                            {
                                if (radius > InnerRadius)
                                {
                                    // Prevent negative lengths
                                    OuterRadius = radius;
                                }
                            }
                        }

                        _lastPosition = currentPosition;
                    }
                }
            }
        }

        /// <summary>
        /// Starts a drag. It records the pressed element (e.OriginalSource, either a control point
        /// or this ROI), the unsnapped press position and, for the body, which Part was hit. It
        /// then captures the mouse so moves keep arriving outside the ROI. The hover tool starts a
        /// drag only when the ROI is already Selected. The click tool selects a Normal ROI first
        /// and starts a drag in any state.
        /// </summary>
        private void OnAnnulusROIMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IsHoverSelectToolActive)
            {
                if (CurrentState == ROIElement.State.Selected)
                {
                    _activeElement = e.OriginalSource;
                    _lastPosition = e.GetPosition(this);

                    if (_activeElement == this)
                    {
                        _activePart = DetermineHitPart(e.GetPosition(this));
                    }

                    CaptureMouse();
                }
            }

            else if (IsClickSelectToolActive)
            {
                if (CurrentState == ROIElement.State.Normal)
                {
                    CurrentState = ROIElement.State.Selected;
                }

                _activeElement = e.OriginalSource;
                _lastPosition = e.GetPosition(this);

                if (_activeElement == this)
                {
                    _activePart = DetermineHitPart(e.GetPosition(this));
                }

                CaptureMouse();
            }
        }

        /// <summary>
        /// Ends a press. Under the hover tool in Creation, the ROI leaves creation, reports a draw
        /// event and releases capture only if InnerRadius &lt; OuterRadius; otherwise nothing
        /// happens and creation continues. Every other release, under either tool, reports the draw
        /// event from GetLastDrawEventData and releases capture, even if nothing moved.
        /// </summary>
        private void OnAnnulusROIMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            //// Transition out of the creation state
            if (IsHoverSelectToolActive)
            {
                if (CurrentState == ROIElement.State.Creation)
                {
                    if (InnerRadius < OuterRadius)
                    {
                        // Only exit creation with a valid arc
                        CurrentState = ROIElement.State.Selected;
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
        }

        /// <summary>
        /// Classifies a point into one of four parts, first by distance from Center and then by
        /// angle. Everything within the inner band, including the hole, counts as InnerArc; this
        /// test runs first, so it wins where the bands overlap on a thin ring. Everything at or
        /// beyond the outer band is OuterArc. Only points strictly between the bands are split
        /// between the two connectors.
        /// </summary>
        private Part DetermineHitPart(Point mousePosition)
        {
            // Calculate the distance from the center
            double distance = ROICalculations.GetDistance(mousePosition, Center);
            // The band is 7.5 screen pixels whatever the zoom. Example: at zoom 3 it spans 2.5
            // image units. It is half the hit-test pen width used in OnRender, the part of the
            // stroke on each side of an arc.
            double hitTestThickness = HIT_TEST_BORDER_WIDTH / 2.0 / ZoomLevel;

            // Check the inner arc
            if (distance <= InnerRadius + hitTestThickness)
            {
                return Part.InnerArc;
            }

            // Check the outer arc
            if (distance >= OuterRadius - hitTestThickness)
            {
                return Part.OuterArc;
            }

            // Calculate the angle of the mouse position
            double angle = ROICalculations.CalculateAngleBetweenDisplayPoints(Center, mousePosition);

            // For a full ring there is one connector line, and the side of it the point lies on
            // decides. With StartAngle 10, angle 20 gives End, 5 gives Start, and 350 (a
            // difference of 340, over 180) wraps to Start. With StartAngle 350, angle 5 differs by
            // 345 and gives End.
            if (StartAngle == EndAngle)
            {
                if (Math.Abs(angle - StartAngle) > 180)
                {
                    if (StartAngle > 180)
                    {
                        return Part.ArcConnectorEnd;
                    }

                    return Part.ArcConnectorStart;
                }

                if (angle > StartAngle)
                {
                    return Part.ArcConnectorEnd;
                }

                return Part.ArcConnectorStart;
            }

            // Otherwise the nearer connector wins, and equal distances go to ArcConnectorEnd.
            double startAngleDistance = ROICalculations.DifferenceOfAngles(angle, StartAngle);
            double endAngleDistance = ROICalculations.DifferenceOfAngles(angle, EndAngle);

            if (startAngleDistance < endAngleDistance)
            {
                return Part.ArcConnectorStart;
            }

            return Part.ArcConnectorEnd;
        }

        /// <summary>
        /// Builds a one-segment path from startPoint to endPoint on a circle of the given radius.
        /// isLargeArc picks between the two clockwise arcs that join the same points. Equal start
        /// and end points give an empty arc, which is why OnRender draws full rings as ellipses.
        /// </summary>
        private static Geometry CreateArcGeometry(Point startPoint, Point endPoint, double radius, bool isLargeArc)
        {
            PathFigure figure = new PathFigure();
            figure.StartPoint = startPoint;
            // The sweep is clockwise on screen, against the direction in which angles grow in
            // ROICalculations.RotatePoint, so the arc runs from the start angle down to the end.
            figure.Segments.Add(new ArcSegment(endPoint, new Size(radius, radius), 0, isLargeArc, SweepDirection.Clockwise, true));

            PathFigureCollection figures = new PathFigureCollection();
            figures.Add(figure);

            return new PathGeometry() { Figures = figures };
        }

        /// <summary>
        /// Draws the ring sector twice: once with the pen for the current state and once with the
        /// hit-test pen. The hit-test pen's wider stroke is the band that DetermineHitPart also
        /// measures. Pen widths are divided by ZoomLevel so strokes keep the same screen width at
        /// any zoom. Nothing is drawn while the radii are equal, which includes the default of 0
        /// and 0.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            if (InnerRadius == OuterRadius)
            {
                return;
            }

            // Corrected center is the logical center plus half in each direction
            Point correctedCenter = new Point(Center.X + 0.5, Center.Y + 0.5);

            // Calculate the control points
            Point startPoint = new Point(correctedCenter.X + OuterRadius, correctedCenter.Y);
            startPoint = ROICalculations.RotatePoint(startPoint, correctedCenter, StartAngle);
            Point endPoint = new Point(correctedCenter.X + OuterRadius, correctedCenter.Y);
            endPoint = ROICalculations.RotatePoint(endPoint, correctedCenter, EndAngle);

            Point innerStartPoint = new Point(correctedCenter.X + InnerRadius, correctedCenter.Y);
            innerStartPoint = ROICalculations.RotatePoint(innerStartPoint, correctedCenter, StartAngle);
            Point innerEndPoint = new Point(correctedCenter.X + InnerRadius, correctedCenter.Y);
            innerEndPoint = ROICalculations.RotatePoint(innerEndPoint, correctedCenter, EndAngle);

            // The clockwise sweep from start down to end needs the large arc when it exceeds 180
            // degrees.
            bool isLargeArc = false;
            bool isComplete = false;

            if (StartAngle == EndAngle)
            {
                isComplete = true;
            }

            else if (StartAngle > EndAngle)
            {
                // When start is above end, the sweep is simply start minus end; for example, 300
                // down to 60 is 240, so the large arc is used.
                if (StartAngle - EndAngle > 180.0)
                {
                    isLargeArc = true;
                }
            }

            else
            {
                // When end is above start, the sweep wraps through 0; for example, 60 down to 300
                // is 120 degrees, a small arc. The raw difference of -240 is brought into range
                // before the 180 test.
                if (ROICalculations.CoerceDegreesTo360(StartAngle - EndAngle) > 180.0)
                {
                    isLargeArc = true;
                }
            }

            // The inner arc shares isLargeArc and both end angles, so the two arcs and the two
            // connector lines close one outline.
            Geometry outerArc = CreateArcGeometry(startPoint, endPoint, OuterRadius, isLargeArc);
            Geometry innerArc = CreateArcGeometry(innerStartPoint, innerEndPoint, InnerRadius, isLargeArc);

            // The three state branches differ only in brush and width constant.
            switch (CurrentState)
            {
                case State.Creation:
                    {
                        Pen creationRenderPen = new Pen(CreationBorder, CREATION_BORDER_WIDTH / ZoomLevel);

                        if (isComplete)
                        {
                            // Render complete circles
                            dc.DrawEllipse(null, creationRenderPen, correctedCenter, InnerRadius, InnerRadius);
                            dc.DrawEllipse(null, creationRenderPen, correctedCenter, OuterRadius, OuterRadius);
                        }

                        else
                        {
                            // Render arcs
                            dc.DrawGeometry(null, creationRenderPen, innerArc);
                            dc.DrawGeometry(null, creationRenderPen, outerArc);
                        }

                        dc.DrawLine(creationRenderPen, startPoint, innerStartPoint);
                        dc.DrawLine(creationRenderPen, endPoint, innerEndPoint);
                    }

                    break;

                case State.Normal:
                    {
                        Pen normalRenderPen = new Pen(NormalBorder, NORMAL_BORDER_WIDTH / ZoomLevel);

                        if (isComplete)
                        {
                            // Render complete circles
                            dc.DrawEllipse(null, normalRenderPen, correctedCenter, InnerRadius, InnerRadius);
                            dc.DrawEllipse(null, normalRenderPen, correctedCenter, OuterRadius, OuterRadius);
                        }

                        else
                        {
                            // Render arcs
                            dc.DrawGeometry(null, normalRenderPen, innerArc);
                            dc.DrawGeometry(null, normalRenderPen, outerArc);
                        }

                        dc.DrawLine(normalRenderPen, startPoint, innerStartPoint);
                        dc.DrawLine(normalRenderPen, endPoint, innerEndPoint);
                    }

                    break;

                case State.Selected:
                    {
                        Pen selectedRenderPen = new Pen(SelectedBorder, SELECTED_BORDER_WIDTH / ZoomLevel);

                        if (isComplete)
                        {
                            // Render complete circles
                            dc.DrawEllipse(null, selectedRenderPen, correctedCenter, InnerRadius, InnerRadius);
                            dc.DrawEllipse(null, selectedRenderPen, correctedCenter, OuterRadius, OuterRadius);
                        }

                        else
                        {
                            // Render arcs
                            dc.DrawGeometry(null, selectedRenderPen, innerArc);
                            dc.DrawGeometry(null, selectedRenderPen, outerArc);
                        }

                        dc.DrawLine(selectedRenderPen, startPoint, innerStartPoint);
                        dc.DrawLine(selectedRenderPen, endPoint, innerEndPoint);
                    }

                    break;

                default:
                    // Any other state throws, so a new State member needs its own branch here.
                    throw new Exception("Unknown state for AnnulusROI: " + CurrentState);
            }

            // Draw the hit test thickness
            var hitTestRenderPen = new Pen(HitTestBorder, HIT_TEST_BORDER_WIDTH / ZoomLevel);

            if (isComplete)
            {
                // Render complete circles
                dc.DrawEllipse(null, hitTestRenderPen, correctedCenter, InnerRadius, InnerRadius);
                dc.DrawEllipse(null, hitTestRenderPen, correctedCenter, OuterRadius, OuterRadius);
            }

            else
            {
                // Render arcs
                dc.DrawGeometry(null, hitTestRenderPen, innerArc);
                dc.DrawGeometry(null, hitTestRenderPen, outerArc);
            }

            // The connector lines get the hit-test stroke too, so presses near them can land on
            // this ROI and reach DetermineHitPart.
            dc.DrawLine(hitTestRenderPen, startPoint, innerStartPoint);
            dc.DrawLine(hitTestRenderPen, endPoint, innerEndPoint);
        }

        /// <summary>
        /// Computes image-space bounds from the logical Center, without the 0.5 render shift. A
        /// full ring gives the outer circle's square; for example, Center (50, 50) with OuterRadius
        /// 20 gives (30, 30) to (70, 70). Otherwise the inner and outer arc boxes are merged,
        /// because inner endpoints can lie outside the outer arc's box on the side toward the
        /// center. The merged corners are floored and ceiled to whole pixels.
        /// </summary>
        public override Rect GetBoundingRectangle()
        {
            if (StartAngle == EndAngle)
            {
                Point origin = new Point(Center.X - OuterRadius, Center.Y - OuterRadius);
                Point end = new Point(Center.X + OuterRadius, Center.Y + OuterRadius);

                return new Rect(origin, end);
            }

            Rect outerBounds = ComputeBoundingBoxOfArc(Center, OuterRadius, StartAngle, EndAngle);
            Rect innerBounds = ComputeBoundingBoxOfArc(Center, InnerRadius, StartAngle, EndAngle);

            Point topLeft = new Point((int)Math.Floor(Math.Min(innerBounds.Left, outerBounds.Left)), (int)Math.Floor(Math.Min(innerBounds.Top, outerBounds.Top)));
            Point bottomRight = new Point((int)Math.Ceiling(Math.Max(innerBounds.Right, outerBounds.Right)), (int)Math.Ceiling(Math.Max(innerBounds.Bottom, outerBounds.Bottom)));

            return new Rect(topLeft, bottomRight);
        }

        /// <summary>
        /// Finds each side of the box of a clockwise arc that runs from start down to end. A side
        /// takes the circle's extreme when the sweep passes that side's direction (90 for top, 180
        /// for left, 270 for bottom, 0 for right); otherwise it takes the farther of the two
        /// endpoints. The sweep passes 0 exactly when end &gt; start, which is why the right side
        /// needs a single test.
        /// </summary>
        private static Rect ComputeBoundingBoxOfArc(Point center, double radius, double startAngleDegrees, double endAngleDegrees)
        {
            double actualStartAngle = ROICalculations.CoerceDegreesTo360(startAngleDegrees);
            double actualEndAngle = ROICalculations.CoerceDegreesTo360(endAngleDegrees);

            Point universalTop = new Point(center.X, center.Y - radius);
            Point universalLeft = new Point(center.X - radius, center.Y);
            Point universalRight = new Point(center.X + radius, center.Y);
            Point universalBottom = new Point(center.X, center.Y + radius);

            // Calculate the control points
            Point startPoint = new Point(center.X + radius, center.Y);
            // The endpoints use the raw angles; the wrapped copies above serve only the case
            // tests.
            startPoint = ROICalculations.RotatePoint(startPoint, center, startAngleDegrees);

            Point endPoint = new Point(center.X + radius, center.Y);
            endPoint = ROICalculations.RotatePoint(endPoint, center, endAngleDegrees);

            double top = 0.0, right = 0.0, bottom = 0.0, left = 0.0;

            // Top-most
            if (actualStartAngle >= 90 && actualEndAngle < 90)
            {
                // The sweep passes 90 in three cases: start at or above 90 with end below it; a
                // wrap (end > start) with start at or above 90; or a wrap where end is at most 90.
                // For example, start 120 and end 30 takes the top of the circle.
                top = universalTop.Y;
            }

            else if (actualStartAngle >= 90 && actualEndAngle > actualStartAngle)
            {
                top = universalTop.Y;
            }

            else if (actualStartAngle < 90 && actualEndAngle > actualStartAngle && actualEndAngle <= 90)
            {
                top = universalTop.Y;
            }

            else
            {
                // Otherwise the top is the higher endpoint, meaning the smaller y, since screen y
                // grows downward.
                top = Math.Min(startPoint.Y, endPoint.Y);
            }

            // Left-most
            if (actualStartAngle >= 180 && actualEndAngle < 180)
            {
                // The left side uses the same three cases with 180.
                left = universalLeft.X;
            }

            else if (actualStartAngle >= 180 && actualEndAngle > actualStartAngle)
            {
                left = universalLeft.X;
            }

            else if (actualStartAngle < 180 && actualEndAngle > actualStartAngle && actualEndAngle <= 180)
            {
                left = universalLeft.X;
            }

            else
            {
                left = Math.Min(startPoint.X, endPoint.X);
            }

            // Bottom-most
            if (actualStartAngle >= 270 && actualEndAngle < 270)
            {
                // The bottom uses the same three cases with 270 and takes the larger y.
                bottom = universalBottom.Y;
            }

            else if (actualStartAngle >= 270 && actualEndAngle > actualStartAngle)
            {
                bottom = universalBottom.Y;
            }

            else if (actualStartAngle < 270 && actualEndAngle > actualStartAngle && actualEndAngle <= 270)
            {
                bottom = universalBottom.Y;
            }

            else
            {
                bottom = Math.Max(startPoint.Y, endPoint.Y);
            }

            // Right-most
            if (actualEndAngle > actualStartAngle)
            {
                right = universalRight.X;
            }

            else
            {
                // With no wrap the arc misses 0, so the right side is the farther-right endpoint.
                right = Math.Max(startPoint.X, endPoint.X);
            }

            Point topLeft = new Point(left, top);
            Point bottomRight = new Point(right, bottom);

            return new Rect(topLeft, bottomRight);
        }

        /// <summary>
        /// Flattens the shape into six ints: center x and y (truncated), inner and outer radius,
        /// then EndAngle and StartAngle in thousandths of a degree, with end before start. For
        /// example, Center (12.7, 8.2), radii 10 and 30, start 45.5 and end 90 give 12, 8, 10, 30,
        /// 90000, 45500.
        /// </summary>
        public override Legacy.Contour GetLegacyContour()
        {
            return new Legacy.Contour()
            {
                contourType = 0,
                roiType = (uint)Legacy.ROIType.Annulus,
                points = new List<int> { ((int)Center.X), ((int)Center.Y), (int)(InnerRadius), (int)(OuterRadius), (int)(EndAngle * 1000), (int)(StartAngle * 1000) }
            };
        }

        /// <summary>
        /// Builds the draw-event record for the legacy layer. Its coordinates come from the
        /// whole-pixel bounding rectangle through Legacy.RectToList, and OuterRadius is given
        /// twice, as float, for the extra parameters.
        /// </summary>
        public override Legacy.LastEventData GetLastDrawEventData()
        {
            return new Legacy.LastEventData()
            {
                type = (int)Legacy.LastEventType.DrawEvent,
                tool = (int)Legacy.LastEventTool.AnnulusROI,
                coordinates = Legacy.RectToList(GetBoundingRectangle()),
                otherParameters = new List<float>() { OuterRadius, OuterRadius }
            };
        }

        /// <summary>
        /// Regions of the ROI's own geometry, used to decide body drags and cursors. Only
        /// DetermineHitPart produces them.
        /// </summary>
        private enum Part
        {
            OuterArc,
            InnerArc,
            ArcConnectorStart,
            ArcConnectorEnd
        }
    }
}
