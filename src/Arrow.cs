/*
 * Draws a filled arrow shape whose outline is rebuilt from scratch each time the geometry is read:
 * a shaft rectangle and a triangular head, traced as one closed seven-point polygon. Thickness and
 * head size come from a whole-number line width captured when the arrow is constructed.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace IxveTor
{
    /// <summary>
    /// Filled arrow from (X1, Y1) to (X2, Y2), sized by the line width chosen when it was created
    /// </summary>
    public class Arrow : Shape
    {
        /// <summary>
        /// The endpoints are registered with AffectsRender, so setting any of X1, Y1, X2 or Y2
        /// re-renders the shape and the polygon is rebuilt from the new points.
        /// </summary>
        public static readonly DependencyProperty X1Property =
                    DependencyProperty.Register("X1", typeof(double),
                     typeof(Arrow), new FrameworkPropertyMetadata(0.0,
                      FrameworkPropertyMetadataOptions.AffectsRender));

        public double X1
        {
            get { return (double)GetValue(X1Property); }
            set { SetValue(X1Property, value); }
        }

        public static readonly DependencyProperty Y1Property =
                    DependencyProperty.Register("Y1", typeof(double),
                     typeof(Arrow), new FrameworkPropertyMetadata(0.0,
                      FrameworkPropertyMetadataOptions.AffectsRender));

        public double Y1
        {
            get { return (double)GetValue(Y1Property); }
            set { SetValue(Y1Property, value); }
        }

        public static readonly DependencyProperty X2Property =
                    DependencyProperty.Register("X2", typeof(double),
                     typeof(Arrow), new FrameworkPropertyMetadata(0.0,
                      FrameworkPropertyMetadataOptions.AffectsRender));

        public double X2
        {
            get { return (double)GetValue(X2Property); }
            set { SetValue(X2Property, value); }
        }

        public static readonly DependencyProperty Y2Property =
                    DependencyProperty.Register("Y2", typeof(double),
                     typeof(Arrow), new FrameworkPropertyMetadata(0.0,
                      FrameworkPropertyMetadataOptions.AffectsRender));

        public double Y2
        {
            get { return (double)GetValue(Y2Property); }
            set { SetValue(Y2Property, value); }
        }

        // 创建时的线宽，之后更改线宽不影响已画的箭头
        private readonly double lineWidth = (int)PaintManager.Current.LineWidth;

        protected override Geometry DefiningGeometry
        {
            get
            {
                Vector dir = new Vector(this.X2 - this.X1, this.Y2 - this.Y1);
                double length = dir.Length;
                // Under one unit the direction cannot be normalised reliably, so a
                // near-zero-length arrow draws nothing.
                if (length < 1)
                {
                    return Geometry.Empty;
                }
                dir /= length;
                // The normal is the unit direction turned a quarter turn; it offsets points
                // sideways from the centre line.
                Vector normal = new Vector(-dir.Y, dir.X);

                double shaft = this.lineWidth / 2;
                double headWidth = this.lineWidth * 2 + 4;
                // Capping at the full length keeps the neck from falling behind the start point on
                // short arrows.
                double headLength = Math.Min(this.lineWidth * 3 + 10, length);

                Point start = new Point(this.X1, this.Y1);
                Point end = new Point(this.X2, this.Y2);
                Point neck = end - dir * headLength;

                StreamGeometry streamGeometry = new StreamGeometry();
                using (StreamGeometryContext context = streamGeometry.Open())
                {
                    // With line width 4 from (0,0) to (100,0): shaft 2, head half-width 12, head
                    // length min(22, 100) = 22, neck (78,0). The figure runs (0,2), (78,2),
                    // (78,12), (100,0), (78,-12), (78,-2), (0,-2) and closes back to the start.
                    context.BeginFigure(start + normal * shaft, true, true);
                    context.PolyLineTo(new[] {
                        neck + normal * shaft, neck + normal * headWidth, end,
                        neck - normal * headWidth, neck - normal * shaft, start - normal * shaft }, true, true);
                }
                // Frozen, the geometry can no longer be modified.
                streamGeometry.Freeze();
                return streamGeometry;
            }
        }
    }
}
