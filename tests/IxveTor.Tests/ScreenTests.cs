// Screen lookups and coordinate conversions through ScreenManager over a two-screen list held in
// ScreenHelper: the primary at 100% and, to its right, a screen at 150% (2880 x 1620 device
// pixels, 1920 x 1080 logical).
using System.Drawing;
using System.Windows;
using IxveTor.Native;
using Xunit;
using Point = System.Windows.Point;

namespace IxveTor.Tests
{
    public class ScreenTests
    {
        readonly ScreenInfo primary = new ScreenInfo { SystemName = @"\\.\DISPLAY1", IsPrimaryScreen = true, Scaling = 100,
            NativeArea = new Rectangle(0, 0, 1920, 1080), MonitorArea = new Rectangle(0, 0, 1920, 1080) };
        /// <summary>
        /// The 2880x1620 device area is 1.5 times the 1920x1080 logical one, and both begin at x
        /// 1920, to the right of the primary.
        /// </summary>
        readonly ScreenInfo scaled = new ScreenInfo { SystemName = @"\\.\DISPLAY2", Scaling = 150,
            NativeArea = new Rectangle(1920, 0, 2880, 1620), MonitorArea = new Rectangle(1920, 0, 1920, 1080) };

        /// <summary>
        /// xUnit builds a new instance for each test, so the static screen list is rebuilt before
        /// each one, undoing the swap made in the last test.
        /// </summary>
        public ScreenTests()
        {
            ScreenHelper.Screens.Clear();
            ScreenHelper.Screens.Add(primary);
            ScreenHelper.Screens.Add(scaled);
        }

        /// <summary>
        /// The second case is clamped to the scaled screen's device edges: 4400 + 400 = 4800 = 1920
        /// + 2880, and 1320 + 300 = 1620.
        /// </summary>
        [Fact]
        public void MoveToSingleScreenClampsIntoNearestScreen()
        {
            // centre on the scaled screen: pushed right onto it
            Assert.Equal(new Rect(1920, 100, 300, 200), ScreenManager.MoveToSingleScreen(new Rect(1800, 100, 300, 200)));
            // centre outside every screen: pulled back into the nearest one
            Assert.Equal(new Rect(4400, 1320, 400, 300), ScreenManager.MoveToSingleScreen(new Rect(4700, 1500, 400, 300)));
            // larger than its screen: shrunk to it
            Assert.Equal(new Rect(0, 0, 1920, 1080), ScreenManager.MoveToSingleScreen(new Rect(-100, -100, 2000, 1200)));
            // With the flag set, a small rect on the scaled screen becomes that screen's whole
            // NativeArea.
            Assert.Equal(new Rect(1920, 0, 2880, 1620), ScreenManager.MoveToSingleScreen(new Rect(2000, 100, 10, 10), true));
        }

        [Fact]
        public void CheckDeviceRectIsFullScreenMatchesExactly()
        {
            // Only an exact NativeArea counts; one pixel narrower gives null.
            Assert.Same(scaled, ScreenManager.CheckDeviceRectIsFullScreen(new Rect(1920, 0, 2880, 1620)));
            Assert.Null(ScreenManager.CheckDeviceRectIsFullScreen(new Rect(1920, 0, 2879, 1620)));
        }

        [Fact]
        public void ConvertsOnTheScaledScreen()
        {
            // Offsets from the scaled screen's origin grow by 1.5: x 2020 is 100 past 1920 and
            // becomes 1920 + 150 = 2070, and y 100 becomes 150.
            Assert.Equal(new Point(2070, 150), ScreenManager.LogicalToDevice(new Point(2020, 100)));
            Assert.Equal(new Point(2020, 100), ScreenManager.DeviceToLogical(new Point(2070, 150)));
            // A rect converts the same way: 2880x1620 becomes 1920x1080, and the origin stays at
            // 1920, 0.
            Assert.Equal(new Rect(1920, 0, 1920, 1080), ScreenManager.DeviceToLogical(new Rect(1920, 0, 2880, 1620)));
        }

        [Fact]
        public void PointOutsideEveryScreenGoesToTheNearest()
        {
            // (-50, 1200) lies below and left of the primary, and (5000, 1700) lies beyond the
            // scaled screen's logical corner at 3840, 1080.
            Assert.Same(primary, ScreenManager.GetScreenByPoint(-50, 1200, CoordinateMode.Logical));
            Assert.Same(scaled, ScreenManager.GetScreenByPoint(5000, 1700, CoordinateMode.Logical));
        }

        [Fact]
        public void PhysicalModeUsesDevicePixelsAndLogicalModeLogicalOnes()
        {
            // a primary at 150% and a 100% screen to its right
            var scaledPrimary = new ScreenInfo { SystemName = @"\\.\DISPLAY1", IsPrimaryScreen = true, Scaling = 150,
                NativeArea = new Rectangle(0, 0, 2880, 1620), MonitorArea = new Rectangle(0, 0, 1920, 1080) };
            var right = new ScreenInfo { SystemName = @"\\.\DISPLAY2", Scaling = 100,
                NativeArea = new Rectangle(2880, 0, 1920, 1080), MonitorArea = new Rectangle(1920, 0, 1920, 1080) };
            ScreenHelper.Screens.Clear();
            ScreenHelper.Screens.Add(scaledPrimary);
            ScreenHelper.Screens.Add(right);

            // x 2500 is on the primary in device pixels (0 to 2880) though past it logically, and
            // x 2000 logical is on the right screen though in device pixels it would fall on the
            // primary.
            Assert.Same(scaledPrimary, ScreenManager.GetScreenByPoint(2500, 500, CoordinateMode.Physical));
            Assert.Same(right, ScreenManager.GetScreenByPoint(2000, 500, CoordinateMode.Logical));
        }
    }
}
