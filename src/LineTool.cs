/*
 * Draws a straight line in the current color and line width from the press point to the latest
 * mouse point. Both ends start together, and each move shifts only the second end.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace IxveTor
{
    public class LineTool : PaintTool
    {
        private Line line;
        public override UIElement GetUIElement()
        {
            return this.line;
        }

        public LineTool(Point point)
        {
            this.line = new Line() { X1 = point.X, Y1 = point.Y, X2 = point.X, Y2 = point.Y };
            this.line.Stroke = new SolidColorBrush(PaintManager.Current.CurrentColor);
            this.line.StrokeThickness = (int)PaintManager.Current.LineWidth;
            // The endpoints carry mouse coordinates directly, so Position stays at the origin.
            this.Position.X = 0;
            this.Position.Y = 0;
        }

        public override void DoMouseMove(Point pt)
        {
            this.line.X2 = pt.X;
            this.line.Y2 = pt.Y;
        }
    }
}
