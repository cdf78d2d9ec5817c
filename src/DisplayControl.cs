namespace NationalInstruments.VisionCommon
{
    using static Legacy;
    using NationalInstruments.VisionCommon.Controls.Resources;
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Microsoft.Win32;

    /// <summary>
    /// DisplayControl WPF Control
    /// </summary>
    public class DisplayControl : System.Windows.Controls.Control
    {
        #region Fields

        /// <summary>
        /// Canvas inside the image that holds the overlays
        /// </summary>
        private Canvas _imageOverlay;

        /// <summary>
        /// Image - the bitmap image
        /// </summary>
        private Image _image;

        /// <summary>
        /// Holds the ROI FrameworkElement
        /// </summary>
        private ItemsControl _roiSurface;

        /// <summary>
        /// ScrollViewer control inside template
        /// </summary>
        private ScrollViewer _scrollViewer;

        /// <summary>
        /// Canvas for the zoom rectangular selection tool
        /// </summary>
        private Canvas _zoomSelectionCanvas;

        /// <summary>
        /// Grid to handle the rubber band drawing when zooming in/out
        /// </summary>
        private Grid _mouseHandler;

        /// <summary>
        /// Bitmap actually being rendered in the image of the GuidDisplay_Control
        /// </summary>
        private WriteableBitmap _bitmap;

        /// <summary>
        /// Specifies the palette type that was previously used
        /// </summary>
        private PaletteType _previousPaletteType;

        /// <summary>
        /// Specifies the location where the mouse went down during the start of a
        /// zoom rectangle
        /// </summary>
        private Point _zoomSelectionStart;

        /// <summary>
        /// Specifies the location where the mouse went up during the end of a zoom
        /// rectangle
        /// </summary>
        private Point _zoomSelectionEnd;

        /// <summary>
        /// Used to pass the pixel information of to common information
        /// </summary>
        private PixelInfo pixelInfo;

        /// <summary>
        /// Used to pass the image type of the current image to common information
        /// </summary>
        private ImageType imageType;

        /// <summary>
        /// Last mouse position within the scroll viewer while panning
        /// </summary>
        private Point _prevPanPoint = new Point(0, 0);

        private string _displayControlGUID = null;
        public nint IDCGUIDImagePtr = IntPtr.Zero;
        #endregion

        #region Dependency Properties

        /// <summary>
        /// Identifies the ToolbarReference dependency property.
        /// </summary>
        public static readonly DependencyProperty ToolbarReferenceProperty =
            DependencyProperty.Register(
                "ToolbarReference",
                typeof(ToolbarControl),
                typeof(DisplayControl),
                new PropertyMetadata(null));

        /// <summary>
        /// Identifies the ImageInformationReference dependency property.
        /// </summary>
        public static readonly DependencyProperty ImageInformationReferenceProperty =
            DependencyProperty.Register(
                "ImageInformationReference",
                typeof(ImageInformationControl),
                typeof(DisplayControl),
                new PropertyMetadata(null));

        /// <summary>
        /// Identifies the InfoPieces dependency Property
        /// </summary>
        public static readonly DependencyProperty InfoPiecesProperty =
            DependencyProperty.Register(
                "InfoPieces",
                typeof(ImageInformationControl.ImageInfoPieces),
                typeof(DisplayControl),
                new PropertyMetadata(null));

        /// <summary>
        /// Identifies the CursorPosition dependency property.
        /// </summary>
        public static readonly DependencyProperty CursorPositionProperty =
            DependencyProperty.Register(
                "CursorPosition",
                typeof(Point),
                typeof(DisplayControl),
                new PropertyMetadata(new Point(0, 0)));

        /// <summary>
        /// Identifies the HorizontalScrollBarOffset dependency property.
        /// </summary>
        public static readonly DependencyProperty HorizontalScrollBarOffsetProperty =
            DependencyProperty.Register(
                "HorizontalScrollBarOffset",
                typeof(double),
                typeof(DisplayControl),
                new PropertyMetadata(0.0));

        /// <summary>
        /// Identifies the VerticalScrollBarOffset dependency property.
        /// </summary>
        public static readonly DependencyProperty VerticalScrollBarOffsetProperty =
            DependencyProperty.Register(
                "VerticalScrollBarOffset",
                typeof(double),
                typeof(DisplayControl),
                new PropertyMetadata(0.0));

        /// <summary>
        /// Identifies the ZoomLevel dependency property.
        /// </summary>
        public static readonly DependencyProperty ZoomLevelProperty =
            DependencyProperty.Register(
                "ZoomLevel",
                typeof(double),
                typeof(DisplayControl),
                new FrameworkPropertyMetadata(
                    1.0,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    new PropertyChangedCallback(OnZoomLevelChanged)));

        /// <summary>
        /// Identifies the ROINormalBrush dependency property.
        /// </summary>
        public static readonly DependencyProperty ROINormalBrushProperty =
            DependencyProperty.Register(
                "ROINormalBrush",
                typeof(Brush),
                typeof(DisplayControl),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Identifies the VerticalScrollBarVisibility dependency property.
        /// </summary>
        public static readonly DependencyProperty VerticalScrollBarVisibilityProperty =
            DependencyProperty.Register(
                "VerticalScrollBarVisibility",
                typeof(ScrollBarVisibility),
                typeof(DisplayControl),
                new PropertyMetadata(ScrollBarVisibility.Hidden));

        /// <summary>
        /// Identifies the HorizontalScrollBarVisibility dependency property.
        /// </summary>
        public static readonly DependencyProperty HorizontalScrollBarVisibilityProperty =
            DependencyProperty.Register(
                "HorizontalScrollBarVisibility",
                typeof(ScrollBarVisibility),
                typeof(DisplayControl),
                new PropertyMetadata(ScrollBarVisibility.Hidden));

        /// <summary>
        /// Identifies the SelectedTool dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedToolProperty =
            DependencyProperty.Register(
                "SelectedTool",
                typeof(ToolbarTool),
                typeof(DisplayControl),
                new FrameworkPropertyMetadata(ToolbarTool.Selection, OnSelectedToolChanged));

        /// <summary>
        /// Identifies the ROIGridSizeX dependency property.
        /// </summary>
        public static readonly DependencyProperty ROIGridSizeXProperty =
            DependencyProperty.Register(
                "ROIGridSizeX",
                typeof(uint),
                typeof(DisplayControl),
                new FrameworkPropertyMetadata(
                    1u,
                    null,
                    CoerceROIGridSize));

        /// <summary>
        /// Identifies the ROIGridSizeY dependency property.
        /// </summary>
        public static readonly DependencyProperty ROIGridSizeYProperty =
            DependencyProperty.Register(
                "ROIGridSizeY",
                typeof(uint),
                typeof(DisplayControl),
                new FrameworkPropertyMetadata(
                    1u,
                    null,
                    CoerceROIGridSize));

        /// <summary>
        /// Identifies the MaxContourCount dependency property.
        /// </summary>
        public static readonly DependencyProperty MaxContourCountProperty =
            DependencyProperty.Register(
                "MaxContourCount",
                typeof(uint),
                typeof(DisplayControl),
                new PropertyMetadata(uint.MaxValue));

        /// <summary>
        /// Identifies the XBound dependency property.
        /// </summary>
        public static readonly DependencyProperty XBoundProperty =
            DependencyProperty.Register(
                "XBound",
                typeof(uint),
                typeof(DisplayControl),
                new PropertyMetadata(0u));

        /// <summary>
        /// Identifies the YBound dependency property.
        /// </summary>
        public static readonly DependencyProperty YBoundProperty =
            DependencyProperty.Register(
                "YBound",
                typeof(uint),
                typeof(DisplayControl),
                new PropertyMetadata(0u));

        /// <summary>
        /// Identifies the IsHoverSelectToolActive dependency property.
        /// </summary>
        public static readonly DependencyProperty IsHoverSelectToolActiveProperty =
            DependencyProperty.Register(
                "IsHoverSelectToolActive",
                typeof(bool),
                typeof(DisplayControl),
                new PropertyMetadata(false));

        /// <summary>
        /// Identifies the IsClickSelectToolActive dependency property.
        /// </summary>
        public static readonly DependencyProperty IsClickSelectToolActiveProperty =
            DependencyProperty.Register(
                "IsClickSelectToolActive",
                typeof(bool),
                typeof(DisplayControl),
                new PropertyMetadata(true));

        /// <summary>
        /// Identifies the ZoomInCursor dependency property.
        /// </summary>
        public static readonly DependencyProperty ZoomInCursorProperty =
            DependencyProperty.Register(
                "ZoomInCursor",
                typeof(Cursor),
                typeof(DisplayControl),
                new FrameworkPropertyMetadata(
                    new Cursor(
                        Application.GetResourceStream(
                            new Uri("/NationalInstruments.VisionCommon.Display.Controls;component/Resources/Cursors/zoomin.cur", UriKind.Relative)
                        ).Stream
                    )
                )
            );

        /// <summary>
        /// Identifies the ZoomOutCursor dependency property.
        /// </summary>
        public static readonly DependencyProperty ZoomOutCursorProperty =
            DependencyProperty.Register(
                "ZoomOutCursor",
                typeof(Cursor),
                typeof(DisplayControl),
                new FrameworkPropertyMetadata(
                    new Cursor(
                        Application.GetResourceStream(
                            new Uri("/NationalInstruments.VisionCommon.Display.Controls;component/Resources/Cursors/zoomout.cur", UriKind.Relative)
                        ).Stream
                    )
                )
            );

        /// <summary>
        /// Identifies the ZoomRectangularSelectionCursor dependency property.
        /// </summary>
        public static readonly DependencyProperty ZoomRectangularSelectionCursorProperty =
            DependencyProperty.Register(
                "ZoomRectangularSelectionCursor",
                typeof(Cursor),
                typeof(DisplayControl),
                new FrameworkPropertyMetadata(
                    new Cursor(
                        Application.GetResourceStream(
                            new Uri("/NationalInstruments.VisionCommon.Display.Controls;component/Resources/Cursors/zoomrecselect.cur", UriKind.Relative)
                        ).Stream
                    )
                )
            );

        /// <summary>
        /// Identifies the OpenHandCursor dependency property.
        /// </summary>
        public static readonly DependencyProperty OpenHandCursorProperty =
            DependencyProperty.Register(
                "OpenHandCursor",
                typeof(Cursor),
                typeof(DisplayControl),
                new FrameworkPropertyMetadata(
                    new Cursor(
                        Application.GetResourceStream(
                            new Uri("/NationalInstruments.VisionCommon.Display.Controls;component/Resources/Cursors/openhand.cur", UriKind.Relative)
                        ).Stream
                    )
                )
            );

        /// <summary>
        /// Identifies the ClosedHandCursor dependency property.
        /// </summary>
        public static readonly DependencyProperty ClosedHandCursorProperty =
            DependencyProperty.Register(
                "ClosedHandCursor",
                typeof(Cursor),
                typeof(DisplayControl),
                new FrameworkPropertyMetadata(
                    new Cursor(
                        Application.GetResourceStream(
                            new Uri("/NationalInstruments.VisionCommon.Display.Controls;component/Resources/Cursors/closedhand.cur", UriKind.Relative)
                        ).Stream
                    )
                )
            );

        /// <summary>
        /// Identifies the CrossHairCursor dependency property.
        /// </summary>
        public static readonly DependencyProperty CrossHairCursorProperty =
            DependencyProperty.Register(
                "CrossHairCursor",
                typeof(Cursor),
                typeof(DisplayControl),
                new FrameworkPropertyMetadata(
                    new Cursor(
                        Application.GetResourceStream(
                            new Uri("/NationalInstruments.VisionCommon.Display.Controls;component/Resources/Cursors/crosshair.cur", UriKind.Relative)
                        ).Stream
                    )
                )
            );

        /// <summary>
        /// Identifies the ImageAreaBackground dependency property.
        /// </summary>
        public static readonly DependencyProperty ImageAreaBackgroundProperty =
            DependencyProperty.Register(
                "ImageAreaBackground",
                typeof(Brush),
                typeof(DisplayControl),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Identifies the Palette dependency property.
        /// </summary>
        public static readonly DependencyProperty PaletteProperty =
            DependencyProperty.Register(
                "Palette",
                typeof(PaletteType),
                typeof(DisplayControl),
                new PropertyMetadata(PaletteType.Gray));

        /// <summary>
        /// Identifies the name of the IMAQ image, e.g. IMAQ 4
        /// </summary>
        public static readonly DependencyProperty ImageNameProperty =
            DependencyProperty.Register(
                "ImageName",
                typeof(string),
                typeof(DisplayControl)
                );

        public static readonly DependencyProperty UpdateImageUsingCounterProperty =
            DependencyProperty.Register(
                "UpdateImageUsingCounter",
                typeof(uint),
                typeof(DisplayControl),
                new PropertyMetadata(UpdateDFIRImage));

        public static readonly DependencyProperty UpdateProbeImageUsingCounterProperty =
            DependencyProperty.Register(
                "UpdateProbeImageUsingCounter",
                typeof(uint),
                typeof(DisplayControl),
                new PropertyMetadata(UpdateProbeImage));

        /// <summary>
        /// Identifies the ROIGroup dependency property key.
        /// </summary>
        private static readonly DependencyPropertyKey ROIGroupPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "ROIGroup",
                typeof(ObservableCollection<ROIElement>),
                typeof(DisplayControl),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Identifies the ROIGroup dependency property.
        /// </summary>
        public static readonly DependencyProperty ROIGroupProperty = ROIGroupPropertyKey.DependencyProperty;

        /// <summary>
        /// Identifies the GetLastEventData dependency property key.
        /// </summary>
        private static readonly DependencyPropertyKey GetLastEventDataPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "GetLastEventData",
                typeof(LastEventData),
                typeof(DisplayControl),
                new PropertyMetadata(null, OnGetLastEventDataChanged));

        /// <summary>
        /// Identifies the GetLastEventData dependency property.
        /// </summary>
        public static readonly DependencyProperty GetLastEventDataProperty = GetLastEventDataPropertyKey.DependencyProperty;

        /// <summary>
        /// Identifies the UpdateImage attached dependency property.
        /// </summary>
        public static readonly DependencyProperty UpdateImageProperty =
            DependencyProperty.RegisterAttached(
                "UpdateImageControl",
                typeof(uint),
                typeof(DisplayControl),
                new PropertyMetadata(UpdateDFIRImage));

        /// <summary>
        /// Identifies the ROIDataUpdater dependency property.
        /// </summary>
        public static readonly DependencyProperty ROIDataUpdaterProperty =
            DependencyProperty.Register(
                "ROIDataUpdater",
                typeof(string),
                typeof(DisplayControl),
                new PropertyMetadata(OnROIDataUpdaterChanged));

        /// <summary>
        /// Identifies the UserDefinedPalette8bitUpdater dependency property.
        /// </summary>
        public static readonly DependencyProperty UserDefinedPalette8bitUpdaterProperty =
            DependencyProperty.Register(
                "UserDefinedPalette8bitUpdater",
                typeof(string),
                typeof(DisplayControl),
                new PropertyMetadata(OnUserDefinedPalette8bitUpdaterChanged));

        /// <summary>
        /// Identifies the UserDefinedPalette16bitUpdater dependency property.
        /// </summary>
        public static readonly DependencyProperty UserDefinedPalette16bitUpdaterProperty =
            DependencyProperty.Register(
                "UserDefinedPalette16bitUpdater",
                typeof(string),
                typeof(DisplayControl),
                new PropertyMetadata(OnUserDefinedPalette16bitUpdaterChanged));

        /// <summary>
        /// Identifies the BackgroundFillStyle dependency property.
        /// </summary>
        public static readonly DependencyProperty BackgroundFillStyleProperty =
            DependencyProperty.Register(
                "BackgroundFillStyle",
                typeof(BackgroundFillStyle),
                typeof(DisplayControl),
                new FrameworkPropertyMetadata(BackgroundFillStyle.Default, OnBackgroundChanged));

        /// <summary>
        /// Identifies the BackgroundHatchStyle dependency property.
        /// </summary>
        public static readonly DependencyProperty BackgroundHatchStyleProperty =
            DependencyProperty.Register(
                "BackgroundHatchStyle",
                typeof(BackgroundHatchStyle),
                typeof(DisplayControl),
                new FrameworkPropertyMetadata(BackgroundHatchStyle.Cross, OnBackgroundChanged));

        /// <summary>
        /// Identifies the BackgroundSolidFillColor dependency property.
        /// </summary>
        public static readonly DependencyProperty BackgroundSolidFillColorProperty =
            DependencyProperty.Register(
                "BackgroundSolidFillColor",
                typeof(Color),
                typeof(DisplayControl),
                new FrameworkPropertyMetadata(Colors.Beige, OnBackgroundChanged));

        /// <summary>
        /// Identifies the BackgroundHatchForegroundColor dependency property.
        /// </summary>
        public static readonly DependencyProperty BackgroundHatchForegroundColorProperty =
            DependencyProperty.Register(
                "BackgroundHatchForegroundColor",
                typeof(Color),
                typeof(DisplayControl),
                new FrameworkPropertyMetadata(Colors.DarkGray, OnBackgroundChanged));

        /// <summary>
        /// Identifies the BackgroundHatchBackgroundColor dependency property.
        /// </summary>
        public static readonly DependencyProperty BackgroundHatchBackgroundColorProperty =
            DependencyProperty.Register(
                "BackgroundHatchBackgroundColor",
                typeof(Color),
                typeof(DisplayControl),
                new FrameworkPropertyMetadata(Colors.LightGray, OnBackgroundChanged));

        /// <summary>
        /// Identifies the ZoomToFit dependency property.
        /// </summary>
        public static readonly DependencyProperty ZoomToFitModeActiveProperty =
            DependencyProperty.Register(
                "ZoomToFitModeActive",
                typeof(bool),
                typeof(DisplayControl),
                new FrameworkPropertyMetadata(false, OnZoomToFitModeActiveChanged));

        #endregion

        private Legacy.ROIDescriptor _lastROIDescriptor = new Legacy.ROIDescriptor();

        /// <summary>
        /// Specifies when the mouse cursor is out of the image area.
        /// </summary>
        private bool _isMouseCursorOutOfDisplayArea = true;

        private bool _isOverlayDrawnOnZoomChange = true;

        public DisplayMappingMarshallStruct displayMappingMarshallData = new DisplayMappingMarshallStruct(DisplayMappingConversionMethodChoice.Default);

        /// <summary>
        /// This structure encapsulates the display control's position in its parent window or native
        /// dialog. The units of measurement are whatever the consuming client uses.
        /// </summary>
        public struct DisplayControlPosiiton
        {
            public uint Left;
            public uint Top;
        }

        /// <summary>
        /// This structure encapsulates the display control's size. The units of measurement are
        /// whatever the consuming client uses.
        /// </summary>
        public struct DisplayControlSize
        {
            public uint Width;
            public uint Height;
        }

        #region Events

        /// <summary>
        /// Event raised whenever the ROI group has changed.
        /// </summary>
        public event EventHandler<ROIValueChangedEventArgs> ROIValueChanged;

        #endregion

        /// <summary>
        /// Registers the default style of the DisplayControl class.
        /// </summary>
        static DisplayControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(DisplayControl),
                new FrameworkPropertyMetadata(typeof(DisplayControl)));
        }

        /// <summary>
        /// Initializes a new instance of the DisplayControl class.
        /// </summary>
        public DisplayControl()
        {
            ImageAreaBackground = HatchBrushes.GetDefaultHatch();
            ROINormalBrush = Brushes.Lime;
            ROIGroup = new ObservableCollection<ROIElement>();
            InfoPieces = new ImageInformationControl.ImageInfoPieces();
            GetLastEventData = new LastEventData();

            ToolbarReference = null;
            ImageInformationReference = null;
        }

        #region Properties

        /// <summary>
        /// Gets/sets the ToolbarReference property. This dependency property
        /// indicates user interface commands reference object.
        /// </summary>
        public ToolbarControl ToolbarReference
        {
            get
            {
                return (ToolbarControl)GetValue(ToolbarReferenceProperty);
            }

            set
            {
                SetValue(ToolbarReferenceProperty, value);
            }
        }

        /// <summary>
        /// Gets/sets the ImageInformationReference property. This dependency property
        /// indicates the user interface image information reference object.
        /// </summary>
        public ImageInformationControl ImageInformationReference
        {
            get
            {
                return (ImageInformationControl)GetValue(ImageInformationReferenceProperty);
            }

            set
            {
                SetValue(ImageInformationReferenceProperty, value);
            }
        }

        /// <summary>
        /// Gets/sets the InfoPieces property. This dependency property
        /// exposes the text display for zoom, pixel value, and cursor position
        /// to consumers.
        /// </summary>
        public ImageInformationControl.ImageInfoPieces InfoPieces
        {
            get
            {
                return (ImageInformationControl.ImageInfoPieces)GetValue(InfoPiecesProperty);
            }

            set
            {
                SetValue(InfoPiecesProperty, value);
            }
        }

        /// <summary>
        /// Gets/sets the ZoomInCursor property. This dependency property
        /// indicates the cursor when the ZoomIn tool is selected.
        /// </summary>
        public Cursor ZoomInCursor
        {
            get
            {
                return (Cursor)GetValue(ZoomInCursorProperty);
            }

            set
            {
                SetValue(ZoomInCursorProperty, value);
            }
        }

        /// <summary>
        /// Gets/sets the ZoomOutCursor property. This dependency property
        /// indicates the cursor when the ZoomOut tool is selected.
        /// </summary>
        public Cursor ZoomOutCursor
        {
            get
            {
                return (Cursor)GetValue(ZoomOutCursorProperty);
            }

            set
            {
                SetValue(ZoomOutCursorProperty, value);
            }
        }

        /// <summary>
        /// Gets/sets the ZoomRectangularSelectionCursor property. This dependency property
        /// indicates the cursor when the ZoomRectangularSelection tool is selected.
        /// </summary>
        public Cursor ZoomRectangularSelectionCursor
        {
            get
            {
                return (Cursor)GetValue(ZoomRectangularSelectionCursorProperty);
            }

            set
            {
                SetValue(ZoomRectangularSelectionCursorProperty, value);
            }
        }

        /// <summary>
        /// Gets/sets the OpenHandCursor property. This dependency property
        /// indicates the cursor when the Pan tool is selected.
        /// </summary>
        public Cursor OpenHandCursor
        {
            get
            {
                return (Cursor)GetValue(OpenHandCursorProperty);
            }

            set
            {
                SetValue(OpenHandCursorProperty, value);
            }
        }

        /// <summary>
        /// Gets/sets the ClosedHandCursor property. This dependency property
        /// indicates the cursor when the Pan tool is active during the mouse down.
        /// </summary>
        public Cursor ClosedHandCursor
        {
            get
            {
                return (Cursor)GetValue(ClosedHandCursorProperty);
            }

            set
            {
                SetValue(ClosedHandCursorProperty, value);
            }
        }

        /// <summary>
        /// Gets/sets the CrossHairCursor property. This dependency property
        /// indicates the cursor when a draw ROI tool is selected.
        /// </summary>
        public Cursor CrossHairCursor
        {
            get
            {
                return (Cursor)GetValue(CrossHairCursorProperty);
            }

            set
            {
                SetValue(CrossHairCursorProperty, value);
            }
        }

        /// <summary>
        /// Gets/sets the SelectedTool property. This dependency property
        /// indicates the currently selected tool from the toolbar control.
        /// </summary>
        public ToolbarTool SelectedTool
        {
            get
            {
                return (ToolbarTool)GetValue(SelectedToolProperty);
            }

            set
            {
                SetValue(SelectedToolProperty, value);
            }
        }

        /// <summary>
        /// Gets/sets the ScrollBarVisibility property. This dependency property
        /// indicates the ScrollBarVisibility of the horizonal scroll bar.
        /// </summary>
        public ScrollBarVisibility HorizontalScrollBarVisibility
        {
            get
            {
                return (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty);
            }

            set
            {
                SetValue(HorizontalScrollBarVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Gets/sets the ScrollBarVisibility property. This dependency property
        /// indicates the ScrollBarVisibility of the vertical scroll bar.
        /// </summary>
        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            get
            {
                return (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty);
            }

            set
            {
                SetValue(VerticalScrollBarVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Gets/sets the ImageAreaBackground property. This dependency property
        /// indicates the background uses for the canvas' rectangle.
        /// </summary>
        public Brush ImageAreaBackground
        {
            get
            {
                return (Brush)GetValue(ImageAreaBackgroundProperty);
            }

            set
            {
                SetValue(ImageAreaBackgroundProperty, value);
            }
        }

        /// <summary>
        /// Gets/sets the ZoomLevel property. This dependency property
        /// indicates the ZoomLevel of the image
        /// </summary>
        public double ZoomLevel
        {
            get
            {
                return (double)GetValue(ZoomLevelProperty);
            }

            set
            {
                SetValue(ZoomLevelProperty, value);
            }
        }

        /// <summary>
        /// Gets/sets the ROINormalBrush property. This dependency property
        /// indicates the stroke brush used for all ROI unless overridden.
        /// </summary>
        public Brush ROINormalBrush
        {
            get
            {
                return (Brush)GetValue(ROINormalBrushProperty);
            }

            set
            {
                SetValue(ROINormalBrushProperty, value);
            }
        }

        /// <summary>
        /// Gets/sets the CursorPosition property. This dependency property
        /// indicates cursor position.
        /// </summary>
        public Point CursorPosition
        {
            get
            {
                return (Point)GetValue(CursorPositionProperty);
            }

            set
            {
                SetValue(CursorPositionProperty, value);
            }
        }

        /// <summary>
        /// Gets/sets the HorizontalScrollBarOffset property. This dependency property
        /// indicates offset of horizontal scroll bar.
        /// </summary>
        public double HorizontalScrollBarOffset
        {
            get
            {
                return (double)GetValue(HorizontalScrollBarOffsetProperty);
            }

            set
            {
                SetValue(HorizontalScrollBarOffsetProperty, value);
            }
        }

        /// <summary>
        /// Gets/sets the VerticalScrollBarOffset property. This dependency property
        /// indicates offset of vertical scroll bar.
        /// </summary>
        public double VerticalScrollBarOffset
        {
            get
            {
                return (double)GetValue(VerticalScrollBarOffsetProperty);
            }

            set
            {
                SetValue(VerticalScrollBarOffsetProperty, value);
            }
        }

        /// <summary>
        /// Gets/sets the ROIGridSizeX property. This dependency property
        /// indicates the width of ROI grid.
        /// </summary>
        public uint ROIGridSizeX
        {
            get
            {
                return (uint)GetValue(ROIGridSizeXProperty);
            }

            set
            {
                SetValue(ROIGridSizeXProperty, value);
            }
        }

        /// <summary>
        /// Gets/sets the ROIGridSizeY property. This dependency property
        /// indicates the height of ROI grid.
        /// </summary>
        public uint ROIGridSizeY
        {
            get
            {
                return (uint)GetValue(ROIGridSizeYProperty);
            }

            set
            {
                SetValue(ROIGridSizeYProperty, value);
            }
        }

        /// <summary>
        /// Gets/sets the MaxContourCount property. This dependency property
        /// indicates the maximum amount of ROI allows. A value of 0 means
        /// no ROI are created (i.e. disables creation). This is used to
        /// preserve backwards compatibility with LabVIEW's VisionDisplay.
        /// </summary>
        public uint MaxContourCount
        {
            get
            {
                return (uint)GetValue(MaxContourCountProperty);
            }

            set
            {
                SetValue(MaxContourCountProperty, value);
            }
        }

        /// <summary>
        /// Gets/sets the XBound property. This dependency property indicates
        /// the bounds in which the X position (i.e. horizontal) is constrained.
        /// </summary>
        public uint XBound
        {
            get
            {
                return (uint)GetValue(XBoundProperty);
            }

            set
            {
                SetValue(XBoundProperty, value);
            }
        }

        /// <summary>
        /// Gets/sets the YBound property. This dependency property indicates
        /// the bounds in which the Y position (i.e. vertical) is constrained.
        /// </summary>
        public uint YBound
        {
            get
            {
                return (uint)GetValue(YBoundProperty);
            }

            set
            {
                SetValue(YBoundProperty, value);
            }
        }

        /// <summary>
        /// Gets/sets the IsHoverSelectToolActive property. This dependency property
        /// indicates when a tool is selected where it activates ROI selection
        /// on just a mouse move.
        /// </summary>
        public bool IsHoverSelectToolActive
        {
            get
            {
                return (bool)GetValue(IsHoverSelectToolActiveProperty);
            }

            set
            {
                SetValue(IsHoverSelectToolActiveProperty, value);
            }
        }

        /// <summary>
        /// Gets/sets the IsClickSelectToolActive property. This dependency property
        /// indicates when a tool is selected where it activates ROI selection
        /// when the image area is clicked.
        /// </summary>
        public bool IsClickSelectToolActive
        {
            get
            {
                return (bool)GetValue(IsClickSelectToolActiveProperty);
            }

            set
            {
                SetValue(IsClickSelectToolActiveProperty, value);
            }
        }

        /// <summary>
        /// Gets/sets the Palette property. This dependency property indicates
        /// what color palette is used to display the image associated with
        /// this display control.
        /// </summary>
        public PaletteType Palette
        {
            get
            {
                return (PaletteType)GetValue(PaletteProperty);
            }

            set
            {
                SetValue(PaletteProperty, value);
            }
        }

        /// <summary>
        /// Gets the ROIGroup property. This dependency property indicates
        /// the collection of ROI shown on the display.
        /// </summary>
        public ObservableCollection<ROIElement> ROIGroup
        {
            get
            {
                return (ObservableCollection<ROIElement>)GetValue(ROIGroupProperty);
            }

            protected set
            {
                SetValue(ROIGroupPropertyKey, value);
            }
        }

        /// <summary>
        /// Gets the GetLastEventData property. This dependency property indicates
        /// the most current event based on user interaction. This dependency property
        /// can be bound to from an instance to consumers.
        /// </summary>
        public LastEventData GetLastEventData
        {
            get
            {
                return (LastEventData)GetValue(GetLastEventDataProperty);
            }

            protected set
            {
                SetValue(GetLastEventDataPropertyKey, value);
            }
        }

        public string ImageName
        {
            get
            {
                return (string)GetValue(ImageNameProperty);
            }

            set
            {
                SetValue(ImageNameProperty, value);
            }
        }

        /// <summary>
        /// Gets/sets the BackgroundFillStyle property. This dependency property
        /// indicates the background fill style used.
        /// </summary>
        public BackgroundFillStyle BackgroundFillStyle
        {
            get
            {
                return (BackgroundFillStyle)GetValue(BackgroundFillStyleProperty);
            }

            set
            {
                SetValue(BackgroundFillStyleProperty, value);
            }
        }

        /// <summary>
        /// Gets/sets the BackgroundHatchStyle property. This dependency property
        /// indicates the hatch style of the hatch background fill style is used.
        /// This dependency property is ignored if BackgroundFillStyle does not use
        /// a hatch background fill style.
        /// </summary>
        public BackgroundHatchStyle BackgroundHatchStyle
        {
            get
            {
                return (BackgroundHatchStyle)GetValue(BackgroundHatchStyleProperty);
            }

            set
            {
                SetValue(BackgroundHatchStyleProperty, value);
            }
        }

        /// <summary>
        /// Gets/sets the BackgroundSolidFillColor property. This dependency property
        /// indicates the solid color fill style if BackgroundFillStyle is configured
        /// to use a solid background fill style. This dependency property is ignored
        /// if BackgroundFillStyle does not use a solid background fill style.
        /// </summary>
        public Color BackgroundSolidFillColor
        {
            get
            {
                return (Color)GetValue(BackgroundSolidFillColorProperty);
            }

            set
            {
                SetValue(BackgroundSolidFillColorProperty, value);
            }
        }

        /// <summary>
        /// Gets/sets the BackgroundHatchForegroundColor property. This dependency property
        /// indicates the foreground color of the hatched background fill color if
        /// BackgroundFillStyle is configured to use a hatched background fill style.
        /// This dependency property is ignored if BackgroundFillStyle does not use a
        /// hatched background fill style.
        /// </summary>
        public Color BackgroundHatchForegroundColor
        {
            get
            {
                return (Color)GetValue(BackgroundHatchForegroundColorProperty);
            }

            set
            {
                SetValue(BackgroundHatchForegroundColorProperty, value);
            }
        }

        /// <summary>
        /// Gets/sets the BackgroundHatchBackgroundColor property. This dependency property
        /// indicates the background color of the hatched background fill color if
        /// BackgroundFillStyle is configured to use a hatched background fill style.
        /// This dependency property is ignored if BackgroundFillStyle does not use a
        /// hatched background fill style.
        /// </summary>
        public Color BackgroundHatchBackgroundColor
        {
            get
            {
                return (Color)GetValue(BackgroundHatchBackgroundColorProperty);
            }

            set
            {
                SetValue(BackgroundHatchBackgroundColorProperty, value);
            }
        }

        /// <summary>
        /// Gets/sets the ZoomToFit Mode property. This dependency property indicates
        /// the image is zoomed to fit the display control area. This dependency
        /// property is useful for centralized configuration of zoom to fit behavior.
        /// </summary>
        public bool ZoomToFitModeActive
        {
            get
            {
                return (bool)GetValue(ZoomToFitModeActiveProperty);
            }

            set
            {
                SetValue(ZoomToFitModeActiveProperty, value);
            }
        }
        /// <summary>
        /// Palette data for a user-defined 8-bit palette
        /// </summary>
        public RGB[] UserDefinedPalette8Bit
        {
            get;
            set;
        }

        /// <summary>
        /// Palette data for a user-defined 16-bit palette
        /// </summary>
        public RGB[] UserDefinedPalette16Bit
        {
            get;
            set;
        }
        public string DisplayControlGUID
        {
            get { return _displayControlGUID; }
            set { _displayControlGUID = value; }
        }
        public int DisplayMappingGivenPercentageMapTo255
        {
            get;
            set;
        }
        public int DisplayMappingGivenPercentageMapToZero
        {
            get;
            set;
        }
        public int DisplayMappingGivenRangeMapTo255
        {
            get;
            set;
        }
        public int DisplayMappingGivenRangeMapToZero
        {
            get;
            set;
        }
        public int DisplayMappingDownshiftLSB
        {
            get;
            set;
        }
        public int DisplayMappingDownshiftMSB
        {
            get;
            set;
        }
        public bool DisplayMappingApplyWhenBitDepthZero
        {
            get;
            set;
        }
        public DisplayMappingConversionMethodChoice DisplayMappingConversionMethod
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/sets the ROIDataUpdater property. This build-time dependency
        /// property accepts an ROI descriptor containing one or more ROI.
        /// It creates equivalent ROI elements accordingly. This property uses
        /// consumes Legacy functionality. Serialization and Deserialization
        /// functions are also included.
        /// See:
        ///     Serialization.SerializeROIDescriptor
        ///     Serialization.DeserializeROIDescriptor
        /// </summary>
        public string ROIDataUpdater
        {
            get
            {
                return (string)GetValue(ROIDataUpdaterProperty);
            }

            set
            {
                SetValue(ROIDataUpdaterProperty, value);
            }
        }

        /// <summary>
        /// Processes ROIDataUpdater property changes.
        /// This function exists because there's no property change 
        /// callback reference.
        /// </summary>
        /// <param name="d">
        /// Object instance where dependency exists.
        /// </param>
        /// <param name="e">
        /// Dependency event reference.
        /// </param>
        private static void OnROIDataUpdaterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DisplayControl tReference = d as DisplayControl;
            string value = e.NewValue as string;
            ROIDescriptor descriptor = Legacy.DeserializeROIDescriptor(value);
            tReference.CreateROIsFromROIDescriptor(descriptor);
        }

        /// <summary>
        /// Gets/sets the UserDefinedPalette8bitUpdater property. This build-time dependency
        /// property accepts an 8-bit user userDefinedPatlette and parse it.
        /// See:
        ///     Serialization.SerializeUserDefinedPalette
        ///     Serialization.DeserializeUserDefinedPalette
        /// </summary>
        public string UserDefinedPalette8bitUpdater
        {
            get
            {
                return (string)GetValue(UserDefinedPalette8bitUpdaterProperty);
            }

            set
            {
                SetValue(UserDefinedPalette8bitUpdaterProperty, value);
            }
        }

        /// <summary>
        /// Processes UserDefinedPalette8bitUpdater property changes.
        /// This function exists because there's no property change 
        /// callback reference.
        /// </summary>
        /// <param name="d">
        /// Object instance where dependency exists.
        /// </param>
        /// <param name="e">
        /// Dependency event reference.
        /// </param>
        private static void OnUserDefinedPalette8bitUpdaterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DisplayControl tReference = d as DisplayControl;
            string value = e.NewValue as string;
            tReference.UserDefinedPalette8Bit = Serialize.DeserializeUserDefinedPalette(value);
        }

        /// <summary>
        /// Gets/sets the UserDefinedPalette16bitUpdater property. This build-time dependency
        /// property accepts an 16-bit user userDefinedPatlette and parse it.
        /// See:
        ///     Serialization.SerializeUserDefinedPalette
        ///     Serialization.DeserializeUserDefinedPalette
        /// </summary>
        public string UserDefinedPalette16bitUpdater
        {
            get
            {
                return (string)GetValue(UserDefinedPalette16bitUpdaterProperty);
            }

            set
            {
                SetValue(UserDefinedPalette16bitUpdaterProperty, value);
            }
        }

        /// <summary>
        /// Processes UserDefinedPalette16bitUpdater property changes.
        /// This function exists because there's no property change 
        /// callback reference.
        /// </summary>
        /// <param name="d">
        /// Object instance where dependency exists.
        /// </param>
        /// <param name="e">
        /// Dependency event reference.
        /// </param>
        private static void OnUserDefinedPalette16bitUpdaterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DisplayControl tReference = d as DisplayControl;
            string value = e.NewValue as string;
            tReference.UserDefinedPalette16Bit = Serialize.DeserializeUserDefinedPalette(value);
        }


        /// <summary>
        /// Processes UpdateImageUsingCounter property changes.
        /// This function exists because there's no property change 
        /// callback reference.
        /// </summary>
        /// <param name="d">
        /// Object instance where dependency exists.
        /// </param>
        /// <param name="e">
        /// Dependency event reference.
        /// </param>
        private static void UpdateDFIRImage(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RenderBitmap_DFIR((DisplayControl)d);
        }

        private static void UpdateProbeImage(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RenderBitmap((DisplayControl)d);
        }

        public void UpdateImageExternal(nint srcImage)
        {
            IDCGUIDImagePtr = srcImage;
            RenderBitmap(this);
        }
        /// <summary>
        /// Gets the value of the UpdateImageControl attached dependency property.
        /// This property exists to allow trigger-based updates on the image.
        /// </summary>
        /// <param name="element">
        /// Dependency object reference. 
        /// </param>
        /// <returns>
        /// Returns the Control associated with the image.
        /// </returns>
        public static uint GetUpdateImageControl(UIElement element)
        {
            return (uint)element.GetValue(UpdateImageProperty);
        }

        /// <summary>
        /// Sets the value of the UpdateImageControl attached dependency property.
        /// Allows clients to signal for an image update through triggers.
        /// </summary>
        /// <param name="element">
        /// Dependency object reference. Must not be null.
        /// </param>
        /// <param name="value">
        /// An updated count of the number of times the image has changed.
        /// </param>
        public static void SetUpdateImageControl(UIElement element, int value)
        {
            element.SetValue(UpdateImageProperty, unchecked((uint)value));
        }

        /// <summary>
        /// This method forces the image to be refreshed and redraws the display
        /// control.
        /// </summary>
        public void RefreshDisplayControl(bool forceCreateNewBitmap = false)
        {
            RenderBitmap(this, forceCreateNewBitmap);
        }

        private static int RenderBitmap_DFIR(DisplayControl displayControl, bool forceCreateNewBitmap = false)
        {
            if (displayControl is object && !String.IsNullOrEmpty(displayControl.DisplayControlGUID))
            {
                // The terminal stays locked while the double-buffer selector may swap
                // IDCGUIDImagePtr. It is unlocked on both branches below, so every lock taken here
                // is released before returning.
                BitmapHelper.IDC_LockTerminal(displayControl.DisplayControlGUID);
                // This must run before the null-pointer check, because the selector can replace
                // the pointer through its ref argument.
                DFIRDoubleBufferImageSelector(displayControl);
                if (displayControl._image != null && displayControl.IDCGUIDImagePtr != IntPtr.Zero)
                {
                    ReadAndApplyBitmapCore(displayControl, forceCreateNewBitmap);
                    return BitmapHelper.IDC_UnLockTerminal(displayControl.DisplayControlGUID);
                }
                else BitmapHelper.IDC_UnLockTerminal(displayControl.DisplayControlGUID);
            }
            // -1 means nothing was rendered: there is no control, no GUID, no image part or no
            // image pointer.
            return -1;
        }

        private static int RenderBitmap(DisplayControl displayControl, bool forceCreateNewBitmap = false)
        {
            // Unlike the DFIR path, this takes no terminal lock. IDCGUIDImagePtr is used as it
            // currently stands.
            if (displayControl is object && displayControl._image != null && displayControl.IDCGUIDImagePtr != IntPtr.Zero)
            {
                ReadAndApplyBitmapCore(displayControl, forceCreateNewBitmap);
                return 0;
            }
            return -1;
        }

        private static int ReadAndApplyBitmapCore(DisplayControl displayControl, bool forceCreateNewBitmap)
        {
            BitmapHelper helper = new BitmapHelper();
            // lock the image just to get the informatio about it
            if (BitmapHelper.ReadLockOnImage(displayControl.IDCGUIDImagePtr) == 1)
            {
                // A read-lock result of 1 clears the displayed image. The unlock is still issued,
                // and -1 is returned before any bitmap work happens.
                displayControl._image.Source = null;
                BitmapHelper.UnlockReadLockOnImage(displayControl.IDCGUIDImagePtr);
                return -1;
            }
            // Clearing this flag lets UpdateImageOverlays redraw the overlays for the new image.
            // DoZoomToFit below may set it again when the zoom actually changes.
            displayControl._isOverlayDrawnOnZoomChange = false;            // image has changed, get a frozen user-defined palette if we should
            RGB[] inputUserPalette = GetUserPaletteLUT(displayControl);
            // marshall the recognized display mapping settings off to the helper
            displayControl.CreateDisplayMappingData();
            // The bitmap and previous palette are passed by ref, so the helper can reuse or
            // replace _bitmap depending on palette changes and forceCreateNewBitmap.
            helper.CreateImageBitmap(
                displayControl.IDCGUIDImagePtr,
                displayControl.Palette,
                inputUserPalette,
                displayControl.displayMappingMarshallData,
                ref displayControl._bitmap,
                ref displayControl._previousPaletteType,
                forceCreateNewBitmap);
            if (displayControl._bitmap != null)
            {
                displayControl._image.Source = displayControl._bitmap;
                // In zoom-to-fit mode, every new frame is refitted using the bitmap's own size,
                // not the laid-out image size. That size may still be stale right after the source
                // changes.
                if (displayControl.ZoomToFitModeActive)
                {
                    int width = (int)displayControl._bitmap.Width;
                    int height = (int)displayControl._bitmap.Height;
                    displayControl.DoZoomToFit(width, height);
                }
            }

            displayControl.UpdateImageOverlays(helper);
            displayControl.UpdateImageInformationText();
            // The read lock taken at the top is released last. Its result becomes the method's
            // return value.
            return BitmapHelper.UnlockReadLockOnImage(displayControl.IDCGUIDImagePtr);
        }

        private void UpdateImageOverlays(BitmapHelper helper)
        {
            // Overlays are redrawn only when no zoom-driven redraw has already handled them for
            // this frame.
            if (this._imageOverlay != null && !_isOverlayDrawnOnZoomChange)
            {
                if (this._imageOverlay.Children.Count > 0)
                {
                    this._imageOverlay.Children.Clear();
                }

                if (helper.NumOfOverlays > 0)
                {
                    // Overlays are drawn at the current zoom, so their visual has to be rebuilt
                    // whenever the zoom changes.
                    DrawingVisual overlayVisual = helper.DrawOverlays(this.ZoomLevel);

                    this._imageOverlay.Children.Add(
                        new BitmapHelper.VisualHost
                        {
                            Visual = overlayVisual
                        });
                }
            }
        }

        private static void DFIRDoubleBufferImageSelector(DisplayControl displayControl)
        {
            BitmapHelper.IDC_CheckImage(displayControl.DisplayControlGUID, ref displayControl.IDCGUIDImagePtr);
        }

        private static void GetValidImagePtr(DisplayControl displayControl)
        {
            // A result of 0 from the validity check triggers a lookup of the private image by this
            // control's GUID. The pointer is replaced through ref.
            if (BitmapHelper.IDC_IsValidImage(displayControl.IDCGUIDImagePtr) == 0)
            {
                BitmapHelper.IDC_GetPrivateImageByName(displayControl.DisplayControlGUID, ref displayControl.IDCGUIDImagePtr);
            }

        }

        private void CreateDisplayMappingData()
        {
            displayMappingMarshallData.displayMappingMethod = DisplayMappingConversionMethod;
            switch (DisplayMappingConversionMethod)
            {
                case DisplayMappingConversionMethodChoice.GivenPercentageRange:
                    displayMappingMarshallData.max = DisplayMappingGivenPercentageMapTo255;
                    displayMappingMarshallData.min = DisplayMappingGivenPercentageMapToZero;
                    break;
                case DisplayMappingConversionMethodChoice.GivenRange:
                    displayMappingMarshallData.max = DisplayMappingGivenRangeMapTo255;
                    displayMappingMarshallData.min = DisplayMappingGivenRangeMapToZero;
                    break;
                case DisplayMappingConversionMethodChoice.Downshift:
                    // Only the LSB downshift value is marshalled. DisplayMappingDownshiftMSB is
                    // not sent by this method.
                    displayMappingMarshallData.shift = DisplayMappingDownshiftLSB;
                    break;
                case DisplayMappingConversionMethodChoice.Default:
                    break;
                case DisplayMappingConversionMethodChoice.MostSignificantBits:
                    break;
                case DisplayMappingConversionMethodChoice.FullDynamic:
                    break;
                default:
                    break;
            }
            // The fold-back is applied after the switch, so the min, max or shift values are
            // picked by the method as chosen, not by the folded one.
            if (DisplayMappingApplyWhenBitDepthZero && (int)DisplayMappingConversionMethod >= 12)
            {
                // With DisplayMappingApplyWhenBitDepthZero set, conversion methods numbered 12 and
                // above fold back onto the base method by subtracting 12. For example, method 14
                // is marshalled as method 2. Below 12, or with the flag clear, the chosen method
                // is passed through unchanged.
                displayMappingMarshallData.displayMappingMethod = DisplayMappingConversionMethod - 12;
            }
        }

        /// <summary>
        /// Returns a frozen reference to one of the user-defined palette LUTS currently
        /// associated with this DisplayControl, if one exists and
        /// if a user-defined palette is actually required for the current image (i.e. if
        /// the current image is 8-bit).  Otherwise returns a null reference.
        /// </summary>
        /// <param name="displayControl">
        /// Instance of the Display Control reference.
        /// </param>
        /// <returns>
        /// Returns a colormap of dimensions RGB_t[256] where the RGB_t struct is a 4-uint8_t
        /// struct whose 4th element is unused.  This signature is mandated by the IMAQ
        /// WriteBMPFile2() VI.
        /// </returns>
        private static RGB[] GetUserPaletteLUT(DisplayControl displayControl)
        {
            PaletteType inputPalette = displayControl.Palette;
            RGB[] colors = null;

            if (inputPalette == PaletteType.User)
            {
                // Only the User and User16Bit palettes supply a LUT. Every other palette returns
                // null, and so does a user palette that was never set.
                colors = displayControl.UserDefinedPalette8Bit;
            }
            else if (inputPalette == PaletteType.User16Bit)
            {
                colors = displayControl.UserDefinedPalette16Bit;
            }
            return colors;
        }

        /// <summary>
        /// Specifies the scrollviewer's offset position.
        /// </summary>
        /// <param name="offsetX">
        /// The offset's x position.
        /// </param>
        /// <param name="offsetY">
        /// The offset's y position.
        /// </param>
        public void UpdateScrollOffset(double offsetX, double offsetY)
        {
            if (this._scrollViewer != null)
            {
                this._scrollViewer.ScrollToHorizontalOffset(offsetX);
                this._scrollViewer.ScrollToVerticalOffset(offsetY);
            }
        }

        /// <summary>
        /// Keeps the scroll bar offset properties in sync with the scroll viewer.
        /// </summary>
        /// <param name="sender">
        /// Event sender reference.
        /// </param>
        /// <param name="scrollChangedEventArgs">
        /// Event arguments for the event.
        /// </param>
        private void ScrollViewerOnScrollChanged(object sender, ScrollChangedEventArgs scrollChangedEventArgs)
        {
            if (scrollChangedEventArgs != null)
            {
                this.HorizontalScrollBarOffset = scrollChangedEventArgs.HorizontalOffset;
                this.VerticalScrollBarOffset = scrollChangedEventArgs.VerticalOffset;
            }
        }

        #endregion

        #region Framework and subscription member overrides

        /// <summary>
        /// Invoked whenever application code or internal processes (such as a rebuilding layout pass)
        /// call ApplyTemplate. In simplest terms, this means the method is called just before a UI
        /// element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Handlers are detached from the previous template's grid before the template parts
            // are looked up again. Otherwise re-templating would leave them attached twice.
            if (this._mouseHandler != null)
            {
                this._mouseHandler.MouseEnter -= new MouseEventHandler(this.OnDisplayControlMouseEnter);
                this._mouseHandler.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(this.OnDisplayControlPreviewMouseLeftButtonDown);
                this._mouseHandler.MouseLeftButtonDown -= new MouseButtonEventHandler(this.OnDisplayControlMouseLeftButtonDown);
                this._mouseHandler.MouseWheel -= new MouseWheelEventHandler(this.OnDisplayControlMouseWheel);
                this._mouseHandler.MouseLeftButtonUp -= new MouseButtonEventHandler(this.OnDisplayControlMouseLeftButtonUp);
                this._mouseHandler.MouseMove -= new MouseEventHandler(this.OnDisplayControlMouseMove);
                this._mouseHandler.MouseLeave -= new MouseEventHandler(this.OnDisplayControlMouseLeave);
            }

            this._scrollViewer = this.GetTemplateChild("PART_ScrollViewer") as ScrollViewer;
            this._mouseHandler = this.GetTemplateChild("PART_MouseHandler") as Grid;
            this._image = this.GetTemplateChild("PART_Image") as IMAQImage;
            this._roiSurface = this.GetTemplateChild("PART_ROISurface") as ItemsControl;
            this._imageOverlay = this.GetTemplateChild("PART_ImageOverlay") as Canvas;
            this._zoomSelectionCanvas = this.GetTemplateChild("PART_ZoomSelection") as Canvas;

            if (this._scrollViewer != null)
            {
                // Removing the handler before adding it keeps a repeated OnApplyTemplate from
                // subscribing twice to the same ScrollViewer.
                this._scrollViewer.ScrollChanged -= new ScrollChangedEventHandler(this.
                    ScrollViewerOnScrollChanged);
                this._scrollViewer.ScrollChanged += new ScrollChangedEventHandler(this.ScrollViewerOnScrollChanged);
            }

            if (this._mouseHandler != null)
            {
                this._mouseHandler.MouseEnter += new MouseEventHandler(this.OnDisplayControlMouseEnter);
                this._mouseHandler.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(this.OnDisplayControlPreviewMouseLeftButtonDown);
                this._mouseHandler.MouseLeftButtonDown += new MouseButtonEventHandler(this.OnDisplayControlMouseLeftButtonDown);
                this._mouseHandler.MouseWheel += new MouseWheelEventHandler(this.OnDisplayControlMouseWheel);
                this._mouseHandler.MouseLeftButtonUp += new MouseButtonEventHandler(this.OnDisplayControlMouseLeftButtonUp);
                this._mouseHandler.MouseMove += new MouseEventHandler(this.OnDisplayControlMouseMove);
                this._mouseHandler.MouseLeave += new MouseEventHandler(this.OnDisplayControlMouseLeave);
            }

            // Use LayoutTransform to scale control as this approach has minimal impact
            // on the UI layout engine in comparison to using RenderTransform
            if (this._image != null)
            {
                // ApplyZoom casts each LayoutTransform to ScaleTransform, so these assignments
                // must happen before any zoom is applied.
                this._image.LayoutTransform = new ScaleTransform();
            }

            if (this._roiSurface != null)
            {
                this._roiSurface.LayoutTransform = new ScaleTransform();
            }

            if (this._imageOverlay != null)
            {
                this._imageOverlay.LayoutTransform = new ScaleTransform();
            }

            if (this._zoomSelectionCanvas != null)
            {
                this._zoomSelectionCanvas.LayoutTransform = new ScaleTransform();
            }

            // Update the user interface
            if (this._image != null)
            {
                this._image.Source = null;
                // Zoom is reapplied using the stored scroll offsets, which restores the previous
                // view after re-templating.
                ApplyZoom(this, this.ZoomLevel, true);

                if (!String.IsNullOrEmpty(DisplayControlGUID))
                {
                    BitmapHelper.IDC_LockTerminal(DisplayControlGUID);
                    DFIRDoubleBufferImageSelector(this);
                    // If the selector found no image for this GUID, a new one is created so that
                    // the first render has a target.
                    if (IDCGUIDImagePtr == IntPtr.Zero)
                    {
                        BitmapHelper.IDC_CreateImage(DisplayControlGUID, ref IDCGUIDImagePtr);

                    }
                    // The refresh runs inside the terminal lock taken above. It uses RenderBitmap,
                    // which takes no lock of its own, so it does not lock twice.
                    this.RefreshDisplayControl();
                    BitmapHelper.IDC_UnLockTerminal(DisplayControlGUID);
                }
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// This function handles when the user-selected tool changes and correctly
        /// adjusts the dependency properties to enable default ROI creation and zoom
        /// in/out.
        /// </summary>
        /// <param name="d">
        /// Instance of the Dependency change event.
        /// </param>
        /// <param name="e">
        /// Defines reference to the actual event source.
        /// </param>
        public static void OnSelectedToolChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DisplayControl displayControl = (DisplayControl)d;

            switch ((ToolbarTool)e.NewValue)
            {
                case ToolbarTool.PointROI:
                case ToolbarTool.LineROI:
                case ToolbarTool.RectangleROI:
                case ToolbarTool.RotatedRectangleROI:
                case ToolbarTool.PolylineROI:
                case ToolbarTool.ClosedPolylineROI:
                case ToolbarTool.FreehandROI:
                case ToolbarTool.ClosedFreehandROI:
                case ToolbarTool.EllipseROI:
                case ToolbarTool.AnnulusROI:
                    displayControl.IsHoverSelectToolActive = true;
                    displayControl.IsClickSelectToolActive = false;
                    break;
                case ToolbarTool.Selection:
                    displayControl.IsHoverSelectToolActive = false;
                    displayControl.IsClickSelectToolActive = true;
                    break;
                case ToolbarTool.ZoomToOneHundred:
                    displayControl.ZoomLevel = 1;
                    displayControl.ZoomToFitModeActive = false;
                    displayControl.IsHoverSelectToolActive = false;
                    displayControl.IsClickSelectToolActive = false;
                    break;
                case ToolbarTool.ZoomToFit:
                    // The fit is applied once, and fit mode is left off, so later frames do not
                    // keep refitting.
                    displayControl.DoZoomToFit();
                    displayControl.ZoomToFitModeActive = false;
                    displayControl.IsHoverSelectToolActive = false;
                    displayControl.IsClickSelectToolActive = false;
                    break;
                case ToolbarTool.ZoomRectangularSelection:
                    displayControl.IsHoverSelectToolActive = false;
                    displayControl.IsClickSelectToolActive = false;
                    break;
                case ToolbarTool.ClearROI:
                    displayControl.DeleteAllROIs();
                    displayControl.IsHoverSelectToolActive = false;
                    displayControl.IsClickSelectToolActive = false;
                    break;
                case ToolbarTool.SaveImage:
                    // Saving reads the current image pointer. SaveImage returns without doing
                    // anything when that pointer is zero.
                    SaveImage(displayControl.IDCGUIDImagePtr);
                    displayControl.IsHoverSelectToolActive = false;
                    displayControl.IsClickSelectToolActive = false;
                    break;
                default:
                    displayControl.IsHoverSelectToolActive = false;
                    displayControl.IsClickSelectToolActive = false;
                    break;
            }
        }

        #endregion

        #region Control member overrides

        /// <summary>
        /// Event handler to signal the mouse has entered the display control.
        /// </summary>
        /// <param name="sender">
        /// Event sender reference.
        /// </param>
        /// <param name="e">
        /// Event arguments for the event.
        /// </param>
        private void OnDisplayControlMouseEnter(object sender, MouseEventArgs e)
        {
            this._isMouseCursorOutOfDisplayArea = false;

            // Toggle cursor based upon tool selected
            switch (SelectedTool)
            {
                case ToolbarTool.ZoomIn:
                    this.Cursor = ZoomInCursor;
                    break;
                case ToolbarTool.ZoomOut:
                    this.Cursor = ZoomOutCursor;
                    break;
                case ToolbarTool.Selection:
                    this.Cursor = Cursors.Arrow;
                    break;
                case ToolbarTool.Pan:
                    this.Cursor = OpenHandCursor;
                    break;
                case ToolbarTool.PointROI:
                case ToolbarTool.LineROI:
                case ToolbarTool.RectangleROI:
                case ToolbarTool.RotatedRectangleROI:
                case ToolbarTool.PolylineROI:
                case ToolbarTool.ClosedPolylineROI:
                case ToolbarTool.FreehandROI:
                case ToolbarTool.ClosedFreehandROI:
                case ToolbarTool.EllipseROI:
                case ToolbarTool.AnnulusROI:
                    this.Cursor = CrossHairCursor;
                    break;
                case ToolbarTool.ZoomRectangularSelection:
                    this.Cursor = ZoomRectangularSelectionCursor;
                    break;
                default:
                    this.Cursor = Cursors.Arrow;
                    break;
            }
        }

        /// <summary>
        /// Event handler to ingest and process mouse wheel events when
        /// the mouse is in the control. This function is invoked for the purposes
        /// of handling wheel events when the user is zooming image.
        /// </summary>
        /// <param name="sender">
        /// Event sender reference.
        /// </param>
        /// <param name="e">
        /// Event arguments for the event.
        /// </param>
        private void OnDisplayControlMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (SelectedTool == ToolbarTool.ZoomIn || SelectedTool == ToolbarTool.ZoomOut)
            {
                if (e.Delta > 0)
                {
                    ZoomLevel = CalculateNextZoomInStep(ZoomLevel);
                    CenterViewerAroundPoint(CursorPosition);
                }
                else if (e.Delta < 0)
                {
                    ZoomLevel = CalculateNextZoomOutStep(ZoomLevel);
                    CenterViewerAroundPoint(CursorPosition);
                }

                // Any wheel zoom leaves fit mode, because otherwise the next frame would undo the
                // user's zoom. The event is marked handled so the ScrollViewer does not also
                // scroll.
                ZoomToFitModeActive = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Event handler to process mouse button release events
        /// when clicking is finished. This function is invoked
        /// for the purposes of panning the image area and finalizing
        /// zoom rectangle operations.
        /// </summary>
        /// <param name="sender">
        /// Event sender reference.
        /// </param>
        /// <param name="e">
        /// Event arguments for the event.
        /// </param>
        private void OnDisplayControlMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (SelectedTool == ToolbarTool.Pan)
            {
                this.Cursor = OpenHandCursor;
                this._mouseHandler.ReleaseMouseCapture();
            }

            if (SelectedTool == ToolbarTool.ZoomRectangularSelection)
            {
                ////end zoom rectangle
                if (this._zoomSelectionCanvas != null && this._zoomSelectionCanvas.Children.Count > 0)
                {
                    this._zoomSelectionCanvas.Children.Clear();
                }

                // The rectangle is measured in image coordinates, since CursorPosition is relative
                // to the scaled image.
                double width = Math.Abs(this._zoomSelectionStart.X - this._zoomSelectionEnd.X);
                double height = Math.Abs(this._zoomSelectionStart.Y - this._zoomSelectionEnd.Y);

                // A zero-width or zero-height drag, such as a plain click, would divide by zero,
                // so it leaves the zoom unchanged.
                if (width != 0 && height != 0)
                {
                    Point center = new Point(
                        (this._zoomSelectionStart.X + this._zoomSelectionEnd.X) / 2.0,
                        (this._zoomSelectionStart.Y + this._zoomSelectionEnd.Y) / 2.0);

                    double zoomX = this._scrollViewer.ViewportWidth / width;
                    double zoomY = this._scrollViewer.ViewportHeight / height;
                    // The smaller ratio keeps the whole selection visible. For example, a 800x600
                    // viewport with a 200x100 selection gives min(4, 6) = 4.
                    this.ZoomLevel = Math.Min(zoomX, zoomY);
                    // Scrolling after the zoom has been set centres the selection. The offset is
                    // the centre scaled by the new zoom minus half the viewport.
                    this._scrollViewer.ScrollToHorizontalOffset((center.X * this.ZoomLevel) - (this._scrollViewer.ViewportWidth / 2.0));
                    this._scrollViewer.ScrollToVerticalOffset((center.Y * this.ZoomLevel) - (this._scrollViewer.ViewportHeight / 2.0));
                }

                this._mouseHandler.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// Event handler to ingest and process mouse button down events.
        /// This function is invoked for the purposes of zooming operations,
        /// drawing new ROIs, and preparing for a rectangle zooming operation.
        /// </summary>
        /// <param name="sender">
        /// Event sender reference.
        /// </param>
        /// <param name="e">
        /// Event arguments for the event.
        /// </param>
        private void OnDisplayControlPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // All template parts must be present, and the image must have been laid out, before
            // any tool acts.
            if (_mouseHandler is null || _scrollViewer is null) return;
            if (this._image == null
                || this._image.ActualWidth == 0
                || this._image.ActualHeight == 0)
            {
                return;
            }
            // Clicks that land directly on the handler grid mean empty image area. Clicks on child
            // elements, such as ROIs, get only zoom and pan handling in the else branch.
            if (e.OriginalSource == this._mouseHandler)
            {
                if (this.IsClickSelectToolActive)
                {
                    // Clear previous selections
                    foreach (ROIElement roi in ROIGroup)
                    {
                        roi.CurrentState = ROIElement.State.Normal;
                    }
                }

                switch (SelectedTool)
                {
                    case ToolbarTool.ZoomIn:
                        this.ZoomLevel = CalculateNextZoomInStep(this.ZoomLevel);
                        CenterViewerAroundPoint(CursorPosition);
                        this.ZoomToFitModeActive = false;
                        break;
                    case ToolbarTool.ZoomOut:
                        this.ZoomLevel = CalculateNextZoomOutStep(this.ZoomLevel);
                        CenterViewerAroundPoint(CursorPosition);
                        this.ZoomToFitModeActive = false;
                        break;
                    case ToolbarTool.ZoomToOneHundred:
                        this.ZoomLevel = 1.0;
                        CenterViewerAroundPoint(CursorPosition);
                        this.ZoomToFitModeActive = false;
                        break;
                    case ToolbarTool.ZoomToFit:
                        double zoomToFitFactor = CalculateZoomToFit();
                        if (zoomToFitFactor > 0)
                        {
                            this.ZoomLevel = zoomToFitFactor;
                            CenterViewerAroundPoint(CursorPosition);
                            this.ZoomToFitModeActive = false;
                        }
                        break;
                    case ToolbarTool.ZoomRectangularSelection:
                        this._zoomSelectionStart = CursorPosition;
                        this._zoomSelectionEnd = CursorPosition;
                        this.ZoomToFitModeActive = false;
                        this._mouseHandler.CaptureMouse();
                        break;
                    case ToolbarTool.Pan:
                        this._prevPanPoint = Mouse.GetPosition(this._scrollViewer);
                        this.Cursor = ClosedHandCursor;
                        this._mouseHandler.CaptureMouse();
                        break;

                    // These are new ROI creation tools
                    // Note, each new ROI creation should clear all previous ones first!
                    case ToolbarTool.LineROI:
                        // Holding Ctrl keeps the existing ROIs, so a new shape is added to them
                        // instead of replacing them. The clear raises no delete event.
                        if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
                        {
                            this.DeleteAllROIsNoEvent();
                        }

                        StartDrawingLineROI();
                        break;
                    case ToolbarTool.PointROI:
                        if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
                        {
                            this.DeleteAllROIsNoEvent();
                        }

                        StartDrawingPointROI();
                        break;
                    case ToolbarTool.RectangleROI:
                        if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
                        {
                            this.DeleteAllROIsNoEvent();
                        }

                        StartDrawingRectangleROI();
                        break;
                    case ToolbarTool.PolylineROI:
                        if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
                        {
                            this.DeleteAllROIsNoEvent();
                        }

                        StartDrawingPolylineROI(false);
                        break;
                    case ToolbarTool.ClosedPolylineROI:
                        if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
                        {
                            this.DeleteAllROIsNoEvent();
                        }

                        StartDrawingPolylineROI(true);
                        break;
                    case ToolbarTool.FreehandROI:
                        if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
                        {
                            this.DeleteAllROIsNoEvent();
                        }

                        StartDrawingFreehandROI(false);
                        break;
                    case ToolbarTool.ClosedFreehandROI:
                        if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
                        {
                            this.DeleteAllROIsNoEvent();
                        }

                        this.StartDrawingFreehandROI(true);
                        break;
                    case ToolbarTool.EllipseROI:
                        if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
                        {
                            this.DeleteAllROIsNoEvent();
                        }

                        StartDrawingEllipseROI();
                        break;
                    case ToolbarTool.RotatedRectangleROI:
                        if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
                        {
                            this.DeleteAllROIsNoEvent();
                        }

                        StartDrawingRotatedRectangleROI();
                        break;
                    case ToolbarTool.AnnulusROI:
                        if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
                        {
                            this.DeleteAllROIsNoEvent();
                        }

                        StartDrawingAnnulusROI();
                        break;
                    default:
                        break;
                }
            }
            else
            {
                switch (SelectedTool)
                {
                    case ToolbarTool.ZoomIn:
                        this.ZoomLevel = CalculateNextZoomInStep(this.ZoomLevel);
                        CenterViewerAroundPoint(CursorPosition);
                        this.ZoomToFitModeActive = false;
                        break;
                    case ToolbarTool.ZoomOut:
                        this.ZoomLevel = CalculateNextZoomOutStep(this.ZoomLevel);
                        CenterViewerAroundPoint(CursorPosition);
                        this.ZoomToFitModeActive = false;
                        break;
                    case ToolbarTool.ZoomToOneHundred:
                        this.ZoomLevel = 1.0;
                        CenterViewerAroundPoint(CursorPosition);
                        this.ZoomToFitModeActive = false;
                        break;
                    case ToolbarTool.ZoomToFit:
                        double zoomToFitFactor = CalculateZoomToFit();
                        if (zoomToFitFactor > 0)
                        {
                            this.ZoomLevel = zoomToFitFactor;
                            CenterViewerAroundPoint(CursorPosition);
                            this.ZoomToFitModeActive = false;
                        }
                        break;
                    case ToolbarTool.Pan:
                        this._prevPanPoint = Mouse.GetPosition(this._scrollViewer);
                        this.Cursor = ClosedHandCursor;
                        this._mouseHandler.CaptureMouse();
                        break;
                    default:
                        break;
                }
            }

            // Double-clicks are consumed except by the polyline tools. Those tools need the second
            // click, presumably to finish the shape in ROIElement handlers.
            if (e.ClickCount >= 2 && (SelectedTool != ToolbarTool.PolylineROI && SelectedTool != ToolbarTool.ClosedPolylineROI))
            {
                // Preempt tunneling events by ROI items (e.g. Mouse Down). This event handler need not continue
                e.Handled = true;
            }
        }

        /// <summary>
        /// Event handler to ingest and process mouse button down events.
        /// This function exists for the intent of post processing of click events.
        /// </summary>
        /// <param name="sender">
        /// Event sender reference.
        /// </param>
        /// <param name="e">
        /// Event arguments for the event.
        /// </param>
        private void OnDisplayControlMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IsClickSelectToolActive)
            {
                UpdateImageInformationText();
            }
        }
        /// <summary>
        /// Event handler to ingest and process mouse move events.
        /// This function is invoked for the purposes of panning the image area,
        /// performing a zoom selection, and releasing mouse capture after drawing
        /// a ROI.
        /// </summary>
        /// <param name="sender">
        /// Event sender reference.
        /// </param>
        /// <param name="e">
        /// Event arguments for the event.
        /// </param>
        private void OnDisplayControlMouseMove(object sender, MouseEventArgs e)
        {
            this._isMouseCursorOutOfDisplayArea = false;

            if (this._mouseHandler == null || this._scrollViewer == null || this._image == null)
            {
                return;
            }

            // SetCurrentValue updates the position without replacing any binding a consumer has
            // set on CursorPosition.
            this.SetCurrentValue(CursorPositionProperty, Mouse.GetPosition(this._image));

            if (this._mouseHandler.IsMouseCaptured)
            {
                if (SelectedTool == ToolbarTool.Pan)
                {
                    Point prevPoint = this._prevPanPoint;
                    Point curr = Mouse.GetPosition(this._scrollViewer);
                    // The pan delta is measured in ScrollViewer coordinates and subtracted, so the
                    // content follows the drag direction.
                    double dx = curr.X - prevPoint.X;
                    double dy = curr.Y - prevPoint.Y;
                    this._scrollViewer.ScrollToHorizontalOffset(this._scrollViewer.HorizontalOffset - dx);
                    this._scrollViewer.ScrollToVerticalOffset(this._scrollViewer.VerticalOffset - dy);
                    // The previous point is advanced every move, so each delta is incremental
                    // rather than measured from the start of the drag.
                    this._prevPanPoint = curr;
                }

                if (SelectedTool == ToolbarTool.ZoomRectangularSelection
                    && this._zoomSelectionCanvas != null)
                {
                    if (this._zoomSelectionCanvas.Children.Count > 0)
                    {
                        this._zoomSelectionCanvas.Children.Clear();
                    }

                    // The selection canvas is scaled by the zoom, so dividing by it keeps the
                    // dashed border about one screen pixel wide at any zoom.
                    double desiredThickness = 1.0 / this.ZoomLevel;

                    this._zoomSelectionEnd = CursorPosition;
                    
                    Pen penBorder = new Pen(
                        Brushes.Magenta,
                        desiredThickness) { DashStyle = DashStyles.Dash };

                    SolidColorBrush brushFill = new SolidColorBrush(Color.FromArgb(100, 255, 255, 0));

                    DrawingVisual visual = new DrawingVisual();
                    DrawingContext context = visual.RenderOpen();
                    Point origPoint = new Point(this._zoomSelectionStart.X, this._zoomSelectionStart.Y);
                    Point endPoint = new Point(this._zoomSelectionEnd.X, this._zoomSelectionEnd.Y);
                    Rect rect = new Rect(origPoint, endPoint);
                    
                    context.DrawRectangle(
                        brushFill,
                        penBorder,
                        rect);

                    context.Close();

                    this._zoomSelectionCanvas.Children.Add(
                        new BitmapHelper.VisualHost
                        {
                            Visual = visual
                        });
                }
            }

            if (this.IsHoverSelectToolActive || this.IsClickSelectToolActive)
            {
                // Auto-scrolling happens only while something, such as an ROI being drawn or
                // dragged, holds mouse capture.
                if (Mouse.Captured != null)
                {
                    Point scrollMousePos = Mouse.GetPosition(this._scrollViewer);
                    double scrollSpeed = 1;
                    // The edge zone is 3% of the viewer size. For example, a 500-wide viewer gives
                    // floor(15) = 15 px.
                    double horizontalBorder = Math.Floor(0.03 * this._scrollViewer.ActualWidth);
                    double verticalBorder = Math.Floor(0.03 * this._scrollViewer.ActualHeight);

                    double leftEdgeOfScrollDist = horizontalBorder;
                    // The right edge leaves out the vertical scrollbar's width. The bottom edge
                    // does not leave out the horizontal scrollbar.
                    double rightEdgeOfScrollDist = this._scrollViewer.ActualWidth - SystemParameters.VerticalScrollBarWidth - horizontalBorder;
                    double topEdgeOfScrollDist = verticalBorder;
                    double bottomEdgeOfScrollDist = this._scrollViewer.ActualHeight - verticalBorder;

                    if (scrollMousePos.X < leftEdgeOfScrollDist)
                    {
                        // Past three border widths outside the edge, scrolling speeds up by one
                        // step for every 14 px further out. For example, 28 px beyond gives
                        // floor(1 + 2) = 3 px per move. Inside that distance it scrolls 1 px per
                        // move.
                        double expGreaterBorder = (0 - leftEdgeOfScrollDist * 3);
                        if (scrollMousePos.X < expGreaterBorder)
                        {
                            double distance = expGreaterBorder - scrollMousePos.X;
                            double finalScrollSpeed = Math.Floor(scrollSpeed + (distance / 14));
                            this._scrollViewer.ScrollToHorizontalOffset(this._scrollViewer.HorizontalOffset - finalScrollSpeed);
                        }
                        else
                        {
                            this._scrollViewer.ScrollToHorizontalOffset(this._scrollViewer.HorizontalOffset - scrollSpeed);
                        }
                    }
                    else if (scrollMousePos.X > rightEdgeOfScrollDist)
                    {
                        double expGreaterBorder = (this._scrollViewer.ActualWidth - SystemParameters.VerticalScrollBarWidth + horizontalBorder * 3);
                        if (scrollMousePos.X > expGreaterBorder)
                        {
                            double distance = scrollMousePos.X - expGreaterBorder;
                            double finalScrollSpeed = Math.Floor(scrollSpeed + (distance / 14));
                            this._scrollViewer.ScrollToHorizontalOffset(this._scrollViewer.HorizontalOffset + finalScrollSpeed);
                        }
                        else
                        {
                            this._scrollViewer.ScrollToHorizontalOffset(this._scrollViewer.HorizontalOffset + scrollSpeed);
                        }
                    }

                    if (scrollMousePos.Y < topEdgeOfScrollDist)
                    {
                        double expGreaterBorder = (0 - topEdgeOfScrollDist * 3);
                        if (scrollMousePos.Y < expGreaterBorder)
                        {
                            double distance = expGreaterBorder - scrollMousePos.Y;
                            double finalScrollSpeed = Math.Floor(scrollSpeed + (distance / 14));
                            this._scrollViewer.ScrollToVerticalOffset(this._scrollViewer.VerticalOffset - finalScrollSpeed);
                        }
                        else
                        {
                            this._scrollViewer.ScrollToVerticalOffset(this._scrollViewer.VerticalOffset - scrollSpeed);
                        }
                    }
                    else if (scrollMousePos.Y > bottomEdgeOfScrollDist)
                    {
                        double expGreaterBorder = (this._scrollViewer.ActualHeight - SystemParameters.HorizontalScrollBarHeight + verticalBorder * 3);
                        if (scrollMousePos.Y > expGreaterBorder)
                        {
                            double distance = scrollMousePos.Y - expGreaterBorder;
                            double finalScrollSpeed = Math.Floor(scrollSpeed + (distance / 14));
                            this._scrollViewer.ScrollToVerticalOffset(this._scrollViewer.VerticalOffset + finalScrollSpeed);
                        }
                        else
                        {
                            this._scrollViewer.ScrollToVerticalOffset(this._scrollViewer.VerticalOffset + scrollSpeed);
                        }
                    }
                }
            }

            UpdateImageInformationText();
        }

        /// <summary>
        /// Event handler to ingest and process mouse leave events.
        /// This function exists for intent of administering when a mouse 
        /// coordinate is outside the display control window but predicately 
        /// inside an image area.
        /// </summary>
        /// <param name="sender">
        /// Event sender reference.
        /// </param>
        /// <param name="e">
        /// Event arguments for the event.
        /// </param>
        private void OnDisplayControlMouseLeave(object sender, MouseEventArgs e)
        {
            this._isMouseCursorOutOfDisplayArea = true;
            this.UpdateImageInformationText();
        }

        /// <summary>
        /// This method scrolls the scroll bars so that the clicked mouse position
        /// satisfies the supplied location to be viewable.
        /// </summary>
        /// <param name="center">
        /// Specifies a presumably inside of the bounds of an image area coordinate
        /// to be viewable.
        /// </param>
        private void CenterViewerAroundPoint(Point center)
        {
            if (this._scrollViewer != null)
            {
                // The content point under the mouse stays under the mouse after a zoom change. Its
                // scaled position minus the mouse position in the viewer gives the new offset.
                this._scrollViewer.ScrollToHorizontalOffset((center.X * this.ZoomLevel) - Mouse.GetPosition(this._scrollViewer).X);
                this._scrollViewer.ScrollToVerticalOffset((center.Y * this.ZoomLevel) - Mouse.GetPosition(this._scrollViewer).Y);
            }
        }

        /// <summary>
        /// Responds to ZoomLevel property changes on UIElements and warn
        /// ScrollViewer of scale and size changes.  This function exists because
        /// there's no property change callback reference.
        /// </summary>
        /// <param name="d">
        /// Object instance where dependency exists.
        /// </param>
        /// <param name="e">
        /// Dependency event reference.
        /// </param>
        private static void OnZoomLevelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DisplayControl dc = (DisplayControl)d;
            double zoomValue = (double)e.NewValue;
            ApplyZoom(dc, zoomValue);
        }

        /// <summary>
        /// Apply zoom functionality.
        /// </summary>
        /// <param name="dc">
        /// Instance of DisplayControl.
        /// </param>
        /// <param name="zoomValue">
        /// Value of zoom.
        /// </param>
        /// <param name="useScrollbarOffset">
        /// Bool to decide whether to use scroll bar offset or not.
        /// </param>
        private static void ApplyZoom(DisplayControl dc, double zoomValue, bool useScrollbarOffset = false)
        {
            if (dc._image != null)
            {
                ScaleTransform scaleTransform = (ScaleTransform)dc._image.LayoutTransform;
                scaleTransform.ScaleX = zoomValue;
                scaleTransform.ScaleY = zoomValue;
                // At 2x zoom and above, nearest-neighbour scaling is used so that individual
                // pixels stay crisp. Below 2x, smoothing is used.
                if (zoomValue >= 2)
                {
                    RenderOptions.SetBitmapScalingMode(dc._image, BitmapScalingMode.NearestNeighbor);
                }
                else
                {
                    RenderOptions.SetBitmapScalingMode(dc._image, BitmapScalingMode.HighQuality);
                }
            }

            if (dc._roiSurface != null)
            {
                ScaleTransform scaleTransform = (ScaleTransform)dc._roiSurface.LayoutTransform;
                scaleTransform.ScaleX = zoomValue;
                scaleTransform.ScaleY = zoomValue;
            }

            if (dc._zoomSelectionCanvas != null)
            {
                ScaleTransform scaleTransform = (ScaleTransform)dc._zoomSelectionCanvas.LayoutTransform;
                scaleTransform.ScaleX = zoomValue;
                scaleTransform.ScaleY = zoomValue;
            }

            if (dc._imageOverlay != null)
            {
                ScaleTransform scaleTransform = (ScaleTransform)dc._imageOverlay.LayoutTransform;
                scaleTransform.ScaleX = zoomValue;
                scaleTransform.ScaleY = zoomValue;
                // update overlays
                if (dc._imageOverlay != null && zoomValue < 1)
                {
                    // read lock on the sub-image
                    if (BitmapHelper.ReadLockOnImage(dc.IDCGUIDImagePtr) == 1)
                    {
                        BitmapHelper.UnlockReadLockOnImage(dc.IDCGUIDImagePtr);
                    }
                    else
                    {
                        IntPtr outputData = IntPtr.Zero;
                        Int32 numOfOverlays = 0;

                        ImageInfo desiredInformation = new ImageInfo();
                        BitmapHelper.GetIMAQImageInfo(
                            dc.IDCGUIDImagePtr,
                            ref desiredInformation,
                            ref outputData,
                            ref numOfOverlays);

                        if (dc._imageOverlay.Children.Count > 0)
                        {
                            dc._imageOverlay.Children.Clear();
                        }

                        if (numOfOverlays > 0)
                        {
                            BitmapHelper helper = new BitmapHelper();

                            helper.NumOfOverlays = numOfOverlays;
                            helper.NgOverlay = outputData;

                            DrawingVisual overlayVisual = helper.DrawOverlays(dc.ZoomLevel);

                            dc._imageOverlay.Children.Add(
                                new BitmapHelper.VisualHost
                                {
                                    Visual = overlayVisual
                                });
                        }

                        // Each branch releases the read lock once.
                        BitmapHelper.UnlockReadLockOnImage(dc.IDCGUIDImagePtr);
                    }
                }
            }
            dc.UpdateImageInformationText();
            // always update scroll position to prevent weird blank spots from appearing
            if (useScrollbarOffset && dc._scrollViewer != null)
            {
                dc._scrollViewer.ScrollToHorizontalOffset(dc.HorizontalScrollBarOffset);
                dc._scrollViewer.ScrollToVerticalOffset(dc.VerticalScrollBarOffset);
            }
        }

        /// <summary>
        /// This private helper method calculates the zoom factor needed
        /// to cause the image to fit in the image window.
        /// </summary>
        /// <returns>
        /// Returns the zoom factor double, or 1 when the factor cannot be
        /// computed because the widget dimensions are unknown.
        /// </returns>
        private double CalculateZoomToFit()
        {
            if (this._scrollViewer == null
                || this._scrollViewer.ViewportWidth == 0
                || this._scrollViewer.ViewportHeight == 0
                || this._image == null
                || this._image.ActualWidth == 0
                || this._image.ActualHeight == 0)
            {
                // 1 is returned, meaning 100%, when sizes are not yet known. Callers check for a
                // value greater than 0, so this case applies 1x.
                return 1;
            }

            double zoomX = this._scrollViewer.ViewportWidth / this._image.ActualWidth;
            double zoomY = this._scrollViewer.ViewportHeight / this._image.ActualHeight;
            return Math.Min(zoomX, zoomY);
        }

        /// <summary>
        /// This private helper method calculates the next larger zoom step based
        /// upon the current zoom factor.
        /// </summary>
        /// <param name="zoomFactor">
        /// Current zoom factor double.
        /// </param>
        /// <returns>
        /// Returns zoom factor double.
        /// </returns>
        private static double CalculateNextZoomInStep(double zoomFactor)
        {
            if (zoomFactor >= 1)
            {
                // At 1x and above, steps are whole numbers. For example, 1 gives 2, and 2.4 gives
                // 3.
                return Math.Floor(zoomFactor + 1);
            }
            else if (zoomFactor > 0.5)
            {
                // Any zoom between 0.5 (exclusive) and 1 steps straight up to 1x.
                return 1;
            }
            else if (zoomFactor > 0)
            {
                int nominator = 1;
                // Below 0.5, steps follow 1/n. For example, 0.25 gives n = 4 and returns 1/3. A
                // zoom of 0.4 truncates n to 2 and gives 1/1 = 1.
                int denom = (int)(1.0 / zoomFactor);

                denom = denom - 1;
                return nominator / (double)denom;
            }
            else
            {
                // A non-positive zoom resets to 0.05.
                return .05;
            }
        }

        /// <summary>
        /// This private helper method calculates the next smaller zoom step based
        /// upon the current zoom factor.
        /// </summary>
        /// <param name="zoomFactor">
        /// Current zoom factor double.
        /// </param>
        /// <returns>
        /// Returns zoom factor double.
        /// </returns>
        private static double CalculateNextZoomOutStep(double zoomFactor)
        {
            if (zoomFactor > 1)
            {
                // Above 1x, the step goes down to the next lower whole number. For example, 3
                // gives 2, and 2.5 gives 2.
                return Math.Ceiling(zoomFactor - 1);
            }
            else if (zoomFactor > 0)
            {
                int nominator = 1;
                // At or below 1x, the step moves to the next smaller 1/n. For example, 1 gives
                // 1/2, and 0.5 gives 1/3.
                int denom = (int)(1.0 / zoomFactor);
                denom = denom + 1;
                return nominator / (double)denom;
            }
            else
            {
                return .05;
            }
        }

        /// <summary>
        /// This function computes the zoom to fit value and
        /// updates the zoom level property when necessary.
        /// </summary>
        public void DoZoomToFit()
        {
            // Nothing changes until both the image and the viewport have a laid-out size.
            if (_image == null
                || this._image.ActualWidth == 0
                || this._image.ActualHeight == 0
                || this._scrollViewer == null
                || this._scrollViewer.ViewportHeight == 0
                || this._scrollViewer.ViewportWidth == 0)
            {
                return;
            }

            var factor = this.CalculateZoomToFit();
            if (factor > 0)
            {
                this.ZoomLevel = factor;
            }
            else if (factor == 0)
            {
                // A factor of 0, which is not reachable after the guards above, would fall back to
                // 50%.
                this.ZoomLevel = 0.5;
            }
        }

        /// <summary>
        /// This function computes the zoom to fit value and
        /// updates the zoom level property when necessary.
        /// </summary>
        private void DoZoomToFit(int imgWidth, int imgHeight)
        {
            if (this._scrollViewer == null
                || this._scrollViewer.ViewportWidth == 0
                || this._scrollViewer.ViewportHeight == 0
                || imgWidth == 0
                || imgHeight == 0)
            {
                return;
            }

            double zoomX = this._scrollViewer.ViewportWidth / imgWidth;
            double zoomY = this._scrollViewer.ViewportHeight / imgHeight;
            double factor = Math.Min(zoomX, zoomY);

            if (factor > 0)
            {
                // The overlays are marked as handled only if the zoom really changes to below 1,
                // where ApplyZoom redraws them. Otherwise the frame path must redraw them itself.
                if (this.ZoomLevel != factor && factor < 1)
                {
                    this._isOverlayDrawnOnZoomChange = true;
                }
                else
                {
                    this._isOverlayDrawnOnZoomChange = false;
                }

                this.ZoomLevel = factor;
            }
        }

        /// <summary>
        /// This helper function sets the binding between this control and the
        /// specified dependency object and its property. This function is useful
        /// to both Legacy ROI and non Legacy ROI dependency properties corresponding
        /// to the same function.
        /// </summary>
        /// <param name="sourcePathName">
        /// Dependency source name property as defined in the upper input control.
        /// </param>
        /// <param name="targetObject">
        /// Dependency target Dependency Object.
        /// </param>
        /// <param name="targetDp">
        /// Dependency target Dependency property.
        /// </param>
        private void SetBindingToThis(string sourcePathName, DependencyObject targetObject, DependencyProperty targetDp)
        {
            var bindCheck = new Binding(sourcePathName);
            bindCheck.Source = this;

            BindingOperations.SetBinding(targetObject, targetDp, bindCheck);
        }
        private void SetAllROIBindings(DependencyObject roi)
        {
            // Each new ROI is bound to the control's zoom, grid, bounds, tool flags and brush, so
            // later changes reach every ROI.
            this.SetBindingToThis(ZoomLevelProperty.Name, roi, ROIElement.ZoomLevelProperty);
            this.SetBindingToThis(ROIGridSizeXProperty.Name, roi, ROIElement.ROIGridSizeXProperty);
            this.SetBindingToThis(ROIGridSizeYProperty.Name, roi, ROIElement.ROIGridSizeYProperty);
            this.SetBindingToThis(XBoundProperty.Name, roi, ROIElement.XBoundProperty);
            this.SetBindingToThis(YBoundProperty.Name, roi, ROIElement.YBoundProperty);
            this.SetBindingToThis(IsHoverSelectToolActiveProperty.Name, roi, ROIElement.IsHoverSelectToolActiveProperty);
            this.SetBindingToThis(IsClickSelectToolActiveProperty.Name, roi, ROIElement.IsClickSelectToolActiveProperty);
            this.SetBindingToThis(ROINormalBrushProperty.Name, roi, ROIElement.NormalBorderProperty);
        }

        /// <summary>
        /// This function creates a point ROI and adds it to the visible display.
        /// </summary>
        private void StartDrawingPointROI()
        {
            if (this._image == null || this.ROIGroup.Count >= this.MaxContourCount)
            {
                return;
            }

            PointROI newROI = new PointROI();
            newROI.CurrentState = ROIElement.State.Creation;

            // The following bindings constrain the ROI within the desired behavior
            this.SetAllROIBindings(newROI);

            // The bounds are refreshed from the image's layout size each time a new ROI is
            // started.
            this.XBound = (uint)this._image.ActualWidth;
            this.YBound = (uint)this._image.ActualHeight;
            newROI.Position = ROICalculations.SnapAndCoerceToImageBounds(
                                    CursorPosition,
                                    this.ROIGridSizeX,
                                    this.ROIGridSizeY,
                                    this.XBound,
                                    this.YBound);

            newROI.LastROIDrawEvent += new EventHandler<LastEventArgs>(this.OnGetLastDrawEventUpdated);
            ROIGroup.Add(newROI);
            // Capturing the mouse lets the new ROI receive the drag that follows the click.
            newROI.CaptureMouse();
        }

        /// <summary>
        /// This function creates a line ROI and adds it to the visible display
        /// and captures the mouse for on screen dragging.
        /// </summary>
        private void StartDrawingLineROI()
        {
            if (this._image == null || this.ROIGroup.Count >= this.MaxContourCount)
            {
                return;
            }

            LineROI newROI = new LineROI();
            newROI.CurrentState = ROIElement.State.Creation;

            // The following bindings constrain the ROI within the desired behavior
            this.SetAllROIBindings(newROI);

            this.XBound = (uint)this._image.ActualWidth;
            this.YBound = (uint)this._image.ActualHeight;
            Point coercedLocation = ROICalculations.SnapAndCoerceToImageBounds(
                                        CursorPosition,
                                        this.ROIGridSizeX,
                                        this.ROIGridSizeY,
                                        this.XBound - 1,
                                        this.YBound - 1);

            newROI.StartPoint = coercedLocation;
            newROI.EndPoint = coercedLocation;

            newROI.LastROIDrawEvent += new EventHandler<LastEventArgs>(this.OnGetLastDrawEventUpdated);
            ROIGroup.Add(newROI);
            newROI.CaptureMouse();
        }

        /// <summary>
        /// This function creates a rectangle ROI and adds it to the visible display
        /// and captures the mouse for on screen dragging.
        /// </summary>
        private void StartDrawingRectangleROI()
        {
            if (this._image == null || this.ROIGroup.Count >= this.MaxContourCount)
            {
                return;
            }

            RectangleROI newROI = new RectangleROI();
            newROI.CurrentState = ROIElement.State.Creation;

            // The following bindings constrain the ROI within the desired behavior
            this.SetAllROIBindings(newROI);

            this.XBound = (uint)this._image.ActualWidth;
            this.YBound = (uint)this._image.ActualHeight;
            Point coercedLocation = ROICalculations.SnapAndCoerceToImageBounds(
                                        CursorPosition,
                                        this.ROIGridSizeX,
                                        this.ROIGridSizeY,
                                        this.XBound,
                                        this.YBound);

            newROI.TopLeft = coercedLocation;
            newROI.BottomRight = coercedLocation;

            newROI.LastROIDrawEvent += new EventHandler<LastEventArgs>(this.OnGetLastDrawEventUpdated);
            ROIGroup.Add(newROI);
            newROI.CaptureMouse();
        }

        /// <summary>
        /// This function creates a polyline ROI given isClosed
        /// and adds it to the visible display and captures
        /// the mouse for on screen dragging.
        /// </summary>
        /// <param name="isClosed">
        /// Indicates the polyline shape.
        /// </param>
        private void StartDrawingPolylineROI(bool isClosed)
        {
            if (this._image == null || this.ROIGroup.Count >= this.MaxContourCount)
            {
                return;
            }

            PolylineROI newROI = new PolylineROI();
            newROI.CurrentState = ROIElement.State.Creation;

            // The following bindings constrain the ROI within the desired behavior
            this.SetAllROIBindings(newROI);

            this.XBound = (uint)this._image.ActualWidth;
            this.YBound = (uint)this._image.ActualHeight;
            Point coercedLocation = ROICalculations.SnapAndCoerceToImageBounds(
                                        CursorPosition,
                                        this.ROIGridSizeX,
                                        this.ROIGridSizeY,
                                        this.XBound - 1,
                                        this.YBound - 1);

            newROI.Points[0] = coercedLocation;
            newROI.Points[1] = coercedLocation;
            newROI.ClosedShape = isClosed;

            newROI.LastROIDrawEvent += new EventHandler<LastEventArgs>(this.OnGetLastDrawEventUpdated);
            ROIGroup.Add(newROI);
            newROI.CaptureMouse();
        }

        /// <summary>
        /// This function creates a freehand ROI given isClosed
        /// and adds it to the visible display and captures
        /// the mouse for on screen dragging.
        /// </summary>
        private void StartDrawingFreehandROI(bool isClosed)
        {
            if (this._image == null || this.ROIGroup.Count >= this.MaxContourCount)
            {
                return;
            }

            FreehandROI newROI = new FreehandROI();
            newROI.CurrentState = ROIElement.State.Creation;

            // The following bindings constrain the ROI within the desired behavior
            this.SetAllROIBindings(newROI);

            this.XBound = (uint)this._image.ActualWidth;
            this.YBound = (uint)this._image.ActualHeight;
            Point coercedLocation = ROICalculations.SnapAndCoerceToImageBounds(
                                        CursorPosition,
                                        this.ROIGridSizeX,
                                        this.ROIGridSizeY,
                                        this.XBound - 1,
                                        this.YBound - 1);
            newROI.Points[0] = coercedLocation;

            newROI.ClosedShape = isClosed;

            newROI.LastROIDrawEvent += new EventHandler<LastEventArgs>(this.OnGetLastDrawEventUpdated);
            ROIGroup.Add(newROI);
            newROI.CaptureMouse();
        }

        /// <summary>
        /// This function creates a ROI ellipse and adds it to the visible display
        /// and captures the mouse for on screen dragging.
        /// </summary>
        private void StartDrawingEllipseROI()
        {
            if (this._image == null || this.ROIGroup.Count >= this.MaxContourCount)
            {
                return;
            }

            EllipseROI newROI = new EllipseROI();
            newROI.CurrentState = ROIElement.State.Creation;

            // The following bindings constrain the ROI within the desired behavior
            this.SetAllROIBindings(newROI);

            this.XBound = (uint)this._image.ActualWidth;
            this.YBound = (uint)this._image.ActualHeight;
            Point coercedLocation = ROICalculations.SnapAndCoerceToImageBounds(
                                        CursorPosition,
                                        this.ROIGridSizeX,
                                        this.ROIGridSizeY,
                                        this.XBound,
                                        this.YBound);
            newROI.Center = coercedLocation;

            ////  Setting radius to zero reflects intended behavior
            newROI.RadiusX = 0;
            newROI.RadiusY = 0;

            newROI.LastROIDrawEvent += new EventHandler<LastEventArgs>(this.OnGetLastDrawEventUpdated);
            ROIGroup.Add(newROI);
            newROI.CaptureMouse();
        }

        /// <summary>
        /// This function creates a ROI rotated rectangle and adds it to the visible display
        /// and captures the mouse for on screen dragging.
        /// </summary>
        private void StartDrawingRotatedRectangleROI()
        {
            if (this._image == null || this.ROIGroup.Count >= this.MaxContourCount)
            {
                return;
            }

            RotatedRectangleROI newROI = new RotatedRectangleROI();
            newROI.CurrentState = ROIElement.State.Creation;

            // The following bindings constrain the ROI within the desired behavior
            this.SetAllROIBindings(newROI);

            this.XBound = (uint)this._image.ActualWidth;
            this.YBound = (uint)this._image.ActualHeight;
            Point coercedLocation = ROICalculations.SnapAndCoerceToImageBounds(
                                        CursorPosition,
                                        this.ROIGridSizeX,
                                        this.ROIGridSizeY,
                                        this.XBound,
                                        this.YBound);

            newROI.TopLeft = coercedLocation;
            newROI.BottomRight = coercedLocation;

            newROI.LastROIDrawEvent += new EventHandler<LastEventArgs>(this.OnGetLastDrawEventUpdated);
            ROIGroup.Add(newROI);
            newROI.CaptureMouse();
        }

        /// <summary>
        /// This function creates a ROI annulus and adds it to the visible display
        /// and captures the mouse for on screen dragging.
        /// </summary>
        private void StartDrawingAnnulusROI()
        {
            if (this._image == null || this.ROIGroup.Count >= this.MaxContourCount)
            {
                return;
            }

            AnnulusROI newROI = new AnnulusROI();
            newROI.CurrentState = ROIElement.State.Creation;

            // The following bindings constrain the ROI within the desired behavior
            this.SetAllROIBindings(newROI);

            this.XBound = (uint)this._image.ActualWidth;
            this.YBound = (uint)this._image.ActualHeight;
            Point coercedLocation = ROICalculations.SnapAndCoerceToImageBounds(
                                        CursorPosition,
                                        this.ROIGridSizeX,
                                        this.ROIGridSizeY,
                                        this.XBound,
                                        this.YBound);

            ////  Setting radii and angles to zero reflects intended behavior
            newROI.Center = coercedLocation;
            newROI.InnerRadius = 0;
            newROI.OuterRadius = 0;
            newROI.StartAngle = 0.0;
            newROI.EndAngle = 0.0;

            newROI.LastROIDrawEvent += new EventHandler<LastEventArgs>(this.OnGetLastDrawEventUpdated);
            ROIGroup.Add(newROI);
            newROI.CaptureMouse();
        }

        /// <summary>
        /// This function encapsulates the ROI list, cast it to a legacy ROI, and return it.
        /// </summary>
        public ROIDescriptor GetLegacyROIDescriptor()
        {
            ROIDescriptor descriptor = new ROIDescriptor();
            
            // empty set
            if (this.ROIGroup.Count == 0)
            {
                // An empty group returns a descriptor with no globalRect and no contours set.
                return descriptor;
            }

            // Gather ROI data into ROI descriptor
            int leftMost = int.MaxValue;
            int topMost = int.MaxValue;
            int rightMost = int.MinValue;
            int bottomMost = int.MinValue;

            foreach (var roi in this.ROIGroup)
            {
                Rect boundingRectangle = roi.GetBoundingRectangle();
                leftMost = Math.Min(leftMost, (int)boundingRectangle.TopLeft.X);
                topMost = Math.Min(topMost, (int)boundingRectangle.TopLeft.Y);
                rightMost = Math.Max(rightMost, (int)boundingRectangle.BottomRight.X);
                bottomMost = Math.Max(bottomMost, (int)boundingRectangle.BottomRight.Y);
            }
            
            descriptor.globalRect = new System.Collections.Generic.List<int> { leftMost, topMost, rightMost, bottomMost };

            descriptor.contours = new System.Collections.Generic.List<Contour>(ROIGroup.Count);
            
            foreach (var roi in this.ROIGroup)
            {
                descriptor.contours.Add(roi.GetLegacyContour());
            }
            
            return descriptor;
        }

        /// <summary>
        /// This function deletes all ROIs without generating
        /// an event. This is useful for cases like checking
        /// whether or not a specific ROI is created or not.
        /// </summary>
        public void DeleteAllROIsNoEvent()
        {
            this.ROIGroup.Clear();
        }

        /// <summary>
        /// This function deletes all ROIs from the ROI
        /// collection.
        /// </summary>
        public void DeleteAllROIs()
        {
            int originalCount = this.ROIGroup.Count;
            this.ROIGroup.Clear();

            // So LabVIEW clients can know if an S-function equivalent was cleared
            if (originalCount > 0)
            {
                this.SendDeleteROIEvent();
            }
        }

        /// <summary>
        /// This function deletes all selected ROIs from the ROI
        /// collection.
        /// </summary>
        public void DeleteSelectedROIs()
        {
            var roiToDelete = from roi in this.ROIGroup
                              where roi.CurrentState == ROIElement.State.Selected
                              select roi;
            // The count is taken before removal. The query is lazy, and the removal loop is run
            // over a ToList copy so the collection is not changed while it is being enumerated.
            int originalCount = roiToDelete.Count();
            roiToDelete.ToList().ForEach(roi => this.ROIGroup.Remove(roi));
            
            // So LabVIEW clients can know if an S-function equivalent was cleared
            if (originalCount > 0)
            {
                this.SendDeleteROIEvent();
            }
        }

        /// <summary>
        /// This function fires the last event data
        /// guess work based upon the distance minima
        /// should be removed since the user operation
        /// is non-ambiguous
        /// </summary>
        private void SendDeleteROIEvent()
        {
            // So LabVIEW clients can know if an S-function equivalent was cleared
            this.GetLastEventData = new LastEventData
            {
                type = (int)LastEventType.DrawEvent,
                tool = (int)LastEventTool.None,
                coordinates = new System.Collections.Generic.List<int>(),
                otherParameters = new System.Collections.Generic.List<float>()
            };
        }

        /// <summary>
        /// This function creates ROIs based upon a non-NULL ROI descriptor. This function
        /// also accepts signaling of GetLastEventData as defined by the 
        /// requireROISignaling flag.
        /// </summary>
        public void CreateROIsFromROIDescriptor(ROIDescriptor descriptor, bool requireROISignaling = false)
        {
            // Firing of ROI Delete Must Occur Explicitly - Must be ROI
            if (requireROISignaling && !descriptor.contours.Any())
            {
                this.DeleteAllROIs();
            }
            else
            {
                this.DeleteAllROIsNoEvent();
            }

            foreach (var contour in descriptor.contours)
            {
                switch (contour.roiType)
                {
                    case (uint)ROIType.Point:
                        this.CreatePointROI(contour);
                        break;
                    case (uint)ROIType.Line:
                        this.CreateLineROI(contour);
                        break;
                    case (uint)ROIType.Rectangle:
                        this.CreateRectangleROI(contour);
                        break;
                    case (uint)ROIType.Ellipse:
                        this.CreateEllipseROI(contour);
                        break;
                    case (uint)ROIType.ClosedPolyline:
                        this.CreatePolylineROI(contour);
                        break;
                    case (uint)ROIType.ClosedFreehand:
                        this.CreateFreehandROI(contour);
                        break;
                    case (uint)ROIType.Annulus:
                        this.CreateAnnulusROI(contour);
                        break;
                    case (uint)ROIType.OpenPolyline:
                        this.CreatePolylineROI(contour);
                        break;
                    case (uint)ROIType.OpenFreehand:
                        this.CreateFreehandROI(contour);
                        break;
                    case (uint)ROIType.RotatedRectangle:
                        this.CreateRotatedRectangleROI(contour);
                        break;
                    default:
                        break;
                }
            }
            
            // When signalling, the last created ROI's draw data becomes the current event.
            if (requireROISignaling && (this.ROIGroup != null) && this.ROIGroup.Count > 0)
            {
                this.GetLastEventData = this.ROIGroup.Last().GetLastDrawEventData();
            }

            // Every ROI in the group, including rebuilt ones, is subscribed here, because the
            // Create* helpers do not attach the draw event.
            foreach (var roi in this.ROIGroup)
            {
                roi.LastROIDrawEvent += new EventHandler<LastEventArgs>(this.OnGetLastDrawEventUpdated);
            }
        }

        /// <summary>
        /// This function creates a PointROI based upon a valid type and valid
        /// coordinates.
        /// </summary>
        /// <param name="contour">
        /// Reference to contour.
        /// </param>
        private void CreatePointROI(Contour contour)
        {
            if (contour.roiType != (uint)ROIType.Point)
            {
                return;
            }

            // Point contours must hold exactly x and y. Any other count is skipped silently.
            if (contour.points.Count() != 2)
            {
                return;
            }

            Point position = new Point(contour.points[0], contour.points[1]);

            PointROI roi = new PointROI();
            this.SetAllROIBindings(roi);
            roi.Position = position;
            roi.CurrentState = ROIElement.State.Normal;

            ROIGroup.Add(roi);
        }

        /// <summary>
        /// This function creates a line ROI from a ROI descriptor.
        /// </summary>
        private void CreateLineROI(Contour contour)
        {
            if (contour.roiType != (uint)ROIType.Line)
            {
                return;
            }

            if (contour.points.Count() != 4)
            {
                return;
            }

            Point startPoint = new Point(contour.points[0], contour.points[1]);
            Point endPoint = new Point(contour.points[2], contour.points[3]);

            // Degenerate shapes whose two corners are equal are dropped.
            if (startPoint == endPoint)
            {
                return;
            }

            LineROI roi = new LineROI();
            this.SetAllROIBindings(roi);
            roi.StartPoint = startPoint;
            roi.EndPoint = endPoint;
            roi.CurrentState = ROIElement.State.Normal;

            ROIGroup.Add(roi);
        }

        /// <summary>
        /// This function creates a rectangle ROI from a ROI descriptor.
        /// </summary>
        private void CreateRectangleROI(Contour contour)
        {
            if (contour.roiType != (uint)ROIType.Rectangle)
            {
                return;
            }

            if (contour.points.Count() != 4)
            {
                return;
            }

            Point topLeft = new Point(contour.points[0], contour.points[1]);
            Point bottomRight = new Point(contour.points[2], contour.points[3]);

            if (topLeft == bottomRight)
            {
                return;
            }

            RectangleROI roi = new RectangleROI();
            this.SetAllROIBindings(roi);
            roi.TopLeft = topLeft;
            roi.BottomRight = bottomRight;
            roi.CurrentState = ROIElement.State.Normal;

            ROIGroup.Add(roi);
        }

        /// <summary>
        /// This function creates a ellipse ROI from a ROI descriptor.
        /// </summary>
        private void CreateEllipseROI(Contour contour)
        {
            if (contour.roiType != (uint)ROIType.Ellipse)
            {
                return;
            }

            if (contour.points.Count() != 4)
            {
                return;
            }

            Point topLeft = new Point(contour.points[0], contour.points[1]);
            Point bottomRight = new Point(contour.points[2], contour.points[3]);

            if (topLeft == bottomRight)
            {
                return;
            }

            Point center = new Point((contour.points[0] + contour.points[2]) / 2.0, (contour.points[1] + contour.points[3]) / 2.0);
            // The radii are half the absolute extent, truncated. For example, corners at 10 and 31
            // give a radius of 10.
            uint radiusX = (uint)Math.Abs((contour.points[2] - contour.points[0]) / 2.0);
            uint radiusY = (uint)Math.Abs((contour.points[3] - contour.points[1]) / 2.0);

            EllipseROI roi = new EllipseROI();
            this.SetAllROIBindings(roi);
            roi.Center = center;
            roi.RadiusX = radiusX;
            roi.RadiusY = radiusY;
            roi.CurrentState = ROIElement.State.Normal;

            ROIGroup.Add(roi);
        }

        /// <summary>
        /// This function creates a polyline ROI from a ROI descriptor depending
        /// upon an open or closed polyline.
        /// </summary>
        private void CreatePolylineROI(Contour contour)
        {
            if (contour.roiType != (uint)ROIType.ClosedPolyline
                && contour.roiType != (uint)ROIType.OpenPolyline)
            {
                return;
            }

            // Polyline and freehand contours need at least two points, given as an even number of
            // coordinates.
            if (contour.points.Count() < 4
                || (contour.points.Count() % 2) != 0)
            {
                return;
            }

            PolylineROI roi = new PolylineROI();
            this.SetAllROIBindings(roi);
            roi.Points.Clear();
            for (int index = 0; index <= contour.points.Count - 2; index += 2)
            {
                roi.Points.Add(
                    new Point(
                        contour.points[index],
                        contour.points[index + 1]));
            }

            // A closed polyline is loaded as a closed shape. An open polyline is left with the
            // PolylineROI default, which is open.
            if (contour.roiType == (uint)ROIType.ClosedPolyline)
            {
                roi.ClosedShape = true;
            }
            
            roi.CurrentState = ROIElement.State.Normal;

            ROIGroup.Add(roi);
        }

        /// <summary>
        /// This function creates a freehand ROI from a ROI descriptor depending
        /// upon an open or closed freehand.
        /// </summary>
        private void CreateFreehandROI(Contour contour)
        {
            if (contour.roiType != (uint)ROIType.ClosedFreehand
                && contour.roiType != (uint)ROIType.OpenFreehand)
            {
                return;
            }

            if (contour.points.Count() < 4
                || (contour.points.Count() % 2) != 0)
            {
                return;
            }

            FreehandROI roi = new FreehandROI();
            this.SetAllROIBindings(roi);
            roi.Points.Clear();
            // This loop stops one pair earlier than the polyline loop, so the final coordinate
            // pair is not added.
            for (int index = 0; index < contour.points.Count - 2; index += 2)
            {
                roi.Points.Add(
                    new Point(
                        contour.points[index],
                        contour.points[index + 1]));
            }

            if (contour.roiType == (uint)ROIType.ClosedFreehand)
            {
                roi.ClosedShape = true;
            }

            roi.CurrentState = ROIElement.State.Normal;

            ROIGroup.Add(roi);
        }

        /// <summary>
        /// This function creates a Annulus ROI from a ROI descriptor.
        /// </summary>
        private void CreateAnnulusROI(Contour contour)
        {
            if (contour.roiType != (uint)ROIType.Annulus)
            {
                return;
            }

            if (contour.points.Count() != 6)
            {
                return;
            }

            Point center = new Point(contour.points[0], contour.points[1]);
            Point outerRadiusDragHandle = new Point(contour.points[2], contour.points[3]);

            if (center == outerRadiusDragHandle)
            {
                return;
            }

            AnnulusROI roi = new AnnulusROI();
            this.SetAllROIBindings(roi);
            roi.Center = center;
            // Coordinates 2 and 3 are used as the inner and outer radius. Angles are stored in
            // thousandths, and the end angle comes before the start angle. For example, 90000
            // becomes 90.0.
            roi.InnerRadius = (uint)contour.points[2];
            roi.OuterRadius = (uint)contour.points[3];
            roi.EndAngle = (contour.points[4] / 1000.0);
            roi.StartAngle = (contour.points[5] / 1000.0);
            roi.CurrentState = ROIElement.State.Normal;

            ROIGroup.Add(roi);
        }

        /// <summary>
        /// This function creates an rotated rectangle ROI from a ROI descriptor.
        /// </summary>
        private void CreateRotatedRectangleROI(Contour contour)
        {
            if (contour.roiType != (uint)ROIType.RotatedRectangle)
            {
                return;
            }

            if (contour.points.Count() != 5)
            {
                return;
            }

            Point topLeft = new Point(contour.points[0], contour.points[1]);
            Point bottomRight = new Point(contour.points[2], contour.points[3]);

            if (topLeft == bottomRight)
            {
                return;
            }

            RotatedRectangleROI roi = new RotatedRectangleROI();
            this.SetAllROIBindings(roi);
            roi.TopLeft = topLeft;
            roi.BottomRight = bottomRight;
            // The rotation angle is also stored in thousandths.
            roi.RotationAngle = (contour.points[4] / 1000.0);
            roi.CurrentState = ROIElement.State.Normal;

            ROIGroup.Add(roi);
        }

        /// <summary>
        /// This function coerces ROIGridSizeX and ROIGridSizeY so the value is not zero.
        /// If zero, the value is equal to one.
        /// </summary>
        /// <param name="d">
        /// Dependency Object reference.
        /// </param>
        /// <param name="value">
        /// Base value.
        /// </param>
        /// <returns>
        /// Returns the new value.
        /// </returns>
        private static object CoerceROIGridSize(DependencyObject d, object value)
        {
            ////  Prevent divide by zero errors in ROICalculations.SnapAndCoerceToImageBounds
            uint roiGridSize = (uint)value;
            if (roiGridSize == 0)
            {
                roiGridSize = 1;
            }

            return roiGridSize;
        }

        /// <summary>
        /// Returns coordinate color information.
        /// </summary>
        /// <returns>
        /// Returns an int.
        /// </returns>
        private int GetImagePixelValue()
        {
            if (_image is null) return 0;
            int value = 1;
            // Outside the image, the native lookup is skipped and 1 is returned. The previous
            // pixelInfo and imageType are left in place.
            if (CursorPosition.X < _image.ActualWidth &&
                CursorPosition.X >= 0 &&
                CursorPosition.Y < _image.ActualHeight &&
                CursorPosition.Y >= 0)
            {
                value = BitmapHelper.GetImagePixelValue(
                    IDCGUIDImagePtr,
                    (int)CursorPosition.X,
                    (int)CursorPosition.Y,
                    ref pixelInfo,
                    ref imageType);
            }
            return value;
        }

        /// <summary>
        /// This is a helper function that updates the text to be displayed at the bottom
        /// of the display control area. Changes in InfoText will trigger anyone listening
        /// to this dependency property such as imagebuttonX and whatever else.
        /// </summary>
        private void UpdateImageInformationText()
        {
            if (this._image == null
                || this._image.ActualHeight == 0
                || this._image.ActualWidth == 0)
            {
                return;
            }

            ImageInformationControl.ImageInfoPieces infoPieces = new ImageInformationControl.ImageInfoPieces();

            ////  Zoom
            if (ZoomLevel % 1 == 0)
            {
                infoPieces.zoomValue = string.Format("{0:N0}X", this.ZoomLevel);
            }
            else
            {
                infoPieces.zoomValue = string.Format("{0:N2}X", this.ZoomLevel);
            }

            ////  Pixel Value
            int returnValue = this.GetImagePixelValue();

            infoPieces.imageSize = string.Format("{0:N0}x{1:N0}", this._image.ActualWidth, this._image.ActualHeight);

            // Image types not listed here keep the default text of the new info object.
            switch (this.imageType)
            {
                case ImageType.IMAGE_U8:
                    infoPieces.imageType = string.Format("8-bit image");
                    infoPieces.pixelValue = string.Format("{0:N0}", (byte)pixelInfo.field1);
                    break;
                case ImageType.IMAGE_COMPLEX:
                    infoPieces.imageType = string.Format("Complex image");
                    infoPieces.pixelValue = string.Format("({0:N2},{1:N2})", pixelInfo.field1, pixelInfo.field2);
                    break;
                case ImageType.IMAGE_I16:
                    infoPieces.imageType = string.Format("Signed 16-bit image");
                    infoPieces.pixelValue = string.Format("{0:N0}", (short)pixelInfo.field1);
                    break;
                case ImageType.IMAGE_SGL:
                    infoPieces.imageType = string.Format("Float image");
                    infoPieces.pixelValue = string.Format("{0:N2}", pixelInfo.field1);
                    break;
                case ImageType.IMAGE_RGB32:
                    infoPieces.imageType = string.Format("32-bit RGB image");
                    infoPieces.pixelValue = string.Format("{0:N0},{1:N0},{2:N0}", pixelInfo.field1, pixelInfo.field2, pixelInfo.field3);
                    break;
                case ImageType.IMAGE_HSL32:
                    infoPieces.imageType = string.Format("HSL image");
                    infoPieces.pixelValue = string.Format("{0:N0},{1:N0},{2:N0}", pixelInfo.field1, pixelInfo.field2, pixelInfo.field3);
                    break;
                case ImageType.IMAGE_RGB_U64:
                    infoPieces.imageType = string.Format("64-bit RGB image");
                    infoPieces.pixelValue = string.Format("{0:N0},{1:N0},{2:N0}", pixelInfo.field1, pixelInfo.field2, pixelInfo.field3);
                    break;
                case ImageType.IMAGE_U16:
                    infoPieces.imageType = string.Format("Unsigned 16-bit image");
                    infoPieces.pixelValue = string.Format("{0:N0}", (ushort)pixelInfo.field1);
                    break;
            }
            var selectedROIs = from roi in this.ROIGroup
                               where roi.CurrentState == ROIElement.State.Selected
                               || roi.CurrentState == ROIElement.State.Creation
                               select roi;

            // No ROI selected, display cursor position.
            if (selectedROIs.Count() == 0)
            {
                if (CursorPosition.X >= 0 &&
                    CursorPosition.X < _image.ActualWidth &&
                    CursorPosition.Y >= 0 &&
                    CursorPosition.Y < _image.ActualHeight)
                    infoPieces.roiInfo = string.Format("({0:N0},{1:N0})", Math.Floor(CursorPosition.X), Math.Floor(CursorPosition.Y));
                else _isMouseCursorOutOfDisplayArea = true;
            }
            else
            {
                // In the event there are more than one ROI selected, select the last one only.
                ROIElement roi = selectedROIs.Last();
                infoPieces.roiInfo = ImageInformationControl.GetROIInfo(roi, CursorPosition);
            }

            if (this._isMouseCursorOutOfDisplayArea == true)
            {
                // Erase positions
                infoPieces.roiInfo = string.Empty;
                infoPieces.pixelValue = string.Empty;
            }

            InfoPieces = infoPieces;
        }

        /// <summary>
        /// This function save an image to the file system.
        /// </summary>
        /// <param name="guidImagePtr">
        /// Sub-image reference.
        /// </param>
        public static void SaveImage(nint guidImagePtr)
        {
            if (guidImagePtr == IntPtr.Zero) return;
            int imageType = BitmapHelper.IDC_GetImageType(guidImagePtr);

            // e.g. IMAQ_IMAGE_DOUBLE
            if (imageType < 0 || imageType > (int)ImageType.IMAGE_U16)
            {
                return;
            }

            // These image types cannot be saved from the display.
            if (imageType == (int)ImageType.IMAGE_HSL32
                || imageType == (int)ImageType.IMAGE_COMPLEX
                || imageType == (int)ImageType.IMAGE_SGL)
            {
                MessageBox.Show(
                    LocalizedStrings.SaveImageUnsupportedOperationLabel,
                    LocalizedStrings.SaveImageLabel);
                return;
            }

            string fileFilter = PopulateFileFilter(imageType);
            if (!String.IsNullOrEmpty(fileFilter))
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog
                {
                    Filter = fileFilter,
                    Title = LocalizedStrings.SaveImageTitleLabel,
                    CheckPathExists = true
                };

                if (saveFileDialog.ShowDialog().GetValueOrDefault())
                {
                    //Extract the correct mapping to the native type.
                    int nativefileType =
                        GetNativeFileType(
                            saveFileDialog.Filter.Split('|')[2 * (saveFileDialog.FilterIndex - 1)]);

                    BitmapHelper.IDC_SaveImage(
                        guidImagePtr,
                        saveFileDialog.FileName,
                        nativefileType);
                }
            }
        }

        /// <summary>
        /// Gets the native file type id.
        /// </summary>
        /// <param name="fileType">
        /// The file type.
        /// </param>
        /// <returns>
        /// Returns the native file type id.
        /// </returns>
        private static int GetNativeFileType(string fileType)
        {
            // A label with no match yields 0.
            int nativefileType = 0;

            if (String.Equals(fileType, LocalizedStrings.SaveImageBMPLabel))
            {
                nativefileType = (int)FileType.FileTypeBMP;
            }
            else if (String.Equals(fileType, LocalizedStrings.SaveImageJPEGLabel))
            {
                nativefileType = (int)FileType.FileTypeJPEG;
            }
            else if (String.Equals(fileType, LocalizedStrings.SaveImageJPEG2000Label))
            {
                nativefileType = (int)FileType.FileTypeJPEG2000;
            }
            else if (String.Equals(fileType, LocalizedStrings.SaveImagePNGLabel))
            {
                nativefileType = (int)FileType.FileTypePNG;
            }
            else if (String.Equals(fileType, LocalizedStrings.SaveImagePNGWithVisionInfoLabel))
            {
                nativefileType = (int)FileType.FileTypePNGWithVisionInfo;
            }
            else if (String.Equals(fileType, LocalizedStrings.SaveImageTIFFLabel))
            {
                nativefileType = (int)FileType.FileTypeTIFF;
            }

            return nativefileType;
        }

        /// <summary>
        /// This function constructs the file filter for a given image depth.
        /// </summary>
        /// <param name="imageType">
        /// Image type info.
        /// </param>
        /// <returns>
        /// Returns the file type filter.
        /// </returns>
        private static string PopulateFileFilter(int imageType)
        {
            string fileFilter = null;

            switch ((ImageType)imageType)
            {
                case ImageType.IMAGE_U8:
                    fileFilter = LocalizedStrings.SaveImageBMPLabel
                            + "|*." + LocalizedStrings.SaveImageBMPExtensionLabel
                            + "|" + LocalizedStrings.SaveImagePNGLabel
                            + "|*." + LocalizedStrings.SaveImagePNGExtensionLabel
                            + "|" + LocalizedStrings.SaveImagePNGWithVisionInfoLabel
                            + "|*." + LocalizedStrings.SaveImagePNGWithVisionInfoExtensionLabel
                            + "|" + LocalizedStrings.SaveImageJPEGLabel
                            + "|*." + LocalizedStrings.SaveImageJPEGExtensionLabel
                            + "|" + LocalizedStrings.SaveImageJPEG2000Label
                            + "|*." + LocalizedStrings.SaveImageJPEG2000ExtensionLabel
                            + "|" + LocalizedStrings.SaveImageTIFFLabel
                            + "|*." + LocalizedStrings.SaveImageTIFFExtensionLabel;
                    break;
                case ImageType.IMAGE_I16:
                    fileFilter = LocalizedStrings.SaveImagePNGLabel
                            + "|*." + LocalizedStrings.SaveImagePNGExtensionLabel
                            + "|" + LocalizedStrings.SaveImagePNGWithVisionInfoLabel
                            + "|*." + LocalizedStrings.SaveImagePNGWithVisionInfoExtensionLabel
                            + "|" + LocalizedStrings.SaveImageJPEG2000Label
                            + "|*." + LocalizedStrings.SaveImageJPEG2000ExtensionLabel
                            + "|" + LocalizedStrings.SaveImageTIFFLabel
                            + "|*." + LocalizedStrings.SaveImageTIFFExtensionLabel;
                    break;
                case ImageType.IMAGE_RGB32:
                    fileFilter = LocalizedStrings.SaveImageBMPLabel
                            + "|*." + LocalizedStrings.SaveImageBMPExtensionLabel
                            + "|" + LocalizedStrings.SaveImagePNGLabel
                            + "|*." + LocalizedStrings.SaveImagePNGExtensionLabel
                            + "|" + LocalizedStrings.SaveImagePNGWithVisionInfoLabel
                            + "|*." + LocalizedStrings.SaveImagePNGWithVisionInfoExtensionLabel
                            + "|" + LocalizedStrings.SaveImageJPEG2000Label
                            + "|*." + LocalizedStrings.SaveImageJPEG2000ExtensionLabel
                            + "|" + LocalizedStrings.SaveImageTIFFLabel
                            + "|*." + LocalizedStrings.SaveImageTIFFExtensionLabel;
                    break;
                case ImageType.IMAGE_RGB_U64:
                    fileFilter = LocalizedStrings.SaveImagePNGLabel
                            + "|*." + LocalizedStrings.SaveImagePNGExtensionLabel
                            + "|" + LocalizedStrings.SaveImagePNGWithVisionInfoLabel
                            + "|*." + LocalizedStrings.SaveImagePNGWithVisionInfoExtensionLabel
                            + "|" + LocalizedStrings.SaveImageJPEG2000Label
                            + "|*." + LocalizedStrings.SaveImageJPEG2000ExtensionLabel
                            + "|" + LocalizedStrings.SaveImageTIFFLabel
                            + "|*." + LocalizedStrings.SaveImageTIFFExtensionLabel;
                    break;
                case ImageType.IMAGE_U16:
                    fileFilter = LocalizedStrings.SaveImagePNGLabel
                            + "|*." + LocalizedStrings.SaveImagePNGExtensionLabel
                            + "|" + LocalizedStrings.SaveImagePNGWithVisionInfoLabel
                            + "|*." + LocalizedStrings.SaveImagePNGWithVisionInfoExtensionLabel
                            + "|" + LocalizedStrings.SaveImageJPEG2000Label
                            + "|*." + LocalizedStrings.SaveImageJPEG2000ExtensionLabel
                            + "|" + LocalizedStrings.SaveImageTIFFLabel
                            + "|*." + LocalizedStrings.SaveImageTIFFExtensionLabel;
                    break;
                default:
                    break;
            }

            return fileFilter;
        }

        /// <summary>
        /// Event handler to ingest and process ROI draw event signaling
        /// update routines.
        /// </summary>
        /// <param name="sender">
        /// Incoming sender of event.
        /// </param>
        /// <param name="lastEventArgs">
        /// Last Event Data.
        /// </param>
        private void OnGetLastDrawEventUpdated(object sender, LastEventArgs lastEventArgs)
        {
            this.GetLastEventData = lastEventArgs.data;
        }

        /// <summary>
        /// Event handler to ingest and process background update changes.
        /// </summary>
        /// <param name="d">
        /// Dependency Object reference.
        /// </param>
        /// <param name="e">
        /// Dependency change arguments.
        /// </param>
        private static void OnBackgroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DisplayControl tReference = (DisplayControl)d;

            switch (tReference.BackgroundFillStyle)
            {
                case BackgroundFillStyle.Default:
                    tReference.ImageAreaBackground = HatchBrushes.GetDefaultHatch();
                    break;
                case BackgroundFillStyle.Solid:
                    var solidBrush = new SolidColorBrush(tReference.BackgroundSolidFillColor);
                    // Freezing a brush makes it read-only and lets WPF share it across render
                    // passes.
                    if (solidBrush.CanFreeze)
                    {
                        solidBrush.Freeze();
                    }

                    tReference.ImageAreaBackground = solidBrush;
                    break;
                default:
                    tReference.ImageAreaBackground = HatchBrushes.GetHatch(
                        tReference.BackgroundHatchStyle,
                        tReference.BackgroundHatchForegroundColor,
                        tReference.BackgroundHatchBackgroundColor);
                    break;
            }
        }

        /// <summary>
        /// Event handler to ingest and process ZoomToFitModeActive property updates.
        /// </summary>
        /// <param name="d">
        /// Dependency Object reference.
        /// </param>
        /// <param name="e">
        /// Dependency change arguments.
        /// </param>
        private static void OnZoomToFitModeActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                ((DisplayControl)d).DoZoomToFit();
            }
        }

        /// <summary>
        /// Property watcher for GetLastDataEvent changes.
        /// </summary>
        /// <param name="d">
        /// Calling client dependency reference.
        /// </param>
        /// <param name="e">
        /// Properties changed event arguments.
        /// </param>
        private static void OnGetLastEventDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DisplayControl tReference = (DisplayControl)d;
            LastEventData e_newValue = (LastEventData)e.NewValue;
            LastEventData e_oldValue = (LastEventData)e.OldValue;
            // Only ROI draw events are compared and reported.
            if (e_newValue.type == (int)LastEventType.DrawEvent) // this is ROI.
            {
                Legacy.ROIDescriptor lastDescriptor = tReference._lastROIDescriptor;
                Legacy.ROIDescriptor latestDescriptor = tReference.GetLegacyROIDescriptor();

                // Identical last event data does not imply that the descriptor
                // is the same. Always compare not only last event but also
                // descriptors.
                if (!e_newValue.DeepCompareEqual(e_oldValue)
                    || !latestDescriptor.DeepCompareEqual(lastDescriptor))
                {
                    tReference._lastROIDescriptor = latestDescriptor;

                    ROIValueChangedEventArgs myEvent =
                        new ROIValueChangedEventArgs(
                            e_newValue,
                            lastDescriptor,
                            latestDescriptor);

                    tReference.OnROIValueChanged(myEvent);
                }
            }
        }

        /// <summary>
        /// This function throws an event when the ROI List has changed. Unlike
        /// LabVIEW, there is a less redundant way to handle event signaling.
        /// Depending upon the LabVIEW implementation of multi-event occurence,
        /// this function may have to throw multiple events of different natures
        /// per occurrence.
        /// </summary>
        private void OnROIValueChanged(ROIValueChangedEventArgs e)
        {
            // The delegate is copied to a local first, so an unsubscribe between the null check
            // and the call cannot cause a null invocation.
            EventHandler<ROIValueChangedEventArgs> roiValueChanged =
                this.ROIValueChanged;

            if (roiValueChanged != null)
            {
                roiValueChanged(this, e);
            }
        }
        #endregion
    }
}
