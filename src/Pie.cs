/*
 * Shape that draws a pie slice: it starts at the centre, runs up to the top of the circle, arcs
 * clockwise through Angle degrees and closes back to the centre. All four properties re-render the
 * shape when they change.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace IxveTor
{
    public class Pie : Shape
    {
        public static readonly DependencyProperty CenterXProperty =
                    DependencyProperty.Register("CenterX", typeof(double),
                     typeof(Pie), new FrameworkPropertyMetadata(0.0,
                      FrameworkPropertyMetadataOptions.AffectsRender));

        public double CenterX
        {
            get { return (double)GetValue(CenterXProperty); }
            set { SetValue(CenterXProperty, value); }
        }

        public static readonly DependencyProperty CenterYProperty =
                    DependencyProperty.Register("CenterY", typeof(double),
                     typeof(Pie), new FrameworkPropertyMetadata(0.0,
                      FrameworkPropertyMetadataOptions.AffectsRender));

        public double CenterY
        {
            get { return (double)GetValue(CenterYProperty); }
            set { SetValue(CenterYProperty, value); }
        }


        public static readonly DependencyProperty RadiusProperty =
                    DependencyProperty.Register("Radius", typeof(double),
                     typeof(Pie), new FrameworkPropertyMetadata(0.0,
                      FrameworkPropertyMetadataOptions.AffectsRender));

        public double Radius
        {
            get { return (double)GetValue(RadiusProperty); }
            set { SetValue(RadiusProperty, value); }
        }

        public static readonly DependencyProperty AngleProperty =
                    DependencyProperty.Register("Angle", typeof(double),
                     typeof(Pie), new FrameworkPropertyMetadata(0.0,
                      FrameworkPropertyMetadataOptions.AffectsRender));

        public double Angle
        {
            get { return (double)GetValue(AngleProperty); }
            set { SetValue(AngleProperty, value); }
        }

        /// <summary>
        /// Each read rebuilds the geometry from the current property values and then freezes it, so
        /// the returned geometry can no longer be modified.
        /// </summary>
        protected override Geometry DefiningGeometry
        {
            get
            {
                StreamGeometry streamGeometry = new StreamGeometry();
                streamGeometry.FillRule = FillRule.EvenOdd;
                using (StreamGeometryContext context = streamGeometry.Open())
                {
                    Point StartPoint = new Point(this.CenterX, this.CenterY);
                    Point EndPoint = this.GetEndPoint();

                    context.BeginFigure(StartPoint, true, true);
                    // Subtracting Radius moves upward because screen Y grows downward, so the
                    // slice starts at twelve o'clock.
                    context.LineTo(new Point(this.CenterX, this.CenterY - this.Radius), true, true);
                    // The large-arc flag is set past 180 degrees so that the arc takes the longer
                    // way round; at Angle 270 the slice covers three quarters of the circle.
                    context.ArcTo(EndPoint, new Size(this.Radius,this.Radius), 0.0, (this.Angle > 180.0), SweepDirection.Clockwise, true, true);
                }
                streamGeometry.Freeze();
                return streamGeometry;
            }
        }

        /// <summary>
        /// Converts Angle from degrees to radians and measures it clockwise from twelve o'clock;
        /// with centre (50,50), radius 40 and Angle 90, sin gives 1 and cos gives 0, so the end
        /// point is (90,50) on the right edge.
        /// </summary>
        private Point GetEndPoint()
        {
            Point retPoint = new Point();
            double pAngle = this.Angle / 180.0 * Math.PI;
            retPoint.X = this.CenterX + this.Radius * Math.Sin(pAngle);
            retPoint.Y = this.CenterY - this.Radius * Math.Cos(pAngle);
            return retPoint;
        }
    }
}
