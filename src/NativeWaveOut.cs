/*
 * Counts the speaker (wave output) devices through winmm's waveOutGetNumDevs; zero means none were
 * found.
 */
using System.Runtime.InteropServices;

namespace IxveTor.Native
{
    internal static class NativeMethods
    {
        [DllImport("winmm.dll", EntryPoint = "waveOutGetNumDevs")]
        static extern uint waveOutGetNumDevs();

        /// <summary>
        /// Number of wave output (speaker) devices.
        /// </summary>
        internal static int GetWaveOutDeviceCount()
        {
            return (int)waveOutGetNumDevs();
        }
    }
}
