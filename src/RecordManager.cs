/*
 * Drives the native capture engine (IxveTor.Core.dll) through NativeMethods: hands it the region,
 * cursor, quality, mouse colours, watermark and audio inputs, starts, pauses, resumes and stops
 * the capture, and turns the engine's callbacks into events. The events are raised on the thread
 * that started the capture (through its SynchronizationContext when it has one).
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using IxveTor.Native;

namespace IxveTor
{
    /// <summary>
    /// Only one instance exists, because the constructor is private and Current holds the single
    /// object; the engine callbacks are registered when that object is built, so they are wired
    /// before any capture can start.
    /// </summary>
    public class RecordManager
    {
        /// <summary>
        /// Sent as the second argument of SetVideoCaptureQuality next to the frame rate; unlike the
        /// frame rate, it is not read from the settings.
        /// </summary>
        const int VideoQuality = 100;

        public static RecordManager Current { get; } = new RecordManager();

        // 回调保存在字段中，避免被垃圾回收后引擎再调用
        readonly ProcessStepCallback processStepCallback;
        readonly TerminateCallback terminateCallback;
        readonly OverloadCallback overloadCallback;
        readonly LogCallback logCallback;

        /// <summary>
        /// Runs only while the engine reports Working and is reset at each StartCapture, so Elapsed
        /// adds up the working spans and leaves out pauses.
        /// </summary>
        readonly Stopwatch recordWatch = new Stopwatch();
        /// <summary>
        /// Captured in StartCapture; Raise posts every event to it, and null means events run on
        /// the engine's callback thread.
        /// </summary>
        SynchronizationContext syncContext;
        /// <summary>
        /// Set by StartCapture and handed to ProcessStopped when the engine reports Idle.
        /// </summary>
        string outputFilename;
        /// <summary>
        /// Both device caches use null to mean "not read yet"; ClearDevices sets them back to null.
        /// </summary>
        List<string> microphoneDevices;
        Dictionary<string, FilterInfo> webcamDevices;
        /// <summary>
        /// The loaded custom image, owned here: loading a new one disposes the previous one.
        /// </summary>
        System.Drawing.Bitmap customWatermark;
        /// <summary>
        /// Both start at 100 and always go to the engine as a pair, whichever one changed.
        /// </summary>
        int speakerVolume = 100, micVolume = 100;

        public event ProcessStepChangedEventHandler ProcessStepChanged;
        public event ProcessStoppedEventHandler ProcessStopped;
        public event ProcessTerminatedEventHandler ProcessTerminated;
        public event ProcessOverloadedEventHandler ProcessOverloaded;

        RecordManager()
        {
            // Each handler is stored in a field first and then that field is handed to the engine,
            // so the delegate the engine calls stays referenced.
            processStepCallback = OnProcessStep;
            terminateCallback = OnTerminated;
            overloadCallback = OnOverloaded;
            // The message type is ignored; every engine message goes to debug output prefixed with
            // "Core: ".
            logCallback = (message, type) => DebugHelper.WriteLine("Core: " + message);

            NativeMethods.SetProcessStepCallback(processStepCallback);
            NativeMethods.SetTerminatedCallback(terminateCallback);
            NativeMethods.SetOverloadedCallback(overloadCallback);
            NativeMethods.SetLogCallback(logCallback);
            // The registry mode is read once, when the instance is built.
            NativeMethods.ShowLogDetail(RegistryHelper.IsDetailLogMode());
        }

        #region Settings

        public RecordingMode RecordingMode { get; set; }

        /// <summary>
        /// The recorded region in device pixels.
        /// </summary>
        public Rect RecordingRect { get; set; }

        public bool CaptureSpeaker { get; set; }

        public bool CaptureMicrophone { get; set; }

        public string ActiveMicDevice
        {
            // Reads and writes AppRecSettings.Settings directly, so StartCapture and anything else
            // using the settings see the same device name.
            get { return AppRecSettings.Settings.AudioInputDevice; }
            set { AppRecSettings.Settings.AudioInputDevice = value; }
        }

        public int SpeakerVolume
        {
            get { return speakerVolume; }
            set
            {
                speakerVolume = value;
                NativeMethods.SetSoundVolume(speakerVolume, micVolume);
            }
        }

        public int MicVolume
        {
            get { return micVolume; }
            set
            {
                micVolume = value;
                NativeMethods.SetSoundVolume(speakerVolume, micVolume);
            }
        }

        public string OutputExtension
        {
            get
            {
                // The extension is the codec enum's member name: Audio mode uses AudioCodec, and
                // every other mode uses VideoCodec.
                return RecordingMode == RecordingMode.Audio
                    ? AppRecSettings.Settings.AudioCodec.ToString()
                    : AppRecSettings.Settings.VideoCodec.ToString();
            }
        }

        /// <summary>
        /// The working task's duration, else the auto stop duration when auto stop is on, else zero
        /// (no limit).
        /// </summary>
        public TimeSpan PlanRecordDuration
        {
            get
            {
                var task = TaskManager.NextTask;
                // A working task wins over auto-stop: with a working 30-minute task and a
                // 10-minute auto-stop, the result is 30 minutes.
                if (task != null && task.Status == TaskStatus.Working)
                {
                    return task.Duration;
                }
                return TaskManager.IsAutoStop ? AppRecSettings.Settings.AutoStopSettings.Duration : TimeSpan.Zero;
            }
        }

        #endregion

        #region Devices

        /// <summary>
        /// Microphone names as the engine lists them, read once until ClearDevices.
        /// </summary>
        public List<string> MicrophoneDevices
        {
            get
            {
                if (microphoneDevices == null)
                {
                    // The engine writes the names into this 1024-character buffer, separated by
                    // '|'.
                    var names = new StringBuilder(1024);
                    NativeMethods.GetMicrophoneDevices(names);
                    // Empty entries are dropped, so "A||B|" gives [A, B]; an empty answer gives an
                    // empty list that stays cached until ClearDevices.
                    microphoneDevices = names.ToString().Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                }
                return microphoneDevices;
            }
        }

        /// <summary>
        /// Webcam name to device, read once until ClearDevices.
        /// </summary>
        public Dictionary<string, FilterInfo> WebcamDevices
        {
            get
            {
                if (webcamDevices == null)
                {
                    webcamDevices = new Dictionary<string, FilterInfo>();
                    foreach (var camera in StandInCamera.Devices)
                    {
                        // Assigning through the indexer means two cameras with the same name keep
                        // the later one instead of throwing.
                        webcamDevices[camera.Name] = new FilterInfo(camera.Name, camera.MonikerString);
                    }
                }
                return webcamDevices;
            }
        }

        public void ClearDevices()
        {
            microphoneDevices = null;
            webcamDevices = null;
        }

        public static int GetCurrentMicrophoneVolumePeak()
        {
            return NativeMethods.GetCurrentMicrophoneVolumePeak();
        }

        public static void SetCurrentMicrophone(string microphone)
        {
            NativeMethods.SetMicrophoneDevice(microphone);
        }

        public static void CloseCurrentMicrophone()
        {
            NativeMethods.CloseCurrentMicrophone();
        }

        #endregion

        #region Watermark

        /// <summary>
        /// Loads the image as the custom watermark; null when it cannot be loaded.
        /// </summary>
        public System.Drawing.Bitmap ReplaceCustomWatermark(string path)
        {
            try
            {
                // The old image is disposed only after the new one loads; if loading throws, the
                // previous watermark stays and null is returned.
                var bitmap = new System.Drawing.Bitmap(path);
                customWatermark?.Dispose();
                customWatermark = bitmap;
                return bitmap;
            }
            catch (Exception e)
            {
                DebugHelper.WriteLine("Load watermark failed: " + e.Message);
                return null;
            }
        }

        void SetWatermark()
        {
            var settings = AppRecSettings.Settings;
            // 未注册时用程序自己的水印，注册后可换成自定义图片或不用
            var mark = !RegisterHelper.IsRegistered ? Properties.Resources.rec_logo
                : settings.UseWatermark ? ReplaceCustomWatermark(settings.WatermarkFilePath) : null;
            if (mark == null)
            {
                // A null image with zero size clears the engine's watermark. This also happens
                // when the custom file fails to load.
                NativeMethods.SetVideoWaterMark(null, 0, 0, 0, 0, 0);
                return;
            }

            // The bits are locked as 32bpp ARGB, so each pixel takes 4 bytes in the buffer,
            // whatever the file's own format.
            var data = mark.LockBits(new System.Drawing.Rectangle(0, 0, mark.Width, mark.Height),
                System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            var markARGB = new byte[mark.Width * mark.Height * 4];
            for (int y = 0; y < mark.Height; y++)
            {
                // Each row is copied from its Stride offset into a tightly packed buffer of
                // Width*4 bytes per row; a 10x5 mark fills 200 bytes.
                System.Runtime.InteropServices.Marshal.Copy(data.Scan0 + y * data.Stride, markARGB, y * mark.Width * 4, mark.Width * 4);
            }
            mark.UnlockBits(data);

            // 位置同摄像头窗口：正数从左/上边算起，否则从右/下边
            var pos = AppRecSettings.GetWebcamPosition(settings.WatermarkPosition);
            // Zero or negative offsets count from the right: width 1920, pos.X -10 and mark width
            // 100 give left 1810. An offset of 0 puts the mark flush right.
            int left = (int)(pos.X > 0 ? pos.X : RecordingRect.Width + pos.X - mark.Width);
            int top = (int)(pos.Y > 0 ? pos.Y : RecordingRect.Height + pos.Y - mark.Height);
            // The offsets are relative to the recorded region, not the screen, and the alpha goes
            // to the engine unchanged.
            NativeMethods.SetVideoWaterMark(markARGB, left, top, mark.Width, mark.Height, settings.WatermarkAlpha);
        }

        #endregion

        #region Capture

        /// <summary>
        /// Set to an *Invoking value when a command is sent, and back to WaitForCommand when the
        /// engine reports a step or when TerminatedClean runs.
        /// </summary>
        public RecordingCommandStatus CommandStatus { get; private set; }

        /// <summary>
        /// Changed only by the engine's step callback and by TerminatedClean.
        /// </summary>
        public RecordingCoreStatus CoreStatus { get; private set; }

        public bool RecordingTerminated { get; private set; }

        /// <summary>
        /// Time recorded so far, pauses left out.
        /// </summary>
        public TimeSpan RecordDuration => recordWatch.Elapsed;

        public void StartCapture()
        {
            var settings = AppRecSettings.Settings;
            // This must come before the engine is started, so that events from this capture go to
            // the caller's thread; a caller with no context gets them on the engine's thread.
            syncContext = SynchronizationContext.Current;
            recordWatch.Reset();
            CommandStatus = RecordingCommandStatus.StartInvoking;

            // The double coordinates are truncated, so 10.7 becomes 10.
            NativeMethods.SetCaptureRegion((int)RecordingRect.X, (int)RecordingRect.Y, (int)RecordingRect.Width, (int)RecordingRect.Height, false);
            NativeMethods.SetCaptureCursor(settings.CaptureCursor);
            NativeMethods.SetVideoCaptureQuality(settings.VideoFPS, VideoQuality);
            NativeMethods.SetMouseColor(settings.MouseNormalColor, settings.MouseLeftClickColor, settings.MouseRightClickColor);
            SetWatermark();

            NativeMethods.SetCaptureSpeaker(CaptureSpeaker);
            NativeMethods.SetCaptureMicrophone(CaptureMicrophone);
            if (CaptureMicrophone)
            {
                // 保存的麦克风不在列表中时用第一个
                var mic = MicrophoneDevices.Contains(ActiveMicDevice) ? ActiveMicDevice : MicrophoneDevices.FirstOrDefault();
                NativeMethods.SetMicrophoneDevice(mic);
            }
            // The volumes are sent again even when they are unchanged, so the engine starts with
            // the current pair.
            NativeMethods.SetSoundVolume(speakerVolume, micVolume);

            // The name is the start time down to the second, plus the codec extension, so two
            // captures started within the same second get the same path.
            outputFilename = Path.Combine(settings.OutputPath, DateTime.Now.ToString("yyyyMMddHHmmss.") + OutputExtension);
            DebugHelper.WriteLine("Start capture: " + outputFilename);
            // All region, cursor, quality, colour, watermark and audio settings are sent above,
            // before this call starts the engine.
            NativeMethods.StartCapture((int)RecordingMode, outputFilename);
        }

        public void PauseCapture()
        {
            CommandStatus = RecordingCommandStatus.PauseInvoking;
            // Pause, resume and stop only mark the command as pending and do not check the current
            // state; the new state arrives later through OnProcessStep.
            NativeMethods.PauseCapture();
        }

        public void ResumeCapture()
        {
            CommandStatus = RecordingCommandStatus.ResumeInvoking;
            NativeMethods.ResumeCapture();
        }

        public void StopCapture()
        {
            CommandStatus = RecordingCommandStatus.StopInvoking;
            NativeMethods.StopCapture();
        }

        /// <summary>
        /// Moves the region; while recording the engine follows it.
        /// </summary>
        public void MoveRecordingRect(Rect rect)
        {
            RecordingRect = rect;
            // When idle, the region is only stored and goes to the engine at the next
            // StartCapture.
            if (CoreStatus != RecordingCoreStatus.Idle)
            {
                NativeMethods.SetCaptureRegion((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height, false);
            }
        }

        /// <summary>
        /// Lets the engine release what a terminated capture left behind.
        /// </summary>
        public void TerminatedClean()
        {
            // The state is set straight to Idle here without a step callback, so no ProcessStopped
            // event follows a terminated capture.
            NativeMethods.TerminatedClean();
            recordWatch.Stop();
            RecordingTerminated = false;
            CoreStatus = RecordingCoreStatus.Idle;
            CommandStatus = RecordingCommandStatus.WaitForCommand;
        }

        void OnProcessStep(int step)
        {
            var oldStatus = CoreStatus;
            // The engine's step number is cast straight to the enum, so both must use the same
            // numbering.
            var newStatus = (RecordingCoreStatus)step;
            CoreStatus = newStatus;
            CommandStatus = RecordingCommandStatus.WaitForCommand;

            if (newStatus == RecordingCoreStatus.Working)
            {
                // The watch accumulates: pausing stops it, and resuming starts it again without a
                // reset.
                recordWatch.Start();
            }
            else
            {
                recordWatch.Stop();
            }

            if (newStatus == RecordingCoreStatus.Idle)
            {
                // The name is copied before posting, because the posted handler runs later and a
                // new StartCapture could change the field by then.
                var filename = outputFilename;
                // Idle always raises ProcessStopped, even when the previous status was already
                // Idle.
                Raise(() => ProcessStopped?.Invoke(filename));
            }
            else if (newStatus != oldStatus)
            {
                // Every other step raises an event only on a real change, passing the new status
                // first and the old one second.
                Raise(() => ProcessStepChanged?.Invoke(newStatus, oldStatus));
            }
        }

        void OnTerminated()
        {
            DebugHelper.WriteLine("Capture terminated.");
            // The flag is set at once on the callback thread, before the posted event runs.
            RecordingTerminated = true;
            Raise(() => ProcessTerminated?.Invoke());
        }

        void OnOverloaded()
        {
            Raise(() => ProcessOverloaded?.Invoke());
        }

        void Raise(Action raise)
        {
            if (syncContext != null)
            {
                // Post returns immediately, and the handler runs later on the starting thread;
                // without a context the event runs synchronously on the engine's thread.
                syncContext.Post(_ => raise(), null);
            }
            else
            {
                raise();
            }
        }

        #endregion
    }
}
