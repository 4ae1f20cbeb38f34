/*
 * System tab that edits SystemSettingsModel.Current: language, the two recording hotkeys and the
 * output folder. The language combo shows the display names from LoadLanguageList. The selected
 * name is translated back to its stored value through languageItems. Hotkeys are captured by
 * swallowing key presses and combining the key with modifier flags into a Windows Forms Keys
 * value. Each is shown with InputHelper's text form.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;

using IxveTor.UI;

namespace IxveTor
{
    /// <summary>
    /// SettingsSystem.xaml 的交互逻辑
    /// </summary>
    public partial class SettingsSystem : UserControl
    {
        /// <summary>
        /// Maps each display name shown in ComboLanguages to the value stored in SelectedLanguage.
        /// </summary>
        private Dictionary<string, string> languageItems;

        #region Control Construcotr

        public SettingsSystem()
        {
            InitializeComponent();

            this.DataContext = SystemSettingsModel.Current;

            // Init language...
            InitLabels();

            InitLanguages();

            InputPauseHotKey.Text = InputHelper.GetHotKeyString(SystemSettingsModel.Current.PauseResumeHotKey);
            InputStopHotKey.Text = InputHelper.GetHotKeyString(SystemSettingsModel.Current.StopRecordingHotKey);
        }

        private void InitLabels()
        {
            LabelLanguage.Content = ResourceStringHelper.GetResourceString("Language");
            LabelCheckUpdate.Content = ResourceStringHelper.GetResourceString("AutoCheckUpdate");
            LabelShowCountdown.Content = ResourceStringHelper.GetResourceString("ShowCountdown");
            LabelCloseAction.Content = ResourceStringHelper.GetResourceString("UseLastCloseAction");
            LabelHotkeyPause.Content = ResourceStringHelper.GetResourceString("HotKeyPauseResume");
            LabelHotkeyStop.Content = ResourceStringHelper.GetResourceString("HotKeyStop");
            LabelSaveDir.Content = ResourceStringHelper.GetResourceString("SaveOuputTo");
            LabelCustomizeOutput.Content = ResourceStringHelper.GetResourceString("CustomizeOutput");
        }

        #endregion

        private void InitLanguages()
        {
            // Init language list...
            languageItems = ResourceStringHelper.LoadLanguageList();
            int selectedLanguageIndex = -1;
            foreach (string key in languageItems.Keys)
            {
                if (languageItems[key].Equals(SystemSettingsModel.Current.SelectedLanguage))
                {
                    // Taken before Add, so it equals the index of the item about to be added. If
                    // several values match, the last one wins; if none match, the index stays -1
                    // and nothing is selected.
                    selectedLanguageIndex = ComboLanguages.Items.Count;
                }
                ComboLanguages.Items.Add(key);
            }
            // Setting a valid index raises the SelectionChanged handler, which writes the same
            // language back to the model.
            ComboLanguages.SelectedIndex = selectedLanguageIndex;
        }

        #region Form Actions

        private void ComboLanguages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            String selectedItem = ComboLanguages.SelectedItem.ToString();
            // The combo's items are exactly the dictionary keys, so the lookup finds the item that
            // was picked.
            SystemSettingsModel.Current.SelectedLanguage = languageItems[selectedItem];
        }

        private void HotKey_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // With Alt held, WPF reports Key.System and puts the real key in SystemKey.
            int keyCode = KeyInterop.VirtualKeyFromKey(e.Key == Key.System ? e.SystemKey : e.Key);

            // Forms Keys keeps modifiers as high flag bits above the key code, so adding them
            // builds a combined value. For example, Ctrl+F9 is 0x78 + 0x20000, which equals
            // Keys.Control | Keys.F9.
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                keyCode += (int)System.Windows.Forms.Keys.Control;
            if ((Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt)
                keyCode += (int)System.Windows.Forms.Keys.Alt;
            if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                keyCode += (int)System.Windows.Forms.Keys.Shift;

            var key = (System.Windows.Forms.Keys)keyCode;
            var targetTextBox = sender as TextBox;
            if (targetTextBox != null)
            {
                // The Tag names the target. "Pause" sets the pause/resume hotkey, and any other
                // tag sets the stop hotkey.
                if (targetTextBox.Tag.ToString() == "Pause")
                {
                    SystemSettingsModel.Current.PauseResumeHotKey = key;
                }
                else
                {
                    SystemSettingsModel.Current.StopRecordingHotKey = key;
                }
                targetTextBox.Text = InputHelper.GetHotKeyString(key);
            }

            // Marking the event handled stops the key from being typed into the box, which shows
            // only the hotkey text set above.
            e.Handled = true;
        }

        private void SaveDir_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            folderBrowserDialog.Description = ResourceStringHelper.GetResourceString("SaveDirDescription");
            folderBrowserDialog.SelectedPath = SystemSettingsModel.Current.OutputPath;
            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The path is stored even when it cannot be accessed; the check below only warns.
                SystemSettingsModel.Current.OutputPath = folderBrowserDialog.SelectedPath;
                InputSaveDir.Text = folderBrowserDialog.SelectedPath;

                if (AppRecSettings.CanAccessPath(folderBrowserDialog.SelectedPath) == false)
                {
                    AvalonDialog.ShowResourceMessage("OutputDirCannotAccess");
                }
            }
        }

        #endregion
    }
}
