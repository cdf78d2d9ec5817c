/*
 * Draws the move handle as a plus-shaped cross centered on Position, shifted by DisplayOffset on
 * both axes and stroked with the current state's border brush. It then lays a larger circle in
 * HitTestFill over the cross, so the mouse is caught beyond the thin strokes.
 */
using System.Windows;
using System.Windows.Media;

namespace NationalInstruments.VisionCommon
{
    /// <summary>
    /// Control point used for moving the connected ROI.
    /// </summary>
    public class MoveControlPoint : ControlPointBase
    {
        /// <summary>
        /// Draws the control point.
        /// </summary>
        /// <param name="drawingContext"></param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Both sizes are divided by ZoomLevel, so at ZoomLevel 2 the arms are 2.5 units and
            // the hit circle 5 units, and a ZoomLevel of 0 gives infinite sizes.
            double controlPointRadius = CONTROL_POINT_RADIUS / ZoomLevel;
            double hitTestRadius = HIT_TEST_RADIUS / ZoomLevel;

            Point position = new Point(Position.X + DisplayOffset, Position.Y + DisplayOffset);
            Point up = new Point(position.X, position.Y - controlPointRadius);
            Point down = new Point(position.X, position.Y + controlPointRadius);
            Point left = new Point(position.X - controlPointRadius, position.Y);
            Point right = new Point(position.X + controlPointRadius, position.Y);


            // With the base class default of a Transparent NormalBorder, the cross is invisible in
            // the Normal state until a brush is set.
            if (CurrentState == State.Normal)
            {
                Pen downPen = new Pen(NormalBorder, NORMAL_BORDER_WIDTH / ZoomLevel);
                drawingContext.DrawLine(downPen, up, down);
                drawingContext.DrawLine(downPen, left, right);
            }
            else
            {
                Pen downPen = new Pen(SelectedBorder, SELECTED_BORDER_WIDTH / ZoomLevel);
                drawingContext.DrawLine(downPen, up, down);
                drawingContext.DrawLine(downPen, left, right);
            }

            // A null pen draws no outline, and a Transparent but non-null HitTestFill still takes
            // hit tests over the whole circle.
            drawingContext.DrawEllipse(HitTestFill, null, position, hitTestRadius, hitTestRadius);
        }
    }
}
