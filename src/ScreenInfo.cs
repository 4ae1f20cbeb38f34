using System.Drawing;

namespace IxveTor.Native
{
    /// <summary>
    /// One display device: NativeArea in device pixels, MonitorArea in logical pixels.
    /// </summary>
    public class ScreenInfo
    {
        public string SystemName { get; set; }

        public Rectangle NativeArea { get; set; }

        public Rectangle MonitorArea { get; set; }

        public bool IsPrimaryScreen { get; set; }

        /// <summary>
        /// Scaling in percent, e.g. 150
        /// </summary>
        public int Scaling { get; set; }
    }
}
