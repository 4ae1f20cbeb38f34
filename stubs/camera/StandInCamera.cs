/*
 * Stand-in for the DirectShow webcam device (video input filter): the system offers one camera
 * with a fixed frame size, and once started it produces generated frames (a moving colour bar,
 * 32-bit BGRA, about 15 per second) on a timer thread instead of captured ones.
 */
using System;
using System.Linq;
using System.Threading;

namespace IxveTor.Native
{
    internal sealed class StandInCamera
    {
        public static readonly StandInCamera[] Devices =
        {
            new StandInCamera("Stand-in Camera", @"@device:pnp:\\?\usb#vid_0000&pid_0000#standin#{65e8773d-8f56-11d0-a3b9-00a0c9223196}\global", 640, 480)
        };

        public string Name { get; }
        public string MonikerString { get; }
        public int FrameWidth { get; }
        public int FrameHeight { get; }

        Timer timer;
        int frameCount;

        StandInCamera(string name, string monikerString, int frameWidth, int frameHeight)
        {
            Name = name;
            MonikerString = monikerString;
            FrameWidth = frameWidth;
            FrameHeight = frameHeight;
        }

        public static StandInCamera FromMoniker(string monikerString)
        {
            return Devices.FirstOrDefault(d => d.MonikerString == monikerString);
        }

        public void Start(Action<byte[]> newFrame)
        {
            timer = new Timer(_ => newFrame(NextFrame()), null, 0, 66);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }

        byte[] NextFrame()
        {
            var pixels = new byte[FrameWidth * FrameHeight * 4];
            int bar = frameCount++ * 8 % FrameWidth;
            for (int y = 0; y < FrameHeight; y++)
            {
                for (int x = 0; x < FrameWidth; x++)
                {
                    int i = (y * FrameWidth + x) * 4;
                    bool inBar = x >= bar && x < bar + 40;
                    pixels[i] = (byte)(inBar ? 255 : y * 255 / FrameHeight);
                    pixels[i + 1] = (byte)(inBar ? 255 : x * 255 / FrameWidth);
                    pixels[i + 2] = (byte)(inBar ? 255 : 128);
                    pixels[i + 3] = 255;
                }
            }
            return pixels;
        }
    }
}
