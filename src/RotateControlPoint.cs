/*
 * Draws the rotate handle as a nearly full circular arc with a small arrowhead at its starting
 * point, all sized from CONTROL_POINT_RADIUS divided by ZoomLevel, and then adds the same hit-test
 * circle as the other handles. The four figures go into one PathGeometry, so a single DrawGeometry
 * call strokes them all with the current state's pen.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace NationalInstruments.VisionCommon
{
    /// <summary>
    /// Control point used for rotating the connected ROI.
    /// </summary>
    public class RotateControlPoint : ControlPointBase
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
            double triangleSize = controlPointRadius * 0.75;

            Point position = new Point(Position.X + DisplayOffset, Position.Y + DisplayOffset);

            // Rotation Indicator
            Point start = new Point(position.X, position.Y + controlPointRadius);
            double angle = 5 * Math.PI / 3;
            // At 5π/3 the sine is negative and Abs flips it, so the end lies 0.866r right of and
            // 0.5r below the center, the same distance r from it as the start directly below the
            // center.
            Point end = new Point(position.X + Math.Abs(controlPointRadius * Math.Sin(angle)), position.Y + controlPointRadius * Math.Cos(angle));

            PathFigure arc = new PathFigure();
            arc.StartPoint = start;
            // The large-arc flag with a clockwise sweep takes the long way round, 300 degrees from
            // the bottom through left, top and right, leaving a 60 degree gap before the start.
            arc.Segments.Add(new ArcSegment(end, new Size(controlPointRadius, controlPointRadius), 0, true, SweepDirection.Clockwise, true));

            // We need to draw the rotation indicator tip since the arc end has no geometry.

            // Triangle middle.
            Point triSeg2 = start;
            // A horizontal stroke of 0.7r runs right from the arc start to the arrow tip.
            Point triSeg3 = new Point(triSeg2.X + controlPointRadius * 0.7, triSeg2.Y);

            PathFigure triPathSeg2 = new PathFigure();
            triPathSeg2.StartPoint = triSeg2;
            triPathSeg2.Segments.Add(new LineSegment(triSeg3, true));

            // Rotated tip necessary for  RotatedRectangle 90+ degree angles.
            Point triSeg4 = new Point(triSeg3.X - triangleSize, triSeg3.Y - triangleSize);

            // Two barbs of 0.75r run left and up or down from the tip; at ZoomLevel 1 (r = 5) the
            // tip is 3.5 right of the arc start, and the barbs end 0.25 left of the start, 3.75
            // above and below it.
            PathFigure triPathSeg3 = new PathFigure();
            triPathSeg3.StartPoint = triSeg3;
            triPathSeg3.Segments.Add(new LineSegment(triSeg4, true));

            // Rotated tip necessary for RotatedRectangle 90+ degree angles.
            Point triSeg5 = new Point(triSeg3.X - triangleSize, triSeg3.Y + triangleSize);

            PathFigure triPathSeg4 = new PathFigure();
            triPathSeg4.StartPoint = triSeg3;
            triPathSeg4.Segments.Add(new LineSegment(triSeg5, true));

            PathFigureCollection pfc = new PathFigureCollection();
            pfc.Add(arc);
            pfc.Add(triPathSeg2);
            pfc.Add(triPathSeg3);
            pfc.Add(triPathSeg4);

            PathGeometry pg = new PathGeometry();
            pg.Figures = pfc;

            if (CurrentState == State.Normal)
            {
                Pen downPen = new Pen(NormalBorder, NORMAL_BORDER_WIDTH/ZoomLevel);
                drawingContext.DrawGeometry(NormalFill, downPen, pg);                
            }
            else
            {
                Pen downPen = new Pen(SelectedBorder, SELECTED_BORDER_WIDTH /ZoomLevel);
                drawingContext.DrawGeometry(SelectedFill, downPen, pg);
            }

            drawingContext.DrawEllipse(HitTestFill, null, position, hitTestRadius, hitTestRadius);
        }

    }
}
