using System;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls;

namespace NationalInstruments.VisionCommon
{
    /// <summary>
    /// Specifies the hatch pattern used to display the background of a image control.
    /// </summary>
    public enum BackgroundHatchStyle
    {
        /// <summary>
        /// Horizontal lines with spaces between them.
        /// </summary>
        Horizontal = 0,

        /// <summary>
        /// Vertical lines with spaces between them.
        /// </summary>
        Vertical = 1,

        /// <summary>
        /// Diagonal lines to the right running from top to bottom.
        /// </summary>
        ForwardDiagonal = 2,

        /// <summary>
        /// Diagonal lines to the left running from top to bottom.
        /// </summary>
        BackwardDiagonal = 3,

        /// <summary>
        /// Lines that cross at right angles, like a plus sign, with spaces between the plus signs.
        /// </summary>
        Cross = 4,

        /// <summary>
        /// Lines that cross at right angles and that run diagonally, like an X, with spaces between the Xs.
        /// </summary>
        DiagonalCross = 5
    }

    /// <summary>
    /// Contains routines for generating hatch style brushes.
    /// </summary>
    public static class HatchBrushes
    {
        /// <summary>
        /// Gets a hatch brush defined by the <see cref="System.Windows.Media.VisualBrush"/>.
        /// </summary>
        /// <param name="style">The <see cref="BackgroundHatchStyle"/> used to create the hatch.</param>
        /// <param name="foreColor">The foreground <see cref="System.Windows.Media.Color"/> of the hatch.</param>
        /// <param name="backColor">The background <see cref="System.Windows.Media.Color"/> of the hatch.</param>
        /// <returns>The hatch brush.</returns>
        public static VisualBrush GetHatch(BackgroundHatchStyle style, Color foreColor, Color backColor)
        {
            // Every style except the two diagonal ones is drawn directly as 8x8 path geometry on
            // an 8x8 tile.
            VisualBrush brush = null;

            switch (style)
            {
                case BackgroundHatchStyle.Horizontal:
                    brush = CreateCustomHatch("M 0 4 L 8 4", foreColor, backColor);
                    break;
                case BackgroundHatchStyle.Vertical:
                    brush = CreateCustomHatch("M 4 0 L 4 8", foreColor, backColor);
                    break;
                case BackgroundHatchStyle.ForwardDiagonal:
                    brush = CreateDiagonalHatch(45, foreColor, backColor);
                    break;
                case BackgroundHatchStyle.BackwardDiagonal:
                    brush = CreateDiagonalHatch(-45, foreColor, backColor);
                    break;
                case BackgroundHatchStyle.Cross:
                    brush = CreateCustomHatch("M 4 0 L 4 8 M 0 4 L 8 4", foreColor, backColor);
                    break;
                case BackgroundHatchStyle.DiagonalCross:
                    brush = CreateCustomHatch("M 0 8 L 8 0 M 0 0 L 8 8", foreColor, backColor);
                    break;
                default:
                    // A value cast from an integer outside the enum range reaches this branch.
                    throw new NotSupportedException("Unhandled switch case " + style.ToString());
            }

            // A frozen brush can be shared across threads and cannot be modified afterwards, so
            // callers get an immutable brush.
            if (brush.CanFreeze)
            {
                brush.Freeze();
            }

            return brush;
        }
        
        /// <summary>
        /// Gets the image control's default hatch brush.
        /// </summary>
        /// <returns>The default hatch.</returns>
        public static VisualBrush GetDefaultHatch()
        {
            // The tile is 4x4 device-independent units. The 8x8 white rectangle is wider than the
            // viewbox, so only its top-left 4x4 corner shows.
            VisualBrush brush = new VisualBrush();
            brush.TileMode = TileMode.Tile;
            brush.Viewbox = new System.Windows.Rect(0, 0, 4, 4);
            brush.ViewboxUnits = BrushMappingMode.Absolute;
            brush.Viewport = new System.Windows.Rect(0, 0, 4, 4);
            brush.ViewportUnits = BrushMappingMode.Absolute;

            Path p = new Path();
            p.Stroke = new SolidColorBrush(Color.FromRgb(232, 235, 237));
            // The 2-unit stroke lies along the tile edges, so only half of it falls inside each
            // tile. Adjacent tiles draw the other half, which gives a 1-unit grid line on each
            // side.
            p.StrokeThickness = 2;
            // Aliased edges keep the 1-pixel lines sharp instead of blending them into gray.
            RenderOptions.SetEdgeMode(p, EdgeMode.Aliased);
            p.Data = Geometry.Parse("M 0 0 L 0 4 M 0 0 L 4 0 M 4 4 L 0 4 M 4 4 L 4 0");

            Rectangle r = new Rectangle();
            r.Fill = new SolidColorBrush(Colors.White);
            r.Width = 8;
            r.Height = 8;

            Canvas c = new Canvas();
            c.Children.Add(r);
            c.Children.Add(p);

            brush.Visual = c;

            if (brush.CanFreeze)
            {
                brush.Freeze();
            }

            return brush;
        }

        #region Helper Methods
        private static VisualBrush CreateCustomHatch(string pathStr, Color foreColor, Color backColor)
        {
            // Stretch.None with matching absolute Viewbox and Viewport maps one geometry unit to
            // one unit on screen. The pattern therefore repeats every 8 units at any fill size.
            VisualBrush brush = new VisualBrush()
            {
                Stretch = Stretch.None,
                TileMode = TileMode.Tile,
                Viewbox = new System.Windows.Rect(0, 0, 8, 8),
                ViewboxUnits = BrushMappingMode.Absolute,
                Viewport = new System.Windows.Rect(0, 0, 8, 8),
                ViewportUnits = BrushMappingMode.Absolute
            };

            Path p = new Path();
            p.Stroke = new SolidColorBrush(foreColor);
            p.StrokeThickness = 1;
            // Aliased mode keeps the 1-unit line solid, where antialiasing on a half-pixel
            // boundary would blur it.
            RenderOptions.SetEdgeMode(p, EdgeMode.Aliased);
            p.Data = Geometry.Parse(pathStr);

            Rectangle r = new Rectangle();
            r.Fill = new SolidColorBrush(backColor);
            r.Width = 8;
            r.Height = 8;

            Canvas c = new Canvas();
            // The rectangle is added before the path, so the background is drawn first and the
            // stroke appears on top of it.
            c.Children.Add(r);
            c.Children.Add(p);

            brush.Visual = c;

            return brush;
        }

        private static VisualBrush CreateDiagonalHatch(double angle, Color foreColor, Color backColor)
        {
            VisualBrush brush = new VisualBrush()
            {
                Stretch = Stretch.None,
                TileMode = TileMode.Tile,
                Viewbox = new System.Windows.Rect(0, 0, 8, 8),
                ViewboxUnits = BrushMappingMode.Absolute,
                Viewport = new System.Windows.Rect(0, 0, 8, 8),
                ViewportUnits = BrushMappingMode.Absolute
            };

            Path p = new Path();
            p.Stroke = new SolidColorBrush(foreColor);
            p.StrokeThickness = 1;
            RenderOptions.SetEdgeMode(p, EdgeMode.Aliased);
            // The diagonal hatches are a horizontal line rotated by the brush transform, not
            // diagonal geometry.
            p.Data = Geometry.Parse("M 0 4 L 8 4");

            Rectangle r = new Rectangle();
            r.Fill = new SolidColorBrush(backColor);
            r.Width = 8;
            r.Height = 8;

            Canvas c = new Canvas();
            c.Children.Add(r);
            c.Children.Add(p);

            brush.Visual = c;

            // The rotation works in absolute units after the tiles are laid out, so the lines keep
            // their angle on a filled area of any aspect ratio. An angle of 45 gives the forward
            // diagonal and -45 the backward diagonal.
            brush.Transform = new RotateTransform(angle);

            return brush;
        }
        #endregion
    }
}
