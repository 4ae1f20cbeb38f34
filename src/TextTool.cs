/*
 * Places fixed text as a TextBlock whose text, size, brush and position are set by either
 * constructor; mouse moves change nothing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace IxveTor
{
    public class TextTool : PaintTool
    {
        private readonly TextBlock textBlock;

        public override UIElement GetUIElement()
        {
            return this.textBlock;
        }

        public TextTool(Point point, TextBox textBox)
        {
            this.textBlock = new TextBlock { Text = textBox.Text, FontSize = textBox.FontSize, Foreground = textBox.Foreground };
            // Adding the box's left padding and border puts the text where it appeared inside the
            // TextBox; point X 10 with padding 2 and border 1 gives X 13.
            this.Position.X = point.X + textBox.Padding.Left + textBox.BorderThickness.Left;
            this.Position.Y = point.Y + textBox.Padding.Top + textBox.BorderThickness.Top;
        }

        public TextTool(Point point, string text, double fontSize, Brush brush)
        {
            this.textBlock = new TextBlock { Text = text, FontSize = fontSize, Foreground = brush };
            // Shifts the text up and left by half the font size, so size 20 at (100,100) lands at
            // (90,90).
            this.Position.X = point.X - fontSize / 2;
            this.Position.Y = point.Y - fontSize / 2;
        }

        public override void DoMouseMove(Point pt)
        {
            //nothing
        }
    }
}
