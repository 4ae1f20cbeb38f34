/*
 * Keeps one shared set of four dashed lines around the recording area plus a size label, in
 * coordinates of a canvas whose origin is the top-left of the virtual screen. Each
 * SetRecordingRect call builds fresh lines and swaps the lists: the previous set moves to DelLines
 * and the new set is published as both AllLines and AddLines, and the caller applies those two
 * lists to the canvas.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace IxveTor
{
    /// <summary>
    /// 录制区域的内边框线和尺寸文本（遮罩画布坐标，原点为虚拟屏幕左上角）
    /// </summary>
    public class InnerBorderManager
    {
        private static readonly InnerBorderManager current = new InnerBorderManager();

        public static InnerBorderManager Current
        {
            get { return current; }
        }

        /// <summary>
        /// 当前的内边框线
        /// </summary>
        public List<Line> AllLines { get; private set; } = new List<Line>();

        /// <summary>
        /// 需要添加到画布的线
        /// </summary>
        public List<Line> AddLines { get; private set; } = new List<Line>();

        /// <summary>
        /// 需要从画布移除的线
        /// </summary>
        public List<Line> DelLines { get; private set; } = new List<Line>();

        /// <summary>
        /// 尺寸文本（物理像素）
        /// </summary>
        public TextBlock SizeText { get; } = new TextBlock { Foreground = Brushes.Lime, FontSize = 14, IsHitTestVisible = false };

        private InnerBorderManager()
        {
        }

        /// <summary>
        /// 更新录制区域，每次生成新的线对象
        /// </summary>
        /// <param name="logicalRect">逻辑坐标</param>
        /// <param name="deviceSize">物理大小</param>
        public void SetRecordingRect(Rect logicalRect, Size deviceSize)
        {
            Rect rect = ScreenManager.LogicalToScreen(logicalRect);
            // Shifting by the virtual screen's top-left turns screen positions into canvas
            // positions; with Left at -1920, a rectangle at x = -1900 lands at x = 20.
            rect.Offset(-ScreenManager.VirtualLogicalScreen.Left, -ScreenManager.VirtualLogicalScreen.Top);

            // DelLines takes over the previous list object itself, so the lines to remove are
            // exactly the ones handed out last time.
            DelLines = AllLines;
            AllLines = new List<Line>
            {
                NewLine(rect.Left, rect.Top, rect.Right, rect.Top),
                NewLine(rect.Right, rect.Top, rect.Right, rect.Bottom),
                NewLine(rect.Right, rect.Bottom, rect.Left, rect.Bottom),
                NewLine(rect.Left, rect.Bottom, rect.Left, rect.Top)
            };
            // AddLines and AllLines refer to the same list object, so changing one also changes
            // the other.
            AddLines = AllLines;

            // The device size is printed as given, for example "1920 x 1080"; fractional sizes
            // print with decimals.
            SizeText.Text = string.Format("{0} x {1}", deviceSize.Width, deviceSize.Height);
        }

        /// <summary>
        /// The lines do not take part in hit testing, so mouse input passes through to whatever
        /// lies beneath them.
        /// </summary>
        private static Line NewLine(double x1, double y1, double x2, double y2)
        {
            return new Line
            {
                X1 = x1, Y1 = y1, X2 = x2, Y2 = y2,
                Stroke = Brushes.Lime, StrokeThickness = 1,
                StrokeDashArray = new DoubleCollection { 4, 4 },
                IsHitTestVisible = false
            };
        }
    }
}
