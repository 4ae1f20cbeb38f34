// Scheduled tasks and auto stop: TaskManager over AppRecSettings.Settings.ScheduledTasks, the
// countdown text, and the planned duration that stops a task or auto-stop recording.
using System;
using IxveTor;
using Xunit;

namespace IxveTor.Tests
{
    /// <summary>
    /// Fills AppRecSettings.Settings.ScheduledTasks with tasks timed relative to DateTime.Now. The
    /// tests then check how TaskManager.CheckTasks marks them and which one becomes NextTask, how
    /// countdown text is formatted, and how RecordManager.Current.PlanRecordDuration chooses
    /// between a working task and the auto stop settings. The xUnit collection keeps this class
    /// from running in parallel with other classes in the same collection while it changes the
    /// shared static settings.
    /// </summary>
    [Collection("AppRecSettings")]
    public class TaskTests
    {
        static RecordingTask AddTask(TimeSpan fromNow, TimeSpan duration, TaskStatus status = TaskStatus.Queuing)
        {
            // Start times depend on the clock at the call, so each expectation holds only for the
            // offsets chosen, not for fixed dates.
            var task = new RecordingTask { Name = "T", StartTime = DateTime.Now + fromNow, Duration = duration, Status = status };
            AppRecSettings.Settings.ScheduledTasks.Add(task);
            return task;
        }

        [Fact]
        public void CheckTasksExpiresPastAndOverlapsUntilTheEarlierTaskIsRemoved()
        {
            AppRecSettings.Settings.ScheduledTasks.Clear();
            // Tasks are added out of time order, so NextTask must be chosen by start time. The
            // first task runs from +60 to +90 minutes, so the one at +70 falls inside it and is
            // marked Overlapped. The task at +180 stays Queuing, and the one at -60 is Expired.
            var past = AddTask(TimeSpan.FromHours(-1), TimeSpan.FromMinutes(5));
            var later = AddTask(TimeSpan.FromHours(3), TimeSpan.FromMinutes(5));
            var overlapped = AddTask(TimeSpan.FromMinutes(70), TimeSpan.FromMinutes(10));
            var first = AddTask(TimeSpan.FromHours(1), TimeSpan.FromMinutes(30));

            TaskManager.CheckTasks(false);

            Assert.Equal(TaskStatus.Expired, past.Status);
            Assert.Equal(TaskStatus.Overlapped, overlapped.Status);
            Assert.Equal(TaskStatus.Queuing, later.Status);
            Assert.Same(first, TaskManager.NextTask);

            AppRecSettings.Settings.ScheduledTasks.Remove(first);
            // With false, a task already marked Overlapped stays so even after the earlier task is
            // removed. Only the call with true below puts it back to Queuing and makes it
            // NextTask.
            TaskManager.CheckTasks(false);
            Assert.Equal(TaskStatus.Overlapped, overlapped.Status);

            TaskManager.CheckTasks(true);
            Assert.Equal(TaskStatus.Queuing, overlapped.Status);
            Assert.Same(overlapped, TaskManager.NextTask);
        }

        [Fact]
        public void GetShortStringShowsDaysOnlyFromOneDay()
        {
            // Under one day no day part is shown. Two days, 1 hour, 2 minutes and 3 seconds give
            // "2.01:02:03".
            Assert.Equal("01:02:03", TaskManager.GetShortString(new TimeSpan(1, 2, 3)));
            Assert.Equal("2.01:02:03", TaskManager.GetShortString(new TimeSpan(2, 1, 2, 3)));
        }

        [Fact]
        public void PlanRecordDurationComesFromTheWorkingTaskElseFromAutoStop()
        {
            AppRecSettings.Settings.ScheduledTasks.Clear();
            // AutoStopSettings is changed in place on the shared settings, and the test leaves it
            // switched off.
            var auto = AppRecSettings.Settings.AutoStopSettings;
            auto.IsAutoStop = true;
            auto.Duration = TimeSpan.FromMinutes(3);
            // This task started a minute ago and is Working, so its 10 minutes win over the 3
            // minutes of auto stop.
            var task = AddTask(TimeSpan.FromMinutes(-1), TimeSpan.FromMinutes(10), TaskStatus.Working);
            Assert.Equal(TimeSpan.FromMinutes(10), RecordManager.Current.PlanRecordDuration);

            task.Status = TaskStatus.Finished;
            // Once the task is Finished, the duration falls back to auto stop. With auto stop off,
            // it is zero.
            Assert.Equal(TimeSpan.FromMinutes(3), RecordManager.Current.PlanRecordDuration);

            auto.IsAutoStop = false;
            Assert.Equal(TimeSpan.Zero, RecordManager.Current.PlanRecordDuration);
        }
    }
}
