/*
 * Draws the resize handle as a circle of radius CONTROL_POINT_RADIUS divided by ZoomLevel, filled
 * and stroked with the current state's brushes, and then adds a hit-test circle of twice that
 * radius in HitTestFill.
 */
using System.Windows;
using System.Windows.Media;

namespace NationalInstruments.VisionCommon
{
    /// <summary>
    /// Control point used for resizing the connected ROI.
    /// </summary>
    public class ResizeControlPoint : ControlPointBase
    {
        /// <summary>
        /// Renders the control point.
        /// </summary>
        /// <param name="drawingContext"></param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            double controlPointRadius = CONTROL_POINT_RADIUS / ZoomLevel;
            double hitTestRadius = HIT_TEST_RADIUS / ZoomLevel;

            Point position = new Point(Position.X + DisplayOffset, Position.Y + DisplayOffset);

            // NormalFill and NormalBorder default to Transparent, so the Normal-state circle shows
            // nothing until brushes are set; by default only the selected border is visible, in
            // Magenta.
            if (CurrentState == State.Normal)
            {
                Pen downPen = new Pen(NormalBorder, NORMAL_BORDER_WIDTH / ZoomLevel);
                drawingContext.DrawEllipse(NormalFill, downPen, position, controlPointRadius, controlPointRadius);
            }
            else
            {
                Pen downPen = new Pen(SelectedBorder, SELECTED_BORDER_WIDTH / ZoomLevel);
                drawingContext.DrawEllipse(SelectedFill, downPen, position, controlPointRadius, controlPointRadius);
            }

            // Drawn last, the larger transparent circle makes the handle respond to the mouse
            // within 10 units at ZoomLevel 1.
            drawingContext.DrawEllipse(HitTestFill, null, position, hitTestRadius, hitTestRadius);
        }
    }

}
