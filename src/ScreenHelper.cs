using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;

namespace IxveTor.Native
{
    /// <summary>
    /// Holds the screen list and the virtual screen figures computed from it.
    /// </summary>
    public static class ScreenHelper
    {
        /// <summary>
        /// All screens; Refresh fills it from Windows
        /// </summary>
        public static List<ScreenInfo> Screens { get; } = new List<ScreenInfo>();

        public static ScreenInfo PrimaryScreen => Screens.FirstOrDefault(s => s.IsPrimaryScreen);

        public static double PrimaryScaling => PrimaryScreen.Scaling / 100.0;

        // Virtual screen in device pixels
        public static int PhysicalLeft => Screens.Min(s => s.NativeArea.Left);
        public static int PhysicalTop => Screens.Min(s => s.NativeArea.Top);
        public static int PhysicalWidth => Screens.Max(s => s.NativeArea.Right) - PhysicalLeft;
        public static int PhysicalHeight => Screens.Max(s => s.NativeArea.Bottom) - PhysicalTop;

        // Virtual screen in logical pixels of this (system DPI aware) process
        public static double VirtualLeft => PhysicalLeft / PrimaryScaling;
        public static double VirtualTop => PhysicalTop / PrimaryScaling;
        public static double VirtualWidth => PhysicalWidth / PrimaryScaling;
        public static double VirtualHeight => PhysicalHeight / PrimaryScaling;

        /// <summary>
        /// Reads the monitors with their device pixel areas and effective DPI
        /// </summary>
        public static void Refresh()
        {
            Screens.Clear();
            // per monitor aware for this call, so areas and DPI are not virtualized
            IntPtr oldContext = SetThreadDpiAwarenessContext(new IntPtr(-3));
            try
            {
                EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, (IntPtr hMonitor, IntPtr hdc, ref RECT rc, IntPtr data) =>
                {
                    var info = new MONITORINFOEX { cbSize = Marshal.SizeOf(typeof(MONITORINFOEX)) };
                    GetMonitorInfo(hMonitor, ref info);
                    GetDpiForMonitor(hMonitor, 0, out uint dpiX, out uint dpiY);
                    Screens.Add(new ScreenInfo
                    {
                        SystemName = info.szDevice,
                        NativeArea = Rectangle.FromLTRB(info.rcMonitor.Left, info.rcMonitor.Top, info.rcMonitor.Right, info.rcMonitor.Bottom),
                        IsPrimaryScreen = (info.dwFlags & 1) != 0,
                        Scaling = (int)Math.Round(dpiX * 100 / 96.0)
                    });
                    return true;
                }, IntPtr.Zero);
            }
            finally
            {
                SetThreadDpiAwarenessContext(oldContext);
            }

            foreach (var screen in Screens)
                screen.MonitorArea = GetLogicalArea(screen.NativeArea, screen.Scaling);
        }

        /// <summary>
        /// Logical area as ScreenManager.ScaleCoordinate maps it: the size shrinks by the screen's
        /// scaling, the edge toward the primary screen stays in place (in primary logical units).
        /// </summary>
        static Rectangle GetLogicalArea(Rectangle area, int scaling)
        {
            int w = area.Width * 100 / scaling, h = area.Height * 100 / scaling;
            int x = area.Left > 0 ? (int)(area.Left / PrimaryScaling)
                : area.Right < 0 ? (int)(area.Right / PrimaryScaling) - w : area.Left * 100 / scaling;
            int y = area.Top > 0 ? (int)(area.Top / PrimaryScaling)
                : area.Bottom < 0 ? (int)(area.Bottom / PrimaryScaling) - h : area.Top * 100 / scaling;
            return new Rectangle(x, y, w, h);
        }

        #region Win32
        [StructLayout(LayoutKind.Sequential)]
        struct RECT
        {
            public int Left, Top, Right, Bottom;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct MONITORINFOEX
        {
            public int cbSize;
            public RECT rcMonitor;
            public RECT rcWork;
            public int dwFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szDevice;
        }

        delegate bool MonitorEnumProc(IntPtr hMonitor, IntPtr hdc, ref RECT rc, IntPtr data);

        [DllImport("user32.dll")]
        static extern bool EnumDisplayMonitors(IntPtr hdc, IntPtr clip, MonitorEnumProc proc, IntPtr data);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFOEX info);

        [DllImport("user32.dll")]
        static extern IntPtr SetThreadDpiAwarenessContext(IntPtr context);

        [DllImport("shcore.dll")]
        static extern int GetDpiForMonitor(IntPtr hMonitor, int dpiType, out uint dpiX, out uint dpiY);
        #endregion
    }
}
