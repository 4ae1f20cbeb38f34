/*
 * Draws an ellipse outlined in the current color and line width that spans the box between the
 * press point and the latest mouse point, with Position tracking that box's top-left corner.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace IxveTor
{
    public class EllipseTool : PaintTool
    {
        private Point startPoint;
        private Ellipse ellipse;
        public override UIElement GetUIElement()
        {
            return this.ellipse;
        }

        public EllipseTool(Point point)
        {
            this.ellipse = new Ellipse();
            ellipse.Height = ellipse.Width = 5;
            this.ellipse.Stroke = new SolidColorBrush(PaintManager.Current.CurrentColor);
            this.ellipse.StrokeThickness = (int)PaintManager.Current.LineWidth;

            this.startPoint = point;
            this.Position = point;
        }

        /// <summary>
        /// Width and height are absolute differences and Position takes the smaller coordinates, so
        /// the drag can go in any direction; start (100,80) and mouse (60,120) give a 40 by 40
        /// ellipse at (60,80).
        /// </summary>
        public override void DoMouseMove(Point pt)
        {
            this.ellipse.Width = Math.Abs(pt.X - this.startPoint.X);
            this.ellipse.Height = Math.Abs(pt.Y - this.startPoint.Y);
            this.Position.X = Math.Min(pt.X, startPoint.X);
            this.Position.Y = Math.Min(pt.Y, startPoint.Y);
        }
    }
}
