/*
 * Edits one recording task in a form. The control first builds localized labels and the fixed
 * combo items. It then either seeds a fresh task or clones an existing one and copies the clone's
 * saved choices into the combos. Text fields bind to the TaskName, DateTimeStart and TimeDuration
 * wrappers, which parse input into CurrentTask, while each combo's SelectionChanged handler writes
 * area, webcam, audio or completion action into the same task. Validation runs through
 * IDataErrorInfo: the indexer checks one field and records or clears its message in a dictionary
 * shared with Error. SetParentDialog must be called before the custom area item is chosen.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IxveTor.UI;

namespace IxveTor
{
    /// <summary>
    /// Interaction logic for TaskNew.xaml
    /// </summary>
    public partial class TaskNew : UserControl, IDataErrorInfo
    {
        /// <summary>
        /// Dialog hosting this control, set by SetParentDialog; it is moved off screen while a
        /// custom area is picked.
        /// </summary>
        private AvalonDialog parentDialog;
        /// <summary>
        /// Owner list whose ParentListDialog is moved aside together with parentDialog during area
        /// selection.
        /// </summary>
        private TaskList taskList;
        /// <summary>
        /// Current validation messages keyed by field label text, filled and cleared by ValidField;
        /// while it holds any entry, Error returns its first one.
        /// </summary>
        private Dictionary<string, string> validErrors;
        /// <summary>
        /// The task being edited; bindings and selection handlers all read and write this instance.
        /// </summary>
        public RecordingTask CurrentTask { get; }

        public TaskNew(TaskList list)
        {
            validErrors = new Dictionary<string, string>();
            this.InitializeComponent();
            // InitLabels adds the combo items that InitComboItems then selects by index, so this
            // order is required.
            this.InitLabels();
            // Runs before CurrentTask is assigned, so SelectionChanged events raised by the
            // default indices hit each handler's null check and change nothing.
            this.InitComboItems();

            this.taskList = list;
            // Starting one minute from now with a five-minute duration lets a fresh task pass the
            // start-time and duration checks until the user edits them.
            this.CurrentTask = new RecordingTask() { Name = ResourceStringHelper.GetResourceString("NewTask"), StartTime = DateTime.Now + TimeSpan.FromMinutes(1), Duration = TimeSpan.FromMinutes(5), Status = TaskStatus.Queuing };
            DataContext = this;
        }

        public TaskNew(TaskList list, RecordingTask task)
        {
            validErrors = new Dictionary<string, string>();
            this.InitializeComponent();
            this.InitLabels();
            this.InitComboItems();
            this.taskList = list;

            // clone task instead of using it.
            this.CurrentTask = (RecordingTask)task.Clone();
            // The edited copy is set back to Queuing whatever status the source task had.
            this.CurrentTask.Status = TaskStatus.Queuing;

            // show the task's saved choices; each selection handler writes back the same value.
            if (this.CurrentTask.RecordingRect == new Rect(0, 0, SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight))
            {
                this.ComboArea.SelectedIndex = 1;
            }
            else if (!this.CurrentTask.RecordingRect.IsEmpty)
            {
                this.ComboArea.Items.Add(ResourceStringHelper.GetResourceString("Custom") + " - " + this.CurrentTask.RecordingRect.ToString());
                this.ComboArea.SelectedIndex = 3;
            }
            // IndexOf gives -1 for a camera not in the current device list, and index 0 is the
            // None item, so only an index above 0 selects a camera; otherwise None stays selected.
            int webCamIndex = this.ComboWebCam.Items.IndexOf(this.CurrentTask.WebCamName);
            if (this.CurrentTask.UseWebCam && webCamIndex > 0)
            {
                this.ComboWebCam.SelectedIndex = webCamIndex;
            }
            // Speaker counts 1 and microphone 2, so both on gives index 3;
            // ComboAudio_SelectionChanged decodes the same scheme.
            this.ComboAudio.SelectedIndex = (this.CurrentTask.UseSpeaker ? 1 : 0) + (this.CurrentTask.UseMicrophone ? 2 : 0);
            // The enum value is used directly as the index, so the action items in InitLabels must
            // follow the enum's numeric order.
            this.ComboCompleteAction.SelectedIndex = (int)this.CurrentTask.CompleteAction;

            DataContext = this;
        }

        public string TaskName
        {
            get { return this.CurrentTask.Name; }
            set
            {
                if (value != this.CurrentTask.Name)
                {
                    this.CurrentTask.Name = value;
                }
            }
        }

        /// <summary>
        /// Shown in a fixed year-first format; text that DateTime.TryParse rejects is ignored and
        /// the previous start time stays.
        /// </summary>
        public string DateTimeStart
        {
            get { return this.CurrentTask.StartTime.ToString("yyyy/MM/dd HH:mm:ss"); }
            set
            {
                DateTime tempTime;
                if(DateTime.TryParse(value, out tempTime))
                {
                    this.CurrentTask.StartTime = tempTime;
                }
            }
        }

        /// <summary>
        /// The "c" format shows values such as 00:05:00; unparsable text leaves Duration unchanged,
        /// so validation keeps judging the last good value.
        /// </summary>
        public string TimeDuration
        {
            get { return this.CurrentTask.Duration.ToString("c"); }
            set 
            {
                TimeSpan tempDuration;
                if (TimeSpan.TryParse(value, out tempDuration))
                {
                    this.CurrentTask.Duration = tempDuration;
                }
            }
        }

        #region IDataError members
        /// <summary>
        /// Returns the first recorded field error as label plus message; with none recorded it
        /// checks the start time against the current clock, which can fail even when no field was
        /// edited.
        /// </summary>
        public string Error
        {
            get
            {
                return validErrors.Count > 0 ? validErrors.First().Key + " " + validErrors.First().Value : ValidField(this.LabelStartTime.Content.ToString(), this.CurrentTask.StartTime <= DateTime.Now, "StartTimeMustLater");
            }
        }

        /// <summary>
        /// WPF calls this for each bound property name; names not listed return null, meaning no
        /// error.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                if (columnName != null)
                {
                    switch (columnName)
                    {
                        case "TaskName":
                            {
                                return ValidField(LabelTaskName.Content.ToString(), string.IsNullOrEmpty(this.TaskName), "Required");
                            }
                        case "DateTimeStart":
                            {
                                return ValidField(LabelStartTime.Content.ToString(), this.CurrentTask.StartTime <= DateTime.Now, "StartTimeMustLater");
                            }
                        case "TimeDuration":
                            {
                                // Valid durations run from 5 seconds up to but not including 24
                                // hours; for example 00:00:04 and 1.00:00:00 both fail.
                                return ValidField(LabelDuration.Content.ToString(), this.CurrentTask.Duration < TimeSpan.FromSeconds(5) || this.CurrentTask.Duration >= TimeSpan.FromHours(24), "DurationPositive");
                            }
                        default:
                            {
                                break;
                            }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Stores or removes one field's message under its label text, so repeated checks overwrite
        /// rather than duplicate; returns the localized message or null.
        /// </summary>
        private string ValidField(string fieldName, bool errorCondition, string errorString)
        {
            if (errorCondition)
            {
                string error = ResourceStringHelper.GetResourceString(errorString);
                validErrors[fieldName] = error;
                return error;
            }
            else
            {
                validErrors.Remove(fieldName);
                return null;
            }
        }

        #endregion

        #region Init
        /// <summary>
        /// Each webcam device name is appended after the None item, so the i-th device in
        /// enumeration order sits at index i+1.
        /// </summary>
        private void InitComboItems()
        {
            this.ComboArea.SelectedIndex = 0;

            foreach (KeyValuePair<string, IxveTor.Native.FilterInfo> kv in RecordManager.Current.WebcamDevices)
            {
                this.ComboWebCam.Items.Add(kv.Key);
            }

            this.ComboWebCam.SelectedIndex = 0;
            this.ComboAudio.SelectedIndex = 0;
            this.ComboCompleteAction.SelectedIndex = 0;
        }

        /// <summary>
        /// The order of the items added here defines the indices that the constructor and the
        /// selection handlers map to task values.
        /// </summary>
        private void InitLabels()
        {
            this.LabelTaskName.Content = ResourceStringHelper.GetResourceString("TaskName");
            this.LabelStartTime.Content = ResourceStringHelper.GetResourceString("StartTime");
            this.LabelDuration.Content = ResourceStringHelper.GetResourceString("Duration");
            this.LabelArea.Content = ResourceStringHelper.GetResourceString("Area");
            this.LabelAudio.Content = ResourceStringHelper.GetResourceString("Audio");
            this.LabelWebCam.Content = ResourceStringHelper.GetResourceString("WebCam");
            this.LabelCompleteAction.Content = ResourceStringHelper.GetResourceString("CompleteAction");

            this.ComboArea.Items.Add(ResourceStringHelper.GetResourceString("FullScreen"));
            this.ComboArea.Items.Add(ResourceStringHelper.GetResourceString("AllScreens"));
            this.ComboArea.Items.Add(ResourceStringHelper.GetResourceString("Custom"));

            this.ComboWebCam.Items.Add(ResourceStringHelper.GetResourceString("None"));

            var speaker = ResourceStringHelper.GetResourceString("Speaker");
            var micro = ResourceStringHelper.GetResourceString("Microphone");
            this.ComboAudio.Items.Add(ResourceStringHelper.GetResourceString("None"));
            this.ComboAudio.Items.Add(speaker);
            this.ComboAudio.Items.Add(micro);
            this.ComboAudio.Items.Add(ResourceStringHelper.GetResourceString(speaker + " + " + micro));
            this.ComboCompleteAction.Items.Add(ResourceStringHelper.GetResourceString("DoNothing"));
            this.ComboCompleteAction.Items.Add(ResourceStringHelper.GetResourceString("ExitProgram"));
            this.ComboCompleteAction.Items.Add(ResourceStringHelper.GetResourceString("Sleep"));
            this.ComboCompleteAction.Items.Add(ResourceStringHelper.GetResourceString("Shutdown"));
        }
        #endregion

        #region Controls
        /// <summary>
        /// Must be called before the custom area item is chosen, because that branch reads and
        /// moves parentDialog.
        /// </summary>
        public void SetParentDialog(AvalonDialog dialog)
        {
            parentDialog = dialog;
        }

        /// <summary>
        /// Index 0 clears the rect to Empty, 1 spans the virtual screen, 2 opens the area picker,
        /// and 3, the appended custom title, changes nothing.
        /// </summary>
        private void ComboArea_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.CurrentTask == null)
            {
                return;
            }

            switch (this.ComboArea.SelectedIndex)
            {
                case 0:
                    this.CurrentTask.RecordingRect = Rect.Empty;
                    this.ClearAddedAreaItems();
                    break;
                case 1:
                    this.CurrentTask.RecordingRect = new Rect(0, 0, SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight);
                    this.ClearAddedAreaItems();
                    break;
                case 2:
                    // Both dialogs are parked at x = -10000 while the mask window is shown and
                    // restored to their saved positions afterwards.
                    double listLeft = taskList.ParentListDialog.Left;
                    double left = parentDialog.Left;
                    taskList.ParentListDialog.Left = -10000;
                    parentDialog.Left = -10000;

                    MainWindow.StaticMainWin.ShowMaskWindow(AreaSelectMode.Custom, Rect.Empty, true);
                    // The picked region is read back from RecordManager after ShowMaskWindow
                    // returns.
                    this.CurrentTask.RecordingRect = RecordManager.Current.RecordingRect;

                    taskList.ParentListDialog.Left = listLeft;
                    parentDialog.Left = left;


                    // A zero-width or zero-height pick resets to index 0, which re-enters this
                    // handler and stores Rect.Empty; otherwise the old custom item is replaced by
                    // one titled with the new rect, selected at index 3.
                    if (this.CurrentTask.RecordingRect.Width == 0 || this.CurrentTask.RecordingRect.Height == 0)
                    {
                        this.ComboArea.SelectedIndex = 0;
                    }
                    else
                    {
                        var title = ResourceStringHelper.GetResourceString("Custom") + " - " + this.CurrentTask.RecordingRect.ToString();
                        this.ClearAddedAreaItems();
                        this.ComboArea.Items.Add(title);
                        this.ComboArea.SelectedIndex = 3;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Removes everything beyond the three fixed entries, which is at most the custom title
        /// item.
        /// </summary>
        private void ClearAddedAreaItems()
        {
            while (this.ComboArea.Items.Count > 3)
            {
                this.ComboArea.Items.RemoveAt(3);
            }
        }

        private void ComboWebCam_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.CurrentTask != null)
            {
                // WebCamName is written only when a camera is chosen, so switching to None turns
                // UseWebCam off but keeps the previous name.
                this.CurrentTask.UseWebCam = this.ComboWebCam.SelectedIndex > 0;
                if (this.CurrentTask.UseWebCam)
                {
                    this.CurrentTask.WebCamName = this.ComboWebCam.SelectedItem.ToString();
                }
            }
        }

        private void ComboAudio_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.CurrentTask != null)
            {
                // Odd indices 1 and 3 enable the speaker, indices 2 and 3 the microphone; for
                // example, index 2 gives speaker off and microphone on.
                this.CurrentTask.UseSpeaker = this.ComboAudio.SelectedIndex % 2 != 0;
                this.CurrentTask.UseMicrophone = this.ComboAudio.SelectedIndex > 1;
            }
        }

        private void ComboCompleteAction_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.CurrentTask != null)
            {
                this.CurrentTask.CompleteAction = (RecordingCompleteAction)this.ComboCompleteAction.SelectedIndex;
            }
        }
        #endregion
    }
}
