/*
 * Holds the mask window's display state: the brushes for the recording region and its frame, the
 * cursor shown while painting, and a three-second countdown before recording. The main window and
 * main view model push changes in through the Notify and Set methods. Most visible properties are
 * computed or have private setters, so each change raises PropertyChanged for them explicitly. The
 * countdown updates the mask window's label and pie animation directly, then hands control back
 * through mainViewModel.AfterCountdown.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using IxveTor.UI;

namespace IxveTor
{
    /// <summary>
    /// 遮罩窗口的视图模型
    /// </summary>
    public class MaskViewModel : ViewModelBase
    {
        readonly MaskWindow maskWindow;
        readonly MainViewModel mainViewModel;

        // 可以接收鼠标的近乎透明背景；全透明则鼠标穿透
        static readonly SolidColorBrush hitTestBrush = new SolidColorBrush(Color.FromArgb(1, 0, 0, 0));

        bool paintingMode;
        bool resizingMode;
        bool scheduleMode;
        /// <summary>
        /// Starts as the idle colour; only SwitchRecordingBrush makes it red.
        /// </summary>
        Brush frameBrush = Brushes.Lime;
        Cursor maskCursor;

        /// <summary>
        /// A new timer is created on every StartCountdown call; this field holds the latest one so
        /// it can be stopped.
        /// </summary>
        DispatcherTimer countdownTimer;
        int countdownSecs;

        public MaskViewModel(MaskWindow maskWindow, MainViewModel mainViewModel)
        {
            this.maskWindow = maskWindow;
            this.mainViewModel = mainViewModel;
        }

        #region 状态

        /// <summary>
        /// 主窗体的录制状态
        /// </summary>
        public RecordingUIStatus UIStatus { get; private set; } = RecordingUIStatus.Resizing;

        public bool RecordingOrPaused => UIStatus == RecordingUIStatus.Recording || UIStatus == RecordingUIStatus.Paused;

        public bool ScreenShotMode => mainViewModel.RecordingMode == RecordingMode.Screenshot;

        /// <summary>
        /// 定时录制选择区域（显示确定/取消按钮）
        /// </summary>
        public bool ScheduleMode
        {
            get { return scheduleMode; }
            set
            {
                scheduleMode = value;
                OnPropertyChanged("ScheduleMode");
            }
        }

        public bool PaintingMode => paintingMode;

        /// <summary>
        /// 录制区域（逻辑坐标）
        /// </summary>
        public Rect RecordingRect { get; private set; }

        public void SetRecordingRect(Rect logicalRect)
        {
            RecordingRect = logicalRect;
        }

        public void NotifyUIStatus(RecordingUIStatus newStatus, RecordingUIStatus oldStatus)
        {
            UIStatus = newStatus;
            // Leaving Recording resets the frame to Lime, so a blink that ended on red does not
            // stay red while paused or stopped.
            if (newStatus != RecordingUIStatus.Recording)
            {
                frameBrush = Brushes.Lime;
            }
            // RegionBrush depends on UIStatus and FrameBrush on frameBrush; both are computed, so
            // they are announced here.
            NotifyRecInProgress();
        }

        public void NotifyRecInProgress()
        {
            OnPropertiesChanged("RegionBrush", "FrameBrush");
        }

        public void SetPaintingMode(bool painting)
        {
            paintingMode = painting;
            OnPropertiesChanged("PaintingMode", "RegionBrush");
            // The cursor depends on painting mode, so it is rebuilt whenever the mode changes.
            NotifyCursorChange();
        }

        /// <summary>
        /// 拖拽/调整录制区域；自定义选择结束（或取消）时主窗体回到 Resizing 状态
        /// </summary>
        public void SetResizingMode(bool resizing)
        {
            resizingMode = resizing;
            OnPropertyChanged("RegionBrush");
            // Only a custom selection (Recting) sends the main window back to Resizing when
            // resizing ends; in any other status it is left alone.
            if (!resizing && UIStatus == RecordingUIStatus.Recting)
            {
                MainWindow.StaticMainWin.RecordingUIStatus = RecordingUIStatus.Resizing;
            }
        }

        #endregion

        #region 边框

        /// <summary>
        /// 录制区域内部：录制中且不在绘图或调整时鼠标穿透
        /// </summary>
        public Brush RegionBrush => RecordingOrPaused && !paintingMode && !resizingMode ? Brushes.Transparent : hitTestBrush;

        public Brush FrameBrush => frameBrush;

        /// <summary>
        /// 录制中边框闪烁
        /// </summary>
        public void SwitchRecordingBrush(int counter)
        {
            // If the caller counts 0 to 3, the frame is red for 0 and 1 and Lime for 2 and 3.
            frameBrush = counter < 2 ? Brushes.Red : Brushes.Lime;
            OnPropertyChanged("FrameBrush");
        }

        #endregion

        #region 绘图光标

        public Cursor MaskCursor => maskCursor;

        /// <summary>
        /// 按当前绘图工具（和线宽）更新遮罩光标
        /// </summary>
        public void NotifyCursorChange()
        {
            // Outside painting mode the cursor is null, so the default cursor applies. The eraser
            // diameter truncates the width before multiplying: a width of 5.5 gives 5 * 4 = 20.
            if (!paintingMode)
                maskCursor = null;
            else if (PaintManager.Current.ToolType == PaintToolType.Text)
                maskCursor = Cursors.IBeam;
            else if (PaintManager.Current.ToolType == PaintToolType.Eraser)
                maskCursor = CreateCircleCursor((int)PaintManager.Current.LineWidth * 4);
            else
                maskCursor = Cursors.Cross;
            OnPropertyChanged("MaskCursor");
        }

        /// <summary>
        /// 橡皮擦光标：与擦除范围同大小的圆（PNG 格式的 .cur）
        /// </summary>
        static Cursor CreateCircleCursor(int diameter)
        {
            // Two extra pixels leave room for the outer white ring drawn at 0..diameter; for
            // example, a 20-pixel eraser gets a 22x22 bitmap.
            int size = diameter + 2;
            using (var bmp = new System.Drawing.Bitmap(size, size))
            using (var png = new MemoryStream())
            {
                using (var g = System.Drawing.Graphics.FromImage(bmp))
                {
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    g.DrawEllipse(System.Drawing.Pens.White, 0, 0, diameter, diameter);
                    g.DrawEllipse(System.Drawing.Pens.Black, 1, 1, diameter - 2, diameter - 2);
                }
                // The PNG is encoded first because its byte length has to go into the cursor
                // header written below.
                bmp.Save(png, System.Drawing.Imaging.ImageFormat.Png);

                // The header describes one cursor image whose hotspot is the bitmap centre, size /
                // 2 in each axis (11,11 for 22 pixels). The PNG bytes follow it unchanged, and the
                // width and height fields hold only one byte each.
                var cur = new MemoryStream();
                var writer = new BinaryWriter(cur);
                writer.Write((short)0);
                writer.Write((short)2);
                writer.Write((short)1);
                writer.Write((byte)size);
                writer.Write((byte)size);
                writer.Write((short)0);
                writer.Write((short)(size / 2));
                writer.Write((short)(size / 2));
                writer.Write((int)png.Length);
                writer.Write(22);
                writer.Write(png.ToArray());
                // The stream is rewound so the Cursor constructor reads it from the start.
                cur.Position = 0;
                return new Cursor(cur);
            }
        }

        #endregion

        #region 倒计时

        public Visibility CountdownVisibility { get; private set; } = Visibility.Collapsed;

        /// <summary>
        /// 3 秒倒计时后开始录制
        /// </summary>
        public void StartCountdown()
        {
            // Stopping an earlier timer keeps a restarted countdown from ticking twice per second.
            countdownTimer?.Stop();
            countdownSecs = 3;
            CountdownVisibility = Visibility.Visible;
            OnPropertyChanged("CountdownVisibility");
            // "3" shows at once; the timer's first tick comes one second later.
            ShowCountdownSecond();
            // This DispatcherTimer constructor starts the timer immediately, and its ticks run on
            // the mask window's dispatcher.
            countdownTimer = new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.Normal, CountdownTimer_Tick, maskWindow.Dispatcher);
        }

        private void ShowCountdownSecond()
        {
            maskWindow.CountdownSecs.Content = countdownSecs.ToString();
            // Each second the pie sweeps from just under a full turn down to zero.
            maskWindow.CountdownPie.BeginAnimation(Pie.AngleProperty, new DoubleAnimation(359.9, 0, TimeSpan.FromSeconds(1)));
        }

        private void CountdownTimer_Tick(object sender, EventArgs e)
        {
            // Trace from 3: the first tick shows 2, the second shows 1, and the third reaches 0
            // and falls through to finish, three seconds in all.
            countdownSecs--;
            if (countdownSecs > 0)
            {
                ShowCountdownSecond();
                return;
            }

            countdownTimer.Stop();
            CountdownVisibility = Visibility.Collapsed;
            OnPropertyChanged("CountdownVisibility");
            // 录音时遮罩只为倒计时显示
            if (mainViewModel.RecordingMode == RecordingMode.Audio)
            {
                maskWindow.Hide();
            }
            // The mask is already hidden for audio by the time the main view model takes over.
            mainViewModel.AfterCountdown();
        }

        #endregion
    }
}
