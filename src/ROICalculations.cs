using System;
using System.Windows;

namespace NationalInstruments.VisionCommon
{
    /// <summary>
    /// Geometry shared by the ROIs and the DisplayControl. Positions are in display coordinates,
    /// where Y grows downward, and angles are in degrees, counterclockwise as seen on screen.
    /// </summary>
    public static class ROICalculations
    {
        /// <summary>
        /// Converts an angle from degrees to radians.
        /// </summary>
        /// <param name="degrees">The angle in degrees.</param>
        /// <returns>The angle in radians.</returns>
        public static double ConvertToRadians(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }

        /// <summary>
        /// Brings any angle, negative or of several turns, into [0, 360). For example, -30 gives
        /// 330 and 725 gives 5.
        /// </summary>
        /// <param name="degrees">The angle in degrees.</param>
        /// <returns>The same direction in [0, 360).</returns>
        public static double CoerceDegreesTo360(double degrees)
        {
            double result = degrees % 360.0;
            if (result < 0.0)
            {
                result += 360.0;
            }

            // A tiny negative remainder rounds up to exactly 360 when it is added, and adding 0
            // turns -0 into 0.
            if (result >= 360.0)
            {
                result -= 360.0;
            }

            return result + 0.0;
        }

        /// <summary>
        /// Gets the smaller angle between two directions, in [0, 180]. For example, 350 and 10
        /// give 20.
        /// </summary>
        /// <param name="firstAngle">The first direction in degrees.</param>
        /// <param name="secondAngle">The second direction in degrees.</param>
        /// <returns>The angle between them in degrees.</returns>
        public static double DifferenceOfAngles(double firstAngle, double secondAngle)
        {
            double difference = CoerceDegreesTo360(firstAngle - secondAngle);
            return (difference > 180.0) ? 360.0 - difference : difference;
        }

        /// <summary>
        /// Gets the angle of the direction from one display point to another, in [0, 360). A point
        /// to the right is at 0 and a point above is at 90. Equal points give 0.
        /// </summary>
        /// <param name="from">The point the direction starts at.</param>
        /// <param name="to">The point the direction goes to.</param>
        /// <returns>The angle in degrees.</returns>
        public static double CalculateAngleBetweenDisplayPoints(Point from, Point to)
        {
            // Y is negated because it grows downward on screen.
            double radians = Math.Atan2(from.Y - to.Y, to.X - from.X);
            return CoerceDegreesTo360(radians * 180.0 / Math.PI);
        }

        /// <summary>
        /// Gets the Euclidean distance between two points.
        /// </summary>
        /// <param name="first">The first point.</param>
        /// <param name="second">The second point.</param>
        /// <returns>The distance.</returns>
        public static double GetDistance(Point first, Point second)
        {
            double deltaX = second.X - first.X;
            double deltaY = second.Y - first.Y;
            return Math.Sqrt((deltaX * deltaX) + (deltaY * deltaY));
        }

        /// <summary>
        /// Turns a point about the display origin, counterclockwise on screen.
        /// </summary>
        /// <param name="point">The point to turn.</param>
        /// <param name="degrees">The angle in degrees.</param>
        /// <returns>The turned point.</returns>
        public static Point RotatePointAroundOrigin(Point point, double degrees)
        {
            double radians = ConvertToRadians(degrees);
            double cos = Math.Cos(radians);
            double sin = Math.Sin(radians);

            // The usual rotation with Y negated before and after, because Y grows downward.
            return new Point((point.X * cos) + (point.Y * sin), (point.Y * cos) - (point.X * sin));
        }

        /// <summary>
        /// Turns a point about a center, counterclockwise on screen, so that the point
        /// center + (r, 0) turned by a lies at angle a as CalculateAngleBetweenDisplayPoints
        /// measures it.
        /// </summary>
        /// <param name="point">The point to turn.</param>
        /// <param name="center">The center of the turn.</param>
        /// <param name="degrees">The angle in degrees.</param>
        /// <returns>The turned point.</returns>
        public static Point RotatePoint(Point point, Point center, double degrees)
        {
            return TranslateToCenter(RotatePointAroundOrigin(TranslateToOrigin(point, center), degrees), center);
        }

        /// <summary>
        /// Expresses a point relative to a center: point - center.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <param name="center">The center.</param>
        /// <returns>The point relative to the center.</returns>
        public static Point TranslateToOrigin(Point point, Point center)
        {
            return new Point(point.X - center.X, point.Y - center.Y);
        }

        /// <summary>
        /// Moves a point given relative to a center back to display coordinates: point + center.
        /// </summary>
        /// <param name="point">The point relative to the center.</param>
        /// <param name="center">The center.</param>
        /// <returns>The point in display coordinates.</returns>
        public static Point TranslateToCenter(Point point, Point center)
        {
            return new Point(point.X + center.X, point.Y + center.Y);
        }

        /// <summary>
        /// Truncates each coordinate toward zero to a multiple of its grid size. This snaps
        /// positions to the pixel or grid cell under them, and signed offsets to whole grid steps,
        /// so an offset under one step gives 0 in either direction.
        /// </summary>
        /// <param name="point">The position or offset.</param>
        /// <param name="gridSizeX">The horizontal grid size; it must not be 0.</param>
        /// <param name="gridSizeY">The vertical grid size; it must not be 0.</param>
        /// <returns>The snapped point.</returns>
        public static Point SnapToGrid(Point point, uint gridSizeX, uint gridSizeY)
        {
            return new Point(Math.Truncate(point.X / gridSizeX) * gridSizeX, Math.Truncate(point.Y / gridSizeY) * gridSizeY);
        }

        /// <summary>
        /// Clamps each coordinate to [0, max]. An unset bound of 0 passed as bound - 1 wraps to
        /// uint.MaxValue and so stays a huge bound.
        /// </summary>
        /// <param name="point">The point to clamp.</param>
        /// <param name="maxX">The largest X allowed.</param>
        /// <param name="maxY">The largest Y allowed.</param>
        /// <returns>The clamped point.</returns>
        public static Point CoerceToImageBounds(Point point, uint maxX, uint maxY)
        {
            return new Point(Math.Min(Math.Max(point.X, 0.0), maxX), Math.Min(Math.Max(point.Y, 0.0), maxY));
        }

        /// <summary>
        /// Snaps a position to the grid, then clamps it to [0, max].
        /// </summary>
        /// <param name="point">The position.</param>
        /// <param name="gridSizeX">The horizontal grid size.</param>
        /// <param name="gridSizeY">The vertical grid size.</param>
        /// <param name="maxX">The largest X allowed.</param>
        /// <param name="maxY">The largest Y allowed.</param>
        /// <returns>The snapped and clamped position.</returns>
        public static Point SnapAndCoerceToImageBounds(Point point, uint gridSizeX, uint gridSizeY, uint maxX, uint maxY)
        {
            return CoerceToImageBounds(SnapToGrid(point, gridSizeX, gridSizeY), maxX, maxY);
        }
    }
}
