/*
 * Writes diagnostic text to a local log file and posts exception reports to an online log in
 * background tasks. Init must run first: until Logger is set, WriteLine and WriteException skip
 * local logging, but WriteException still posts online. Init also starts a background cleanup of
 * the log file's folder. Online posts are kept in the shared tasks list, guarded by a lock on that
 * list, so WaitForOnlineLog can block until every post started so far has finished.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using Microsoft.VisualBasic.FileIO;

namespace IxveTor
{
    public static class DebugHelper
    {
        public static LogHelper Logger { get; private set; }
        /// <summary>
        /// Pending online-log tasks. The list is also the lock object, and completed tasks are
        /// pruned each time a new one is added.
        /// </summary>
        public static List<Task> tasks = new List<Task>();

        #region Construct and Destruct

        /// <summary>
        /// Init the debug helper.
        /// </summary>
        public static void Init(string logFilePath)
        {
            Logger = new LogHelper(logFilePath);
            TaskHelper.Run(() =>
            {
                // Runs on a background task, so Init returns before old logs are removed.
                ClearOldLog(logFilePath);
            });
        }

        private static void ClearOldLog(string filePath)
        {
            // Every file in the log's folder is a candidate, not only log files.
            var logFiles = Directory.GetFiles(Path.GetDirectoryName(filePath));
            foreach (var logFile in logFiles)
            {
                // Only the file whose path text matches exactly, including case, is kept.
                if (0 == String.Compare(logFile, filePath))
                    continue;

                // Errors such as a locked file are swallowed so that one failure does not stop the
                // remaining deletions.
                try
                {
                    FileSystem.DeleteFile(logFile, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
                }
                catch
                {
                }
            }
        }

        #endregion

        #region Debug Functions
        
        public static void WriteLine(string message = "")
        {
            if (Logger != null)
                Logger.WriteLine(message);
        }

        public static void WriteLine(string format, params object[] args)
        {
            // The format is applied even when Logger is null; a bad format string throws here.
            DebugHelper.WriteLine(String.Format(format, args));
        }

        #endregion

        #region Log Functions
        
        public static void SendOnlineLog(string message, int logType)
        {
            Task task = TaskHelper.Run(() =>
            {
                LogHelper.CommitLog(new Dictionary<string, string>
                {
                    {"mac", DeviceHelper.GetMacAddress()},
                    {"logType", logType.ToString()},
                    {"msg", message},
                    {"token", AppSettings.CurrentAppVersion + "-" + AppRecSettings.Settings.LicenseCode},
                });
            });
            lock (tasks)
            {
                // Pruning under the same lock keeps the list from growing with finished tasks.
                CleanFinishedTasks();
                tasks.Add(task);
            }
        }

        public static void WriteException(string exception, string message = "Exception")
        {
            if (Logger != null)
                Logger.WriteException(exception, message);
            // Log type 1 is the type this class uses for exceptions.
            SendOnlineLog(exception, 1);
        }

        public static void WriteException(Exception exception, string message = "Exception")
        {
            WriteException(exception.ToString(), message);
        }
        
        public static void WaitForOnlineLog()
        {
            Task[] pending;
            lock (tasks)
            {
                // The tasks are copied under the lock so that WaitAll does not hold it while new
                // posts are added. An empty copy returns at once.
                pending = tasks.ToArray();
            }
            Task.WaitAll(pending);
        }

        private static void CleanFinishedTasks()
        {
            tasks.RemoveAll(task => task.IsCompleted);
        }

        #endregion
    }
}
