/*
 * Declares the P/Invoke surface of the program: the configuration, control and
 * callback-registration exports of the native IxveTor.Core.dll capture library, a few user32,
 * gdi32, shell32 and PowrProf functions, and a helper that restores another window and brings it
 * to the front. The wrappers pass their arguments through unchanged and enforce no order among the
 * calls. Delegates handed to the callback setters cross into native code, so managed code must
 * keep them referenced for as long as the library may invoke them.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using IxveTor.Native;

namespace IxveTor
{
    /// <summary>
    /// StdCall plus LPWStr marshaling deliver the message as a UTF-16 string; an instance given to
    /// SetLogCallback should be held in a field, because the marshaler does not keep the delegate
    /// alive after the call returns.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public delegate void LogCallback([MarshalAs(UnmanagedType.LPWStr)] string message, int type);

    /// <summary>
    /// provides access to the unmanaged IxveTor.Core.dll libary...
    /// P/Invocation calls...
    /// </summary>
    internal static class NativeMethods
    {
        #region DllImports

        /// <summary>
        /// A bool without MarshalAs travels as a 4-byte Win32 BOOL, the P/Invoke default; this
        /// holds for every bool argument of the Core exports here.
        /// </summary>
        [DllImport("IxveTor.Core.dll", EntryPoint = "SetCaptureRegion")]
        internal static extern void SetCaptureRegion(int left, int top, int width, int height, bool gdiOnly);

        [DllImport("IxveTor.Core.dll", EntryPoint = "SetCaptureRegionDx")]
        internal static extern void SetCaptureRegionDx(int screenLeft, int screenTop, int screenID);

        [DllImport("IxveTor.Core.dll", EntryPoint = "SetCaptureCursor")]
        internal static extern void SetCaptureCursor(bool captureCursor);

        [DllImport("IxveTor.Core.dll", EntryPoint = "SetVideoCaptureQuality")]
        internal static extern void SetVideoCaptureQuality(int frameRate, int quality);

        [DllImport("IxveTor.Core.dll", EntryPoint = "SetVideoWaterMark")]
        internal static extern void SetVideoWaterMark(
            byte[] markARGB, int left, int top, int width, int height, int alpha);

        [DllImport("IxveTor.Core.dll", EntryPoint = "SetMouseColor")]
        internal static extern void SetMouseColor(
            int colorNormal, int colorLeftClick, int colorRightClick);

        [DllImport("IxveTor.Core.dll", EntryPoint = "SetClickStatus")]
        internal static extern void SetClickStatus(int clickStatus);

        /// <summary>
        /// The native side writes into the StringBuilder's buffer, whose size comes from its
        /// Capacity, so callers must allocate enough capacity beforehand; CharSet.Unicode makes it
        /// a UTF-16 buffer.
        /// </summary>
        [DllImport("IxveTor.Core.dll", EntryPoint = "GetMicrophoneDevices", CharSet = CharSet.Unicode)]
        internal static extern void GetMicrophoneDevices(
            StringBuilder deviceNames);

        [DllImport("IxveTor.Core.dll", EntryPoint = "SetCaptureSpeaker")]
        internal static extern void SetCaptureSpeaker(bool captureSpeaker);

        [DllImport("IxveTor.Core.dll", EntryPoint = "SetCaptureMicrophone")]
        internal static extern void SetCaptureMicrophone(bool captureMicrophone);

        [DllImport("IxveTor.Core.dll", EntryPoint = "SetMicrophoneDevice", CharSet = CharSet.Unicode)]
        internal static extern void SetMicrophoneDevice(string micDevice);

        /// <summary>
        /// CharSet.Unicode passes outputFilename as a UTF-16 pointer; the meaning of mode is
        /// defined by the native library.
        /// </summary>
        [DllImport("IxveTor.Core.dll", EntryPoint = "StartCapture", CharSet = CharSet.Unicode)]
        internal static extern void StartCapture(int mode, string outputFilename);

        [DllImport("IxveTor.Core.dll", EntryPoint = "StopCapture")]
        internal static extern void StopCapture();

        [DllImport("IxveTor.Core.dll", EntryPoint = "PauseCapture")]
        internal static extern void PauseCapture();

        [DllImport("IxveTor.Core.dll", EntryPoint = "ResumeCapture")]
        internal static extern void ResumeCapture();

        [DllImport("IxveTor.Core.dll", EntryPoint = "SetSoundVolume")]
        internal static extern void SetSoundVolume(int speakerVolume, int micVolume);

        [DllImport("IxveTor.Core.dll", EntryPoint = "GetCurrentMicrophoneVolumePeak")]
        internal static extern int GetCurrentMicrophoneVolumePeak();

        [DllImport("IxveTor.Core.dll", EntryPoint = "CloseCurrentMicrophone")]
        internal static extern void CloseCurrentMicrophone();

        [DllImport("IxveTor.Core.dll", EntryPoint = "TerminatedClean")]
        internal static extern void TerminatedClean();

        [DllImport("IxveTor.Core.dll", EntryPoint = "ShowLogDetail")]
        internal static extern void ShowLogDetail(bool showDetail);

        /// <summary>
        /// The same keep-alive rule as for LogCallback applies to each delegate passed to these
        /// Set...Callback imports.
        /// </summary>
        [DllImport("IxveTor.Core.dll", EntryPoint = "SetProcessStepCallback")]
        internal static extern void SetProcessStepCallback(ProcessStepCallback terminateCallback);

        [DllImport("IxveTor.Core.dll", EntryPoint = "SetTerminatedCallback")]
        internal static extern void SetTerminatedCallback(TerminateCallback terminateCallback);

        [DllImport("IxveTor.Core.dll", EntryPoint = "SetOverloadedCallback")]
        internal static extern void SetOverloadedCallback(OverloadCallback overloadCallback);

        [DllImport("IxveTor.Core.dll", EntryPoint = "SetLogCallback")]
        internal static extern void SetLogCallback(LogCallback logCallback);

        /// <summary>
        /// Frees a GDI object handle, such as an HBITMAP from Bitmap.GetHbitmap; the garbage
        /// collector does not release these.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool DeleteObject(IntPtr hObject);

        [DllImport("user32.dll", EntryPoint = "GetCursorPos")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetCursorPos(out PointStruct pt);

        /// <summary>
        /// SetLastError = true lets callers read the failure code with Marshal.GetLastWin32Error
        /// after a false return; modifiers takes a combination of the Modifiers flags.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "RegisterHotKey", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool RegisterHotKey(IntPtr hWnd, int id, int modifiers, Keys vk);

        [DllImport("user32.dll", EntryPoint = "UnregisterHotKey", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        [DllImport("PowrProf.dll", EntryPoint = "SetSuspendState")]
        static internal extern bool SetSuspendState(bool hibernate, bool forceCritical,
           bool disableWakeEvent);

        /// <summary>
        /// The returned value is greater than 32 on success and an error code otherwise.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "ShellExecuteW", CharSet = CharSet.Unicode)]
        internal static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile,
            string lpParameters, string lpDirectory, ShowCommands nShowCmd);

        [DllImport("user32.dll", EntryPoint = "ShowWindow")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool ShowWindow(IntPtr hWnd, ShowCommands nCmdShow);

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// A null class name matches windows of any class, so only the exact title is compared.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "FindWindowW", CharSet = CharSet.Unicode)]
        internal static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        #endregion

        #region Existing Instance

        /// <summary>
        /// Restores the main window of the running instance and brings it to the front.
        /// </summary>
        internal static void BringOutExistInstance(System.Diagnostics.Process instance)
        {
            BringOutWindow(instance.MainWindowHandle);
        }

        /// <summary>
        /// Restores the top-level window with this title (a window minimized to the tray has no
        /// taskbar entry, so the process reports no main window) and brings it to the front.
        /// </summary>
        internal static void BringOutExistWindowByName(string windowTitle)
        {
            IntPtr hWnd = FindWindow(null, windowTitle);
            if (hWnd != IntPtr.Zero)
                BringOutWindow(hWnd);
        }

        /// <summary>
        /// Restores first so that a minimized window is visible again before it is activated;
        /// Windows may still refuse the foreground change under its foreground-lock rules.
        /// </summary>
        private static void BringOutWindow(IntPtr hWnd)
        {
            ShowWindow(hWnd, ShowCommands.SW_RESTORE);
            SetForegroundWindow(hWnd);
        }

        #endregion
    }

    /// <summary>
    /// nShowCmd values of ShowWindow and ShellExecute.
    /// </summary>
    internal enum ShowCommands
    {
        /// <summary>
        /// These are the Win32 SW_ values; SW_RESTORE un-minimizes a window back to its previous
        /// size and position.
        /// </summary>
        SW_SHOWNORMAL = 1,
        SW_RESTORE = 9
    }
}
