using System.Linq;
using IxveTor.Native;

namespace IxveTor.Utils
{
    public static class DirectShowHelper
    {
        /// <summary>
        /// The webcam with this name; a null or unknown name gives the first webcam, none gives null.
        /// </summary>
        internal static StandInCamera GetWebCam(string webcamName)
        {
            var devices = RecordManager.Current.WebcamDevices;
            FilterInfo info;
            if (!devices.TryGetValue(webcamName ?? "", out info))
            {
                info = devices.Values.FirstOrDefault();
            }
            return info == null ? null : StandInCamera.FromMoniker(info.MonikerString);
        }

        /// <summary>
        /// Frame height / width of the webcam, e.g. 0.75 for 640x480.
        /// </summary>
        public static double GetWebCamRatio(string webcamName)
        {
            var webCam = GetWebCam(webcamName);
            return (double)webCam.FrameHeight / webCam.FrameWidth;
        }
    }
}
