// Licence, online log, logon and update check against the stand-in server (stubs/server) that
// test.sh starts; its URL is in IXVETOR_SERVER_URL and its data folder in IXVETOR_SERVER_DATA.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using IxveTor;
using Xunit;

namespace IxveTor.Tests
{
    /// <summary>
    /// Checks the program's network helpers against a test server whose data folder the tests read
    /// and write directly. update.json gives the release the update check should report. log.txt
    /// should receive online log lines. logon.txt is seeded with logon records before the logon
    /// call. The licence endpoint is expected to refuse the tested pair. Each test compares what
    /// UpdateHelper, DebugHelper, LogHelper or RegisterHelper reports with those files, so the
    /// tests need the server to use the same folder.
    /// </summary>
    public class ServerTests
    {
        /// <summary>
        /// This is read once for the type. If the variable is unset it is null, and Path.Combine
        /// then throws ArgumentNullException in every test that uses it.
        /// </summary>
        static readonly string ServerData = Environment.GetEnvironmentVariable("IXVETOR_SERVER_DATA");

        static string NewTempDir()
        {
            // The "N" format gives 32 hex digits with no hyphens, so each call names a fresh
            // folder.
            var dir = Path.Combine(Path.GetTempPath(), "ixvetor-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public async Task CheckUpdateReportsServedReleaseAndVerifiesInstaller()
        {
            // The expected version and change log come from the same file the server serves, so no
            // release is hard-coded in the test.
            var served = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(File.ReadAllText(Path.Combine(ServerData, "update.json")));
            // This is set on the static shared settings, so it stays on for any later test in the
            // same run.
            AppRecSettings.Settings.AutoCheckUpdate = true;

            await UpdateHelper.CheckUpdate();

            Assert.Equal(UpdateStatus.UpdateAvailable, UpdateHelper.Status);
            Assert.Equal(served["version"], UpdateHelper.LatestVersion);
            Assert.Equal(served["changeLog"], UpdateHelper.ChangeLog);

            var installer = Path.Combine(NewTempDir(), "installer.exe");
            using (var client = new WebClient())
                client.DownloadFile(UpdateHelper.RemoteInstallerUrl, installer);
            Assert.True(UpdateHelper.VerifyFileMD5(installer));
            // Appending one byte changes the file's content, so the second check shows that
            // VerifyFileMD5 compares the digest of the bytes and not just whether the file exists.
            File.AppendAllText(installer, "x");
            Assert.False(UpdateHelper.VerifyFileMD5(installer));
        }

        [Fact]
        public void LogGoesToFileAndOnlineLogToServer()
        {
            var logFile = Path.Combine(NewTempDir(), "log.txt");
            // The random marker makes both lines unique, so Contains cannot match text left in the
            // shared server log by earlier runs.
            var marker = Guid.NewGuid().ToString("N");

            DebugHelper.Init(logFile);
            DebugHelper.WriteLine("local {0}", marker);
            DebugHelper.SendOnlineLog("online " + marker, 3);
            DebugHelper.WaitForOnlineLog();

            Assert.Contains("local " + marker, File.ReadAllText(logFile));
            // The server's file is read only after WaitForOnlineLog has returned.
            Assert.Contains("online " + marker, File.ReadAllText(Path.Combine(ServerData, "log.txt")));
        }

        [Fact]
        public async Task UserLogonGivesFirstAndLastLogonOfThisMachine()
        {
            // The server answers the first call it has for this MAC and the latest before this one.
            var mac = DeviceHelper.GetMacAddress();
            var logons = Path.Combine(ServerData, "logon.txt");
            // The file may already hold older lines for this MAC, so the first-logon date is read
            // back from the file below. The last-logon date is the second appended line. For
            // example, in an empty file the first is 2020-01-02 03:04:05 and the last is
            // 2020-02-03 04:05:06.
            File.AppendAllText(logons, mac + "\t2020-01-02 03:04:05\n" + mac + "\t2020-02-03 04:05:06\n");
            var first = File.ReadLines(logons).First(l => l.StartsWith(mac + "\t")).Split('\t')[1];

            var logon = await LogHelper.UserLogon;

            // The format and invariant culture match how the appended lines were written.
            Assert.Equal(DateTime.ParseExact(first, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), logon.Item1);
            Assert.Equal(new DateTime(2020, 2, 3, 4, 5, 6), logon.Item2);
        }

        [Fact]
        public void RefusedRegistrationLeavesProgramUnregistered()
        {
            Assert.False(RegisterHelper.Register("Tester", "ABCD-1234"));
            Assert.False(RegisterHelper.IsRegistered);

            // A stored pair counts only when the licence endpoint accepts it.
            AppRecSettings.Settings.UserName = "Tester";
            AppRecSettings.Settings.LicenseCode = "ABCD-1234";
            // This checks the pair stored in the settings rather than one passed in, and it still
            // must not mark the program registered.
            RegisterHelper.CheckRegistration();
            Assert.False(RegisterHelper.IsRegistered);
        }
    }
}
