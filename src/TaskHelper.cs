/*
 * Starts actions as tasks, can chain a completion action after one, and uses that chain to run an
 * action after a delay.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace IxveTor
{
    public static class TaskHelper
    {
        public static Task Run(Action action, Action completed)
        {
            // completed runs once action ends, whether it finished or threw, and is scheduled on
            // TaskScheduler.Current as seen by the caller.
            return Run(action).ContinueWith(task => { completed(); }, TaskScheduler.Current);
        }

        /// <summary>
        /// Delay before run the task
        /// </summary>
        public static void RunDelayed(Action action, int delay)
        {
            // The sleep runs inside a started task, and action then runs as its continuation. A
            // delay of zero or less runs action at once on the calling thread.
            if (delay > 0)
            {
                Run(() => { Thread.Sleep(delay); }, action);
            }
            else
            {
                action();
            }
        }

        public static Task Run(Action action)
        {
            // StartNew uses TaskScheduler.Current, so a call made from inside a task running on
            // another scheduler starts the action on that scheduler.
            return Task.Factory.StartNew(action);
        }
    }
}
