/*
 * Asks the web server for the latest release (version, change log, installer URL, MD5 of the
 * installer, forced flag) and compares it with the running version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace IxveTor
{
    public static class UpdateHelper
    {
        public static UpdateStatus Status { get; private set; }

        public static string LatestVersion { get; private set; }

        public static string CurrentVersion
        {
            get { return AppSettings.CurrentAppVersion; }
        }

        public static string ChangeLog { get; private set; }

        public static string RemoteInstallerUrl { get; private set; }

        private static string remoteMD5;

        /// <summary>
        /// Checks in the background when auto check update is on; otherwise Status stays None.
        /// </summary>
        public static Task CheckUpdate()
        {
            return TaskHelper.Run(() =>
            {
                if (!AppRecSettings.Settings.AutoCheckUpdate)
                    return;
                try
                {
                    var info = LogHelper.CallServer("update", new Dictionary<string, string> { { "version", CurrentVersion } });
                    LatestVersion = info.version;
                    ChangeLog = info.changeLog;
                    RemoteInstallerUrl = info.url;
                    remoteMD5 = info.md5;
                    bool forced = info.forced == true;
                    if (new Version(LatestVersion) > new Version(CurrentVersion))
                        Status = forced ? UpdateStatus.UpdateForced : UpdateStatus.UpdateAvailable;
                    else
                        Status = UpdateStatus.UpToDate;
                }
                catch (Exception ex)
                {
                    Status = UpdateStatus.UpdateCheckFailed;
                    DebugHelper.WriteLine("Check update failed: " + ex.Message);
                }
            });
        }

        /// <summary>
        /// True when the file's MD5 equals the one the server gave for the installer.
        /// </summary>
        public static bool VerifyFileMD5(string path)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(path))
            {
                var hash = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "");
                return String.Equals(hash, remoteMD5, StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
