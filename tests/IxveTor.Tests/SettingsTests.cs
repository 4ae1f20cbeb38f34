// Settings stored as JSON in AppSettings.ConfigFilePath, loaded by SettingsManager, and the write
// check made at start. Each test moves the data folder to a temporary one.
using System;
using System.IO;
using System.Windows;
using IxveTor;
using Xunit;

namespace IxveTor.Tests
{
    /// <summary>
    /// Writes a settings file by hand, calls SettingsManager.LoadSettings, and inspects the static
    /// AppRecSettings.Settings it leaves behind. Each test first points AppSettings.DataFolder at a
    /// new temporary path, so AppSettings.ConfigFilePath and the write check use that folder.
    /// Together the tests cover a full round trip, files that are empty or cut short, files written
    /// before newer members existed, and telling a writable data folder from one that cannot exist.
    /// </summary>
    public class SettingsTests
    {
        /// <summary>
        /// The path is assigned to the static AppSettings.DataFolder and returned to the test. It
        /// is not created here.
        /// </summary>
        static string UseTempDataFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), "ixvetor-" + Guid.NewGuid().ToString("N"));
            AppSettings.DataFolder = dir;
            return dir;
        }

        [Fact]
        public void SavedFileReachesSettings()
        {
            UseTempDataFolder();
            var saved = new AppRecSettings { ShowCountdown = false, LastRegion = new Rect(10, 20, 640, 360) };
            saved.ScheduledTasks.Add(new RecordingTask { Name = "nightly", StartTime = new DateTime(2030, 1, 2, 3, 4, 5), Duration = TimeSpan.FromMinutes(5), RecordingRect = new Rect(0, 0, 320, 240) });
            // The file is written with JsonHelper.JsonSerializer, so the test checks that nested
            // Rect, DateTime and TimeSpan values inside ScheduledTasks survive a write and a load.
            File.WriteAllText(AppSettings.ConfigFilePath, JsonHelper.JsonSerializer(saved));

            SettingsManager.LoadSettings();

            var s = AppRecSettings.Settings;
            Assert.False(s.ShowCountdown);
            Assert.Equal(new Rect(10, 20, 640, 360), s.LastRegion);
            var task = Assert.Single(s.ScheduledTasks);
            Assert.Equal("nightly", task.Name);
            Assert.Equal(new DateTime(2030, 1, 2, 3, 4, 5), task.StartTime);
            Assert.Equal(TimeSpan.FromMinutes(5), task.Duration);
            Assert.Equal(new Rect(0, 0, 320, 240), task.RecordingRect);
        }

        [Theory]
        [InlineData("")]
        [InlineData("{\"ShowCountdown\":fal")]
        public void EmptyOrMalformedFileLeavesDefaults(string content)
        {
            UseTempDataFolder();
            File.WriteAllText(AppSettings.ConfigFilePath, content);
            // A fresh instance is installed first so that Assert.Same below can check reference
            // identity. Any replacement by LoadSettings would fail the test even if its values
            // equalled the defaults.
            AppRecSettings.ApplySettings(new AppRecSettings());
            var before = AppRecSettings.Settings;

            SettingsManager.LoadSettings();

            Assert.Same(before, AppRecSettings.Settings);
        }

        [Fact]
        public void MembersMissingFromOlderFileKeepDefaults()
        {
            UseTempDataFolder();
            // A file holding only one member stands for an older file. The other members must
            // equal those of a new AppRecSettings, and the task list and AutoStopSettings must not
            // come out null.
            File.WriteAllText(AppSettings.ConfigFilePath, "{\"ShowCountdown\":false}");

            SettingsManager.LoadSettings();

            var s = AppRecSettings.Settings;
            var defaults = new AppRecSettings();
            Assert.False(s.ShowCountdown);
            Assert.Equal(defaults.LastRegion, s.LastRegion);
            Assert.Equal(defaults.StopRecordingHotKey, s.StopRecordingHotKey);
            Assert.Empty(s.ScheduledTasks);
            Assert.NotNull(s.AutoStopSettings);
        }

        [Fact]
        public void TryWriteAccessTellsWritableFromUnwritableFolder()
        {
            UseTempDataFolder();
            Assert.Equal(FileOperationResult.Success, SettingsManager.TryWriteAccess());

            // Root may write into read-only folders, so the folder is put under a plain file.
            var file = Path.Combine(UseTempDataFolder(), "file");
            File.WriteAllText(file, "");
            // The data folder now lies under a regular file, so no directory can be made there.
            // TryWriteAccess must report IOExceptionOccured rather than Success.
            AppSettings.DataFolder = Path.Combine(file, "data");
            Assert.Equal(FileOperationResult.IOExceptionOccured, SettingsManager.TryWriteAccess());
        }
    }
}
