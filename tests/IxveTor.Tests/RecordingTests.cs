// Recording through RecordManager with the stand-in engine (stubs/core), which writes what it was
// given into the output file as key=value lines.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using IxveTor;
using Xunit;

namespace IxveTor.Tests
{
    /// <summary>
    /// The collection stops xUnit from running these tests in parallel with others of the
    /// AppRecSettings collection, since they change the global settings.
    /// </summary>
    [Collection("AppRecSettings")]
    public class RecordingTests
    {
        /// <summary>
        /// A new empty folder per test lets each test find its file by directory.
        /// </summary>
        static string UseTempOutputPath()
        {
            var dir = Path.Combine(Path.GetTempPath(), "ixvetor-rec-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            AppRecSettings.Settings.OutputPath = dir;
            // no context: the events are raised at once on this thread
            SynchronizationContext.SetSynchronizationContext(null);
            return dir;
        }

        [Fact]
        public void RecordingGivesStepsThenFileWithRegionMicrophoneAndTrialWatermark()
        {
            var dir = UseTempOutputPath();
            AppRecSettings.Settings.VideoCodec = VideoCodec.mov;
            var rm = RecordManager.Current;
            Assert.Equal(new[] { "Microphone (Stand-in Audio)", "Line In (Stand-in Audio)", "Headset Microphone (Stand-in USB)" }, rm.MicrophoneDevices);
            rm.RecordingMode = RecordingMode.Video;
            rm.RecordingRect = new Rect(10, 20, 640, 360);
            rm.CaptureSpeaker = false;
            rm.CaptureMicrophone = true;
            rm.ActiveMicDevice = "Line In (Stand-in Audio)";

            var events = new List<string>();
            string stoppedFile = null;
            // The handler gets the new step first and the old one second, and records them as
            // old>new.
            ProcessStepChangedEventHandler onStep = (n, o) => events.Add(o + ">" + n);
            ProcessStoppedEventHandler onStopped = f => { events.Add("Stopped"); stoppedFile = f; };
            rm.ProcessStepChanged += onStep;
            rm.ProcessStopped += onStopped;
            // Handlers are removed in finally so a failed assertion does not leave them on
            // RecordManager.Current for the next test.
            try
            {
                var total = Stopwatch.StartNew();
                rm.StartCapture();
                Thread.Sleep(100);
                rm.PauseCapture();
                Thread.Sleep(1000);
                rm.ResumeCapture();
                Thread.Sleep(100);
                rm.StopCapture();
                total.Stop();

                Assert.Equal(new[] { "Idle>Working", "Working>Paused", "Paused>Working", "Stopped" }, events);
                // About 200 ms is recorded around a 1000 ms pause, so the duration must be at
                // least 150 ms and at most the total less the pause; a 1230 ms total allows 150 to
                // 230 ms, and counting the pause would fail the check.
                Assert.InRange(rm.RecordDuration, TimeSpan.FromMilliseconds(150), total.Elapsed - TimeSpan.FromMilliseconds(1000));
            }
            finally
            {
                rm.ProcessStepChanged -= onStep;
                rm.ProcessStopped -= onStopped;
            }

            // The file lands in the OutputPath set above, with the extension of the video codec.
            Assert.Equal(dir, Path.GetDirectoryName(stoppedFile));
            Assert.Equal(".mov", Path.GetExtension(stoppedFile));
            var lines = File.ReadAllLines(stoppedFile);
            Assert.Contains("left=10", lines);
            Assert.Contains("top=20", lines);
            Assert.Contains("width=640", lines);
            Assert.Contains("height=360", lines);
            Assert.Contains("speaker=0", lines);
            Assert.Contains("microphone=1", lines);
            Assert.Contains("micDevice=Line In (Stand-in Audio)", lines);
            // not registered: the program's own watermark
            var logo = Properties.Resources.rec_logo;
            // Only the end of the line is checked, against the logo's width and height.
            Assert.Contains(lines, l => l.StartsWith("watermark=") && l.EndsWith("," + logo.Width + "," + logo.Height));
        }

        [Fact]
        public void AudioRecordingUsesAudioCodecAndFirstMicrophoneWhenSavedOneIsGone()
        {
            UseTempOutputPath();
            AppRecSettings.Settings.AudioCodec = AudioCodec.aac;
            var rm = RecordManager.Current;
            rm.RecordingMode = RecordingMode.Audio;
            rm.CaptureMicrophone = true;
            // A saved device missing from MicrophoneDevices is replaced by the first listed one,
            // as the last check shows.
            rm.ActiveMicDevice = "Unplugged Microphone";
            string stoppedFile = null;
            ProcessStoppedEventHandler onStopped = f => stoppedFile = f;
            rm.ProcessStopped += onStopped;
            try
            {
                rm.StartCapture();
                // Stopping straight after starting still yields a file.
                rm.StopCapture();
            }
            finally
            {
                rm.ProcessStopped -= onStopped;
            }

            // In audio mode the extension follows AudioCodec, not VideoCodec.
            Assert.Equal(".aac", Path.GetExtension(stoppedFile));
            Assert.Contains("micDevice=Microphone (Stand-in Audio)", File.ReadAllLines(stoppedFile));
        }
    }
}
