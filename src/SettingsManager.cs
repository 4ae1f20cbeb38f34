/*
 * Reads and writes the recorder's settings as JSON at AppSettings.ConfigFilePath. Loading
 * deserializes an AppRecSettings and hands it to AppRecSettings.ApplySettings. Saving serializes
 * AppRecSettings.Settings into a .temp file beside the config and then moves it into place.
 * Failures are logged and never thrown out of these methods, and a failed save also shows a dialog
 * through the main window's dispatcher. TryWriteAccess probes the same temp path, so callers can
 * learn beforehand what kind of error a write hits.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using IxveTor.UI;

namespace IxveTor
{
    internal static class SettingsManager
    {
        #region Load and Save Settings
        /// <summary>
        /// Load Settings from xml files
        /// </summary>
        public static void LoadSettings()
        {
            bool success = false;
            string localConfig = AppSettings.ConfigFilePath;
            // A null or empty path skips loading entirely, and only the final log line runs.
            if (!string.IsNullOrEmpty(localConfig))
            {
                try
                {
                    if (File.Exists(localConfig))
                    {
                        // FileShare.Read lets other readers open the file while it is held here.
                        using (FileStream fs = new FileStream(localConfig, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            // An empty file is treated like a missing one: success stays false and
                            // ApplySettings is not called.
                            if (fs.Length > 0)
                            {
                                using (StreamReader sr = new StreamReader(fs))
                                {
                                    AppRecSettings config = JsonHelper.JsonDeserialize<AppRecSettings>(sr.ReadToEnd());
                                    // Settings are applied only when deserialization yields an
                                    // object. A malformed file throws instead and ends up in the
                                    // catch.
                                    if (config != null)
                                    {
                                        success = true;
                                        AppRecSettings.ApplySettings(config);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The error is logged and swallowed, so the caller carries on, and the
                    // not-loaded message below is logged as well.
                    DebugHelper.WriteException(ex, "Exception while load settings.");
                }
            }

            if (!success)
                DebugHelper.WriteLine("Settings file not found or load failed.");
        }

        /// <summary>
        /// Save Settings until all stream writer is finished
        /// </summary>
        public static bool SaveSettings()
        {
            bool success = false;
            string localConfig = AppSettings.ConfigFilePath;
            try
            {
                // The data is written to a temp file first, so an exception while serializing or
                // writing leaves the existing config file untouched.
                string tempFile = localConfig + ".temp";
                using (FileStream fs = new FileStream(tempFile, FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        string json = JsonHelper.JsonSerializer(AppRecSettings.Settings);
                        sw.Write(json);
                    }
                }

                // The old file is removed before the move, and the result depends only on the move
                // reporting Success.
                FileHelper.DeleteFile(localConfig, false);
                success = FileHelper.MoveFile(tempFile, localConfig) == FileOperationResult.Success;
            }
            catch (Exception ex)
            {
                string msg = "Exception while save settings.";
                DebugHelper.WriteException(ex, msg);

                // Invoke runs the dialog call on the main window's dispatcher thread and blocks
                // the calling thread until that call returns.
                MainWindow.StaticMainWin.Dispatcher.Invoke(new Action(() =>
                {
                    AvalonDialog.ShowMessage(msg + ex.Message, null);
                })
                );
            }

            return success;
        }
        #endregion

        #region Check File Access
        public static FileOperationResult TryWriteAccess()
        {
            string localConfig = AppSettings.ConfigFilePath;
            try
            {
                // This creates or truncates the same .temp file that SaveSettings uses and leaves
                // it empty on disk; SaveSettings later recreates it with FileMode.Create.
                string tempFile = localConfig + ".temp";
                using (FileStream fs = new FileStream(tempFile, FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        sw.Write("");
                    }
                }
                return FileOperationResult.Success;
            }
            catch (UnauthorizedAccessException)
            {
                // Each failure kind maps to its own result, so callers can tell permission
                // problems from IO errors and from anything else.
                return FileOperationResult.UnauthorizedAccessOccured;
            }
            catch (IOException)
            {
                return FileOperationResult.IOExceptionOccured;
            }
            catch (Exception)
            {
                return FileOperationResult.OtherExceptionOccured;
            }
        }
        #endregion
    }
}
