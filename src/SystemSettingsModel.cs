/*
 * What the System settings page edits: a copy of the stored settings, taken from
 * AppRecSettings.Settings when the settings dialog opens (and at first use) and written back on OK.
 */
using System.Windows.Forms;

namespace IxveTor
{
    /// <summary>
    /// A detached copy of the System page's values: edits change Current and reach
    /// AppRecSettings.Settings only when SetToRecorderSettings runs.
    /// </summary>
    public class SystemSettingsModel
    {
        /// <summary>
        /// Each GetFromRecorderSettings call replaces this with a new object, so a reference taken
        /// earlier keeps the old values and is no longer written back.
        /// </summary>
        public static SystemSettingsModel Current { get; private set; }

        public string SelectedLanguage { get; set; }
        public bool AutoCheckUpdate { get; set; }
        public bool ShowCountdown { get; set; }
        public bool UseLastCloseAction { get; set; }
        public Keys PauseResumeHotKey { get; set; }
        public Keys StopRecordingHotKey { get; set; }
        public string OutputPath { get; set; }
        public bool CustomizeOutputFilename { get; set; }

        /// <summary>
        /// Fills Current before the type is first used, from whatever AppRecSettings.Settings holds
        /// at that moment.
        /// </summary>
        static SystemSettingsModel()
        {
            GetFromRecorderSettings();
        }

        public static void GetFromRecorderSettings()
        {
            var s = AppRecSettings.Settings;
            Current = new SystemSettingsModel
            {
                SelectedLanguage = s.UseLanguage,
                AutoCheckUpdate = s.AutoCheckUpdate,
                ShowCountdown = s.ShowCountdown,
                UseLastCloseAction = s.UseLastCloseAction,
                PauseResumeHotKey = s.PauseResumeHotKey,
                StopRecordingHotKey = s.StopRecordingHotKey,
                OutputPath = s.OutputPath,
                CustomizeOutputFilename = s.CustomizeOutputFilename
            };
        }

        /// <summary>
        /// Copies Current field by field onto the shared settings object; this list and the one in
        /// GetFromRecorderSettings must name the same properties, or a setting is either never
        /// shown or never stored.
        /// </summary>
        public static void SetToRecorderSettings()
        {
            var s = AppRecSettings.Settings;
            var m = Current;
            s.UseLanguage = m.SelectedLanguage;
            s.AutoCheckUpdate = m.AutoCheckUpdate;
            s.ShowCountdown = m.ShowCountdown;
            s.UseLastCloseAction = m.UseLastCloseAction;
            s.PauseResumeHotKey = m.PauseResumeHotKey;
            s.StopRecordingHotKey = m.StopRecordingHotKey;
            s.OutputPath = m.OutputPath;
            s.CustomizeOutputFilename = m.CustomizeOutputFilename;
        }
    }
}
