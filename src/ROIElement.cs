/*
 * Serves as the abstract base for region-of-interest shapes: an ItemsControl whose items source is
 * its own control point collection, holding shared dependency properties for border brushes,
 * state, zoom, grid step, image bounds and tool flags. Changing CurrentState pushes visibility and
 * a matching state into each control point. Subclasses supply translation, bounding box, legacy
 * contour and draw-event data, and raise LastROIDrawEvent through UpdateLastROIDrawEvent; static
 * helpers turn a line angle into a resize cursor.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace NationalInstruments.VisionCommon
{
    public abstract class ROIElement : ItemsControl
    {
        #region Protected Fields

        /// <summary>
        /// The hit-test stroke is far wider than the 1-unit visible borders; subclasses divide
        /// these widths by ZoomLevel when drawing.
        /// </summary>
        protected const double HIT_TEST_BORDER_WIDTH = 15.0;
        protected const double NORMAL_BORDER_WIDTH = 1.0;
        protected const double SELECTED_BORDER_WIDTH = 1.0;
        protected const double CREATION_BORDER_WIDTH = 1.0;

        #endregion

        #region Public Enums
        /// <summary>
        /// Creation is pinned to 0; the default for CurrentState is Normal.
        /// </summary>
        public enum State
        {
            Creation = 0,
            Normal,
            Selected
        }
        #endregion

        #region Dependency Properties

        public static readonly DependencyProperty CreationBorderProperty = DependencyProperty.Register("CreationBorder", typeof(Brush),
            typeof(ROIElement), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty NormalBorderProperty = DependencyProperty.Register("NormalBorder", typeof(Brush),
            typeof(ROIElement), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty SelectedBorderProperty = DependencyProperty.Register("SelectedBorder", typeof(Brush),
            typeof(ROIElement), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty HitTestBorderProperty = DependencyProperty.Register("HitTestBorder", typeof(Brush),
            typeof(ROIElement), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// WPF calls OnCurrentStateChanged only when the value actually changes, so an element that
        /// stays at its default Normal never runs it and its control points keep the visibility and
        /// state they were created with.
        /// </summary>
        public static readonly DependencyProperty CurrentStateProperty = DependencyProperty.Register("CurrentState", typeof(State),
            typeof(ROIElement), new FrameworkPropertyMetadata(State.Normal, FrameworkPropertyMetadataOptions.AffectsRender, OnCurrentStateChanged));

        /// <summary>
        /// Defaults to 1.0; subclass rendering divides pen widths by it.
        /// </summary>
        public static readonly DependencyProperty ZoomLevelProperty = DependencyProperty.Register("ZoomLevel", typeof(double),
            typeof(ROIElement), new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Grid steps default to 1; LineROI snaps cursor positions and drag offsets with them and
        /// allows its diagonal constraint only when both are equal.
        /// </summary>
        public static readonly DependencyProperty ROIGridSizeXProperty = DependencyProperty.Register("ROIGridSizeX", typeof(uint),
                typeof(ROIElement), new PropertyMetadata(1U));

        public static readonly DependencyProperty ROIGridSizeYProperty = DependencyProperty.Register("ROIGridSizeY", typeof(uint),
                typeof(ROIElement), new PropertyMetadata(1U));

        /// <summary>
        /// Image size defaults to 0; LineROI treats XBound - 1 and YBound - 1 as the last usable
        /// coordinate.
        /// </summary>
        public static readonly DependencyProperty XBoundProperty = DependencyProperty.Register("XBound", typeof(uint),
                typeof(ROIElement), new PropertyMetadata(0U));

        public static readonly DependencyProperty YBoundProperty = DependencyProperty.Register("YBound", typeof(uint),
                typeof(ROIElement), new PropertyMetadata(0U));

        /// <summary>
        /// Both tool flags default to false; with both false, LineROI's mouse handlers do nothing
        /// except clear the cursor on leave.
        /// </summary>
        public static readonly DependencyProperty IsHoverSelectToolActiveProperty = DependencyProperty.Register("IsHoverSelectToolActive", typeof(bool),
                typeof(ROIElement), new PropertyMetadata(false));

        public static readonly DependencyProperty IsClickSelectToolActiveProperty = DependencyProperty.Register("IsClickSelectToolActive", typeof(bool),
                typeof(ROIElement), new PropertyMetadata(false));

        /// <summary>
        /// Registered read-only with a private key, so outside code can read the collection but
        /// only this class and subclasses, through the protected setter, can replace it.
        /// </summary>
        private static readonly DependencyPropertyKey ControlPointGroupPropertyKey = DependencyProperty.RegisterReadOnly("ControlPointGroup",
            typeof(ObservableCollection<ControlPointBase>), typeof(ROIElement), new PropertyMetadata(null));
        public static readonly DependencyProperty ControlPointGroupProperty = ControlPointGroupPropertyKey.DependencyProperty;

        #endregion

        #region Public Property
        public abstract String ClassName { get; }
        #endregion

        #region LastROIDrawEvent

        public event EventHandler<Legacy.LastEventArgs> LastROIDrawEvent;

        /// <summary>
        /// Geometry members each subclass supplies; LineROI computes all four from its two
        /// endpoints.
        /// </summary>
        public abstract void Translate(Double shiftX, Double shiftY);

        public abstract Rect GetBoundingRectangle();

        public abstract Legacy.Contour GetLegacyContour();

        public abstract Legacy.LastEventData GetLastDrawEventData();

        /// <summary>
        /// Copies the delegate to a local before the null check, so an unsubscribe between the
        /// check and the call cannot leave a null to invoke.
        /// </summary>
        protected void UpdateLastROIDrawEvent(Legacy.LastEventArgs e)
        {
            var lastROIDrawEvent = LastROIDrawEvent;
            if (lastROIDrawEvent != null)
            {
                lastROIDrawEvent(this, e);
            }
        }

        #endregion

        #region Public Properties

        #region Public Border Accessors

        public Brush CreationBorder
        {
            get
            {
                return GetValue(CreationBorderProperty) as Brush;
            }
            set
            {
                SetValue(CreationBorderProperty, value);
            }
        }

        public Brush NormalBorder
        {
            get
            {
                return GetValue(NormalBorderProperty) as Brush;
            }
            set
            {
                SetValue(NormalBorderProperty, value);
            }
        }

        public Brush SelectedBorder
        {
            get
            {
                return GetValue(SelectedBorderProperty) as Brush;
            }
            set
            {
                SetValue(SelectedBorderProperty, value);
            }
        }

        public Brush HitTestBorder
        {
            get
            {
                return GetValue(HitTestBorderProperty) as Brush;
            }
            set
            {
                SetValue(HitTestBorderProperty, value);
            }
        }

        #endregion

        public State CurrentState
        {
            get
            {
                return (State)GetValue(CurrentStateProperty);
            }
            set
            {
                SetValue(CurrentStateProperty, value);
            }
        }

        public Double ZoomLevel
        {
            get { return (Double)GetValue(ZoomLevelProperty); }
            set { SetValue(ZoomLevelProperty, value); }
        }

        public UInt32 ROIGridSizeX
        {
            get
            {
                return (UInt32)GetValue(ROIGridSizeXProperty);
            }
            set
            {
                SetValue(ROIGridSizeXProperty, value);
            }
        }

        public UInt32 ROIGridSizeY
        {
            get
            {
                return (UInt32)GetValue(ROIGridSizeYProperty);
            }
            set
            {
                SetValue(ROIGridSizeYProperty, value);
            }
        }

        public UInt32 XBound
        {
            get
            {
                return (UInt32)GetValue(XBoundProperty);
            }
            set
            {
                SetValue(XBoundProperty, value);
            }
        }

        public UInt32 YBound
        {
            get
            {
                return (UInt32)GetValue(YBoundProperty);
            }
            set
            {
                SetValue(YBoundProperty, value);
            }
        }

        public Boolean IsHoverSelectToolActive
        {
            get
            {
                return (Boolean)GetValue(IsHoverSelectToolActiveProperty);
            }
            set
            {
                SetValue(IsHoverSelectToolActiveProperty, value);
            }
        }

        public Boolean IsClickSelectToolActive
        {
            get
            {
                return (Boolean)GetValue(IsClickSelectToolActiveProperty);
            }
            set
            {
                SetValue(IsClickSelectToolActiveProperty, value);
            }
        }

        public ObservableCollection<ControlPointBase> ControlPointGroup
        {
            get
            {
                return (ObservableCollection<ControlPointBase>)GetValue(ControlPointGroupProperty);
            }
            protected set
            {
                SetValue(ControlPointGroupPropertyKey, value);
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Border brushes default to magenta while creating or selected, lime when normal and
        /// transparent for hit testing. The collection is created here and set as ItemsSource;
        /// subclass constructors, which run after this one, add their control points to it and they
        /// show up as items.
        /// </summary>
        public ROIElement()
        {
            CreationBorder = Brushes.Magenta;
            NormalBorder = Brushes.Lime;
            SelectedBorder = Brushes.Magenta;
            HitTestBorder = Brushes.Transparent;

            ControlPointGroup = new ObservableCollection<ControlPointBase>();
            ItemsSource = ControlPointGroup;
        }

        #endregion

        #region Static Methods

        #region Event Handlers

        /// <summary>
        /// Creation hides every control point, with Hidden keeping their layout space; Normal and
        /// Selected show them and copy the matching state into each. Only points in the collection
        /// at that moment are updated.
        /// </summary>
        private static void OnCurrentStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var roi = (ROIElement)d;
            var oldState = (State)e.OldValue;
            var newState = (State)e.NewValue;

            switch (newState)
            {
                case State.Creation:
                    foreach (var item in roi.ControlPointGroup)
                    {
                        item.Visibility = Visibility.Hidden;
                    }
                    break;
                case State.Normal:
                    foreach (var item in roi.ControlPointGroup)
                    {
                        item.Visibility = Visibility.Visible;
                        item.CurrentState = ControlPointBase.State.Normal;
                    }
                    break;
                case State.Selected:
                    foreach (var item in roi.ControlPointGroup)
                    {
                        item.Visibility = Visibility.Visible;
                        item.CurrentState = ControlPointBase.State.Selected;
                    }
                    break;
                default:
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Normalizes the angle, then picks a resize cursor by sectors of about 45 degrees centred
        /// on multiples of 45: near 0, 180 or 360 gives SizeNS, near 90 or 270 SizeWE, near 45 or
        /// 225 SizeNWSE, near 135 or 315 SizeNESW. A boundary value goes to the next sector, so 23
        /// yields SizeNWSE and 100 yields SizeWE.
        /// </summary>
        protected static Cursor GetCursorFromAngle(Double angleInDegrees)
        {
            angleInDegrees = ROICalculations.CoerceDegreesTo360(angleInDegrees);

            if (angleInDegrees < 23)
            {
                return Cursors.SizeNS;
            }
            if (angleInDegrees < 67)
            {
                return Cursors.SizeNWSE;
            }
            if (angleInDegrees < 113)
            {
                return Cursors.SizeWE;
            }
            if (angleInDegrees < 157)
            {
                return Cursors.SizeNESW;
            }
            if (angleInDegrees < 203)
            {
                return Cursors.SizeNS;
            }
            if (angleInDegrees < 247)
            {
                return Cursors.SizeNWSE;
            }
            if (angleInDegrees < 293)
            {
                return Cursors.SizeWE;
            }
            if (angleInDegrees < 337)
            {
                return Cursors.SizeNESW;
            }
            return Cursors.SizeNS;
        }

        /// <summary>
        /// Shifts the angle a quarter turn before mapping, giving the cursor for the perpendicular
        /// direction; 0 maps to SizeWE instead of SizeNS.
        /// </summary>
        protected static Cursor GetCursorFromAngleParallel(Double angleInDegrees)
        {
            return GetCursorFromAngle(ROICalculations.CoerceDegreesTo360(angleInDegrees + 90.0));
        }

        #endregion
    }
}
