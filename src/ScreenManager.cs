/*
 * Converts points, vectors and rectangles between logical and device coordinates across several
 * monitors, and picks which monitor a point or rectangle belongs to. Every lookup reads the screen
 * list and scaling values held by ScreenHelper, so the results follow whatever ScreenHelper holds;
 * Refresh asks it to renew that data. GetScreenByPoint is the core: it finds the screen containing
 * a point, or else the nearest one by edge distance. The conversions then scale by that screen's
 * Scaling percentage, mostly through ScaleCoordinate. Logical-mode lookups test each screen's
 * MonitorArea, and physical-mode lookups test its NativeArea.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using IxveTor.Native;

namespace IxveTor
{
    public static class ScreenManager
    {
        #region Screen Geometry
        /// <summary>
        /// Is multiple display devices are using
        /// </summary>
        public static bool MultiScreen { get => ScreenHelper.Screens.Count > 1; }

        /// <summary>
        /// Get primary screen device
        /// </summary>
        public static ScreenInfo PrimaryScreen => ScreenHelper.PrimaryScreen;

        /// <summary>
        /// Get all screen devices
        /// </summary>
        public static List<ScreenInfo> Screens => ScreenHelper.Screens;

        /// <summary>
        /// Get virtual screen rectangle in physical pixel coordinates
        /// </summary>
        public static Rect VirtualPhysicalScreen => new Rect(ScreenHelper.PhysicalLeft,
                ScreenHelper.PhysicalTop, ScreenHelper.PhysicalWidth, ScreenHelper.PhysicalHeight);

        /// <summary>
        /// Get virtual screen rectangle in logical pixel coordinates
        /// </summary>
        public static Rect VirtualLogicalScreen => new Rect(ScreenHelper.VirtualLeft,
                ScreenHelper.VirtualTop, ScreenHelper.VirtualWidth, ScreenHelper.VirtualHeight);

        /// <summary>
        /// Refresh the screens geometry information
        /// </summary>
        public static void Refresh()
        {
            // Nothing in this class calls this implicitly, so callers decide when the screen data
            // is renewed.
            ScreenHelper.Refresh();
        }
        #endregion

        #region Screen Manager
        /// <summary>
        /// Check rectangle is the ScreenInfo's bound (means a full physical screen)
        /// </summary>
        public static ScreenInfo CheckDeviceRectIsFullScreen(Rect rect)
        {
            // The match is exact Rect equality against each screen's NativeArea, so a rectangle
            // off by a pixel or a fraction returns null rather than a screen.
            foreach (var item in ScreenHelper.Screens)
                if (rect.Equals(item.NativeArea.ToRect()))
                    return item;
            return null;
        }

        /// <summary>
        /// Get device point out of mouse position
        /// </summary>
        public static Point GetDevicePoint(Point mousePoint)
        {
            // Point is a struct, so Offset changes this local copy and leaves the caller's value
            // untouched.
            Point point = mousePoint;
            // Shifts the point by the virtual screen's top-left corner. With a monitor left of the
            // primary starting at -1920, (10, 20) becomes (-1910, 20).
            point.Offset(VirtualLogicalScreen.Left, VirtualLogicalScreen.Top);

            var screen = GetScreenByPoint(point, CoordinateMode.Logical);
            // Only points landing on a non-primary screen are multiplied by the primary scaling.
            // With PrimaryScaling 1.5, (-1910, 20) becomes (-2865, 30), while a point on the
            // primary screen comes back only offset.
            if (!screen.IsPrimaryScreen && ScreenHelper.PrimaryScaling != 1)
                return new Point(point.X * ScreenHelper.PrimaryScaling, point.Y * ScreenHelper.PrimaryScaling);

            return point;
        }

        /// <summary>
        /// Get nearest screen by DeviceRect
        /// </summary>
        public static ScreenInfo GetNearestScreen(Rect deviceRect)
        {
            // A screen containing the rectangle's center wins at once. Otherwise the screen whose
            // center is closest by horizontal plus vertical distance is kept. For example, a rect
            // center of (2000, 500) against a screen centered at (960, 540) scores 1040 + 40 =
            // 1080.
            var center = deviceRect.GetCenter();
            ScreenInfo nearest = null;
            double distance = double.MaxValue;
            foreach (var item in ScreenHelper.Screens)
            {
                // The center is truncated to int for the containment test, so a center at 1919.6
                // is tested as 1919.
                if (item.NativeArea.Contains((int)center.X, (int)center.Y))
                    return item;

                var c = item.NativeArea.ToRect().GetCenter();
                double d = Math.Abs(c.X - center.X) + Math.Abs(c.Y - center.Y);
                // The comparison is strict, so on a tie the earlier screen in list order is kept.
                if (d < distance)
                {
                    distance = d;
                    nearest = item;
                }
            }

            // This is null only when the screen list is empty.
            return nearest;
        }

        /// <summary>
        /// Move deviceRect into single screen by physical position
        /// </summary>
        public static Rect MoveToSingleScreen(Rect deviceRect, bool fullScreen = false)
        {
            var nearest = GetNearestScreen(deviceRect);
            // With fullScreen set, the rectangle's own size is ignored and the whole nearest
            // screen is returned.
            if (fullScreen)
                return nearest.NativeArea.ToRect();

            // Size is clamped before position so the shift below cannot push the left or top edge
            // off the screen. Example with screen (0, 0, 1920, 1080) and rect (1800, 100, 300,
            // 200): the size fits and X stays, then Right 2100 exceeds 1920, so X drops by 180 to
            // 1620.
            if (deviceRect.Width > nearest.NativeArea.Width) deviceRect.Width = nearest.NativeArea.Width;
            if (deviceRect.Height > nearest.NativeArea.Height) deviceRect.Height = nearest.NativeArea.Height;
            if (deviceRect.X < nearest.NativeArea.X) deviceRect.X = nearest.NativeArea.X;
            if (deviceRect.Y < nearest.NativeArea.Y) deviceRect.Y = nearest.NativeArea.Y;
            if (deviceRect.Right > nearest.NativeArea.Right) deviceRect.X -= deviceRect.Right - nearest.NativeArea.Right;
            if (deviceRect.Bottom > nearest.NativeArea.Bottom) deviceRect.Y -= deviceRect.Bottom - nearest.NativeArea.Bottom;

            return deviceRect;
        }

        /// <summary>
        /// Get screen id by device point.
        /// The id shoud be the screen array index.
        /// </summary>
        public static int GetScreenIdByDevicePoint(int x, int y)
        {
            // The result is the index into ScreenHelper.Screens of the first screen whose
            // NativeArea contains the point.
            int i = 0;
            for (; i < ScreenHelper.Screens.Count; i++)
                if (ScreenHelper.Screens[i].NativeArea.Contains(x, y))
                    return i;

            // A point on no screen also yields 0, the same value as a point on the first screen.
            return 0;
        }

        /// <summary>
        /// Get screen by point
        /// </summary>
        /// <param name="x">X poisiton</param>
        /// <param name="y">Y position</param>
        /// <param name="mode"></param>
        public static ScreenInfo GetScreenByPoint(int x, int y, CoordinateMode mode)
        {
            // The first pass tests exact containment in list order, so overlapping areas resolve
            // to the earlier screen.
            foreach (var item in ScreenHelper.Screens)
            {
                var rect = mode == CoordinateMode.Logical ? item.MonitorArea : item.NativeArea;
                if (rect.Contains(x, y))
                    return item;
            }

            // This second pass runs only for points outside every screen, and it picks the screen
            // with the smallest gap between the point and its rectangle.
            double minDistance = double.MaxValue;
            ScreenInfo nearestScreen = null;
            foreach (var item in ScreenHelper.Screens)
            {
                var rect = mode == CoordinateMode.Logical ? item.MonitorArea : item.NativeArea;
                // When x lies outside the rectangle horizontally, h is the distance to the nearer
                // vertical edge; otherwise h is 0. The same holds for v along y. Example: a rect
                // of 0..1920 by 0..1080 and the point (-50, 1200) give h 50, v 120 and distance
                // 170.
                double h = (rect.Left > x || rect.Right < x) ? Math.Min(Math.Abs(rect.Left - x), Math.Abs(rect.Right - x)) : 0;
                double v = (rect.Top > y || rect.Bottom < y) ? Math.Min(Math.Abs(rect.Top - y), Math.Abs(rect.Bottom - y)) : 0;
                double distance = h + v;
                if (minDistance > distance)
                {
                    minDistance = distance;
                    nearestScreen = item;
                }
            }
            // This is null only when no screens are listed.
            return nearestScreen;
        }

        /// <summary>
        /// Get screen by point of current screen.
        /// It maybe physical or logical coordinates by mode.
        /// </summary>
        /// <param name="point">Device position</param>
        public static ScreenInfo GetScreenByPoint(Point point, CoordinateMode mode)
        {
            // Coordinates are truncated toward zero, so -0.5 becomes 0 and may be matched to a
            // different screen than its floor would be.
            return GetScreenByPoint((int)point.X, (int)point.Y, mode);
        }

        /// <summary>
        /// Maps one axis coordinate between the two areas of one screen. When toDevice is true, the
        /// scale is Scaling/100, destination edges come from NativeArea and source edges from
        /// MonitorArea. When false, the scale is 100/Scaling and the roles of the two areas swap.
        /// </summary>
        private static double ScaleCoordinate(double val, ScreenInfo screen, bool isHoriz, bool toDevice)
        {
            double scale = toDevice ? ((double)screen.Scaling / 100) : (100.0 / screen.Scaling);
            double monitorBase, actualMin, actualMax, sourceMax;

            // monitorBase and actualMax are the destination area's min and max edges on the chosen
            // axis. A span that straddles zero returns just the scaled value in the check below.
            monitorBase = isHoriz ? (toDevice ? screen.NativeArea.Left : screen.MonitorArea.Left)
                : (toDevice ? screen.NativeArea.Top : screen.MonitorArea.Top);
            actualMax = isHoriz ? (toDevice ? screen.NativeArea.Right : screen.MonitorArea.Right)
                : (toDevice ? screen.NativeArea.Bottom : screen.MonitorArea.Bottom);

            // not secondary screen
            if (monitorBase <= 0 && actualMax >= 0)
                return val * scale;

            // Here the destination lies wholly at positive coordinates, so the offset from the
            // source min edge is scaled and added to the destination min edge. Example: with
            // Scaling 150 and both Left edges at 1920, val 2020 gives 1920 + 100 × 1.5 = 2070.
            if (monitorBase > 0)
            {
                actualMin = isHoriz ? (toDevice ? screen.MonitorArea.Left : screen.NativeArea.Left)
                    : (toDevice ? screen.MonitorArea.Top : screen.NativeArea.Top);
                return monitorBase + (val - actualMin) * scale;
            }
            else
            {
                // Here the destination lies wholly at negative coordinates, so both spans are
                // anchored on their max edges instead. Example: with Scaling 150 and both Right
                // edges at 0, val -100 gives 0 - 100 × 1.5 = -150.
                sourceMax = isHoriz ? (toDevice ? screen.MonitorArea.Right : screen.NativeArea.Right)
                    : (toDevice ? screen.MonitorArea.Bottom : screen.NativeArea.Bottom);
                return actualMax - (sourceMax - val) * scale;
            }
        }

        /// <summary>
        /// Convert mouse hook point(logical position) to device position
        /// </summary>
        public static Point MouseToDevice(Point point)
        {
            // The primary screen's factor is applied to every point, whatever screen it falls on.
            // With PrimaryScaling 1.25, (100, 200) maps to (125, 250).
            return new Point(point.X * ScreenHelper.PrimaryScaling,
                         point.Y * ScreenHelper.PrimaryScaling);
        }

        /// <summary>
        /// Convert mouse hook point(logical position) to device position
        /// </summary>
        public static Point MouseToDevice(Point point, Point basePoint)
        {
            // basePoint is added before scaling, so a point given relative to that base is made
            // absolute first.
            point.Offset(basePoint.X, basePoint.Y);
            return MouseToDevice(point);
        }

        /// <summary>
        /// Convert mouse hook point(device position) to logical position
        /// </summary>
        public static Point MouseToLogical(Point point)
        {
            // The point is scaled by the primary factor first, and the result is then mapped back
            // through the per-screen device-to-logical conversion.
            return DeviceToLogical(MouseToDevice(point));
        }

        /// <summary>
        /// Convert mouse hook point(device position) to logical position
        /// </summary>
        public static Point MouseToLogical(Point point, Point basePoint)
        {
            point.Offset(basePoint.X, basePoint.Y);
            return MouseToLogical(point);
        }

        public static Point LogicalToScreen(Point point)
        {
            // The scale is the screen's own factor divided by the primary one. Scaling 150 with
            // PrimaryScaling 1.25 gives 1.2, so (1000, 500) becomes (1200, 600).
            ScreenInfo screenInfo = GetScreenByPoint(point, CoordinateMode.Logical);
            double scale = (double)screenInfo.Scaling / 100 / ScreenHelper.PrimaryScaling;
            return new Point(point.X * scale, point.Y * scale);
        }

        public static Rect LogicalToScreen(Rect rect)
        {
            // Each corner is converted on its own, by the screen under it, so a rectangle spanning
            // two screens may use two different factors.
            return new Rect(LogicalToScreen(rect.TopLeft),
                LogicalToScreen(rect.BottomRight));
        }

        public static Vector LogicalToDevice(Vector v, Point pt)
        {
            // A vector has no position, so pt chooses which screen's Scaling applies. Only the
            // ratio is applied, with no offset: (10, 4) at Scaling 150 becomes (15, 6).
            var scale = GetScreenByPoint(pt, CoordinateMode.Logical).Scaling;
            var x = v.X * scale / 100;
            var y = v.Y * scale / 100;
            return new Vector(x, y);
        }

        /// <summary>
        /// Get device position by logical position
        /// </summary>
        public static Point LogicalToDevice(Point pt)
        {
            // The screen is found in logical mode, by MonitorArea, and each axis is then scaled on
            // its own with toDevice true.
            var screenInfo = GetScreenByPoint(pt, CoordinateMode.Logical);
            var x = ScaleCoordinate(pt.X, screenInfo, true, true);
            var y = ScaleCoordinate(pt.Y, screenInfo, false, true);
            return new Point(x, y);
        }

        /// <summary>
        /// Convert logical rect to device rect
        /// </summary>
        public static Rect LogicalToDevice(Rect rect)
        {
            // As with LogicalToScreen, the two corners may fall on different screens and be scaled
            // differently.
            return new Rect(LogicalToDevice(rect.TopLeft),
                LogicalToDevice(rect.BottomRight));
        }

        /// <summary>
        /// Convert device position to logical position
        /// </summary>
        public static Point DeviceToLogical(Point pt)
        {
            // Device points are located by each screen's NativeArea, in physical mode, before
            // being scaled with toDevice false.
            var screenInfo = GetScreenByPoint(pt, CoordinateMode.Physical);
            var x = ScaleCoordinate(pt.X, screenInfo, true, false);
            var y = ScaleCoordinate(pt.Y, screenInfo, false, false);
            return new Point(x, y);
        }

        /// <summary>
        /// Convert device rect to logical rect
        /// </summary>
        public static Rect DeviceToLogical(Rect rect)
        {
            return new Rect(DeviceToLogical(rect.TopLeft),
                DeviceToLogical(rect.BottomRight)).EnsureSizeEven();
        }

        /// <summary>
        /// Get device scaling
        /// </summary>
        public static double GetDisplayScale(double scaling)
        {
            // This is the same ratio LogicalToScreen uses: scaling 200 with PrimaryScaling 1.25
            // gives 1.6.
            return scaling / 100 / ScreenHelper.PrimaryScaling;
        }

        /// <summary>
        /// Get active screen, the screen under the mouse cursor.
        /// </summary>
		public static Rect GetActiveScreenRect(CoordinateMode mode)
		{
            // The cursor position comes from the native call and is matched in physical mode. The
            // mode argument only decides which area of that screen is returned: NativeArea for
            // Physical, MonitorArea for Logical.
            NativeMethods.GetCursorPos(out PointStruct mousePoint);
            var nativeScreen = GetScreenByPoint(new Point(mousePoint.X, mousePoint.Y), CoordinateMode.Physical);
            return mode != CoordinateMode.Logical ? nativeScreen.NativeArea.ToRect() : nativeScreen.MonitorArea.ToRect();
        }
        #endregion
    }
}
