/*
 * Lists the scheduled recording tasks from AppRecSettings.Settings.ScheduledTasks in a grid sorted
 * by start time, and changes that collection through its buttons. New and Edit open a modal dialog
 * around a TaskNew control. On OK the task is added or swapped in, TaskManager.CheckTasks(true) is
 * called and the grid is rebound. Enable and Disable switch the status of the selected tasks,
 * Remove deletes them, and the selection handler turns each button on only when it would affect
 * something. TaskStatusColorConverter picks a brush resource for each status.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Controls;

using IxveTor.UI;
using IxveTor.Utils;

namespace IxveTor
{
    /// <summary>
    /// Interaction logic for TaskList.xaml
    /// </summary>
    public partial class TaskList : UserControl
    {
        /// <summary>
        /// Set through SetParentDialog and used as the Owner of the new-task and edit dialogs; it
        /// stays null until then.
        /// </summary>
        public AvalonDialog ParentListDialog { get; private set; }

        public TaskList()
        {
            InitializeComponent();

            InitLabels();

            DataGridTasks.ItemsSource = AppRecSettings.Settings.ScheduledTasks;
            DataGridTasks.Items.SortDescriptions.Clear();
            // Sorting on the StartTime property keeps the earliest task at the top, whatever order
            // the collection holds.
            DataGridTasks.Items.SortDescriptions.Add(
                new SortDescription("StartTime", ListSortDirection.Ascending));
        }

        private void InitLabels()
        {
            LabelNewTask.Text = ResourceStringHelper.GetResourceString("NewTask");

            ColumnName.Header = ResourceStringHelper.GetResourceString("TaskName");
            ColumnStartTime.Header = ResourceStringHelper.GetResourceString("StartTime");
            ColumnDuration.Header = ResourceStringHelper.GetResourceString("Duration");
            ColumnStatus.Header = ResourceStringHelper.GetResourceString("Status");
        }

        public void SetParentDialog(AvalonDialog dialog)
        {
            ParentListDialog = dialog;
        }

        private void RefreshTaskList(bool reload)
        {
            // A reload drops and resets ItemsSource and re-adds the sort, which is needed after
            // tasks were added or removed; otherwise only Items.Refresh runs, which is enough when
            // only task fields such as Status changed.
            if (reload)
            {
                DataGridTasks.ItemsSource = null;
                DataGridTasks.ItemsSource = AppRecSettings.Settings.ScheduledTasks;
                DataGridTasks.Items.SortDescriptions.Clear();
                DataGridTasks.Items.SortDescriptions.Add(
                    new SortDescription("StartTime", ListSortDirection.Ascending)
                    );
            }
            else
            {
                DataGridTasks.Items.Refresh();
            }
        }

        private void BtnNewTask_Click(object sender, RoutedEventArgs e)
        {
            TaskNew taskNew = new TaskNew(this);
            string title = "PrireVel Screen Recorder - " + ResourceStringHelper.GetResourceString("NewTask");
            var dialog = new AvalonDialog
            {
                Title = title,
                Content = taskNew,
                Owner = ParentListDialog,
            };
            // The dialog offers only the OK and Cancel buttons.
            dialog.Buttons = new Button[] { dialog.OkButton, dialog.CancelButton };
            taskNew.SetParentDialog(dialog);
            dialog.ShowDialog();

            // Any result other than OK leaves the task list unchanged.
            if (dialog.MessageBoxResult == MessageBoxResult.OK)
            {
                //add to list
                AppRecSettings.Settings.ScheduledTasks.Add(taskNew.CurrentTask);
                //do start monitor
                TaskManager.CheckTasks(true);

                RefreshTaskList(true);
            }

        }

        private void BtnEnable_Click(object sender, RoutedEventArgs e)
        {
            // SelectedItems is copied to an array before any status changes. A disabled task whose
            // start time has already passed becomes Finished rather than Queuing, e.g. a task set
            // for 10:00 and enabled at 10:05.
            Array.ForEach(DataGridTasks.SelectedItems.Cast<RecordingTask>().ToArray(),
                task =>
                {
                    if (task.Status == TaskStatus.Disabled)
                    {
                        task.Status = task.StartTime <= DateTime.Now ?
                            TaskStatus.Finished : TaskStatus.Queuing;
                    }
                }
            );

            RefreshTaskList(false);
        }

        private void BtnDisable_Click(object sender, RoutedEventArgs e)
        {
            Array.ForEach(DataGridTasks.SelectedItems.Cast<RecordingTask>().ToArray(),
                task =>
                {
                    // Only queued tasks can be disabled; Working and Finished tasks keep their
                    // status.
                    if (task.Status == TaskStatus.Queuing)
                    {
                        task.Status = TaskStatus.Disabled;
                    }
                }
            );

            RefreshTaskList(false);
        }

        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            // This is null when nothing is selected or the row is not a task, and in that case
            // nothing happens.
            RecordingTask editing = DataGridTasks.SelectedItem as RecordingTask;
            if (editing != null)
            {
                TaskNew taskNew = new TaskNew(this, editing);
                string title = "PrireVel Screen Recorder - " + ResourceStringHelper.GetResourceString("EditTask");
                var dialog = new AvalonDialog
                {
                    Title = title,
                    Content = taskNew,
                    Owner = ParentListDialog,
                };
                dialog.Buttons = new Button[] { dialog.OkButton, dialog.CancelButton };
                taskNew.SetParentDialog(dialog);
                dialog.ShowDialog();

                if (dialog.MessageBoxResult == MessageBoxResult.OK)
                {
                    // The edited task replaces the original as a new entry instead of being
                    // changed in place; the scheduler is then rechecked and the grid rebound.
                    AppRecSettings.Settings.ScheduledTasks.Remove(editing);
                    AppRecSettings.Settings.ScheduledTasks.Add(taskNew.CurrentTask);
                    TaskManager.CheckTasks(true);
                    RefreshTaskList(true);
                }
            }
        }

        private void BtnRemove_Click(object sender, RoutedEventArgs e)
        {
            // The selection is copied first, so the loop does not enumerate SelectedItems while
            // the removals from the bound collection may change it.
            Array.ForEach(DataGridTasks.SelectedItems.Cast<RecordingTask>().ToArray(),
                t =>
                {
                    AppRecSettings.Settings.ScheduledTasks.Remove(t);
                });

            RefreshTaskList(true);
        }

        private void DataGridTasks_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Enable turns on when any selected task is disabled, and Disable when any selected
            // task is queued; Edit needs exactly one selected row and Remove at least one.
            BtnEnable.IsEnabled = DataGridTasks.SelectedItems.Cast<RecordingTask>().Where(t =>
                t.Status == TaskStatus.Disabled).Count() > 0;
            BtnDisable.IsEnabled = DataGridTasks.SelectedItems.Cast<RecordingTask>().Where(t =>
                t.Status == TaskStatus.Queuing).Count() > 0;
            BtnEdit.IsEnabled = DataGridTasks.SelectedItems.Count == 1;
            BtnRemove.IsEnabled = DataGridTasks.SelectedItems.Count > 0;
        }
    }//end of clas TaskList

    /// <summary>
    /// Declares a TaskStatus-to-brush conversion for coloring the status in the grid.
    /// </summary>
    [ValueConversion(typeof(TaskStatus), typeof(SolidColorBrush))]
    public class TaskStatusColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                                              System.Globalization.CultureInfo culture)
        {
            // This default key is used for Disabled, Finished and any value that is not a
            // TaskStatus.
            string resKey = "ButtonTextDisabled";
            if (value is TaskStatus)
            {
                TaskStatus status = (TaskStatus)value;
                if (status == TaskStatus.Queuing)
                {
                    resKey = "DataGridForeground";
                }
                else if (status == TaskStatus.Working)
                {
                    resKey = "Accent";
                }
            }
            // FindResource throws when a key is missing, so all three keys must exist in the
            // application resources.
            return Application.Current.FindResource(resKey);
        }

        // no need to implement converting back on a one-way binding
        public object ConvertBack(object value, Type targetType, object parameter,
                                                  System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }//enf of class TaskStatusColorConverter
}
