/*
 * Format tab that edits RecordSettingsModel.Current, writing each change to the model as soon as
 * the control changes. Codec and screenshot combo boxes are filled from enum descriptions, and
 * each SelectedIndex is cast to and from the enum value. The watermark controls are all disabled
 * when RegisterHelper reports the program as unregistered. Otherwise their enabled state follows
 * the UseWatermark check box. The slider shows the stored 0–255 alpha as an inverted 0–100
 * percentage.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;


using IxveTor.UI;

namespace IxveTor
{
    /// <summary>
    /// SettingsFormat.xaml 的交互逻辑
    /// </summary>
    public partial class SettingsFormat : UserControl
    {
        #region Control Construcotr

        public SettingsFormat()
        {
            InitializeComponent();

            this.DataContext = RecordSettingsModel.Current;

            // Init language...
            InitLabels();

            // Init controls...
            InitControls();
        }

        private void InitLabels()
        {
            LabelVideoCodec.Content = ResourceStringHelper.GetResourceString("VideoCodec");
            LabelAudioCodec.Content = ResourceStringHelper.GetResourceString("AudioCodec");
            LabelScreenshotFormat.Content = ResourceStringHelper.GetResourceString("ScreenshotFormat");
            LabelVideoFPS.Content = ResourceStringHelper.GetResourceString("VideoFPS");

            LabelScreenshotToClipboard.Content = ResourceStringHelper.GetResourceString("ScreenshotToClipboard");
            LabelUseWatermark.Content = ResourceStringHelper.GetResourceString("UseWatermark");
            LabelWatermarkImage.Content = ResourceStringHelper.GetResourceString("WatermarkImage");
            LabelWatermarkPosition.Content = ResourceStringHelper.GetResourceString("WatermarkPosition");
            LabelWatermarkAlpha.Content = ResourceStringHelper.GetResourceString("WatermarkAlpha");
            ItemTopLeft.Content = ResourceStringHelper.GetResourceString("TopLeft");
            ItemTopRight.Content = ResourceStringHelper.GetResourceString("TopRight");
            ItemBottomLeft.Content = ResourceStringHelper.GetResourceString("BottomLeft");
            ItemBottomRight.Content = ResourceStringHelper.GetResourceString("BottomRight");
        }

        private void InitControls()
        {
            // The index cast works only if the description order matches enum values 0..n-1.
            // Setting SelectedIndex also raises the SelectionChanged handler, which writes the
            // same value back.
            Array.ForEach<string>(EnumHelper.GetEnumDescriptions<VideoCodec>(), o => ComboVideoCodec.Items.Add(o));
            ComboVideoCodec.SelectedIndex = (int)(RecordSettingsModel.Current.VideoCodec);

            Array.ForEach<string>(EnumHelper.GetEnumDescriptions<AudioCodec>(), o => ComboAudioCodec.Items.Add(o));
            ComboAudioCodec.SelectedIndex = (int)(RecordSettingsModel.Current.AudioCodec);

            Array.ForEach<string>(EnumHelper.GetEnumDescriptions<ScreenshotFormat>(), o => ComboScreenshotFormat.Items.Add(o));
            ComboScreenshotFormat.SelectedIndex = (int)(RecordSettingsModel.Current.ScreenshotFormat);

            // When unregistered, the stored watermark values are not loaded into the controls at
            // all.
            if (!RegisterHelper.IsRegistered)
            {
                CheckUseWatermark.IsEnabled = false;
                InputWatermarkFile.IsEnabled = false;
                ButtonSelectImage.IsEnabled = false;
                ComboWatermarkPosition.IsEnabled = false;
                SliderWatermarkAlpha.IsEnabled = false;
            }
            else
            {
                // Toggle Watermark check box
                var enabled = RecordSettingsModel.Current.UseWatermark;
                CheckUseWatermark.IsChecked = enabled;
                InputWatermarkFile.IsEnabled = enabled;
                ButtonSelectImage.IsEnabled = enabled;
                ComboWatermarkPosition.IsEnabled = enabled;
                SliderWatermarkAlpha.IsEnabled = enabled;

                InputWatermarkFile.Text = RecordSettingsModel.Current.WatermarkFilePath;
                ComboWatermarkPosition.SelectedIndex = (int)(RecordSettingsModel.Current.WatermarkPosition);
                // Alpha 255 gives a slider value of 0, and alpha 0 gives 100, so the slider runs
                // opposite to the stored alpha.
                SliderWatermarkAlpha.Value = 100 - RecordSettingsModel.Current.WatermarkAlpha * 100 / 0xff;
            }

        }

        #endregion

        #region Watermark

        /// <summary>
        /// Event: Click ButtonSelectImage
        /// </summary>
        private void ButtonSelectImage_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = ResourceStringHelper.GetResourceString("ImageFiles") + "|*.bmp;*.jpg;*.png";
            if (ofd.ShowDialog() == true)
            {
                // A non-null result means the image was loaded. Only then is the path stored; on
                // failure a message is shown and the previous path is kept.
                if (RecordManager.Current.ReplaceCustomWatermark(ofd.FileName) != null)
                {
                    InputWatermarkFile.Text = ofd.FileName;
                    RecordSettingsModel.Current.WatermarkFilePath = ofd.FileName;
                }
                else
                {
                    AvalonDialog.ShowResourceMessage("CustomizeWatermarkLoadError");
                }
            }
        }

        private void CheckUseWatermark_Click(object sender, RoutedEventArgs e)
        {
            // A two-state check box, so IsChecked has a value here.
            var enabled = CheckUseWatermark.IsChecked.Value;

            RecordSettingsModel.Current.UseWatermark = enabled;
            InputWatermarkFile.IsEnabled = enabled;
            ButtonSelectImage.IsEnabled = enabled;
            ComboWatermarkPosition.IsEnabled = enabled;
            SliderWatermarkAlpha.IsEnabled = enabled;
        }

        private void ComboWatermarkPosition_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RecordSettingsModel.Current.WatermarkPosition = 
                (WidgetPosition)ComboWatermarkPosition.SelectedIndex;
        }

        private void SliderWatermarkAlpha_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // This is the inverse of the mapping in InitControls. For example, slider 0 gives 255,
            // slider 100 gives 0, and slider 50 gives 127.5, which Convert.ToInt32 rounds to the
            // even value 128.
            RecordSettingsModel.Current.WatermarkAlpha = Convert.ToInt32(255 - e.NewValue * 0xff / 100.0);
        }

        #endregion

        #region Form Actions

        /// <summary>
        /// Also runs while InitControls sets the initial index.
        /// </summary>
        private void ComboVideoCodec_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RecordSettingsModel.Current.VideoCodec = (VideoCodec)ComboVideoCodec.SelectedIndex;
        }

        private void ComboAudioCodec_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RecordSettingsModel.Current.AudioCodec = (AudioCodec)ComboAudioCodec.SelectedIndex;
        }

        private void ComboScreenshotFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RecordSettingsModel.Current.ScreenshotFormat = (ScreenshotFormat)ComboScreenshotFormat.SelectedIndex;
        }

        #endregion
    }
}
