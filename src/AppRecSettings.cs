/*
 * The recorder's stored settings, serialized to JSON by SettingsManager through JsonHelper.
 * Settings holds the defaults until a file is loaded; members missing from an older file keep
 * their defaults, because the defaults are set again before a file is read into the object.
 * Mouse colours are ARGB ints, as NativeMethods.SetMouseColor takes them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Forms;

namespace IxveTor
{
    [DataContract]
    public class AppRecSettings
    {
        public static AppRecSettings Settings { get; private set; } = new AppRecSettings();

        #region System

        [DataMember]
        public string UseLanguage { get; set; }

        [DataMember]
        public bool AutoCheckUpdate { get; set; }

        [DataMember]
        public bool ShowCountdown { get; set; }

        [DataMember]
        public bool UseLastCloseAction { get; set; }

        [DataMember]
        public AppCloseAction MainFormCloseAction { get; set; }

        [DataMember]
        public Keys PauseResumeHotKey { get; set; }

        [DataMember]
        public Keys StopRecordingHotKey { get; set; }

        [DataMember]
        public string OutputPath { get; set; }

        [DataMember]
        public bool CustomizeOutputFilename { get; set; }

        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string LicenseCode { get; set; }

        #endregion

        #region Format

        [DataMember]
        public VideoCodec VideoCodec { get; set; }

        [DataMember]
        public AudioCodec AudioCodec { get; set; }

        [DataMember]
        public ScreenshotFormat ScreenshotFormat { get; set; }

        [DataMember]
        public int VideoFPS { get; set; }

        [DataMember]
        public bool ScreenshotToClipboard { get; set; }

        [DataMember]
        public bool UseWatermark { get; set; }

        [DataMember]
        public string WatermarkFilePath { get; set; }

        [DataMember]
        public WidgetPosition WatermarkPosition { get; set; }

        /// <summary>
        /// 0 (invisible) to 255 (opaque).
        /// </summary>
        [DataMember]
        public int WatermarkAlpha { get; set; }

        #endregion

        #region Input

        [DataMember]
        public bool CaptureCursor { get; set; }

        [DataMember]
        public int MouseNormalColor { get; set; }

        [DataMember]
        public int MouseLeftClickColor { get; set; }

        [DataMember]
        public int MouseRightClickColor { get; set; }

        [DataMember]
        public string WebcamDevice { get; set; }

        [DataMember]
        public Size WebcamDefaultSize { get; set; }

        [DataMember]
        public WidgetPosition WebcamPosition { get; set; }

        [DataMember]
        public string AudioInputDevice { get; set; }

        #endregion

        #region Recording

        /// <summary>
        /// The last recorded region, in device pixels.
        /// </summary>
        [DataMember]
        public Rect LastRegion { get; set; }

        [DataMember]
        public List<RecordingTask> ScheduledTasks { get; set; }

        [DataMember]
        public RecordingAutoStop AutoStopSettings { get; set; }

        #endregion

        public AppRecSettings()
        {
            SetDefaults();
        }

        // The serializer creates the object without its constructor.
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            SetDefaults();
        }

        private void SetDefaults()
        {
            UseLanguage = RegistryHelper.GetInstallLanguage();
            AutoCheckUpdate = true;
            ShowCountdown = true;
            MainFormCloseAction = AppCloseAction.MinimizeToTray;
            PauseResumeHotKey = Keys.Control | Keys.Alt | Keys.P;
            StopRecordingHotKey = Keys.Control | Keys.Alt | Keys.S;
            OutputPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyVideos), "PrireVel Screen Recorder");

            VideoFPS = 20;
            WatermarkPosition = WidgetPosition.BottomRight;
            WatermarkAlpha = 0xff;

            CaptureCursor = true;
            MouseNormalColor = 0x00FFFFFF;                          // Transparent
            MouseLeftClickColor = unchecked((int)0xFFFF0000);       // Red
            MouseRightClickColor = unchecked((int)0xFF0000FF);      // Blue
            WebcamDefaultSize = new Size(320, 240);
            WebcamPosition = WidgetPosition.BottomRight;

            LastRegion = new Rect(100, 100, 800, 600);
            ScheduledTasks = new List<RecordingTask>();
            AutoStopSettings = new RecordingAutoStop();
        }

        public static void ApplySettings(AppRecSettings config)
        {
            Settings = config;
        }

        /// <summary>
        /// The webcam overlay's offset in the recording area: a positive value is measured from
        /// the left/top edge, zero or a negative one from the right/bottom edge.
        /// </summary>
        public static Point GetWebcamPosition(WidgetPosition position)
        {
            const double margin = 10;
            switch (position)
            {
                case WidgetPosition.TopLeft:
                    return new Point(margin, margin);
                case WidgetPosition.TopRight:
                    return new Point(-margin, margin);
                case WidgetPosition.BottomLeft:
                    return new Point(margin, -margin);
                default:
                    return new Point(-margin, -margin);
            }
        }

        /// <summary>
        /// Makes the folder if needed and tries to write a file into it.
        /// </summary>
        public static bool CanAccessPath(string path)
        {
            try
            {
                Directory.CreateDirectory(path);
                string testFile = Path.Combine(path, Guid.NewGuid().ToString("N") + ".tmp");
                File.WriteAllText(testFile, "");
                File.Delete(testFile);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool CanAccessOutputPath()
        {
            return CanAccessPath(Settings.OutputPath);
        }
    }
}
