/*
 * Builds an Arrow shape filled with PaintManager's current color, with both ends at the press
 * point. Each mouse move shifts only the second end, so the first end stays anchored where the
 * drag began.
 */
using System.Windows;
using System.Windows.Media;
using IxveTor;

namespace IxveTor
{
    public class ArrowTool : PaintTool
    {
        private Arrow arrow;

        public override UIElement GetUIElement()
        {
            return this.arrow;
        }

        public ArrowTool(Point point)
        {
            this.arrow = new Arrow { X1 = point.X, Y1 = point.Y, X2 = point.X, Y2 = point.Y };
            this.arrow.Fill = new SolidColorBrush(PaintManager.Current.CurrentColor);
            this.Position.X = 0;
            this.Position.Y = 0;
        }

        public override void DoMouseMove(Point pt)
        {
            this.arrow.X2 = pt.X;
            this.arrow.Y2 = pt.Y;
        }
    }
}
