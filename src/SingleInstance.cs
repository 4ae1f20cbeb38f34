/*
 * Keeps the recorder to one running instance through a named mutex, and when another copy already
 * holds that mutex, it brings that copy's window forward. InitializeAsFirstInstance keeps the
 * mutex in a static field for the life of the process, and Cleanup closes it.
 */
using System.Diagnostics;
using System.Linq;
using System.Threading;
using IxveTor.Native;

namespace IxveTor
{
    /// <summary>
    /// 程序单一实例操作类型
    /// </summary>
    public static class SingleInstance
    {
        #region Singleton Application
        /// <summary>
        /// The mutex is held in a static field so it stays referenced until Cleanup closes it.
        /// </summary>
        private static Mutex singleInstanceMutex;

        /// <summary>
        /// Tries to switch to the running instance of this application.
        /// </summary>
        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            bool onlyInstance = false;
            // Allocate the mutex handle.
            singleInstanceMutex = new Mutex(true, uniqueName, out onlyInstance);

            // createdNew is false when another process already created a mutex of this name, and
            // in that case this process does not gain ownership.
            if (!onlyInstance)
            {
                Process runningProc = RunningInstance();
                // When no other process with a main window handle is found, the existing window is
                // looked up by its title instead.
                if (runningProc != null && runningProc.MainWindowHandle != System.IntPtr.Zero)
                    NativeMethods.BringOutExistInstance(runningProc);
                else
                    NativeMethods.BringOutExistWindowByName("PrireVel Screen Recorder");
            }

            return onlyInstance;
        }

        /// <summary>
        /// Get first found running instance of this application.
        /// </summary>
        private static Process RunningInstance()
        {
            Process currentProcess = Process.GetCurrentProcess();

            // This returns the first other process that shares the current process name, or null
            // when there is none.
            return Process.GetProcessesByName(currentProcess.ProcessName).
                FirstOrDefault(proc => proc.Id != currentProcess.Id);
        }

        /// <summary>
        /// Cleans up single-instance code
        /// </summary>
        public static void Cleanup()
        {
            if (singleInstanceMutex != null)
            {
                // Close releases the handle, and nulling the field makes any later call do
                // nothing.
                singleInstanceMutex.Close();
                singleInstanceMutex = null;
            }
        }
        #endregion
    }
}
