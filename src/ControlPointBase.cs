using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace NationalInstruments.VisionCommon
{
    /// <summary>
    /// Base class for Control point. Provides common controls such as Position (for location), 
    /// NormalBorder and SelectedBorder (for -- border color of control point), 
    /// NormalFill and SelectedFill (for fill color of control point), 
    /// HitTestFill and ZoomLevel (to firure out the hit control point testing area of control point)
    /// </summary>
    public class ControlPointBase : FrameworkElement
    {
        /// <summary>
        /// Enumeration to represent state of the control point.
        /// </summary>
        public enum State
        {
            Normal,
            Selected
        };

        #region Dependency properties
        /// <summary>
        /// Dependency Property which holds the current state of the control point.
        /// </summary>
        public static readonly DependencyProperty CurrentStateProperty =
            DependencyProperty.Register("CurrentState",
                typeof(State),
                typeof(ControlPointBase),
                new FrameworkPropertyMetadata(State.Normal, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Dependency Property which holds the position of the control point.
        /// </summary>
        public static readonly DependencyProperty PositionProperty =
            DependencyProperty.Register("Position",
                typeof(Point),
                typeof(ControlPointBase),
                new FrameworkPropertyMetadata(new Point(0, 0),
                    FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Dependency Property which holds the zoom level.
        /// </summary>
        public static readonly DependencyProperty ZoomLevelProperty =
            DependencyProperty.Register("ZoomLevel",
                typeof(double),
                typeof(ControlPointBase),
                new FrameworkPropertyMetadata(1.0,
                    FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Dependency Property which holds the display offset. The control points are required to be rendered with an offset.
        /// </summary>
        public static readonly DependencyProperty DisplayOffsetProperty =
            DependencyProperty.Register("DisplayOffset",
                typeof(double),
                typeof(ControlPointBase),
                new FrameworkPropertyMetadata(0.0,
                    FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Dependency Property which holds normal border color.
        /// </summary>
        public static readonly DependencyProperty NormalBorderProperty =
            DependencyProperty.Register("NormalBorder",
                typeof(Brush),
                typeof(ControlPointBase),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        
        /// <summary>
        /// Dependency Property which holds Selected border color.
        /// </summary>
        public static readonly DependencyProperty SelectedBorderProperty =
            DependencyProperty.Register("SelectedBorder",
                typeof(Brush),
                typeof(ControlPointBase),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        
        /// <summary>
        /// Dependency Property which holds normal fill color.
        /// </summary>
        public static readonly DependencyProperty NormalFillProperty =
            DependencyProperty.Register("NormalFill",
                typeof(Brush),
                typeof(ControlPointBase),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        
        /// <summary>
        /// Dependency Property which holds selected fill color.
        /// </summary>
        public static readonly DependencyProperty SelectedFillProperty =
            DependencyProperty.Register("SelectedFill",
                typeof(Brush),
                typeof(ControlPointBase),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        
        /// <summary>
        /// Dependency Property which holds the hit test fill color.
        /// </summary>
        public static readonly DependencyProperty HitTestFillProperty =
            DependencyProperty.Register("HitTestFill",
                typeof(Brush),
                typeof(ControlPointBase),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        #endregion

        #region Constants
        /// <summary>
        /// Radius of the control point that is the area within which the control point is visible.
        /// </summary>
        protected const double CONTROL_POINT_RADIUS = 5.0;
        /// <summary>
        ///  Hit test radius of the control point that is the area within which, the control point will respond to Mouse events.
        /// </summary>
        protected const double HIT_TEST_RADIUS = 10.0;
        /// <summary>
        /// Normal border width.
        /// </summary>
        protected const double NORMAL_BORDER_WIDTH = 1.0;
        /// <summary>
        /// Selected border width.
        /// </summary>
        protected const double SELECTED_BORDER_WIDTH = 1.0;
        #endregion

        #region Properties
        /// <summary>
        /// Property to set or get the current state of the control point.
        /// </summary>
        public State CurrentState
        {
            get { return (State)GetValue(CurrentStateProperty); }
            set { SetValue(CurrentStateProperty, value); }
        }

        /// <summary>
        /// Property to set or get the position of the control point.
        /// </summary>
        public Point Position
        {
            get { return (Point)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        /// <summary>
        /// Property to set or get the normal border color of the control point.
        /// </summary>
        public Brush NormalBorder
        {
            get { return (Brush)GetValue(NormalBorderProperty); }
            set { SetValue(NormalBorderProperty, value); }
        }

        /// <summary>
        /// Property to set or get the selected border of the control point.
        /// </summary>
        public Brush SelectedBorder
        {
            get { return (Brush)GetValue(SelectedBorderProperty); }
            set { SetValue(SelectedBorderProperty, value); }
        }

        /// <summary>
        /// Proprty to set or get the normal fill of the control point.
        /// </summary>
        public Brush NormalFill
        {
            get { return (Brush)GetValue(NormalFillProperty); }
            set { SetValue(NormalFillProperty, value); }
        }

        /// <summary>
        /// Property to set or get teh selected fill of the control point.
        /// </summary>
        public Brush SelectedFill
        {
            get { return (Brush)GetValue(SelectedFillProperty); }
            set { SetValue(SelectedFillProperty, value); }
        }

        /// <summary>
        /// Hit test fill of the control point. A transparent brush is used for this usually.
        /// </summary>
        public Brush HitTestFill
        {
            get { return (Brush)GetValue(HitTestFillProperty); }
            set { SetValue(HitTestFillProperty, value); }
        }

        /// <summary>
        /// Property to hold/get the zoom level.
        /// </summary>
        public double ZoomLevel
        {
            get { return (double)GetValue(ZoomLevelProperty); }
            set { SetValue(ZoomLevelProperty, value); }
        }

        /// <summary>
        /// Property to hold/get the display offset.
        /// </summary>
        public double DisplayOffset
        {
            get { return (double)GetValue(DisplayOffsetProperty); }
            set { SetValue(DisplayOffsetProperty, value); }
        }
        #endregion

        /// <summary>
        /// Constructor initializes the brushes.
        /// </summary>
        public ControlPointBase()
        {
            // Every brush except SelectedBorder starts transparent, so a handle in the Normal
            // state draws nothing visible until NormalBorder or NormalFill is set.
            NormalBorder = Brushes.Transparent;
            SelectedBorder = Brushes.Magenta;
            NormalFill = Brushes.Transparent;
            SelectedFill = Brushes.Transparent;
            HitTestFill = Brushes.Transparent;
        }
    }
}
