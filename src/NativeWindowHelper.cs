/*
 * Lists desktop windows with their bounds in physical pixels. EnumWindows walks the top-level
 * windows in z-order, and the callback skips IgnoreHandle, invisible, minimized and cloaked
 * windows. For the rest it prefers DWM's extended frame bounds and falls back to GetWindowRect
 * when that query fails.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;

namespace IxveTor.Native
{
    /// <summary>
    /// 桌面窗口信息
    /// </summary>
    public class WindowInfo
    {
        /// <summary>
        /// 窗口范围（物理像素）
        /// </summary>
        public Rect Rectangle { get; set; }
    }

    /// <summary>
    /// Lists the visible top-level windows
    /// </summary>
    public class NativeWindowHelper
    {
        /// <summary>
        /// Window left out of the list (the mask itself)
        /// </summary>
        public IntPtr IgnoreHandle { get; set; }

        /// <summary>
        /// Visible top-level windows in z-order, topmost first, with device pixel rectangles
        /// </summary>
        public List<WindowInfo> GetWindowInfoList()
        {
            var list = new List<WindowInfo>();
            // The callback runs synchronously inside EnumWindows, so the lambda only has to stay
            // alive during this call.
            EnumWindows((hWnd, lParam) =>
            {
                // Returning true moves on to the next window; returning false would end the
                // enumeration early.
                if (hWnd == IgnoreHandle || !IsWindowVisible(hWnd) || IsIconic(hWnd))
                    return true;

                // 跳过隐藏的 UWP 窗口
                if (DwmGetWindowAttribute(hWnd, DWMWA_CLOAKED, out int cloaked, sizeof(int)) == 0 && cloaked != 0)
                    return true;

                // 扩展边框范围不受 DPI 虚拟化影响
                if (DwmGetWindowAttribute(hWnd, DWMWA_EXTENDED_FRAME_BOUNDS, out RECT rc, Marshal.SizeOf(typeof(RECT))) != 0)
                    GetWindowRect(hWnd, out rc);

                // A RECT of (100, 50, 900, 650) becomes a Rect at (100, 50) sized 800 x 600.
                list.Add(new WindowInfo { Rectangle = new Rect(rc.Left, rc.Top, rc.Right - rc.Left, rc.Bottom - rc.Top) });
                return true;
            }, IntPtr.Zero);
            return list;
        }

        #region Win32
        const int DWMWA_EXTENDED_FRAME_BOUNDS = 9;
        const int DWMWA_CLOAKED = 14;

        /// <summary>
        /// Sequential layout of four ints matches the native RECT, so it can be filled in place.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct RECT
        {
            public int Left, Top, Right, Bottom;
        }

        delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll")]
        static extern bool EnumWindows(EnumWindowsProc proc, IntPtr lParam);

        [DllImport("user32.dll")]
        static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern bool GetWindowRect(IntPtr hWnd, out RECT rect);

        /// <summary>
        /// Two overloads of the same export differ only in the out type; the size argument must
        /// match it, and a return of 0 means success.
        /// </summary>
        [DllImport("dwmapi.dll")]
        static extern int DwmGetWindowAttribute(IntPtr hWnd, int attribute, out RECT value, int size);

        [DllImport("dwmapi.dll")]
        static extern int DwmGetWindowAttribute(IntPtr hWnd, int attribute, out int value, int size);
        #endregion
    }
}
