/*
 * Installs a system-wide low-level mouse hook and turns its messages into three events with screen
 * coordinates: mouse moves, left-button presses and right-button presses. Events fire only between
 * Start and Stop. The callback returns CallNextHookEx for every message, so the hook chain
 * continues. The hook procedure delegate is held in a readonly field for the object's lifetime,
 * because native code keeps only a function pointer to it.
 */
using System;
using System.Runtime.InteropServices;

namespace IxveTor.Native
{
    /// <summary>
    /// Win32 POINT
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PointStruct
    {
        public int X;
        public int Y;
    }

    public delegate void MouseHookEventHandler(int X, int Y);

    /// <summary>
    /// Low-level mouse hook (WH_MOUSE_LL)
    /// </summary>
    public class MouseHookHelper
    {
        const int WH_MOUSE_LL = 14;
        const int WM_MOUSEMOVE = 0x0200;
        const int WM_LBUTTONDOWN = 0x0201;
        const int WM_RBUTTONDOWN = 0x0204;

        IntPtr hookHandle = IntPtr.Zero;
        // 保持委托引用，避免被回收
        readonly HookProc hookProc;

        public event MouseHookEventHandler OnMouseMove;
        public event MouseHookEventHandler OnLButtonDown;
        public event MouseHookEventHandler OnRButtonDown;

        public bool Hooked => hookHandle != IntPtr.Zero;

        public MouseHookHelper()
        {
            hookProc = HookCallback;
        }

        public bool Start()
        {
            // Thread id 0 hooks every thread on the desktop, and GetModuleHandle(null) gives this
            // process's own module. A zero handle means the hook failed, and Start then returns
            // false.
            hookHandle = SetWindowsHookEx(WH_MOUSE_LL, hookProc, GetModuleHandle(null), 0);
            return Hooked;
        }

        public void Stop()
        {
            UnhookWindowsHookEx(hookHandle);
            // Clearing the handle makes Hooked report false.
            hookHandle = IntPtr.Zero;
        }

        IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
        {
            // A negative code must be passed on untouched, so only non-negative codes are read.
            if (nCode >= 0)
            {
                // MSLLHOOKSTRUCT 以 POINT 开头
                var pt = (PointStruct)Marshal.PtrToStructure(lParam, typeof(PointStruct));
                // wParam carries the message id; button releases, the wheel and all other messages
                // raise no event.
                switch ((int)wParam)
                {
                    case WM_MOUSEMOVE:
                        OnMouseMove?.Invoke(pt.X, pt.Y);
                        break;
                    case WM_LBUTTONDOWN:
                        OnLButtonDown?.Invoke(pt.X, pt.Y);
                        break;
                    case WM_RBUTTONDOWN:
                        OnRButtonDown?.Invoke(pt.X, pt.Y);
                        break;
                }
            }
            return CallNextHookEx(hookHandle, nCode, wParam, lParam);
        }

        #region Win32
        delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr SetWindowsHookEx(int idHook, HookProc proc, IntPtr hMod, uint threadId);

        [DllImport("user32.dll")]
        static extern bool UnhookWindowsHookEx(IntPtr hHook);

        [DllImport("user32.dll")]
        static extern IntPtr CallNextHookEx(IntPtr hHook, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        static extern IntPtr GetModuleHandle(string moduleName);
        #endregion
    }
}
