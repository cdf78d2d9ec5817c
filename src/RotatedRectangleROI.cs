/*
 * Provides an interactive rotated-rectangle region of interest for WPF. The shape is stored as two
 * unrotated corners plus an angle in degrees. Nine control points (four corners, four rotate
 * handles and one centre mover) are derived from those values by turning them about the
 * rectangle's middle. Property-changed callbacks keep the control points in step with TopLeft,
 * BottomRight, RotationAngle and ZoomLevel, and OnRender draws lines between the stored
 * control-point positions. Mouse handlers record the pressed element and position on button down,
 * turn each later move into a resize, move or rotate, and on release put the corners back in order
 * and report a draw event. The _delayUpdate flag lets Translate and the Change methods set both
 * corners before one full refresh.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace NationalInstruments.VisionCommon
{
	/// <summary>
	/// A ROIElement whose geometry lives in three dependency properties, while its nine control
	/// points are what gets drawn and hit-tested. The mouse handlers edit the properties, and the
	/// property callbacks move the control points that OnRender, DetermineHitPart and
	/// GetBoundingRectangle later read.
	/// </summary>
	public class RotatedRectangleROI : ROIElement
	{
		#region Private Constants
		/// <summary>
		/// Distance, before dividing by ZoomLevel, that each rotate handle sits beyond its edge's
		/// midpoint. The same value sets the width of the hit-test pen in OnRender and, halved, the
		/// axis band in DetermineHitPart. At ZoomLevel 2 the handles sit 7.5 image units out.
		/// </summary>
		private const double ROTATE_POINT_EXTRA_RADIUS = 15.0;

		/// <summary>
		/// Indices into ControlPointGroup. They are correct only because the constructor adds the
		/// nine points in exactly this order, so reordering either side swaps the handles.
		/// </summary>
		private const int TOP_LEFT_INDEX = 0;
		private const int TOP_RIGHT_INDEX = 1;
		private const int BOTTOM_LEFT_INDEX = 2;
		private const int BOTTOM_RIGHT_INDEX = 3;
		private const int TOP_ROTATE_INDEX = 4;
		private const int BOTTOM_ROTATE_INDEX = 5;
		private const int LEFT_ROTATE_INDEX = 6;
		private const int RIGHT_ROTATE_INDEX = 7;
		private const int CENTER_INDEX = 8;
		#endregion

		#region Private Members
		/// <summary>
		/// Element that received the last left-button press: one of the control points, or this
		/// control itself. The move handler compares it by reference to choose which edit a drag
		/// performs.
		/// </summary>
		private object _activeElement = null;
		/// <summary>
		/// Start of the next drag step. Each handled move stores the new mouse position here, so
		/// deltas are incremental rather than measured from the press.
		/// </summary>
		private System.Windows.Point _lastPosition = new System.Windows.Point(0, 0);
		private System.Windows.Point _lastDeltaRotated = new System.Windows.Point(0, 0);
		/// <summary>
		/// Body region chosen by DetermineHitPart when the press landed on the rectangle itself. It
		/// is reassigned only on such presses. After a press on a control point it keeps an earlier
		/// value, but the move handler then matches a control-point branch first and never reads
		/// it.
		/// </summary>
		private Part _activePart = Part.Top;
		/// <summary>
		/// Angle from the centre to the press position. Rotate drags subtract it from the current
		/// centre-to-mouse angle to get how far the cursor has swept.
		/// </summary>
		private double _lastCursorAngle = 0;
		/// <summary>
		/// Shape angle captured at the press and not updated during the drag. Each step therefore
		/// recomputes the total rotation from the press instead of adding small increments.
		/// </summary>
		private double _lastRotationAngle = 0;
        /// <summary>
        /// While true, the TopLeft and BottomRight change callbacks return at once. Callers set
        /// both corners and then refresh every control point with a single UpdateAllControlPoints
        /// call.
        /// </summary>
        private bool _delayUpdate = false;
		#endregion

		#region Private Enum
		/// <summary>
		/// Region of the shape returned by DetermineHitPart: either an edge to resize, or a band
		/// along the vertical or horizontal axis through the centre that rotates the shape.
		/// </summary>
		private enum Part
		{
			Top,
			Bottom,
			Left,
			Right,
			RotateVertical,
			RotateHorizontal
		}
		#endregion

		#region Dependency Properties

		/// <summary>
		/// Unrotated corner. Rotation is applied only when control points are derived, so TopLeft
		/// and BottomRight together describe the axis-aligned rectangle before it turns about its
		/// middle.
		/// </summary>
		public static readonly DependencyProperty TopLeftProperty = DependencyProperty.Register(
			"TopLeft", typeof(System.Windows.Point), typeof(RotatedRectangleROI),
				new FrameworkPropertyMetadata(new System.Windows.Point(0, 0), FrameworkPropertyMetadataOptions.AffectsRender,
					new PropertyChangedCallback(OnTopLeftChanged)));

		/// <summary>
		/// Unrotated corner opposite TopLeft. During creation or a drag it may sit left of or above
		/// TopLeft until the button-up handler swaps the coordinates back.
		/// </summary>
		public static readonly DependencyProperty BottomRightProperty = DependencyProperty.Register(
			"BottomRight", typeof(System.Windows.Point), typeof(RotatedRectangleROI),
				new FrameworkPropertyMetadata(new System.Windows.Point(0, 0), FrameworkPropertyMetadataOptions.AffectsRender,
					new PropertyChangedCallback(OnBottomRightChanged)));

		/// <summary>
		/// Angle by which every derived point is turned about the middle. Values pass through
		/// CoerceRotationAngle before they are stored, and OnRotationAngleChanged runs only when
		/// the stored value actually changes.
		/// </summary>
		public static readonly DependencyProperty RotationAngleProperty = DependencyProperty.Register(
			"RotationAngle", typeof(double), typeof(RotatedRectangleROI),
				new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender,
					new PropertyChangedCallback(OnRotationAngleChanged),
					new CoerceValueCallback(CoerceRotationAngle)));

		#endregion

		#region Properties
		public override string ClassName
		{
			get
			{
				return "RotatedRectangleROI";
			}
		}

		/// <summary>
		/// Top left corner of the rectangle in pixel coordinates.
		/// </summary>
		public System.Windows.Point TopLeft
		{
			get
			{
				return (System.Windows.Point)GetValue(TopLeftProperty);
			}
			set
			{
				SetValue(TopLeftProperty, value);
			}
		}

		/// <summary>
		/// Bottom right corner of the rectangle in pixel coordinates.
		/// </summary>
		public System.Windows.Point BottomRight
		{
			get
			{
				return (System.Windows.Point)GetValue(BottomRightProperty);
			}
			set
			{
				SetValue(BottomRightProperty, value);
			}
		}

		/// <summary>
		/// Rotation angle in degrees in pixel space.
		/// </summary>
		public double RotationAngle
		{
			get
			{
				return (double)GetValue(RotationAngleProperty);
			}
			set
			{
				SetValue(RotationAngleProperty, value);
			}
		}
		#endregion

		#region Constructors
		static RotatedRectangleROI()
		{
			// Override the metatdata of the ZoomLevel dependency property to include the FrameworkPropertyMetadataOptions.AffectsRender flag. This will force the control to render when the control's zoom transform is updated.
			ROIElement.ZoomLevelProperty.OverrideMetadata(typeof(RotatedRectangleROI), new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnZoomLevelChanged)));
		}

		/// <summary>
		/// Creates a new <see cref="RotatedRectangleROI"/> instance.
		/// </summary>
		public RotatedRectangleROI()
		{
			// Creates, in index order, four resize points for the corners, four rotate handles and
			// one move point for the centre.
			ControlPointBase controlPoint0 = ControlPointFactory.CreateAndBind(ControlPointType.Resize, this);
			ControlPointBase controlPoint1 = ControlPointFactory.CreateAndBind(ControlPointType.Resize, this);
			ControlPointBase controlPoint2 = ControlPointFactory.CreateAndBind(ControlPointType.Resize, this);
			ControlPointBase controlPoint3 = ControlPointFactory.CreateAndBind(ControlPointType.Resize, this);
			ControlPointBase controlPoint4 = ControlPointFactory.CreateAndBind(ControlPointType.Rotate, this);
			ControlPointBase controlPoint5 = ControlPointFactory.CreateAndBind(ControlPointType.Rotate, this);
			ControlPointBase controlPoint6 = ControlPointFactory.CreateAndBind(ControlPointType.Rotate, this);
			ControlPointBase controlPoint7 = ControlPointFactory.CreateAndBind(ControlPointType.Rotate, this);
			ControlPointBase controlPoint8 = ControlPointFactory.CreateAndBind(ControlPointType.Move, this);
			controlPoint8.SelectedBorder = Brushes.Transparent; // override border color of middle point

			// The order of these Add calls defines the index constants above; the move point must
			// end up last, at CENTER_INDEX.
			ControlPointGroup.Add(controlPoint0);
			ControlPointGroup.Add(controlPoint1);
			ControlPointGroup.Add(controlPoint2);
			ControlPointGroup.Add(controlPoint3);
			ControlPointGroup.Add(controlPoint4);
			ControlPointGroup.Add(controlPoint5);
			ControlPointGroup.Add(controlPoint6);
			ControlPointGroup.Add(controlPoint7);
			ControlPointGroup.Add(controlPoint8);

			// Attach event handlers for the control's mouse capture events.
			this.MouseLeftButtonDown += OnRotatedRectangleROIMouseLeftButtonDown;
			// Press, release and move drive all editing. Enter and leave only change state while
			// the hover-select tool is active, though leave always clears the cursor.
			this.MouseLeftButtonUp += OnRotatedRectangleROIMouseLeftButtonUp;
			this.MouseMove += OnRotatedRectangleROIMouseMove;
			this.MouseEnter += OnRotatedRectangleROIMouseEnter;
			this.MouseLeave += OnRotatedRectangleROIMouseLeave;
		}

		/// <summary>
		/// Translates the <see cref="RotatedRectangleROI"/>.
		/// </summary>
		/// <param name="shiftX">The amount to horizontally move the <see cref="RotatedRectangleROI"/>.</param>
		/// <param name="shiftY">The amount to vertically move the <see cref="RotatedRectangleROI"/>.</param>
		public override void Translate(double shiftX, double shiftY)
		{
			// Both corners move by the same shift, so the size is kept and only the pivot moves.
			// For example, shift (5, −3) turns corners (10,10) and (50,30) into (15,7) and
			// (55,27).
			System.Windows.Point topLeft = new System.Windows.Point(TopLeft.X + shiftX, TopLeft.Y + shiftY);
			System.Windows.Point bottomRight = new System.Windows.Point(BottomRight.X + shiftX, BottomRight.Y + shiftY);

            // The flag makes both corner callbacks return early. Without it, OnTopLeftChanged
            // would rebuild the points from the new TopLeft and the not-yet-moved BottomRight,
            // whose middle lies between the old and new positions.
            _delayUpdate = true;
			TopLeft = topLeft;
			BottomRight = bottomRight;
            // One full refresh after both corners hold their final values. The flag is cleared
            // afterwards, so a caller that set it earlier sees it false on return.
            UpdateAllControlPoints();
            _delayUpdate = false;
        }
		#endregion

		#region Private Methods
		/// <summary>
		/// Update all the control points based on the control's dependency properties.
		/// </summary>
		private void UpdateAllControlPoints()
		{
			// Derives the corners and the middle from the unrotated corners. Each rotate handle
			// goes half the side length plus 15 / ZoomLevel from the middle along an axis, then
			// every point is turned about the middle by RotationAngle. Example at ZoomLevel 1 with
			// corners (0,0) and (100,40): middle (50,20), half sizes 50 and 20, top handle
			// (50,−15) and right handle (115,20) before rotation.
			System.Windows.Point topLeft = TopLeft;
			System.Windows.Point bottomRight = BottomRight;

			System.Windows.Point topRight = new System.Windows.Point(bottomRight.X, topLeft.Y);
			System.Windows.Point bottomLeft = new System.Windows.Point(topLeft.X, bottomRight.Y);
			// The middle is the pivot for every rotation below. It moves whenever either corner
			// changes, which is why resizes need a compensating Translate.
			System.Windows.Point middle = new System.Windows.Point((topLeft.X + bottomRight.X) / 2.0, (topLeft.Y + bottomRight.Y) / 2.0);
			// Math.Abs keeps the half sizes positive while a drag has the corners crossed, so the
			// handles still sit outside the edges.
			double middleDeltaX = Math.Abs(bottomRight.X - topLeft.X) / 2.0;
			double middleDeltaY = Math.Abs(bottomRight.Y - topLeft.Y) / 2.0;

			// Dividing by ZoomLevel keeps the handles a fixed on-screen gap from the edges as the
			// view zooms. At ZoomLevel 3 the extra distance is 5 image units.
			System.Windows.Point topRotate = new System.Windows.Point(middle.X, middle.Y - (middleDeltaY + (ROTATE_POINT_EXTRA_RADIUS / ZoomLevel)));
			System.Windows.Point bottomRotate = new System.Windows.Point(middle.X, middle.Y + (middleDeltaY + (ROTATE_POINT_EXTRA_RADIUS / ZoomLevel)));
			System.Windows.Point leftRotate = new System.Windows.Point(middle.X - (middleDeltaX + (ROTATE_POINT_EXTRA_RADIUS / ZoomLevel)), middle.Y);
			System.Windows.Point rightRotate = new System.Windows.Point(middle.X + (middleDeltaX + (ROTATE_POINT_EXTRA_RADIUS / ZoomLevel)), middle.Y);

			topLeft = ROICalculations.RotatePoint(topLeft, middle, RotationAngle);
			topRight = ROICalculations.RotatePoint(topRight, middle, RotationAngle);
			bottomLeft = ROICalculations.RotatePoint(bottomLeft, middle, RotationAngle);
			bottomRight = ROICalculations.RotatePoint(bottomRight, middle, RotationAngle);

			topRotate = ROICalculations.RotatePoint(topRotate, middle, RotationAngle);
			bottomRotate = ROICalculations.RotatePoint(bottomRotate, middle, RotationAngle);
			leftRotate = ROICalculations.RotatePoint(leftRotate, middle, RotationAngle);
			rightRotate = ROICalculations.RotatePoint(rightRotate, middle, RotationAngle);

			// Only the corners are snapped, and only after rotation. The rotate handles and the
			// centre keep unsnapped positions.
			topLeft = ROICalculations.SnapToGrid(topLeft, ROIGridSizeX, ROIGridSizeY);
			topRight = ROICalculations.SnapToGrid(topRight, ROIGridSizeX, ROIGridSizeY);
			bottomLeft = ROICalculations.SnapToGrid(bottomLeft, ROIGridSizeX, ROIGridSizeY);
			bottomRight = ROICalculations.SnapToGrid(bottomRight, ROIGridSizeX, ROIGridSizeY);

			// These positions go into the shared control points, which OnRender, DetermineHitPart
			// and GetBoundingRectangle read afterwards.
			ControlPointGroup[TOP_LEFT_INDEX].Position = topLeft;
			ControlPointGroup[TOP_RIGHT_INDEX].Position = topRight;
			ControlPointGroup[BOTTOM_LEFT_INDEX].Position = bottomLeft;
			ControlPointGroup[BOTTOM_RIGHT_INDEX].Position = bottomRight;

			ControlPointGroup[TOP_ROTATE_INDEX].Position = topRotate;
			ControlPointGroup[BOTTOM_ROTATE_INDEX].Position = bottomRotate;
			ControlPointGroup[LEFT_ROTATE_INDEX].Position = leftRotate;
			ControlPointGroup[RIGHT_ROTATE_INDEX].Position = rightRotate;

			// The centre uses the unrotated middle, which a rotation about itself leaves
			// unchanged.
			ControlPointGroup[CENTER_INDEX].Position = middle;
		}

		private static void OnZoomLevelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Only the rotate handles depend on ZoomLevel, so only those four positions are
			// recomputed here. The corners and the centre keep their current positions.
			var currentControl = (RotatedRectangleROI)d;

			//Update the rotate control-point positions
			System.Windows.Point topLeft = currentControl.TopLeft;
			System.Windows.Point bottomRight = currentControl.BottomRight;
			System.Windows.Point middle = new System.Windows.Point((topLeft.X + bottomRight.X) / 2.0, (topLeft.Y + bottomRight.Y) / 2.0);
			double middleDeltaX = Math.Abs(bottomRight.X - topLeft.X) / 2.0;
			double middleDeltaY = Math.Abs(bottomRight.Y - topLeft.Y) / 2.0;
			System.Windows.Point topRotate = new System.Windows.Point(middle.X, middle.Y - (middleDeltaY + (ROTATE_POINT_EXTRA_RADIUS / currentControl.ZoomLevel)));
			System.Windows.Point bottomRotate = new System.Windows.Point(middle.X, middle.Y + (middleDeltaY + (ROTATE_POINT_EXTRA_RADIUS / currentControl.ZoomLevel)));
			System.Windows.Point leftRotate = new System.Windows.Point(middle.X - (middleDeltaX + (ROTATE_POINT_EXTRA_RADIUS / currentControl.ZoomLevel)), middle.Y);
			System.Windows.Point rightRotate = new System.Windows.Point(middle.X + (middleDeltaX + (ROTATE_POINT_EXTRA_RADIUS / currentControl.ZoomLevel)), middle.Y);
			topRotate = ROICalculations.RotatePoint(topRotate, middle, currentControl.RotationAngle);
			bottomRotate = ROICalculations.RotatePoint(bottomRotate, middle, currentControl.RotationAngle);
			leftRotate = ROICalculations.RotatePoint(leftRotate, middle, currentControl.RotationAngle);
			rightRotate = ROICalculations.RotatePoint(rightRotate, middle, currentControl.RotationAngle);
			currentControl.ControlPointGroup[TOP_ROTATE_INDEX].Position = topRotate;
			currentControl.ControlPointGroup[BOTTOM_ROTATE_INDEX].Position = bottomRotate;
			currentControl.ControlPointGroup[LEFT_ROTATE_INDEX].Position = leftRotate;
			currentControl.ControlPointGroup[RIGHT_ROTATE_INDEX].Position = rightRotate;
		}

		private static void OnTopLeftChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var currentControl = (RotatedRectangleROI)d;
			// if we are in the middle of a group update, we don't need to keep updating each of the member properties' because UpdateAllControlPoints will be called by Translate()
            if (currentControl._delayUpdate) { 
                return; 
            }
			// Rebuilds points from the incoming TopLeft and the current BottomRight. The middle
			// expression uses derived corners but reduces to halfway between TopLeft and
			// BottomRight.
			System.Windows.Point topLeft = (System.Windows.Point)e.NewValue;
			System.Windows.Point bottomRight = currentControl.BottomRight;
			System.Windows.Point topRight = new System.Windows.Point(bottomRight.X, topLeft.Y);
			System.Windows.Point bottomLeft = new System.Windows.Point(topLeft.X, bottomRight.Y);
			System.Windows.Point middle = new System.Windows.Point((bottomRight.X + bottomLeft.X) / 2.0, (bottomRight.Y + topRight.Y) / 2.0);
			double middleDeltaX = Math.Abs(bottomRight.X - bottomLeft.X) / 2.0;
			double middleDeltaY = Math.Abs(bottomRight.Y - topRight.Y) / 2.0;
			System.Windows.Point topRotate = new System.Windows.Point(middle.X, middle.Y - (middleDeltaY + (ROTATE_POINT_EXTRA_RADIUS / currentControl.ZoomLevel)));
			System.Windows.Point bottomRotate = new System.Windows.Point(middle.X, middle.Y + (middleDeltaY + (ROTATE_POINT_EXTRA_RADIUS / currentControl.ZoomLevel)));
			System.Windows.Point leftRotate = new System.Windows.Point(middle.X - (middleDeltaX + (ROTATE_POINT_EXTRA_RADIUS / currentControl.ZoomLevel)), middle.Y);
			System.Windows.Point rightRotate = new System.Windows.Point(middle.X + (middleDeltaX + (ROTATE_POINT_EXTRA_RADIUS / currentControl.ZoomLevel)), middle.Y);
			// Points are turned about the middle by the current RotationAngle, and only the three
			// corners written here are snapped to the grid.
			topLeft = ROICalculations.RotatePoint(topLeft, middle, currentControl.RotationAngle);
			topRight = ROICalculations.RotatePoint(topRight, middle, currentControl.RotationAngle);
			bottomLeft = ROICalculations.RotatePoint(bottomLeft, middle, currentControl.RotationAngle);
			topRotate = ROICalculations.RotatePoint(topRotate, middle, currentControl.RotationAngle);
			bottomRotate = ROICalculations.RotatePoint(bottomRotate, middle, currentControl.RotationAngle);
			leftRotate = ROICalculations.RotatePoint(leftRotate, middle, currentControl.RotationAngle);
			rightRotate = ROICalculations.RotatePoint(rightRotate, middle, currentControl.RotationAngle);
			topLeft = ROICalculations.SnapToGrid(topLeft, currentControl.ROIGridSizeX,currentControl.ROIGridSizeY);
			topRight = ROICalculations.SnapToGrid(topRight, currentControl.ROIGridSizeX, currentControl.ROIGridSizeY);
			bottomLeft = ROICalculations.SnapToGrid(bottomLeft, currentControl.ROIGridSizeX, currentControl.ROIGridSizeY);
			currentControl.ControlPointGroup[TOP_LEFT_INDEX].Position = topLeft;
			currentControl.ControlPointGroup[TOP_RIGHT_INDEX].Position = topRight;
			currentControl.ControlPointGroup[BOTTOM_LEFT_INDEX].Position = bottomLeft;
			currentControl.ControlPointGroup[TOP_ROTATE_INDEX].Position = topRotate;
			currentControl.ControlPointGroup[BOTTOM_ROTATE_INDEX].Position = bottomRotate;
			currentControl.ControlPointGroup[LEFT_ROTATE_INDEX].Position = leftRotate;
			currentControl.ControlPointGroup[RIGHT_ROTATE_INDEX].Position = rightRotate;
			currentControl.ControlPointGroup[CENTER_INDEX].Position = middle;
		}

		private static void OnBottomRightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var currentControl = (RotatedRectangleROI)d;
            // if we are in the middle of a group update, we don't need to keep updating each of the member properties' because UpdateAllControlPoints will be called by Translate()
            if (currentControl._delayUpdate) { 
                return; 
            }
			// Mirror of OnTopLeftChanged: BottomRight comes from the event and TopLeft from the
			// control, so the middle again lies halfway between them.
			System.Windows.Point bottomRight = (System.Windows.Point)e.NewValue;
			System.Windows.Point topLeft = currentControl.TopLeft;
			System.Windows.Point topRight = new System.Windows.Point(bottomRight.X, topLeft.Y);
			System.Windows.Point bottomLeft = new System.Windows.Point(topLeft.X, bottomRight.Y);
			System.Windows.Point middle = new System.Windows.Point((bottomRight.X + bottomLeft.X) / 2.0, (bottomRight.Y + topRight.Y) / 2.0);
			double middleDeltaX = Math.Abs(bottomRight.X - bottomLeft.X) / 2.0;
			double middleDeltaY = Math.Abs(bottomRight.Y - topRight.Y) / 2.0;
			System.Windows.Point topRotate = new System.Windows.Point(middle.X, middle.Y - (middleDeltaY + (ROTATE_POINT_EXTRA_RADIUS / currentControl.ZoomLevel)));
			System.Windows.Point bottomRotate = new System.Windows.Point(middle.X, middle.Y + (middleDeltaY + (ROTATE_POINT_EXTRA_RADIUS / currentControl.ZoomLevel)));
			System.Windows.Point leftRotate = new System.Windows.Point(middle.X - (middleDeltaX + (ROTATE_POINT_EXTRA_RADIUS / currentControl.ZoomLevel)), middle.Y);
			System.Windows.Point rightRotate = new System.Windows.Point(middle.X + (middleDeltaX + (ROTATE_POINT_EXTRA_RADIUS / currentControl.ZoomLevel)), middle.Y);
			// Same rotate-then-snap order as in UpdateAllControlPoints, limited to the corners
			// this callback writes.
			topRight = ROICalculations.RotatePoint(topRight, middle, currentControl.RotationAngle);
			bottomLeft = ROICalculations.RotatePoint(bottomLeft, middle, currentControl.RotationAngle);
			bottomRight = ROICalculations.RotatePoint(bottomRight, middle, currentControl.RotationAngle);
			topRotate = ROICalculations.RotatePoint(topRotate, middle, currentControl.RotationAngle);
			bottomRotate = ROICalculations.RotatePoint(bottomRotate, middle, currentControl.RotationAngle);
			leftRotate = ROICalculations.RotatePoint(leftRotate, middle, currentControl.RotationAngle);
			rightRotate = ROICalculations.RotatePoint(rightRotate, middle, currentControl.RotationAngle);
			topRight = ROICalculations.SnapToGrid(topRight, currentControl.ROIGridSizeX, currentControl.ROIGridSizeY);
			bottomLeft = ROICalculations.SnapToGrid(bottomLeft, currentControl.ROIGridSizeX, currentControl.ROIGridSizeY);
			bottomRight = ROICalculations.SnapToGrid(bottomRight, currentControl.ROIGridSizeX, currentControl.ROIGridSizeY);
			currentControl.ControlPointGroup[TOP_RIGHT_INDEX].Position = topRight;
			currentControl.ControlPointGroup[BOTTOM_LEFT_INDEX].Position = bottomLeft;
			currentControl.ControlPointGroup[BOTTOM_RIGHT_INDEX].Position = bottomRight;
			currentControl.ControlPointGroup[TOP_ROTATE_INDEX].Position = topRotate;
			currentControl.ControlPointGroup[BOTTOM_ROTATE_INDEX].Position = bottomRotate;
			currentControl.ControlPointGroup[LEFT_ROTATE_INDEX].Position = leftRotate;
			currentControl.ControlPointGroup[RIGHT_ROTATE_INDEX].Position = rightRotate;
			currentControl.ControlPointGroup[CENTER_INDEX].Position = middle;
		}

		private static void OnRotationAngleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var currentControl = (RotatedRectangleROI)d;
			double newRotationAngle = (double)e.NewValue;
			// Recomputes the corners and rotate handles for the new angle. The centre point is not
			// rewritten because the middle depends only on the corners.
			System.Windows.Point topLeft = currentControl.TopLeft;
			System.Windows.Point bottomRight = currentControl.BottomRight;
			System.Windows.Point topRight = new System.Windows.Point(bottomRight.X, topLeft.Y);
			System.Windows.Point bottomLeft = new System.Windows.Point(topLeft.X, bottomRight.Y);
			System.Windows.Point middle = new System.Windows.Point((topLeft.X + bottomRight.X) / 2.0, (topLeft.Y + bottomRight.Y) / 2.0);
			double middleDeltaX = Math.Abs(bottomRight.X - topLeft.X) / 2.0;
			double middleDeltaY = Math.Abs(bottomRight.Y - topLeft.Y) / 2.0;
			System.Windows.Point topRotate = new System.Windows.Point(middle.X, middle.Y - (middleDeltaY + (ROTATE_POINT_EXTRA_RADIUS / currentControl.ZoomLevel)));
			System.Windows.Point bottomRotate = new System.Windows.Point(middle.X, middle.Y + (middleDeltaY + (ROTATE_POINT_EXTRA_RADIUS / currentControl.ZoomLevel)));
			System.Windows.Point leftRotate = new System.Windows.Point(middle.X - (middleDeltaX + (ROTATE_POINT_EXTRA_RADIUS / currentControl.ZoomLevel)), middle.Y);
			System.Windows.Point rightRotate = new System.Windows.Point(middle.X + (middleDeltaX + (ROTATE_POINT_EXTRA_RADIUS / currentControl.ZoomLevel)), middle.Y);
			topLeft = ROICalculations.RotatePoint(topLeft, middle, currentControl.RotationAngle);
			topRight = ROICalculations.RotatePoint(topRight, middle, currentControl.RotationAngle);
			bottomLeft = ROICalculations.RotatePoint(bottomLeft, middle, currentControl.RotationAngle);
			bottomRight = ROICalculations.RotatePoint(bottomRight, middle, currentControl.RotationAngle);
			topRotate = ROICalculations.RotatePoint(topRotate, middle, currentControl.RotationAngle);
			bottomRotate = ROICalculations.RotatePoint(bottomRotate, middle, currentControl.RotationAngle);
			leftRotate = ROICalculations.RotatePoint(leftRotate, middle, currentControl.RotationAngle);
			rightRotate = ROICalculations.RotatePoint(rightRotate, middle, currentControl.RotationAngle);
			// Corners are snapped after rotation, as in UpdateAllControlPoints, so the drawn
			// outline lands on grid positions.
			topLeft = ROICalculations.SnapToGrid(topLeft, currentControl.ROIGridSizeX, currentControl.ROIGridSizeY);
			topRight = ROICalculations.SnapToGrid(topRight, currentControl.ROIGridSizeX, currentControl.ROIGridSizeY);
			bottomLeft = ROICalculations.SnapToGrid(bottomLeft, currentControl.ROIGridSizeX, currentControl.ROIGridSizeY);
			bottomRight = ROICalculations.SnapToGrid(bottomRight, currentControl.ROIGridSizeX, currentControl.ROIGridSizeY);
			currentControl.ControlPointGroup[TOP_LEFT_INDEX].Position = topLeft;
			currentControl.ControlPointGroup[TOP_RIGHT_INDEX].Position = topRight;
			currentControl.ControlPointGroup[BOTTOM_LEFT_INDEX].Position = bottomLeft;
			currentControl.ControlPointGroup[BOTTOM_RIGHT_INDEX].Position = bottomRight;
			currentControl.ControlPointGroup[TOP_ROTATE_INDEX].Position = topRotate;
			currentControl.ControlPointGroup[BOTTOM_ROTATE_INDEX].Position = bottomRotate;
			currentControl.ControlPointGroup[LEFT_ROTATE_INDEX].Position = leftRotate;
			currentControl.ControlPointGroup[RIGHT_ROTATE_INDEX].Position = rightRotate;
		}

		private static object CoerceRotationAngle(DependencyObject d, object baseValue)
		{
			// Passes the angle through CoerceDegreesTo360, then rounds it to three decimals;
			// 12.34567 is stored as 12.346 when CoerceDegreesTo360 leaves it unchanged. Because of
			// this rounding, GetLegacyContour can scale by 1000 to an integer, and the release
			// handler's ±0.001 nudge produces values that differ from the stored one.
			double value = ROICalculations.CoerceDegreesTo360((double)baseValue);
			return Math.Round(value, 3);
		}

		private void OnRotatedRectangleROIMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			// With the hover-select tool, moving over the shape selects it, but only from Normal.
			// Entering during Creation changes nothing.
			if (IsHoverSelectToolActive)
			{
				if (CurrentState == State.Normal)
				{
					CurrentState = State.Selected;
				}
			}
		}

		private void OnRotatedRectangleROIMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			// Leaving deselects a Selected shape under the hover tool. The local cursor is cleared
			// in every tool mode, so a resize or rotate cursor set by the move handler does not
			// remain.
			if (IsHoverSelectToolActive)
			{
				if (CurrentState == State.Selected)
				{
					CurrentState = State.Normal;
				}
			}
			this.Cursor = null;
		}

		/// <summary>
		/// Does one of three jobs depending on tool and state. During Creation it drags
		/// BottomRight. Otherwise it picks a cursor whose angle follows RotationAngle, and while
		/// the mouse is captured it turns the movement since _lastPosition into a resize, move or
		/// rotate. The click-select branch repeats the Selected logic without requiring the
		/// Selected state.
		/// </summary>
		private void OnRotatedRectangleROIMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (IsHoverSelectToolActive)
			{
				if (CurrentState == State.Creation)
				{
					// The creation point is snapped to the grid first, then clamped against XBound
					// − 1 and YBound − 1.
					System.Windows.Point mousePosition = ROICalculations.SnapToGrid(e.GetPosition(this), ROIGridSizeX, ROIGridSizeY);
                    mousePosition = ROICalculations.CoerceToImageBounds(mousePosition, XBound - 1, YBound - 1);
					// Positions level with TopLeft horizontally or vertically are ignored, so the
					// drawn rectangle does not collapse to a line or a point.
					if ((mousePosition.X != TopLeft.X) && (mousePosition.Y != TopLeft.Y))
					{
						// Shift forces a square: the larger of the two offsets is used on both
						// axes, on whichever side of TopLeft the mouse is. With TopLeft (10,10),
						// mouse (40,25) gives BottomRight (40,40) and mouse (0,25) gives (−5,25).
						if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
						{
							double deltaX = Math.Abs(mousePosition.X - TopLeft.X);
							double deltaY = Math.Abs(mousePosition.Y - TopLeft.Y);
							double maxDelta = Math.Max(deltaX, deltaY);
							BottomRight = new System.Windows.Point(TopLeft.X + ((mousePosition.X < TopLeft.X) ? -maxDelta : maxDelta), TopLeft.Y + ((mousePosition.Y < TopLeft.Y) ? -maxDelta : maxDelta));
						}
						else
						{
							// Without Shift the corner follows the clamped mouse position, so the
							// rectangle can extend in any direction from TopLeft.
							BottomRight = mousePosition;
						}
					}
				}
				else if (CurrentState == State.Selected)
				{
					// When not dragging, the cursor reflects what is under the mouse. Control
					// points are checked first and the rectangle body last.
					if (!this.IsMouseCaptured)
					{
						// Offsets are added to RotationAngle so the cursor turns with the shape:
						// corners use 45 and 135, the top and bottom handles 90, and the side
						// handles 0.
						if (ControlPointGroup[TOP_LEFT_INDEX].IsMouseOver || ControlPointGroup[BOTTOM_RIGHT_INDEX].IsMouseOver)
						{
							this.Cursor = GetCursorFromAngle(ROICalculations.CoerceDegreesTo360(RotationAngle + 45.0));
						}
						else if (ControlPointGroup[TOP_RIGHT_INDEX].IsMouseOver || ControlPointGroup[BOTTOM_LEFT_INDEX].IsMouseOver)
						{
							this.Cursor = GetCursorFromAngle(ROICalculations.CoerceDegreesTo360(RotationAngle + 135.0));
						}
						else if (ControlPointGroup[TOP_ROTATE_INDEX].IsMouseOver || ControlPointGroup[BOTTOM_ROTATE_INDEX].IsMouseOver)
						{
							this.Cursor = GetCursorFromAngle(ROICalculations.CoerceDegreesTo360(RotationAngle + 90.0));
						}
						else if (ControlPointGroup[LEFT_ROTATE_INDEX].IsMouseOver || ControlPointGroup[RIGHT_ROTATE_INDEX].IsMouseOver)
						{
							this.Cursor = GetCursorFromAngle(ROICalculations.CoerceDegreesTo360(RotationAngle + 0.0));
						}
						else if (ControlPointGroup[CENTER_INDEX].IsMouseOver)
						{
							// The centre point shows the four-way move cursor whatever the angle.
							this.Cursor = System.Windows.Input.Cursors.SizeAll;
						}
						else
						{
							// No control point is under the mouse, so the body region is
							// classified. Top or Bottom get offset 0, Left, Right and the vertical
							// axis get 90, and the remaining case, the horizontal axis, gets 0.
							Part hoverPart = DetermineHitPart(e.GetPosition(this));
							if (hoverPart == Part.Top || hoverPart == Part.Bottom)
							{
								this.Cursor = GetCursorFromAngle(ROICalculations.CoerceDegreesTo360(RotationAngle + 0.0));
							}
							else if (hoverPart == Part.Left || hoverPart == Part.Right)
							{
								this.Cursor = GetCursorFromAngle(ROICalculations.CoerceDegreesTo360(RotationAngle + 90.0));
							}
							else if (hoverPart == Part.RotateVertical)
							{
								this.Cursor = GetCursorFromAngle(ROICalculations.CoerceDegreesTo360(RotationAngle + 90.0));
							}
							else
							{
								this.Cursor = GetCursorFromAngle(ROICalculations.CoerceDegreesTo360(RotationAngle + 0.0));
							}
						}
					}
					else if (_activeElement == ControlPointGroup[TOP_LEFT_INDEX] || _activeElement == ControlPointGroup[BOTTOM_RIGHT_INDEX])
					{
						// While captured, the cursor follows the element or part grabbed at the
						// press, not what is under the mouse, so it stays steady when the pointer
						// moves off the shape.
						this.Cursor = GetCursorFromAngle(ROICalculations.CoerceDegreesTo360(RotationAngle + 45.0));
					}
					else if (_activeElement == ControlPointGroup[TOP_RIGHT_INDEX] || _activeElement == ControlPointGroup[BOTTOM_LEFT_INDEX])
					{
						this.Cursor = GetCursorFromAngle(ROICalculations.CoerceDegreesTo360(RotationAngle + 135.0));
					}
					else if (_activeElement == ControlPointGroup[TOP_ROTATE_INDEX] || _activeElement == ControlPointGroup[BOTTOM_ROTATE_INDEX])
					{
						this.Cursor = GetCursorFromAngle(ROICalculations.CoerceDegreesTo360(RotationAngle + 90.0));
					}
					else if (_activeElement == ControlPointGroup[LEFT_ROTATE_INDEX] || _activeElement == ControlPointGroup[RIGHT_ROTATE_INDEX])
					{
						this.Cursor = GetCursorFromAngle(ROICalculations.CoerceDegreesTo360(RotationAngle + 0.0));
					}
					else if (_activeElement == ControlPointGroup[CENTER_INDEX])
					{
						this.Cursor = System.Windows.Input.Cursors.SizeAll;
					}
					else if (_activePart == Part.Top || _activePart == Part.Bottom)
					{
						this.Cursor = GetCursorFromAngle(ROICalculations.CoerceDegreesTo360(RotationAngle + 0.0));
					}
					else if (_activePart == Part.Left || _activePart == Part.Right)
					{
						this.Cursor = GetCursorFromAngle(ROICalculations.CoerceDegreesTo360(RotationAngle + 90.0));
					}
					else if (_activePart == Part.RotateVertical)
					{
						this.Cursor = GetCursorFromAngle(ROICalculations.CoerceDegreesTo360(RotationAngle + 90.0));
					}
					else
					{
						this.Cursor = GetCursorFromAngle(ROICalculations.CoerceDegreesTo360(RotationAngle + 0.0));
					}
					// The cursor is already set above; the edit below runs only during a drag
					// started by the button-down handler.
					if (this.IsMouseCaptured)
					{
						System.Windows.Point mousePosition = e.GetPosition(this);
						System.Windows.Point delta = new System.Windows.Point(mousePosition.X - _lastPosition.X, mousePosition.Y - _lastPosition.Y);
						// A move with no change returns before any state changes, leaving
						// _lastPosition as it is.
						if (delta.X == 0 && delta.Y == 0)
						{
							return;
						}
						// The centre control point is the pivot for rotate drags. Because it is
						// the unrotated middle, it is also the point DetermineHitPart unrotates
						// about.
						System.Windows.Point center = ControlPointGroup[CENTER_INDEX].Position;
						// Snapped positions feed only the centre move, so the shape travels in
						// whole grid steps.
						System.Windows.Point snappedMousePosition = ROICalculations.SnapToGrid(mousePosition, ROIGridSizeX, ROIGridSizeY);
						System.Windows.Point snappedLastPosition = ROICalculations.SnapToGrid(_lastPosition, ROIGridSizeX, ROIGridSizeY);
						System.Windows.Point snappedDelta = new System.Windows.Point(snappedMousePosition.X - snappedLastPosition.X, snappedMousePosition.Y - snappedLastPosition.Y);
						double snappedAngle = ROICalculations.CalculateAngleBetweenDisplayPoints(snappedLastPosition, snappedMousePosition);
						double snappedLength = ROICalculations.GetDistance(snappedMousePosition, snappedLastPosition);
						// The raw step's length and direction drive all resizes.
						double angle = ROICalculations.CalculateAngleBetweenDisplayPoints(_lastPosition, mousePosition);
						double length = ROICalculations.GetDistance(_lastPosition, mousePosition);
						System.Windows.Point snappedDeltaRotated = ROICalculations.SnapToGrid(new System.Windows.Point(snappedLength * Math.Cos(ROICalculations.ConvertToRadians(snappedAngle - RotationAngle)), -1.0 * snappedLength * Math.Sin(ROICalculations.ConvertToRadians(snappedAngle - RotationAngle))), ROIGridSizeX, ROIGridSizeY);
						// Expresses the raw mouse step in the rectangle's own axes: the step keeps
						// its length, and its direction is measured relative to RotationAngle.
						// Dragging an edge along its normal therefore changes only that side,
						// whatever the angle.
						System.Windows.Point deltaRotated = new System.Windows.Point(length * Math.Cos(ROICalculations.ConvertToRadians(angle - RotationAngle)), -1.0 * length * Math.Sin(ROICalculations.ConvertToRadians(angle - RotationAngle)));
						// A corner drag applies its two edge changes in turn. Each reads the
						// corners and angle left by the previous call, so the second edit starts
						// from the state the first one translated.
						if (_activeElement == ControlPointGroup[TOP_LEFT_INDEX])
						{
							ChangeTop(deltaRotated);
							ChangeLeft(deltaRotated);
							_lastPosition = mousePosition;
						}
						else if (_activeElement == ControlPointGroup[TOP_RIGHT_INDEX])
						{
							ChangeTop(deltaRotated);
							ChangeRight(deltaRotated);
							_lastPosition = mousePosition;
						}
						else if (_activeElement == ControlPointGroup[BOTTOM_LEFT_INDEX])
						{
							ChangeBottom(deltaRotated);
							ChangeLeft(deltaRotated);
							_lastPosition = mousePosition;
						}
						else if (_activeElement == ControlPointGroup[BOTTOM_RIGHT_INDEX])
						{
							ChangeBottom(deltaRotated);
							ChangeRight(deltaRotated);
							_lastPosition = mousePosition;
						}
						else if (_activeElement == ControlPointGroup[CENTER_INDEX])
						{
							// The centre moves by the snapped step. When snapping maps both
							// positions to the same cell, the step is zero, nothing moves and
							// _lastPosition stays, so the motion carries over into later events
							// until it crosses a cell.
							System.Windows.Point newLocation = new System.Windows.Point(ControlPointGroup[CENTER_INDEX].Position.X + snappedDelta.X, ControlPointGroup[CENTER_INDEX].Position.Y + snappedDelta.Y);
							if (newLocation != ControlPointGroup[CENTER_INDEX].Position)
							{
								_lastPosition = newLocation;
								// Translate sets both corners before it refreshes every point
								// once about the new middle.
								Translate(snappedDelta.X, snappedDelta.Y);
							}
						}
						else if (_activeElement is RotateControlPoint)
						{
							// Rotation is relative to the press: the current centre-to-mouse angle
							// minus the one recorded at the press, added to the shape's angle at
							// the press. Pressing at 30° with the shape at 10° and dragging to 75°
							// gives 55°.
							double newAngle = ROICalculations.CalculateAngleBetweenDisplayPoints(center, mousePosition) - _lastCursorAngle;
							double newRotationAngle = _lastRotationAngle + newAngle;
							newRotationAngle = ROICalculations.CoerceDegreesTo360(newRotationAngle);
							// Shift rounds to the nearest multiple of 45 by adding half a step and
							// truncating. For example, 100 becomes 122.5, truncates to 122, and
							// 122 / 45 * 45 in integer arithmetic gives 90. At 350 the result is
							// 360, which then goes through CoerceRotationAngle.
							if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
							{
								int g = 45;
								newRotationAngle = (int)(newRotationAngle + g / 2.0) / g * g;
							}
							else if (newRotationAngle < 0.9 || newRotationAngle > 359.1)
							{
								// Without Shift, angles within 0.9° of 0, 90, 180 or 270 snap to
								// it; 89.5 becomes 90 and 359.5 becomes 0. Any other angle is used
								// as computed.
								newRotationAngle = 0.0;
							}
							else if (newRotationAngle < 90.9 && newRotationAngle > 89.1)
							{
								newRotationAngle = 90.0;
							}
							else if (newRotationAngle < 180.9 && newRotationAngle > 179.1)
							{
								newRotationAngle = 180.0;
							}
							else if (newRotationAngle < 270.9 && newRotationAngle > 269.1)
							{
								newRotationAngle = 270.0;
							}
							// Setting the property runs the coercion and then
							// OnRotationAngleChanged, which moves the corners and rotate handles.
							RotationAngle = newRotationAngle;
							_lastPosition = mousePosition;
						}
						else if (_activeElement == this)
						{
							// A press on the body resizes along the edge DetermineHitPart chose at
							// the press. A press on either axis band rotates exactly as a rotate
							// handle does.
							if (_activePart == Part.Top)
							{
								ChangeTop(deltaRotated);
								// Each handled step moves _lastPosition to the mouse, so the next
								// step is measured from here.
								_lastPosition = mousePosition;
							}
							else if (_activePart == Part.Bottom)
							{
								ChangeBottom(deltaRotated);
								_lastPosition = mousePosition;
							}
							else if (_activePart == Part.Left)
							{
								ChangeLeft(deltaRotated);
								_lastPosition = mousePosition;
							}
							else if (_activePart == Part.Right)
							{
								ChangeRight(deltaRotated);
								_lastPosition = mousePosition;
							}
							else
							{
								// Reached for RotateVertical or RotateHorizontal presses; it uses
								// the same relative rotation and snapping as the handle branch
								// above.
								double newAngle = ROICalculations.CalculateAngleBetweenDisplayPoints(center, mousePosition) - _lastCursorAngle;
								double newRotationAngle = _lastRotationAngle + newAngle;
								newRotationAngle = ROICalculations.CoerceDegreesTo360(newRotationAngle);
								if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
								{
									int g = 45;
									newRotationAngle = (int)(newRotationAngle + g / 2.0) / g * g;
								}
								else if (newRotationAngle < 0.9 || newRotationAngle > 359.1)
								{
									newRotationAngle = 0.0;
								}
								else if (newRotationAngle < 90.9 && newRotationAngle > 89.1)
								{
									newRotationAngle = 90.0;
								}
								else if (newRotationAngle < 180.9 && newRotationAngle > 179.1)
								{
									newRotationAngle = 180.0;
								}
								else if (newRotationAngle < 270.9 && newRotationAngle > 269.1)
								{
									newRotationAngle = 270.0;
								}
								RotationAngle = newRotationAngle;
								_lastPosition = mousePosition;
							}
						}
					}
				}
			}

			else if (IsClickSelectToolActive)
			{
				// Same cursor and edit logic as the hover tool's Selected branch, but it runs in
				// any state, because a click-select press itself sets Selected.
				if (!this.IsMouseCaptured)
				{
					if (ControlPointGroup[TOP_LEFT_INDEX].IsMouseOver || ControlPointGroup[BOTTOM_RIGHT_INDEX].IsMouseOver)
					{
						this.Cursor = GetCursorFromAngle(ROICalculations.CoerceDegreesTo360(RotationAngle + 45.0));
					}
					else if (ControlPointGroup[TOP_RIGHT_INDEX].IsMouseOver || ControlPointGroup[BOTTOM_LEFT_INDEX].IsMouseOver)
					{
						this.Cursor = GetCursorFromAngle(ROICalculations.CoerceDegreesTo360(RotationAngle + 135.0));
					}
					else if (ControlPointGroup[TOP_ROTATE_INDEX].IsMouseOver || ControlPointGroup[BOTTOM_ROTATE_INDEX].IsMouseOver)
					{
						this.Cursor = GetCursorFromAngle(ROICalculations.CoerceDegreesTo360(RotationAngle + 90.0));
					}
					else if (ControlPointGroup[LEFT_ROTATE_INDEX].IsMouseOver || ControlPointGroup[RIGHT_ROTATE_INDEX].IsMouseOver)
					{
						this.Cursor = GetCursorFromAngle(ROICalculations.CoerceDegreesTo360(RotationAngle + 0.0));
					}
					else if (ControlPointGroup[CENTER_INDEX].IsMouseOver)
					{
						this.Cursor = System.Windows.Input.Cursors.SizeAll;
					}
					else
					{
						// Body classification uses the same offset mapping as in the hover tool
						// branch.
						Part hoverPart = DetermineHitPart(e.GetPosition(this));
						if (hoverPart == Part.Top || hoverPart == Part.Bottom)
						{
							this.Cursor = GetCursorFromAngle(ROICalculations.CoerceDegreesTo360(RotationAngle + 0.0));
						}
						else if (hoverPart == Part.Left || hoverPart == Part.Right)
						{
							this.Cursor = GetCursorFromAngle(ROICalculations.CoerceDegreesTo360(RotationAngle + 90.0));
						}
						else if (hoverPart == Part.RotateVertical)
						{
							this.Cursor = GetCursorFromAngle(ROICalculations.CoerceDegreesTo360(RotationAngle + 90.0));
						}
						else
						{
							this.Cursor = GetCursorFromAngle(ROICalculations.CoerceDegreesTo360(RotationAngle + 0.0));
						}
					}
				}
				else if (_activeElement == ControlPointGroup[TOP_LEFT_INDEX] || _activeElement == ControlPointGroup[BOTTOM_RIGHT_INDEX])
				{
					this.Cursor = GetCursorFromAngle(ROICalculations.CoerceDegreesTo360(RotationAngle + 45.0));
				}
				else if (_activeElement == ControlPointGroup[TOP_RIGHT_INDEX] || _activeElement == ControlPointGroup[BOTTOM_LEFT_INDEX])
				{
					this.Cursor = GetCursorFromAngle(ROICalculations.CoerceDegreesTo360(RotationAngle + 135.0));
				}
				else if (_activeElement == ControlPointGroup[TOP_ROTATE_INDEX] || _activeElement == ControlPointGroup[BOTTOM_ROTATE_INDEX])
				{
					this.Cursor = GetCursorFromAngle(ROICalculations.CoerceDegreesTo360(RotationAngle + 90.0));
				}
				else if (_activeElement == ControlPointGroup[LEFT_ROTATE_INDEX] || _activeElement == ControlPointGroup[RIGHT_ROTATE_INDEX])
				{
					this.Cursor = GetCursorFromAngle(ROICalculations.CoerceDegreesTo360(RotationAngle + 0.0));
				}
				else if (_activeElement == ControlPointGroup[CENTER_INDEX])
				{
					this.Cursor = System.Windows.Input.Cursors.SizeAll;
				}
				else if (_activePart == Part.Top || _activePart == Part.Bottom)
				{
					this.Cursor = GetCursorFromAngle(ROICalculations.CoerceDegreesTo360(RotationAngle + 0.0));
				}
				else if (_activePart == Part.Left || _activePart == Part.Right)
				{
					this.Cursor = GetCursorFromAngle(ROICalculations.CoerceDegreesTo360(RotationAngle + 90.0));
				}
				else if (_activePart == Part.RotateVertical)
				{
					this.Cursor = GetCursorFromAngle(ROICalculations.CoerceDegreesTo360(RotationAngle + 90.0));
				}
				else
				{
					this.Cursor = GetCursorFromAngle(ROICalculations.CoerceDegreesTo360(RotationAngle + 0.0));
				}
				if (this.IsMouseCaptured)
				{
					// From here the captured-drag logic matches the hover tool's, except for the
					// centre move.
					System.Windows.Point mousePosition = e.GetPosition(this);
					System.Windows.Point delta = new System.Windows.Point(mousePosition.X - _lastPosition.X, mousePosition.Y - _lastPosition.Y);
					if (delta.X == 0 && delta.Y == 0)
					{
						return;
					}
					System.Windows.Point center = ControlPointGroup[CENTER_INDEX].Position;
					System.Windows.Point snappedMousePosition = ROICalculations.SnapToGrid(mousePosition, ROIGridSizeX, ROIGridSizeY);
					System.Windows.Point snappedLastPosition = ROICalculations.SnapToGrid(_lastPosition, ROIGridSizeX, ROIGridSizeY);
					System.Windows.Point snappedDelta = new System.Windows.Point(snappedMousePosition.X - snappedLastPosition.X, snappedMousePosition.Y - snappedLastPosition.Y);
					double snappedAngle = ROICalculations.CalculateAngleBetweenDisplayPoints(snappedLastPosition, snappedMousePosition);
					double snappedLength = ROICalculations.GetDistance(snappedMousePosition, snappedLastPosition);
					double angle = ROICalculations.CalculateAngleBetweenDisplayPoints(_lastPosition, mousePosition);
					double length = ROICalculations.GetDistance(_lastPosition, mousePosition);
					System.Windows.Point snappedDeltaRotated = ROICalculations.SnapToGrid(new System.Windows.Point(snappedLength * Math.Cos(ROICalculations.ConvertToRadians(snappedAngle - RotationAngle)), -1.0 * snappedLength * Math.Sin(ROICalculations.ConvertToRadians(snappedAngle - RotationAngle))), ROIGridSizeX, ROIGridSizeY);
					System.Windows.Point deltaRotated = new System.Windows.Point(length * Math.Cos(ROICalculations.ConvertToRadians(angle - RotationAngle)), -1.0 * length * Math.Sin(ROICalculations.ConvertToRadians(angle - RotationAngle)));
					if (_activeElement == ControlPointGroup[TOP_LEFT_INDEX])
					{
						ChangeTop(deltaRotated);
						ChangeLeft(deltaRotated);
						_lastPosition = mousePosition;
					}
					else if (_activeElement == ControlPointGroup[TOP_RIGHT_INDEX])
					{
						ChangeTop(deltaRotated);
						ChangeRight(deltaRotated);
						_lastPosition = mousePosition;
					}
					else if (_activeElement == ControlPointGroup[BOTTOM_LEFT_INDEX])
					{
						ChangeBottom(deltaRotated);
						ChangeLeft(deltaRotated);
						_lastPosition = mousePosition;
					}
					else if (_activeElement == ControlPointGroup[BOTTOM_RIGHT_INDEX])
					{
						ChangeBottom(deltaRotated);
						ChangeRight(deltaRotated);
						_lastPosition = mousePosition;
					}
					else if (_activeElement == ControlPointGroup[CENTER_INDEX])
					{
						// The centre moves by the snapped step, and a zero step leaves everything
						// unchanged, as in the hover branch.
						System.Windows.Point newLocation = new System.Windows.Point(ControlPointGroup[CENTER_INDEX].Position.X + snappedDelta.X, ControlPointGroup[CENTER_INDEX].Position.Y + snappedDelta.Y);
						if (newLocation != ControlPointGroup[CENTER_INDEX].Position)
						{
							_lastPosition = newLocation;
							// Here the corners are assigned directly, without _delayUpdate, so
							// OnTopLeftChanged and then OnBottomRightChanged each rebuild control
							// points. The second call runs with both corners final.
							System.Windows.Point tl = new System.Windows.Point(TopLeft.X + snappedDelta.X, TopLeft.Y + snappedDelta.Y);
							System.Windows.Point br = new System.Windows.Point(BottomRight.X + snappedDelta.X, BottomRight.Y + snappedDelta.Y);
							TopLeft = tl;
							BottomRight = br;
						}
					}
					else if (_activeElement is RotateControlPoint)
					{
						// Same rotation arithmetic, 45° Shift rounding and right-angle snapping as
						// the hover branch.
						double newAngle = ROICalculations.CalculateAngleBetweenDisplayPoints(center, mousePosition) - _lastCursorAngle;
						double newRotationAngle = _lastRotationAngle + newAngle;
						newRotationAngle = ROICalculations.CoerceDegreesTo360(newRotationAngle);
						if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
						{
							int g = 45;
							newRotationAngle = (int)(newRotationAngle + g / 2.0) / g * g;
						}
						else if (newRotationAngle < 0.9 || newRotationAngle > 359.1)
						{
							newRotationAngle = 0.0;
						}
						else if (newRotationAngle < 90.9 && newRotationAngle > 89.1)
						{
							newRotationAngle = 90.0;
						}
						else if (newRotationAngle < 180.9 && newRotationAngle > 179.1)
						{
							newRotationAngle = 180.0;
						}
						else if (newRotationAngle < 270.9 && newRotationAngle > 269.1)
						{
							newRotationAngle = 270.0;
						}
						RotationAngle = newRotationAngle;
						_lastPosition = mousePosition;
					}
					else if (_activeElement == this)
					{
						if (_activePart == Part.Top)
						{
							ChangeTop(deltaRotated);
							_lastPosition = mousePosition;
						}
						else if (_activePart == Part.Bottom)
						{
							ChangeBottom(deltaRotated);
							_lastPosition = mousePosition;
						}
						else if (_activePart == Part.Left)
						{
							ChangeLeft(deltaRotated);
							_lastPosition = mousePosition;
						}
						else if (_activePart == Part.Right)
						{
							ChangeRight(deltaRotated);
							_lastPosition = mousePosition;
						}
						else
						{
							double newAngle = ROICalculations.CalculateAngleBetweenDisplayPoints(center, mousePosition) - _lastCursorAngle;
							double newRotationAngle = _lastRotationAngle + newAngle;
							newRotationAngle = ROICalculations.CoerceDegreesTo360(newRotationAngle);
							if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
							{
								int g = 45;
								newRotationAngle = (int)(newRotationAngle + g / 2.0) / g * g;
							}
							else if (newRotationAngle < 0.9 || newRotationAngle > 359.1)
							{
								newRotationAngle = 0.0;
							}
							else if (newRotationAngle < 90.9 && newRotationAngle > 89.1)
							{
								newRotationAngle = 90.0;
							}
							else if (newRotationAngle < 180.9 && newRotationAngle > 179.1)
							{
								newRotationAngle = 180.0;
							}
							else if (newRotationAngle < 270.9 && newRotationAngle > 269.1)
							{
								newRotationAngle = 270.0;
							}
							RotationAngle = newRotationAngle;
							_lastPosition = mousePosition;
						}
					}
				}

			}
		}
		/// <summary>
		/// Under the hover tool a drag can start only once the shape is Selected. Under the click
		/// tool any press selects the shape and starts a drag.
		/// </summary>
		private void OnRotatedRectangleROIMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (IsHoverSelectToolActive)
			{
				if (CurrentState == State.Selected)
				{
					// Records where the drag starts: the pressed element, the position, the
					// centre-to-mouse angle and the current rotation. The move handler measures
					// every later step against these values.
					_activeElement = e.OriginalSource;
					_lastPosition = e.GetPosition(this);
					// Angle baseline for rotate drags, taken about the centre control point's
					// current position.
					_lastCursorAngle = ROICalculations.CalculateAngleBetweenDisplayPoints(ControlPointGroup[CENTER_INDEX].Position, (e.GetPosition(this)));
					_lastRotationAngle = RotationAngle;
					// Only presses on the body need a region; presses on control points are
					// identified by _activeElement alone.
					if (_activeElement == this)
					{
						System.Windows.Point mousePosition = e.GetPosition(this);
						_activePart = DetermineHitPart(mousePosition);
					}
					// Capturing keeps move and release events arriving while the pointer is
					// outside the shape. The move handler checks this through IsMouseCaptured.
					this.CaptureMouse();
				}
			}
			else if (IsClickSelectToolActive)
			{
				if (CurrentState == State.Normal)			//First click should change state to selected which causes the control to display its resize/rotate/move points
				{
					CurrentState = State.Selected;
				}
				// A drag starts on every click-select press, including the one that has just
				// selected the shape.
				_activeElement = e.OriginalSource;
				_lastPosition = e.GetPosition(this);
				_lastCursorAngle = ROICalculations.CalculateAngleBetweenDisplayPoints(ControlPointGroup[CENTER_INDEX].Position, (e.GetPosition(this)));
				_lastRotationAngle = RotationAngle;
				if (_activeElement == this)
				{
					System.Windows.Point mousePosition = e.GetPosition(this);
					_activePart = DetermineHitPart(mousePosition);
				}
				this.CaptureMouse();
			}
		}

		/// <summary>
		/// Finishes an interaction: reports a draw event and releases capture where the state
		/// allows, then puts the corners back in order so that TopLeft holds the smaller X and Y.
		/// </summary>
		private void OnRotatedRectangleROIMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (IsHoverSelectToolActive)
			{
				if (CurrentState == State.Creation)
				{
					if (TopLeft != BottomRight)			//The control must take on dimensions before it can go into the selected state. If the mouse button is released without moving to take on dimensions then the control will go to Normal State (default behavior of the control given the button is released outside of the control)
					{
						CurrentState = State.Selected;
						// The reported bounds are those of the current corner control points,
						// computed before the swap below.
						UpdateLastROIDrawEvent(new Legacy.LastEventArgs(GetLastDrawEventData()));
						this.ReleaseMouseCapture();
					}
				}
				else
				{
					// In any state other than Creation, releasing under the hover tool reports a
					// draw event and ends capture.
					UpdateLastROIDrawEvent(new Legacy.LastEventArgs(GetLastDrawEventData()));
					this.ReleaseMouseCapture();
				}
			}
			else if(IsClickSelectToolActive)
			{
				UpdateLastROIDrawEvent(new Legacy.LastEventArgs(GetLastDrawEventData()));
				this.ReleaseMouseCapture();
			}

			// A drag can push an edge past its opposite one, leaving TopLeft.X > BottomRight.X or
			// TopLeft.Y > BottomRight.Y. Swapping the coordinates keeps the same four corners and
			// middle, so the shape stays where it is while the corner roles are restored. Example:
			// corners (50,10) and (20,40) become (20,10) and (50,40).
			bool isSwappedToFixTransformation = false;
			if (TopLeft.X > BottomRight.X)
			{
				isSwappedToFixTransformation = true;
				System.Windows.Point tl = TopLeft;
				System.Windows.Point br = BottomRight;
				double swap = tl.X;
				// Only X values are exchanged here, and Y values separately below, so a drag that
				// crossed both axes swaps both.
				TopLeft = new System.Windows.Point(br.X, tl.Y);
				BottomRight = new System.Windows.Point(swap, br.Y);
			}
			if (TopLeft.Y > BottomRight.Y)
			{
				isSwappedToFixTransformation = true;
				System.Windows.Point tl = TopLeft;
				System.Windows.Point br = BottomRight;
				double swap = tl.Y;
				TopLeft = new System.Windows.Point(tl.X, br.Y);
				BottomRight = new System.Windows.Point(br.X, swap);
			}
			if (isSwappedToFixTransformation)		//We need to "wake up" the transformation we broke
			{
				// A property callback runs only when the stored value changes, so setting the same
				// angle again would do nothing. Stepping 0.001 up and back, which survives the
				// three-decimal rounding, runs OnRotationAngleChanged twice and recomputes every
				// corner and handle from the swapped corners.
				RotationAngle = RotationAngle + 0.001;
				RotationAngle = RotationAngle - 0.001;
			}
		}

		private void ChangeTop(System.Windows.Point deltaUnrotated)
		{
			// Moves the top edge by the Y part of the rectangle-axis step. Nothing changes when
			// the new point would equal BottomRight.
			System.Windows.Point newPoint = new System.Windows.Point(TopLeft.X, TopLeft.Y + deltaUnrotated.Y);
			if (newPoint != BottomRight)
			{
				// Moving the top edge shifts the middle, which is the rotation pivot, by half the
				// step, so every derived point would slide; this translation offsets that shift.
				// At 0° both shifts are 0, and at 90° a step of 10 gives shift (5, −5).
				double shiftX = deltaUnrotated.Y * Math.Sin(ROICalculations.ConvertToRadians(RotationAngle)) / 2.0;
				double shiftY = deltaUnrotated.Y * (Math.Cos(ROICalculations.ConvertToRadians(RotationAngle)) - 1.0) / 2.0;
                // The flag stays set through the TopLeft assignment so no partial refresh runs.
                // Translate clears it and refreshes, and the call after it refreshes once more
                // from the final values.
                _delayUpdate = true;
				TopLeft = newPoint;				
				Translate(shiftX, shiftY);
                UpdateAllControlPoints();
                _delayUpdate = false;
            }
		}

		private void ChangeBottom(System.Windows.Point deltaUnrotated)
		{
			// Bottom-edge counterpart of ChangeTop, with the same shift formulas: moving either
			// horizontal edge moves the middle along the same axis by half the step.
			System.Windows.Point newPoint = new System.Windows.Point(BottomRight.X, BottomRight.Y + deltaUnrotated.Y);
			if (newPoint != TopLeft)
			{
				double shiftX = deltaUnrotated.Y * Math.Sin(ROICalculations.ConvertToRadians(RotationAngle)) / 2.0;
				double shiftY = deltaUnrotated.Y * (Math.Cos(ROICalculations.ConvertToRadians(RotationAngle)) - 1.0) / 2.0;
                _delayUpdate = true;
                BottomRight = newPoint;
				Translate(shiftX, shiftY);
                UpdateAllControlPoints();
                _delayUpdate = false;
            }
		}

		private void ChangeLeft(System.Windows.Point deltaUnrotated)
		{
			// Left-edge counterpart working on the X part of the step. A step of 10 gives shift
			// (−5, −5) at 90° and no shift at 0°.
			System.Windows.Point newPoint = new System.Windows.Point(TopLeft.X + deltaUnrotated.X, TopLeft.Y);
			if (newPoint != BottomRight)
			{
				double shiftX = deltaUnrotated.X * (Math.Cos(ROICalculations.ConvertToRadians(RotationAngle)) - 1.0) / 2.0;
				double shiftY = -deltaUnrotated.X * Math.Sin(ROICalculations.ConvertToRadians(RotationAngle)) / 2.0;
                _delayUpdate = true;
                TopLeft = newPoint;
				Translate(shiftX, shiftY);
                UpdateAllControlPoints();
                _delayUpdate = false;
            }
		}

		private void ChangeRight(System.Windows.Point deltaUnrotated)
		{
			// Right-edge counterpart with the same shift formulas as ChangeLeft. It skips a step
			// that would make BottomRight equal TopLeft.
			System.Windows.Point newPoint = new System.Windows.Point(BottomRight.X + deltaUnrotated.X, BottomRight.Y);
			if (newPoint != TopLeft)
			{
				double shiftX = deltaUnrotated.X * (Math.Cos(ROICalculations.ConvertToRadians(RotationAngle)) - 1.0) / 2.0;
				double shiftY = -deltaUnrotated.X * Math.Sin(ROICalculations.ConvertToRadians(RotationAngle)) / 2.0;
                _delayUpdate = true;
                BottomRight = newPoint;
				Translate(shiftX, shiftY);
                UpdateAllControlPoints();
                _delayUpdate = false;
            }
		}

		private Part DetermineHitPart(System.Windows.Point mousePosition)
		{
			// Classifies a point in the control's coordinates by undoing the rotation about the
			// centre and testing the result against the unrotated rectangle.
			System.Windows.Point rotationCenter = ControlPointGroup[CENTER_INDEX].Position;
			System.Windows.Point adjustedMousePosition = new System.Windows.Point();
			adjustedMousePosition = ROICalculations.TranslateToOrigin(mousePosition, rotationCenter);
			// Turning by 360 − RotationAngle reverses the shape's rotation, so the tests below can
			// use axis-aligned bounds.
			adjustedMousePosition = ROICalculations.RotatePointAroundOrigin(adjustedMousePosition, (360.0 - RotationAngle));
			adjustedMousePosition = ROICalculations.TranslateToCenter(adjustedMousePosition, rotationCenter);
			// Each axis band has the same total width as the hit-test pen. At ZoomLevel 1 with
			// centre (100,50), an unrotated X between 92.5 and 107.5 counts as the vertical axis.
			double rotationWidth = ROTATE_POINT_EXTRA_RADIUS / ZoomLevel / 2.0;
			double controlPointLeft = rotationCenter.X - rotationWidth;
			double controlPointRight = rotationCenter.X + rotationWidth;
			double controlPointTop = rotationCenter.Y - rotationWidth;
			double controlPointBottom = rotationCenter.Y + rotationWidth;
			// The vertical band is tested first, so the square where both bands cross reports
			// RotateVertical.
			if (adjustedMousePosition.X > controlPointLeft && adjustedMousePosition.X < controlPointRight)
				return Part.RotateVertical;
			if (adjustedMousePosition.Y > controlPointTop && adjustedMousePosition.Y < controlPointBottom)
				return Part.RotateHorizontal;
			// Outside the bands the point falls in a quadrant and is assigned to the nearer of
			// that quadrant's two edges, by comparing offsets from the quadrant's corner. With
			// top-right corner (200,0), the point (180,2) is 20 across and 2 down, so it is nearer
			// the top edge and returns Top.
			if (adjustedMousePosition.X > rotationCenter.X)
			{
				if (adjustedMousePosition.Y < rotationCenter.Y)
				{
					System.Windows.Point topRight = new System.Windows.Point(BottomRight.X, TopLeft.Y);
					double deltaXToTopRight = Math.Abs(adjustedMousePosition.X - topRight.X);
					double deltaYToTopRight = Math.Abs(adjustedMousePosition.Y - topRight.Y);
					if (deltaXToTopRight > deltaYToTopRight)
						return Part.Top;
					else
						return Part.Right;
				}
				else
				{
					System.Windows.Point bottomRight = new System.Windows.Point(BottomRight.X, BottomRight.Y);
					double deltaXToBottomRight = Math.Abs(adjustedMousePosition.X - bottomRight.X);
					double deltaYToBottomRight = Math.Abs(adjustedMousePosition.Y - bottomRight.Y);
					if (deltaXToBottomRight > deltaYToBottomRight)
						return Part.Bottom;
					else
						return Part.Right;
				}
			}
			else
			{
				if (adjustedMousePosition.Y < rotationCenter.Y)
				{
					System.Windows.Point topLeft = new System.Windows.Point(TopLeft.X, TopLeft.Y);
					double deltaXToTopLeft = Math.Abs(adjustedMousePosition.X - topLeft.X);
					double deltaYToTopLeft = Math.Abs(adjustedMousePosition.Y - topLeft.Y);
					if (deltaXToTopLeft > deltaYToTopLeft)
						return Part.Top;
					else
						return Part.Left;
				}
				else
				{
					System.Windows.Point bottomLeft = new System.Windows.Point(TopLeft.X, BottomRight.Y);
					double deltaXToBottomLeft = Math.Abs(adjustedMousePosition.X - bottomLeft.X);
					double deltaYToBottomLeft = Math.Abs(adjustedMousePosition.Y - bottomLeft.Y);
					if (deltaXToBottomLeft > deltaYToBottomLeft)
						return Part.Bottom;
					else
						return Part.Left;
				}
			}
		}

		private static Geometry CreateArrowGeometry(System.Windows.Point tipOfArrowPosition, double rotationAngle, double zoomLevel)
		{
			double deltaXPosition = 15.0 / zoomLevel;
			double deltaYPosition = deltaXPosition / (Math.Tan(ROICalculations.ConvertToRadians(60.0)));
			System.Windows.Point sideOnePoint = new System.Windows.Point(tipOfArrowPosition.X - deltaXPosition, tipOfArrowPosition.Y + deltaYPosition);
			System.Windows.Point sideTwoPoint = new System.Windows.Point(tipOfArrowPosition.X - deltaXPosition, tipOfArrowPosition.Y - deltaYPosition);
			System.Windows.Point[] arrowGeometry = new System.Windows.Point[3] { sideOnePoint, sideTwoPoint, tipOfArrowPosition };
			PathFigure arrowFigure = new PathFigure();
			arrowFigure.StartPoint = tipOfArrowPosition;
			arrowFigure.Segments.Add(new PolyLineSegment(arrowGeometry, true));
			PathFigureCollection arrowPathFigures = new PathFigureCollection();
			arrowPathFigures.Add(arrowFigure);
			return new PathGeometry() {Figures = arrowPathFigures, FillRule = FillRule.Nonzero, Transform = new RotateTransform(-rotationAngle, tipOfArrowPosition.X, tipOfArrowPosition.Y)};
		}
		#endregion

		#region Protected Methods
		protected override void OnRender(DrawingContext dc)
		{
			base.OnRender(dc);

			// Cannot draw a rectangle if no dimensions have been set
			if (TopLeft == BottomRight)
				return;

			// Copy the control point positions to local variables
			System.Windows.Point topLeft = ControlPointGroup[TOP_LEFT_INDEX].Position;
			System.Windows.Point topRight = ControlPointGroup[TOP_RIGHT_INDEX].Position;
			System.Windows.Point bottomLeft = ControlPointGroup[BOTTOM_LEFT_INDEX].Position;
			System.Windows.Point bottomRight = ControlPointGroup[BOTTOM_RIGHT_INDEX].Position;

			System.Windows.Point topRotate = ControlPointGroup[TOP_ROTATE_INDEX].Position;
			System.Windows.Point bottomRotate = ControlPointGroup[BOTTOM_ROTATE_INDEX].Position;
			System.Windows.Point leftRotate = ControlPointGroup[LEFT_ROTATE_INDEX].Position;
			System.Windows.Point rightRotate = ControlPointGroup[RIGHT_ROTATE_INDEX].Position;

			// Wide pen used for hit testing along the edges and the rotation axes
			Pen rotationHitPen = new Pen(HitTestBorder, ROTATE_POINT_EXTRA_RADIUS / ZoomLevel);

			// Every state draws the four edges with its own brush and a width divided by
			// ZoomLevel, so lines keep a constant on-screen thickness. Only Selected also draws
			// the two axes between opposite rotate handles.
			switch (CurrentState)
			{
				case State.Creation:
					Pen creationPen = new Pen(CreationBorder, CREATION_BORDER_WIDTH / ZoomLevel);
					dc.DrawLine(creationPen, topLeft, topRight);
					dc.DrawLine(creationPen, topRight, bottomRight);
					dc.DrawLine(creationPen, bottomRight, bottomLeft);
					dc.DrawLine(creationPen, bottomLeft, topLeft);
                    break;
				case State.Normal:
					Pen normalPen = new Pen(NormalBorder, NORMAL_BORDER_WIDTH / ZoomLevel);
					dc.DrawLine(normalPen, topLeft, topRight);
					dc.DrawLine(normalPen, topRight, bottomRight);
					dc.DrawLine(normalPen, bottomRight, bottomLeft);
					dc.DrawLine(normalPen, bottomLeft, topLeft);
					break;
				case State.Selected:
					Pen selectedPen = new Pen(SelectedBorder, SELECTED_BORDER_WIDTH / ZoomLevel);
					dc.DrawLine(selectedPen, topLeft, topRight);
					dc.DrawLine(selectedPen, topRight, bottomRight);
					dc.DrawLine(selectedPen, bottomRight, bottomLeft);
					dc.DrawLine(selectedPen, bottomLeft, topLeft);
					// The axes connect opposite rotate handles, so they extend 15 / ZoomLevel past
					// each edge.
					dc.DrawLine(selectedPen, topRotate, bottomRotate);
					dc.DrawLine(selectedPen, leftRotate, rightRotate);
					break;
				// Any other state value throws, which aborts the render pass.
				default: throw new Exception("Unknown state for RotatedRectangleROI: " + CurrentState);
			}
			// Retraced in every state after the visible lines, over the same edge segments plus
			// both axes, so the hit band covers the axes even when they are not drawn.
			dc.DrawLine(rotationHitPen, topLeft, topRight);
			dc.DrawLine(rotationHitPen, topRight, bottomRight);
			dc.DrawLine(rotationHitPen, bottomRight, bottomLeft);
			dc.DrawLine(rotationHitPen, bottomLeft, topLeft);
			dc.DrawLine(rotationHitPen, topRotate, bottomRotate);
			dc.DrawLine(rotationHitPen, leftRotate, rightRotate);
		}
		#endregion

		#region Internal Methods
		public override Rect GetBoundingRectangle()
		{

			// Bounds the four rotated corner points, with each coordinate truncated to int; (int)
			// truncates toward zero, so −2.5 becomes −2. Corners spanning X from 10.7 to 20.2 give
			// left 10 and right 20.
			var left = Math.Min(Math.Min(Math.Min((int)ControlPointGroup[TOP_LEFT_INDEX].Position.X,
				(int)ControlPointGroup[TOP_RIGHT_INDEX].Position.X), (int)ControlPointGroup[BOTTOM_LEFT_INDEX].Position.X),
				(int)ControlPointGroup[BOTTOM_RIGHT_INDEX].Position.X);
			var top = (int)ControlPointGroup[TOP_LEFT_INDEX].Position.Y;
			top = Math.Min(top, (int)ControlPointGroup[TOP_RIGHT_INDEX].Position.Y);
			top = Math.Min(top, (int)ControlPointGroup[BOTTOM_LEFT_INDEX].Position.Y);
			top = Math.Min(top, (int)ControlPointGroup[BOTTOM_RIGHT_INDEX].Position.Y);
			var right = (int)ControlPointGroup[TOP_LEFT_INDEX].Position.X;
			right = Math.Max(right, (int)ControlPointGroup[TOP_RIGHT_INDEX].Position.X);
			right = Math.Max(right, (int)ControlPointGroup[BOTTOM_LEFT_INDEX].Position.X);
			right = Math.Max(right, (int)ControlPointGroup[BOTTOM_RIGHT_INDEX].Position.X);
			var bottom = (int)ControlPointGroup[TOP_LEFT_INDEX].Position.Y;
			bottom = Math.Max(bottom, (int)ControlPointGroup[TOP_RIGHT_INDEX].Position.Y);
			bottom = Math.Max(bottom, (int)ControlPointGroup[BOTTOM_LEFT_INDEX].Position.Y);
			bottom = Math.Max(bottom, (int)ControlPointGroup[BOTTOM_RIGHT_INDEX].Position.Y);
			// The +1 on right and bottom includes the last pixel column and row, so corners
			// spanning X 10 to 20 give width 11 and a one-pixel shape gives width 1.
			return new Rect(new System.Windows.Point(left, top), new System.Windows.Point(right+1, bottom+1));
		}
		public override Legacy.Contour GetLegacyContour()
		{
			//Returns contour configured for rotated rectangles
			Legacy.Contour legacyROI = new Legacy.Contour();
			legacyROI.contourType = 0;
			legacyROI.roiType = (uint)Legacy.ROIType.RotatedRectangle;
			// Sends the unrotated corners truncated to int and the angle in thousandths of a
			// degree, matching the three decimals CoerceRotationAngle keeps; 30.5° is sent as
			// 30500.
			legacyROI.points = new List<int> { (int)TopLeft.X, (int)TopLeft.Y, (int)BottomRight.X, (int)BottomRight.Y, (int)(RotationAngle * 1000) };
			return legacyROI;
		}
		public override Legacy.LastEventData GetLastDrawEventData()
		{
			//Type = 2 and tool = 9 indicate a drawing action with the rotated rectangle tool. Coordinates contain bounding rect of the rectangle. otherParameters contains width and height of the bounding rect.
			Rect bounds = GetBoundingRectangle();
			// Width and height come from the bounding rectangle, so they include the extra pixel
			// GetBoundingRectangle adds. Unrotated corners from (0,0) to (9,4) report 10 by 5.
			float width = (float)bounds.Width;
			float height = (float)bounds.Height;
			// The coordinates come from Legacy.RectToList on the same bounds, and otherParameters
			// repeats their size as floats.
			return new Legacy.LastEventData() { type = (int)Legacy.LastEventType.DrawEvent, tool = (int)Legacy.LastEventTool.RotatedRectangleROI, coordinates = Legacy.RectToList(bounds), otherParameters = new List<float> { width, height } };
		}
		#endregion
	}
}
