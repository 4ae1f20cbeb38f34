/*
 * Converts rectangles between the WPF Rect and System.Drawing Rectangle types, finds a Rect's
 * centre, and rounds a Rect's size down to even pixels while leaving its position alone.
 */
using System.Windows;
using Rectangle = System.Drawing.Rectangle;

namespace IxveTor.Native
{
    public static class RectExtensions
    {
        public static Rect ToRect(this Rectangle rect)
        {
            return new Rect(rect.X, rect.Y, rect.Width, rect.Height);
        }

        public static Rectangle ToRectangle(this Rect rect)
        {
            // The casts truncate toward zero, so 3.9 becomes 3 and -0.5 becomes 0.
            return new Rectangle((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
        }

        public static Point GetCenter(this Rect rect)
        {
            return new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
        }

        /// <summary>
        /// 录制内容为偶数像素
        /// </summary>
        public static Rect EnsureSizeEven(this Rect rect)
        {
            // Truncating the value, shifting right, then shifting left clears the lowest bit:
            // 101.6 becomes 101, then 100.
            rect.Width = ((int)rect.Width >> 1) << 1;
            rect.Height = ((int)rect.Height >> 1) << 1;
            return rect;
        }
    }
}
