/*
 * Binds the input-settings panel to the shared RecordSettingsModel.Current object. The constructor
 * fills the labels from resource strings and loads the cursor, mouse-color, webcam and microphone
 * choices, and each change handler writes the picked value straight back into that model. Choosing
 * a webcam rebuilds the list of webcam sizes from that device's aspect ratio. Choosing a
 * microphone opens it through RecordManager and starts a timer that polls its peak level into a
 * progress bar. Loaded reopens the microphone and Unloaded stops the timer and closes it, so the
 * device is held only while the panel is shown.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Controls;
using WF = System.Windows.Forms;

using IxveTor.Utils;
using IxveTor.UI;
using IxveTor.Native;

namespace IxveTor
{
    /// <summary>
    /// SettingsInput.xaml 的交互逻辑
    /// </summary>
    public partial class SettingsInput : UserControl
    {
        /// <summary>
        /// Created on the first microphone selection and reused afterwards; while it is enabled, a
        /// microphone is open in RecordManager and has to be closed whenever the timer is stopped.
        /// </summary>
        private DispatcherTimer refreshVolTimer = null;

        public SettingsInput()
        {
            InitializeComponent();
            this.DataContext = RecordSettingsModel.Current;

            InitLabels();
            InitControls();

            // The cast relies on the order of the position items in the combo (top-left,
            // top-right, bottom-left, bottom-right) matching the numeric WidgetPosition values.
            ComboWebcamPosition.SelectedIndex = (int)RecordSettingsModel.Current.WebcamPosition;
        }

        private void InitLabels()
        {
            LabelShowCursor.Content = ResourceStringHelper.GetResourceString("ShowCursor");
            LabelMouseEffect.Content = ResourceStringHelper.GetResourceString("MouseEffect");
            LabelWebcamDevice.Content = ResourceStringHelper.GetResourceString("WebcamDevice");
            LabelWebcamSize.Content = ResourceStringHelper.GetResourceString("WebcamSize");
            LabelWebcamPosition.Content = ResourceStringHelper.GetResourceString("WebcamPosition");
            LabelMicDevice.Content = ResourceStringHelper.GetResourceString("MicDevice");

            ItemTopLeft.Content = ResourceStringHelper.GetResourceString("TopLeft");
            ItemTopRight.Content = ResourceStringHelper.GetResourceString("TopRight");
            ItemBottomLeft.Content = ResourceStringHelper.GetResourceString("BottomLeft");
            ItemBottomRight.Content = ResourceStringHelper.GetResourceString("BottomRight");
        }

        private void InitControls()
        {
            CheckShowCursor.IsChecked = RecordSettingsModel.Current.CaptureCursor;
            // The three mouse combos show the MouseColors names as plain text, so a combo index is
            // turned into a color by GetColorByIndex and back by GetColorIndex.
            ComboMouseNormal.ItemsSource = Enum.GetNames(typeof(MouseColors));
            ComboMouseLeftClick.ItemsSource = Enum.GetNames(typeof(MouseColors));
            ComboMouseRightClick.ItemsSource = Enum.GetNames(typeof(MouseColors));

            ComboMouseNormal.SelectedIndex = GetColorIndex(RecordSettingsModel.Current.MouseNormalColor);
            ComboMouseLeftClick.SelectedIndex = GetColorIndex(RecordSettingsModel.Current.MouseLeftClickColor);
            ComboMouseRightClick.SelectedIndex = GetColorIndex(RecordSettingsModel.Current.MouseRightClickColor);

            // Finds the first device whose key equals the saved webcam name; when none matches,
            // for example because the saved device is gone or was never set, the first entry is
            // selected instead.
            int index = -1;
            int i = 0;
            foreach (var kv in RecordManager.Current.WebcamDevices)
            {
                ComboWebCamDevices.Items.Add(kv.Key);
                if (index < 0 && kv.Key == RecordSettingsModel.Current.WebcamDevice)
                {
                    index = i;
                }
                ++i;
            }
            ComboWebCamDevices.SelectedIndex = (index >= 0 ? index : 0);

            // Same first-match search for the saved microphone name, falling back to index 0 when
            // it is not in the list.
            List<string> devices = RecordManager.Current.MicrophoneDevices;
            index = -1;
            i = 0;
            foreach (string d in devices)
            {
                ComboMicDevices.Items.Add(d);
                if (index < 0 && d == RecordSettingsModel.Current.AudioInputDevice)
                {
                    index = i;
                }
                ++i;
            }
            ComboMicDevices.SelectedIndex = (index >= 0 ? index : 0);
        }

        private void ComboWebCamDevices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no items, SelectedItem would be null and ToString would throw, so an empty
            // device list leaves the model and the size list untouched.
            if (ComboWebCamDevices.Items.Count < 1)
            {
                return;
            }

            string webcamDevice = ComboWebCamDevices.SelectedItem.ToString();
            RecordSettingsModel.Current.WebcamDevice = webcamDevice;

            // The ratio is used as height divided by width, since each height below is the width
            // multiplied by it.
            double ratio = DirectShowHelper.GetWebCamRatio(webcamDevice);

            ComboWebcamSize.Items.Clear();
            Size defaultSize = RecordSettingsModel.Current.WebcamDefaultSize;
            int selIndex = -1;
            // Builds seven sizes from 640 wide down to 160 in steps of 80, with heights truncated;
            // a ratio of 0.75 gives 640x480, 560x420, 480x360, 400x300, 320x240, 240x180 and
            // 160x120.
            for (int i = 8; i > 1; --i)
            {
                int w = i * 80;
                int h = (int)(w * ratio);
                string item = string.Format("{0}x{1}", w, h);
                ComboWebcamSize.Items.Add(item);
                if (selIndex < 0 && defaultSize.Width == w && defaultSize.Height == h)
                {
                    // The index counts from the top of the list, so i = 8 (640 wide) is index 0
                    // and i = 4 (320 wide) is index 4.
                    selIndex = 8 - i;
                }
            }

            // When the saved size matches none of the generated sizes, index 4 is chosen, which is
            // the 320-wide entry.
            ComboWebcamSize.SelectedIndex = (selIndex >= 0 ? selIndex : 4);
        }

        private void ComboWebcamSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Items.Clear in the webcam device handler leaves this combo without a selection, and
            // this guard skips that update.
            if (ComboWebcamSize.SelectedItem == null)
            {
                return;
            }

            // Parses the "WxH" text built in the device handler back into a Size; if parsing
            // fails, the catch leaves the previous default size in place.
            string[] size = ComboWebcamSize.SelectedItem.ToString().Split('x');
            try
            {
                int width = Convert.ToInt32(size[0]);
                int height = Convert.ToInt32(size[1]);
                RecordSettingsModel.Current.WebcamDefaultSize = new Size(width, height);
            }
            catch { }
        }

        private void ComboWebcamPosition_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RecordSettingsModel.Current.WebcamPosition =
                (WidgetPosition)ComboWebcamPosition.SelectedIndex;
        }

        private void ComboMicDevices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The same empty-list guard as for webcams; it also covers the call from
            // UserControl_Loaded when no microphone exists.
            if (ComboMicDevices.Items.Count < 1)
            {
                return;
            }

            string microphone = ComboMicDevices.SelectedItem.ToString();
            RecordSettingsModel.Current.AudioInputDevice = microphone;

            if (null == refreshVolTimer)
            {
                // The timer ticks every 200 ms at Render priority; it is created disabled and is
                // started below only after the microphone has been set.
                refreshVolTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(200),
                    DispatcherPriority.Render, OnRefreshVol, Dispatcher) { IsEnabled = false };
            }
            else if (refreshVolTimer.IsEnabled)
            {
                // A running timer means a previous microphone is still open, so that device is
                // closed before the newly selected one is opened.
                refreshVolTimer.Stop();
                RecordManager.CloseCurrentMicrophone();
            }

            RecordManager.SetCurrentMicrophone(microphone);
            refreshVolTimer.Start();
        }

        private void OnRefreshVol(object sender, EventArgs e)
        {
            // Runs on each 200 ms tick while the timer is enabled and shows the current
            // microphone's peak volume.
            ProgressMicVolume.Value = RecordManager.GetCurrentMicrophoneVolumePeak();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Reopens the selected microphone and restarts level polling each time the panel
            // loads; the handler reads neither of its arguments, so null event args are passed.
            ComboMicDevices_SelectionChanged(sender, null);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stopping the timer and closing the microphone here pairs with Loaded, which opens it
            // again.
            if (refreshVolTimer != null && refreshVolTimer.IsEnabled)
            {
                refreshVolTimer.Stop();
                RecordManager.CloseCurrentMicrophone();
            }
        }




        private void CheckShowCursor_Click(object sender, RoutedEventArgs e)
        {
            // An indeterminate check state counts as not capturing the cursor.
            RecordSettingsModel.Current.CaptureCursor
                = CheckShowCursor.IsChecked.GetValueOrDefault();
        }

        /// <summary>
        /// One handler is shared by the three mouse color combos; the sender decides which model
        /// color is updated.
        /// </summary>
        private void ComboMouse_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender == ComboMouseNormal)
            {
                RecordSettingsModel.Current.MouseNormalColor
                    = GetColorByIndex(ComboMouseNormal.SelectedIndex);
            }
            else if (sender == ComboMouseLeftClick)
            {
                RecordSettingsModel.Current.MouseLeftClickColor
                    = GetColorByIndex(ComboMouseLeftClick.SelectedIndex);
            }
            else if (sender == ComboMouseRightClick)
            {
                RecordSettingsModel.Current.MouseRightClickColor
                    = GetColorByIndex(ComboMouseRightClick.SelectedIndex);
            }
        }

        /// <summary>
        /// Linear search that converts each MouseColors name to a Color through ColorConverter and
        /// compares it with selColor, treating the enum values as 0 to count-1. A color that
        /// matches no name gives index 0, so the first enum entry is shown.
        /// </summary>
        private int GetColorIndex(Color selColor)
        {
            int index = 0;
            for (; index < Enum.GetNames(typeof(MouseColors)).Length; ++index)
            {
                if ((Color)ColorConverter.ConvertFromString(((MouseColors)index).ToString()) == selColor)
                {
                    break;
                }
            }
            return (index < Enum.GetNames(typeof(MouseColors)).Length ? index : 0);
        }

        private Color GetColorByIndex(int index)
        {
            // The enum name itself is parsed by ColorConverter as a color name, so every
            // MouseColors name must be one it accepts, or this call throws.
            return (Color)ColorConverter.ConvertFromString(((MouseColors)index).ToString());
        }
    }//end of clas SettingsInput
}
