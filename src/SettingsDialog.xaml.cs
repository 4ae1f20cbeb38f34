/*
 * Settings window that localises its captions and tab names. On construction it loads the record
 * and system settings models from the stored settings. OnOK writes both models back, saves, and
 * reloads resource strings for the chosen language. It then refreshes the main window's text
 * before closing.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.ComponentModel;

using IxveTor.UI;

namespace IxveTor
{
    /// <summary>
    /// SettingsDialog.xaml 的交互逻辑
    /// </summary>
    public partial class SettingsDialog : AvalonWindow
    {
        #region Control Construcotr

        public SettingsDialog()
        {
            InitializeComponent();

            // Titlebar language...
            this.Title = "PrireVel Screen Recorder - " + ResourceStringHelper.GetResourceString("Settings");
            TabSystem.DisplayName = ResourceStringHelper.GetResourceString("System");
            TabFormat.DisplayName = ResourceStringHelper.GetResourceString("Format");
            TabInput.DisplayName = ResourceStringHelper.GetResourceString("Input");
            TabAbout.DisplayName = ResourceStringHelper.GetResourceString("About");
            BtnOK.Content = ResourceStringHelper.GetResourceString("OK");
            BtnCancel.Content = ResourceStringHelper.GetResourceString("Cancel");

            // Init settings models...
            RecordSettingsModel.GetFromRecorderSettings();
            SystemSettingsModel.GetFromRecorderSettings();
        }

        #endregion

        #region Form Actions

        private void OnOK(object sender, RoutedEventArgs e)
        {
            // The models must be copied back before SaveSettings, otherwise the saved file would
            // miss this dialog's edits.
            RecordSettingsModel.SetToRecorderSettings();
            SystemSettingsModel.SetToRecorderSettings();

            SettingsManager.SaveSettings();

            // The language comes from the settings that were just written, so a language picked on
            // the System tab takes effect here.
            ResourceStringHelper.SetLanguage(AppRecSettings.Settings.UseLanguage);
            var err = ResourceStringHelper.LoadAllResourceStrings();
            // A positive error means the chosen language failed to load, and a negative one means
            // the strings failed entirely. Either way defaults are used and the failure is only
            // logged.
            if (err != 0)
            {
                DebugHelper.WriteLine((err > 0) ? "Load specified language failed, use default language." : "Load resource strings failed, use default strings.");
            }

            // Without this refresh, the main window keeps the text of the previous language.
            MainWindow.StaticMainWin.ViewModel.RefreshResourceStrings();
            this.Close();
        }
        
        #endregion
    }
}
