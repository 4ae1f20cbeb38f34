/*
 * Draws a rectangle outline in the current color and line width over the box between the press
 * point and the latest mouse point, keeping Position at that box's top-left corner.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace IxveTor
{
    public class RectTool : PaintTool
    {
        private Point startPoint;
        private Rectangle rect;
        public override UIElement GetUIElement()
        {
            return this.rect;
        }

        public RectTool(Point point)
        {
            this.rect = new Rectangle();
            rect.Height = rect.Width = 5;
            this.rect.Stroke = new SolidColorBrush(PaintManager.Current.CurrentColor);
            this.rect.StrokeThickness = (int)PaintManager.Current.LineWidth;
            this.startPoint = point;
            this.Position = point;
        }

        /// <summary>
        /// Absolute differences and minimum coordinates let the drag go in any direction; start
        /// (100,80) and mouse (130,50) give a 30 by 30 box at (100,50).
        /// </summary>
        public override void DoMouseMove(Point pt)
        {
            this.rect.Width = Math.Abs(pt.X - this.startPoint.X);
            this.rect.Height = Math.Abs(pt.Y - this.startPoint.Y);
            Position.X = Math.Min(pt.X, startPoint.X);
            Position.Y = Math.Min(pt.Y, startPoint.Y);
        }
    }
}
