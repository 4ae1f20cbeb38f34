/*
 * Where the program keeps its files and the values fixed for this build. Every data file lives
 * under DataFolder (the user's application data by default); tests may point DataFolder at a
 * temporary folder. ServerUrl is the one address of the web server (IXVETOR_SERVER_URL overrides
 * it).
 */
using System;
using System.IO;
using System.Reflection;

namespace IxveTor
{
    public static class AppSettings
    {
        public const int TrialDays = 15;

        public const bool TrialDaysLimit = true;

        public static string ServerUrl { get; set; } = Environment.GetEnvironmentVariable("IXVETOR_SERVER_URL") ?? "https://www.recorder.example/";

        public static string CurrentAppVersion { get; } = Assembly.GetExecutingAssembly().GetName().Version.ToString();

        /// <summary>
        /// Set at start when the settings file cannot be written.
        /// </summary>
        public static bool HasAccessError { get; set; }

        private static string dataFolder;

        /// <summary>
        /// Setting it makes the folder and its log folder; a folder that cannot be made shows up
        /// at start as HasAccessError.
        /// </summary>
        public static string DataFolder
        {
            get { return dataFolder; }
            set
            {
                dataFolder = value;
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
                }
                catch (Exception)
                {
                }
            }
        }

        public static string ConfigFilePath
        {
            get { return Path.Combine(DataFolder, "settings.json"); }
        }

        public static string HistoryFilePath
        {
            get { return Path.Combine(DataFolder, "history.xml"); }
        }

        /// <summary>
        /// The log has a folder of its own: DebugHelper.ClearOldLog deletes every other file in it.
        /// </summary>
        public static string LogFilePath
        {
            get { return Path.Combine(DataFolder, "Logs", DateTime.Now.ToString("yyyyMMdd") + ".log"); }
        }

        static AppSettings()
        {
            DataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PrireVel Screen Recorder");
        }
    }
}
