/*
 * Keeps the scheduled tasks in AppRecSettings.Settings.ScheduledTasks in order: which task runs
 * next, which ones expired or overlap an earlier one, and what to do when a task or an auto-stop
 * recording ends.
 */
using System;
using System.Diagnostics;
using System.Linq;

namespace IxveTor
{
    public static class TaskManager
    {
        private static bool started;

        /// <summary>
        /// The main window's timer starts tasks only while this is true; dialogs turn it off.
        /// </summary>
        public static bool IsActive { get; set; } = true;

        /// <summary>
        /// The working task, else the earliest queuing one, else null.
        /// </summary>
        public static RecordingTask NextTask
        {
            get
            {
                var tasks = AppRecSettings.Settings.ScheduledTasks;
                return tasks.FirstOrDefault(t => t.Status == TaskStatus.Working)
                    ?? tasks.Where(t => t.Status == TaskStatus.Queuing).OrderBy(t => t.StartTime).FirstOrDefault();
            }
        }

        public static bool IsAutoStop => AppRecSettings.Settings.AutoStopSettings.IsAutoStop;

        public static RecordingCompleteAction AutoStopCompleteAction => AppRecSettings.Settings.AutoStopSettings.CompleteAction;

        /// <summary>
        /// A queuing task whose start time has passed expires, and one that starts before an
        /// earlier queuing task ends is overlapped. A task still working at start-up has finished.
        /// With recheck (the list was edited or the program started) overlapped tasks queue again
        /// before the check.
        /// </summary>
        public static void CheckTasks(bool recheck)
        {
            var now = DateTime.Now;
            var tasks = AppRecSettings.Settings.ScheduledTasks;
            foreach (var task in tasks)
            {
                if (!started && task.Status == TaskStatus.Working)
                    task.Status = TaskStatus.Finished;
                if (recheck && task.Status == TaskStatus.Overlapped)
                    task.Status = TaskStatus.Queuing;
                if (task.Status == TaskStatus.Queuing && task.StartTime <= now)
                    task.Status = TaskStatus.Expired;
            }
            started = true;

            DateTime lastEnd = DateTime.MinValue;
            foreach (var task in tasks.Where(t => t.Status == TaskStatus.Queuing).OrderBy(t => t.StartTime))
            {
                if (task.StartTime < lastEnd)
                {
                    task.Status = TaskStatus.Overlapped;
                }
                else
                {
                    lastEnd = task.StartTime + task.Duration;
                }
            }
        }

        /// <summary>
        /// The countdown text: 01:02:03 below a day, 2.01:02:03 from a day on.
        /// </summary>
        public static string GetShortString(TimeSpan span)
        {
            return span.ToString(span.Days > 0 ? @"d\.hh\:mm\:ss" : @"hh\:mm\:ss");
        }

        public static void ExecuteAction(RecordingCompleteAction action)
        {
            switch (action)
            {
                case RecordingCompleteAction.ExitProgram:
                    MainWindow.StaticMainWin.MIExit_Click(null, null);
                    break;
                case RecordingCompleteAction.Sleep:
                    NativeMethods.SetSuspendState(false, false, false);
                    break;
                case RecordingCompleteAction.Shutdown:
                    Process.Start("shutdown", "/s /t 0");
                    break;
                default:
                    break;
            }
        }
    }
}
