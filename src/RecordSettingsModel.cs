/*
 * What the Format and Input settings pages edit: a copy of the stored settings, taken from
 * AppRecSettings.Settings when the settings dialog opens (and at first use) and written back on OK.
 */
using System.Windows;
using System.Windows.Media;

namespace IxveTor
{
    /// <summary>
    /// Edits to this copy reach the stored settings only when SetToRecorderSettings runs.
    /// </summary>
    public class RecordSettingsModel
    {
        /// <summary>
        /// GetFromRecorderSettings replaces the whole object, so a reference kept to an older
        /// Current no longer reflects what is edited or saved.
        /// </summary>
        public static RecordSettingsModel Current { get; private set; }

        public VideoCodec VideoCodec { get; set; }
        public AudioCodec AudioCodec { get; set; }
        public ScreenshotFormat ScreenshotFormat { get; set; }
        public int VideoFPS { get; set; }
        public bool ScreenshotToClipboard { get; set; }
        public bool UseWatermark { get; set; }
        public string WatermarkFilePath { get; set; }
        public WidgetPosition WatermarkPosition { get; set; }
        public int WatermarkAlpha { get; set; }

        public bool CaptureCursor { get; set; }
        public Color MouseNormalColor { get; set; }
        public Color MouseLeftClickColor { get; set; }
        public Color MouseRightClickColor { get; set; }
        public string WebcamDevice { get; set; }
        public Size WebcamDefaultSize { get; set; }
        public WidgetPosition WebcamPosition { get; set; }
        public string AudioInputDevice { get; set; }

        /// <summary>
        /// The first use of the type loads the copy from the settings, so Current is never null.
        /// </summary>
        static RecordSettingsModel()
        {
            GetFromRecorderSettings();
        }

        public static void GetFromRecorderSettings()
        {
            var s = AppRecSettings.Settings;
            // The three mouse colours are stored as packed ARGB ints and are converted to Color
            // objects here.
            Current = new RecordSettingsModel
            {
                VideoCodec = s.VideoCodec,
                AudioCodec = s.AudioCodec,
                ScreenshotFormat = s.ScreenshotFormat,
                VideoFPS = s.VideoFPS,
                ScreenshotToClipboard = s.ScreenshotToClipboard,
                UseWatermark = s.UseWatermark,
                WatermarkFilePath = s.WatermarkFilePath,
                WatermarkPosition = s.WatermarkPosition,
                WatermarkAlpha = s.WatermarkAlpha,
                CaptureCursor = s.CaptureCursor,
                MouseNormalColor = ToColor(s.MouseNormalColor),
                MouseLeftClickColor = ToColor(s.MouseLeftClickColor),
                MouseRightClickColor = ToColor(s.MouseRightClickColor),
                WebcamDevice = s.WebcamDevice,
                WebcamDefaultSize = s.WebcamDefaultSize,
                WebcamPosition = s.WebcamPosition,
                AudioInputDevice = s.AudioInputDevice
            };
        }

        public static void SetToRecorderSettings()
        {
            var s = AppRecSettings.Settings;
            var m = Current;
            // Every field is written back, including unchanged ones; the mouse colours are packed
            // back into ints.
            s.VideoCodec = m.VideoCodec;
            s.AudioCodec = m.AudioCodec;
            s.ScreenshotFormat = m.ScreenshotFormat;
            s.VideoFPS = m.VideoFPS;
            s.ScreenshotToClipboard = m.ScreenshotToClipboard;
            s.UseWatermark = m.UseWatermark;
            s.WatermarkFilePath = m.WatermarkFilePath;
            s.WatermarkPosition = m.WatermarkPosition;
            s.WatermarkAlpha = m.WatermarkAlpha;
            s.CaptureCursor = m.CaptureCursor;
            s.MouseNormalColor = ToArgb(m.MouseNormalColor);
            s.MouseLeftClickColor = ToArgb(m.MouseLeftClickColor);
            s.MouseRightClickColor = ToArgb(m.MouseRightClickColor);
            s.WebcamDevice = m.WebcamDevice;
            s.WebcamDefaultSize = m.WebcamDefaultSize;
            s.WebcamPosition = m.WebcamPosition;
            s.AudioInputDevice = m.AudioInputDevice;
        }

        private static Color ToColor(int argb)
        {
            // Each shift brings one channel into the low byte, and the byte cast keeps only those
            // 8 bits: 0x80FF0000 gives A 128, R 255, G 0, B 0.
            return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }

        private static int ToArgb(Color c)
        {
            // An alpha of 128 or more sets the sign bit, so 0x80FF0000 comes back as -2130771968;
            // ToColor turns that back into the same colour.
            return (c.A << 24) | (c.R << 16) | (c.G << 8) | c.B;
        }
    }
}
