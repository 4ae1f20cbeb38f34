/*
 * Records a freehand stroke: the press point starts a polyline in the current color and width, and
 * every mouse move appends a point, joined to the previous one by a straight segment.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace IxveTor
{
    public class PencilTool : PaintTool
    {
        private Polyline polyline;
        public override UIElement GetUIElement()
        {
            return this.polyline;
        }

        public PencilTool(Point point)
        {
            this.polyline = new Polyline();
            this.polyline.Points.Add(point);

            this.polyline.Stroke = new SolidColorBrush(PaintManager.Current.CurrentColor);
            this.polyline.StrokeThickness = (int)PaintManager.Current.LineWidth;
            // Points are stored in mouse coordinates, so Position stays at the origin.
            this.Position.X = 0;
            this.Position.Y = 0;
        }

        public override void DoMouseMove(Point pt)
        {
            this.polyline.Points.Add(pt);
        }
    }
}
