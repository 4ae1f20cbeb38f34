using System.Windows.Controls;

using IxveTor.UI;

namespace IxveTor
{
    /// <summary>
    /// Shown when the capture engine stopped the recording unexpectedly: says so and where the log is.
    /// </summary>
    public partial class CrashLog : UserControl
    {
        public CrashLog()
        {
            InitializeComponent();

            TextCrashed.Text = ResourceStringHelper.GetResourceString("RecordingCrashed");
            TextLogLocation.Text = ResourceStringHelper.GetResourceString("CrashLogLocation");
            InputLogFile.Text = AppSettings.LogFilePath;
        }
    }
}
