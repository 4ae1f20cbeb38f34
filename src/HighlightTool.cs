/*
 * Records a freehand stroke in which each mouse move appends a point to a polyline. The polyline
 * is stroked at twice the line width in a translucent copy of the current color.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace IxveTor
{
    public class HighlightTool : PaintTool
    {
        private Polyline polyline;
        public override UIElement GetUIElement()
        {
            return this.polyline;
        }

        public HighlightTool(Point point)
        {
            this.polyline = new Polyline();
            this.polyline.Points.Add(point);
            Color color = PaintManager.Current.CurrentColor;
            // Color is a struct, so setting its alpha to 119 of 255 (about 47% opacity) changes
            // only this local copy, not PaintManager's color.
            color.A = 119;

            this.polyline.Stroke = new SolidColorBrush(color);
            this.polyline.StrokeThickness = (int)PaintManager.Current.LineWidth * 2;
            this.Position.X = 0;
            this.Position.Y = 0;
        }

        public override void DoMouseMove(Point pt)
        {
            this.polyline.Points.Add(pt);
        }
    }
}
