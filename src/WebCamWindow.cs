using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using IxveTor.Native;
using IxveTor.Utils;

namespace IxveTor
{
    /// <summary>
    /// Borderless topmost window over the recording area showing the webcam's frames, so that they
    /// are recorded with the screen.
    /// </summary>
    public class WebCamWindow : Window
    {
        readonly StandInCamera webCam;

        public string WebcamName { get; private set; }

        /// <summary>
        /// A null name shows the first webcam; rect is in logical units.
        /// </summary>
        public WebCamWindow(string webcamName, Rect rect)
        {
            WebcamName = webcamName;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            ShowActivated = false;
            Topmost = true;
            Left = rect.Left;
            Top = rect.Top;
            Width = rect.Width;
            Height = rect.Height;
            Background = Brushes.Black;

            webCam = DirectShowHelper.GetWebCam(webcamName);
            if (webCam != null)
            {
                var frame = new WriteableBitmap(webCam.FrameWidth, webCam.FrameHeight, 96, 96, PixelFormats.Bgra32, null);
                var sourceRect = new Int32Rect(0, 0, webCam.FrameWidth, webCam.FrameHeight);
                Content = new Image { Source = frame, Stretch = Stretch.Fill };
                webCam.Start(pixels => Dispatcher.BeginInvoke(new System.Action(() =>
                    frame.WritePixels(sourceRect, pixels, webCam.FrameWidth * 4, 0))));
            }
        }

        /// <summary>
        /// Stops the webcam's frames.
        /// </summary>
        public void CloseCapturer()
        {
            webCam?.Stop();
        }
    }
}
