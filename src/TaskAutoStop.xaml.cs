/*
 * Edits the auto-stop settings on a clone of AppRecSettings.Settings.AutoStopSettings, which is
 * exposed as AutoStopSettings, and uses the control itself as the binding source. The AutoStop,
 * Duration and CompleteAction properties forward to that clone. IDataErrorInfo reports a duration
 * under five seconds as an error.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using IxveTor.UI;
using IxveTor.Utils;

namespace IxveTor
{
    /// <summary>
    /// Interaction logic for TaskAutoStop.xaml
    /// </summary>
    public partial class TaskAutoStop : UserControl, IDataErrorInfo
    {
        /// <summary>
        /// Assigned in InitControls; the properties, the error checks and the combo handler all
        /// read this object, so it must be set before DataContext points at the control.
        /// </summary>
        public RecordingAutoStop AutoStopSettings { get; private set; }

        public TaskAutoStop()
        {
            InitializeComponent();

            InitLabels();
            InitControls();

            // Set last, so bindings first read the properties after AutoStopSettings exists and
            // its duration has been clamped.
            DataContext = this;
        }

        #region Properties

        public bool AutoStop
        {
            get
            {
                return AutoStopSettings.IsAutoStop;
            }
            set
            {
                // Only a real change updates the clone and turns the duration and action inputs on
                // or off.
                if (value != AutoStopSettings.IsAutoStop)
                {
                    AutoStopSettings.IsAutoStop = value;
                    UpdateCheckStatus();
                }
            }
        }

        public string Duration
        {
            get
            {
                // The "c" format gives text such as 00:05:00, or 1.02:00:00 for one day and two
                // hours, and the setter parses that text back.
                return AutoStopSettings.Duration.ToString("c");
            }
            set
            {
                TimeSpan ts;
                // Text that TryParse rejects keeps the previous duration, so the validation below
                // still checks that old value.
                if (TimeSpan.TryParse(value, out ts))
                {
                    AutoStopSettings.Duration = ts;
                }
            }
        }

        public RecordingCompleteAction CompleteAction
        {
            get
            {
                return AutoStopSettings.CompleteAction;
            }
            set
            {
                AutoStopSettings.CompleteAction = value;
            }
        }

        #endregion

        #region IDataErrorInfo Members

        public string Error
        {
            get
            {
                // When the duration is below five seconds, builds a message from the
                // recording-time label, " must " and the DurationPositive resource text; otherwise
                // it returns null.
                return AutoStopSettings.Duration < TimeSpan.FromSeconds(5) ? LabelRecordingTime.Content.ToString() + " must "
                    + ResourceStringHelper.GetResourceString("DurationPositive") : null;
            }
        }

        public string this[string columnName]
        {
            get
            {
                // Only the Duration binding is validated; every other column name reports no
                // error.
                if (columnName == "Duration")
                {
                    if (AutoStopSettings.Duration < TimeSpan.FromSeconds(5))
                        return ResourceStringHelper.GetResourceString("DurationPositive");
                }
                return null;
            }
        }

        #endregion

        private void InitControls()
        {
            AutoStopSettings = (RecordingAutoStop)AppRecSettings.Settings.AutoStopSettings.Clone();
            // A stored duration under five seconds is raised to exactly five, so the control
            // starts without a validation error.
            if (AutoStopSettings.Duration < TimeSpan.FromSeconds(5))
                AutoStopSettings.Duration = TimeSpan.FromSeconds(5);
            UpdateCheckStatus();
            // The combo index equals the enum value, so the four items added in InitLabels must
            // keep the RecordingCompleteAction order.
            ComboCompleteAction.SelectedIndex = (int)AutoStopSettings.CompleteAction;
        }

        private void InitLabels()
        {
            LabelAutoStop.Content = ResourceStringHelper.GetResourceString("AutoStop");
            LabelRecordingTime.Content = ResourceStringHelper.GetResourceString("RecordingTime");
            LabelCompleteAction.Content = ResourceStringHelper.GetResourceString("CompleteAction");

            ComboCompleteAction.Items.Add(ResourceStringHelper.GetResourceString("DoNothing"));
            ComboCompleteAction.Items.Add(ResourceStringHelper.GetResourceString("ExitProgram"));
            ComboCompleteAction.Items.Add(ResourceStringHelper.GetResourceString("Sleep"));
            ComboCompleteAction.Items.Add(ResourceStringHelper.GetResourceString("Shutdown"));
        }

        private void UpdateCheckStatus()
        {
            TimeDuration.IsEnabled = AutoStopSettings.IsAutoStop;
            ComboCompleteAction.IsEnabled = AutoStopSettings.IsAutoStop;
        }

        private void ComboCompleteAction_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Guards against selection events raised before InitControls assigns AutoStopSettings.
            if (null != AutoStopSettings)
            {
                AutoStopSettings.CompleteAction = (RecordingCompleteAction)ComboCompleteAction.SelectedIndex;
            }
        }
    }//end of clas TaskAutoStop
}
