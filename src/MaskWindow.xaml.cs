/*
 * Shows a full-desktop dimmed mask with a clear hole over the recording area, and lets the user
 * pick or adjust that area. The area can be set by dragging, by hovering over a desktop window,
 * with a resize grip, or by moving it; in painting mode the mouse goes to the shared paint manager
 * instead. DeviceRecordingRect, in physical pixels, is the stored area; UpdateRecordingRect
 * converts it to logical units, sizes the four outer grid rows and columns around the hole,
 * redraws the inner border, and forwards it to the recorder while recording. Prepare must run
 * first to set up the chosen selection mode. A global mouse hook follows the cursor for the around
 * modes and reports clicks while recording.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using System.Collections.Generic;
using System.Linq;

using System.Drawing;
using System.Drawing.Imaging;
using IxveTor.Native;

using Point = System.Windows.Point;
using Size = System.Windows.Size;
using Rectangle = System.Drawing.Rectangle;
using Color = System.Drawing.Color;
using Brushes = System.Windows.Media.Brushes;

namespace IxveTor
{
    /// <summary>
    /// 交互逻辑
    /// </summary>
    public partial class MaskWindow : Window
    {
        #region 变量
        /// <summary>
        /// Owner window; it is hidden while the user selects or drags and is repositioned next to
        /// the area when that ends.
        /// </summary>
        readonly MainWindow mainWindow;

        /// <summary>
        /// 录制屏幕窗口信息
        /// </summary>
        List<WindowInfo> desktopWindows;

        /// <summary>
        /// 截图 用于放大镜显示
        /// </summary>
        Bitmap screenImg;

        // 辅助线
        readonly Line horizontalLine = new Line(), verticalLine = new Line();

        // 拖拽录制区域
        bool isDragging;
        // 移动录制区域
        bool isMoving;
        // 调整录制大小
        bool isResizing;

        /// <summary>
        /// Snapshot of DeviceRecordingRect taken when a selection, resize or move starts, so
        /// CancelRectResize can restore it on Escape.
        /// </summary>
        Rect saveDeviceRect;
        /// <summary>
        /// Logical anchor of a drag: the press point when drawing a new area, or the grip's
        /// opposite corner when resizing.
        /// </summary>
        Point startPoint;
        /// <summary>
        /// Previous logical mouse point while moving the area; TryMoveRegion turns the change from
        /// here into the offset.
        /// </summary>
        Point lastPoint;
        // 鼠标钩子
        MouseHookHelper mouseHookHelper;
        #endregion

        /// <summary>
        /// Bound as DataContext; it holds the UI status, the logical recording rect and the
        /// schedule, painting and screenshot flags.
        /// </summary>
        public MaskViewModel ViewModel { get; }

        /// <summary>
        /// 仅录制区域
        /// </summary>
        public Rect DeviceRecordingRect { get; private set; }
        /// <summary>
        /// 指定区域模式大小
        /// </summary>
        public Size AroundSize { get; private set; }

        /// <summary>
        /// 是否是绘图模式
        /// </summary>
        public bool PaintingMode { get; private set; }


        /// <summary>
        /// Sizes the mask to the virtual desktop before the view model exists, then binds it and
        /// registers PainterCanvas and TextInputer with the shared PaintManager, so painting mode
        /// can draw onto this window.
        /// </summary>
        public MaskWindow(MainWindow mainWindow)
        {
            InitializeComponent();
            // 设置初始范围
            RefreshVirtualScreen();

            this.mainWindow = mainWindow;
            ViewModel = new MaskViewModel(this, mainWindow.ViewModel);
            DataContext = ViewModel;

            // init
            horizontalLine.Stroke = verticalLine.Stroke = Brushes.Lime;
            // Both guide lines get the same lime stroke and cross cursor; they are only put on the
            // canvas during custom selection.
            horizontalLine.Cursor = verticalLine.Cursor = Cursors.Cross;

            // 绘图画布
            PaintManager.Current.ActiveCanvas = PainterCanvas;
            PaintManager.Current.TextInputer = TextInputer;
        }

        #region 录制区域

        /// <summary>
        /// 校验录制区域（必要时自动适配于主屏范围内）
        /// </summary>
        /// <param name="fullScreen">是否全屏模式</param>
        /// <returns></returns>
        public void VerifyRecordingRect(bool fullScreen)
        {
            // Uses the stored physical area as input, so calling this re-fits the current area
            // onto one screen and re-syncs the UI.
            VerifyRecordingRect(DeviceRecordingRect, fullScreen);
        }
        /// <summary>
        /// 校验录制区域（必要时自动适配于主屏范围内）
        /// </summary>
        /// <param name="deviceRect">默认为 DeviceRecordingRect</param>
        /// <param name="fullScreen">是否全屏模式</param>
        /// <returns></returns>
        public void VerifyRecordingRect(Rect deviceRect, bool fullScreen)
        {
            // The screen layout is refreshed first, so monitor or DPI changes made since the last
            // call are included in the fit.
            RefreshVirtualScreen();
            // Pulls the physical rect onto a single screen; the fullScreen flag is passed straight
            // through to that fit.
            Rect rect = ScreenManager.MoveToSingleScreen(deviceRect, fullScreen);
            // 更新录制区域/校验到主屏范围内
            UpdateRecordingRect(rect, CoordinateMode.Physical, true);
            // 需要通知 UI
            Rect logicalRect = ScreenManager.DeviceToLogical(rect);
            // UpdateRecordingRect only sets the grid and the device rect, so the logical copy in
            // the view model must be pushed here too.
            ViewModel.SetRecordingRect(logicalRect);
        }

        /// <summary>
        /// Sets up the mask for one selection mode; isSchedule is stored so key handling and
        /// mouse-up know a scheduled recording is being configured.
        /// </summary>
        public void Prepare(AreaSelectMode recordMethod, Rect rect, bool isSchedule)
        {
            RefreshVirtualScreen();

            ViewModel.ScheduleMode = isSchedule;

            if (recordMethod == AreaSelectMode.Custom)
            {
                // Custom mode hides the owner and puts the main UI into the Recting status that
                // the mouse handlers check.
                mainWindow.RecordingUIStatus = RecordingUIStatus.Recting;
                mainWindow.Hide();

                // 自定义区域模式 获取所有窗口信息 以便迅速定位录制目标
                ReloadDesktopWindows();

                // 自定义区域模式 截取桌面 指指定模式放大镜显示
                Rectangle rectBmp = ScreenManager.VirtualPhysicalScreen.ToRectangle();
                // The previous capture is disposed before a new one replaces it; this field owns
                // the bitmap until mouse-up or cancel frees it.
                screenImg?.Dispose();
                screenImg = new Bitmap(rectBmp.Width, rectBmp.Height);
                using (Graphics g = Graphics.FromImage(screenImg))
                {
                    // Copies the whole virtual physical desktop, whose origin can be negative,
                    // into the bitmap at 0,0; the magnifier later offsets its source rect by the
                    // same origin.
                    g.CopyFromScreen((int)ScreenManager.VirtualPhysicalScreen.Left,
                        (int)ScreenManager.VirtualPhysicalScreen.Top, 0, 0, screenImg.Size);
                }

                // 恢复原始的指定区域
                saveDeviceRect = DeviceRecordingRect;

                // Guide lines are added here and removed again on mouse-up after a drag or on
                // cancel; adding them twice would fail, so each Prepare must be paired with that
                // removal.
                PainterCanvas.Children.Add(horizontalLine);
                PainterCanvas.Children.Add(verticalLine);
            }
            else if (recordMethod < AreaSelectMode.Around_Last)
            {
                // 禁止不规范的 specified 值
                bool specified = rect.Width > 0 && rect.Height > 0;
                // Modes ordered before Around_Last in the enum use a fixed area; only Specified
                // with a positive width and height keeps the given rect, and anything else, such
                // as a 0x0 rect, falls back to the primary screen.
                Rect screenRect = (recordMethod == AreaSelectMode.Specified && specified)
                    ? rect : ScreenManager.PrimaryScreen.NativeArea.ToRect();
                // Fits the area onto one screen and updates the device rect and view model before
                // the owner is placed beside it.
                VerifyRecordingRect(screenRect, false);
                mainWindow.RecalcPositionAndShow(ViewModel.RecordingRect);
            }
            else // 指定区域模式 / 镜头特写模式
            {
                // Around and close-up modes only keep the requested size; the actual area follows
                // the mouse once the hook runs.
                AroundSize = rect.Size;
                Rect screenRect = ScreenManager.GetActiveScreenRect(CoordinateMode.Physical);
                // The hole covers the whole active screen here, and updateDevice is false, so
                // DeviceRecordingRect keeps its old value.
                UpdateRecordingRect(screenRect, CoordinateMode.Physical, false);
            }
        }
        #endregion

        #region 事件处理
        /// <summary>
        /// 刷新窗体覆盖范围
        /// </summary>
        private void RefreshVirtualScreen()
        {
            // Refreshes the monitor data and stretches the window over the whole virtual logical
            // screen, which can span several monitors.
            ScreenManager.Refresh();
            Rect rect = ScreenManager.VirtualLogicalScreen;
            Left = rect.Left;
            Top = rect.Top;
            Width = rect.Width;
            Height = rect.Height;

            // fix topleft line
            horizontalLine.X1 = rect.Left;
            // The guide lines span the window; their moving coordinate is set from the cursor in
            // the mouse handlers.
            horizontalLine.X2 = rect.Right - rect.Left;
            verticalLine.Y1 = rect.Top;
            verticalLine.Y2 = rect.Bottom - rect.Top;
        }

        /// <summary>
        /// 枚举桌面窗口
        /// </summary>
        private void ReloadDesktopWindows()
        {
            // The mask's own handle is given as IgnoreHandle, so the hover lookup is taken from
            // the other top-level windows.
            NativeWindowHelper helper = new NativeWindowHelper()
            {
                IgnoreHandle = new WindowInteropHelper(this).Handle,
            };
            desktopWindows = helper.GetWindowInfoList();
        }

        /// <summary>
        /// Returns the logical bounds of the first enumerated window whose physical rect contains
        /// the cursor, or Rect.Empty when none match or the list holds an empty rect.
        /// </summary>
        private Rect GetCurrentHoverWindowRect(Point screenPt)
        {
            // 坐标单位转换
            try
            {
                // The logical point is turned into physical pixels because the enumerated window
                // rects are physical.
                var matched = desktopWindows.FirstOrDefault(w => w.Rectangle.Contains(ScreenManager.LogicalToDevice(screenPt)));
                return matched != null && !matched.Rectangle.IsEmpty
                    ? ScreenManager.DeviceToLogical(matched.Rectangle) : Rect.Empty;
            }
            catch 
            { 
                // Any exception, for example FirstOrDefault on a desktopWindows list that was
                // never loaded, is treated as no window under the cursor.
                return Rect.Empty;
            }
        }
        #endregion

        #region 绘图模式
        /// <summary>
        /// 更改编辑模式
        /// </summary>
        /// <param name="painting">是否进入绘图模式</param>
        public void SetPaintingMode(bool painting)
        {
            // The flag is read by every mouse handler to route input to PaintManager; the view
            // model mirrors it for the UI.
            PaintingMode = painting;
            ViewModel.SetPaintingMode(painting);
        }
        #endregion


        #region 鼠标事件

        // 左键按下
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // 已经转换过的点
            Point screenPos = e.GetPosition(this);
            // Logical desktop position of the click, derived from the window-relative point and
            // the virtual screen origin; the window-relative point is kept for canvas drawing.
            Point pixelPt = ScreenManager.MouseToLogical(screenPos, ScreenManager.VirtualLogicalScreen.TopLeft);

            #region 绘图模式
            if (PaintingMode)
            {
                // In painting mode a right click cancels painting through the owner's view model
                // and a left click starts a stroke; no other mouse mode runs.
                if (e.RightButton == MouseButtonState.Pressed)
                {
                    mainWindow.ViewModel.CancelPainting();
                    return;
                }
                else if (e.LeftButton == MouseButtonState.Pressed)
                {
                    PaintManager.Current.DoMouseDown(screenPos);
                    return;
                }
                return;
            }
            #endregion

            // 处于正常选择模式
            if (ViewModel.UIStatus == RecordingUIStatus.Recting)
            {
                // Starts a new rectangle drag; MouseMove and MouseUp use startPoint as the fixed
                // corner.
                isDragging = true;
                startPoint = pixelPt;// 记录开始的点

                // The magnifier and guide lines only show while the desktop capture exists, which
                // is only in custom mode.
                if (screenImg != null)
                {
                    ImgMagnifier.Visibility = Visibility.Visible;
                    UpdateMagnifierBmp(pixelPt, screenPos);

                    // 根据 client 大小取屏幕点自适应
                    horizontalLine.Y1 = horizontalLine.Y2 = screenPos.Y;
                    // Guide lines use window-relative coordinates because they sit on the canvas,
                    // not on the desktop.
                    verticalLine.X1 = verticalLine.X2 = screenPos.X;
                }
            }
        }

        // 鼠标移动（移动拖拽边框）
        private void Window_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // 已经转换过的点
            Point screenPos = e.GetPosition(this);
            Point pixelPt = ScreenManager.MouseToLogical(screenPos, ScreenManager.VirtualLogicalScreen.TopLeft);

            #region 绘图模式
            // Painting consumes all moves, so no area or magnifier update happens in painting
            // mode.
            if (PaintingMode)
            {
                PaintManager.Current.DoMouseMove(screenPos);
                return;
            }
            #endregion

            if (ViewModel.UIStatus == RecordingUIStatus.Recting)
            {
                // While dragging, moves whose combined X and Y change is under 10 logical units
                // leave the area alone, so a plain click does not collapse it.
                if (isDragging)
                {
                    // 避免频繁更新边框
                    if (!IsTinyMove(startPoint, pixelPt))
                    {
                        Rect rect = GetDragRect(startPoint, pixelPt);
                        UpdateRecordingRect(rect, CoordinateMode.Logical, true);
                    }
                }
                else
                {
                    // 悬浮选择模式
                    Rect win = GetCurrentHoverWindowRect(pixelPt);
                    // Hover mode: the window under the cursor becomes the proposed area, clamped
                    // to the virtual screen.
                    if (win != Rect.Empty)
                    {
                        win = CheckValidRect(win);
                        // 转换 并且判断差异
                        Rect deviceWin = ScreenManager.LogicalToDevice(win);
                        // Comparing physical rects keeps the 200 ms animation from restarting on
                        // every move over the same window; DeviceRecordingRect is set here because
                        // the animated update does not set it.
                        if (DeviceRecordingRect != deviceWin)
                        {
                            DeviceRecordingRect = deviceWin;
                            UpdateRecordingRectAnimation(win, 200);
                        }
                    }
                }

                #region 放大镜
                // The magnifier follows the cursor in both drag and hover modes, with the guide
                // lines crossing at the cursor.
                if (screenImg != null)
                {
                    ImgMagnifier.Visibility = Visibility.Visible;
                    UpdateMagnifierBmp(pixelPt, screenPos);

                    horizontalLine.Y1 = horizontalLine.Y2 = screenPos.Y;
                    verticalLine.X1 = verticalLine.X2 = screenPos.X;
                }
                #endregion
            }
            else if (ViewModel.UIStatus == RecordingUIStatus.Resizing)
            {
                // During a grip resize the area runs from the saved opposite corner to the cursor,
                // with no small-move threshold.
                if (isResizing)
                {
                    // Logical Pixel
                    Rect rect = GetDragRect(startPoint, pixelPt);
                    UpdateRecordingRect(rect, CoordinateMode.Logical, true);
                }
            }
            else if (isMoving)
            {
                // 处于移动拖拽位置模式
                Rect rect = TryMoveRegion(e);
                // Moving while recording or paused: TryMoveRegion keeps the area on the current
                // screen and the result is also sent to the recorder by UpdateRecordingRect.
                UpdateRecordingRect(rect, CoordinateMode.Physical, true);
            }
        }

        // 左键抬起
        private void Window_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Point screenPos = e.GetPosition(this);
            Point pixelPoint = ScreenManager.MouseToLogical(screenPos, ScreenManager.VirtualLogicalScreen.TopLeft);

            #region 绘图模式
            if (PaintingMode)
            {
                // The owner is taken out of topmost only for the duration of DoMouseUp and made
                // topmost again right after.
                mainWindow.Topmost = false;
                PaintManager.Current.DoMouseUp(screenPos);
                mainWindow.Topmost = true;
                return;
            }
            #endregion

            // 处于拖拽录制状态
            if (ViewModel.RecordingOrPaused)
            {
                // Ends a move started from the grip during recording and places the owner beside
                // the moved area.
                if (isMoving)
                {
                    isMoving = false;
                    ViewModel.SetResizingMode(false);
                    mainWindow.RecalcPositionAndShow(ScreenManager.DeviceToLogical(DeviceRecordingRect));
                }
            }
            else if (isDragging || isResizing)
            {
                // 在 Normal 模式下停留过才释放 Magnifier，而 Resizing 模式不会。
                if (isDragging)
                {
                    // Only a custom-mode drag created the capture and guide lines, so only that
                    // path frees them; a grip resize leaves the magnifier state alone.
                    screenImg?.Dispose();
                    screenImg = null;
                    ImgMagnifier.Visibility = Visibility.Collapsed;
                    PainterCanvas.Children.Remove(horizontalLine);
                    PainterCanvas.Children.Remove(verticalLine);
                }

                #region 录制区域
                // IsTinyMove is false while resizing, so a resize is always applied; a tiny drag
                // keeps whatever area hover or an earlier step already set.
                if (!IsTinyMove(startPoint, pixelPoint))
                {
                    Rect rect = ScreenManager.LogicalToDevice(GetDragRect(startPoint, pixelPoint));
                    // The drag rect is fitted onto one screen in physical pixels and stored first;
                    // updateDevice is false because the value is already set.
                    DeviceRecordingRect = ScreenManager.MoveToSingleScreen(rect, false);
                    UpdateRecordingRect(DeviceRecordingRect, CoordinateMode.Physical, false);
                }
                #endregion

                // All drag state is cleared before the view model and owner are updated, so later
                // moves go back to hover mode.
                isDragging = false;
                isResizing = false;
                ViewModel.SetResizingMode(false);

                // Update ViewModel coordinates
                Rect logicalRect = ScreenManager.DeviceToLogical(DeviceRecordingRect);
                ViewModel.SetRecordingRect(logicalRect);

                // 定时录制时跳过调整主窗体位置
                if (!ViewModel.ScheduleMode)
                {
                    // A scheduled setup keeps the owner hidden; Enter or the confirm button later
                    // returns it.
                    mainWindow.RecalcPositionAndShow(logicalRect);
                }
            }
        }

        // 取消调整大小
        void CancelRectResize()
        {
            // In Recting status the desktop capture, magnifier and guide lines are released, as
            // after a normal drag.
            if (ViewModel.UIStatus == RecordingUIStatus.Recting)
            {
                screenImg?.Dispose();
                screenImg = null;
                ImgMagnifier.Visibility = Visibility.Collapsed;
                PainterCanvas.Children.Remove(horizontalLine);
                PainterCanvas.Children.Remove(verticalLine);
            }

            ViewModel.SetResizingMode(false);

            // Restores the snapshot taken when the selection, resize or move began.
            DeviceRecordingRect = saveDeviceRect;

            // 恢复原有大小和位置（获取逻辑大小）
            Rect logicalRect = ScreenManager.DeviceToLogical(DeviceRecordingRect);
            ViewModel.SetRecordingRect(logicalRect);
            UpdateRecordingRect(DeviceRecordingRect, CoordinateMode.Physical, false);
            mainWindow.RecalcPositionAndShow(logicalRect);

            // All three flags are cleared so the next mouse move starts from idle.
            isDragging = false;
            isResizing = false;
            isMoving = false;
        }

        // 录制区域按下左键
        private void RecRegionMouseLeftDown(object sender, MouseButtonEventArgs e)
        {
            Point screenPos = e.GetPosition(this);
            Point pixelPoint = ScreenManager.MouseToLogical(screenPos, ScreenManager.VirtualLogicalScreen.TopLeft);

            #region 绘图模式
            if (PaintingMode)
            {
                return;
            }
            #endregion

            // Pressing inside the area while in Resizing status starts a move, saving the current
            // area for a possible Escape.
            if (ViewModel.UIStatus == RecordingUIStatus.Resizing)
            {
                isMoving = true;
                saveDeviceRect = DeviceRecordingRect;

                ViewModel.SetResizingMode(true);

                // lastPoint is the base for the first offset computed by TryMoveRegion.
                lastPoint = pixelPoint;
                // 去掉遮盖层
                mainWindow.Hide();
            }
        }

        // 录制区域 鼠标移动
        private void RecRegionMouseMove(object sender, MouseEventArgs e)
        {
            #region 绘图模式
            if (PaintingMode)
            {
                return;
            }
            #endregion

            // Each move applies the offset since the last event, clamped to the allowed work area.
            if (ViewModel.UIStatus == RecordingUIStatus.Resizing)
            {
                // 拖拽移动模式
                Rect rect = TryMoveRegion(e);
                UpdateRecordingRect(rect, CoordinateMode.Physical, true);
            }
        }

        // 拖拽录制区域左键抬起
        private void RecRegionMouseLeftUp(object sender, MouseButtonEventArgs e)
        {
            #region 绘图模式
            if (PaintingMode)
            {
                return;
            }
            #endregion

            if (ViewModel.UIStatus == RecordingUIStatus.Resizing)
            {
                // isMoving is cleared before TryMoveRegion, so that call returns the current
                // DeviceRecordingRect unchanged, and the last position set during the move is what
                // gets verified.
                isMoving = false;
                isResizing = false;
                ViewModel.SetResizingMode(false);

                Rect rect = TryMoveRegion(e);
                // 更新录制区域/校验到主屏范围内
                VerifyRecordingRect(rect, false);

                // The owner is shown beside the verified logical rect from the view model.
                mainWindow.RecalcPositionAndShow(ViewModel.RecordingRect);
            }
        }

        /// <summary>
        /// 预设范围超出屏幕可以矫正（LogicalUnit）
        /// </summary>
        Rect CheckValidRect(Rect rect)
        {
            // Pushes a rect whose left or top lies before the virtual screen origin to that origin
            // and caps width and height at the screen size; the right and bottom edges are not
            // clamped.
            Rect calRect = rect;
            calRect.X = Math.Max(rect.X, ScreenManager.VirtualLogicalScreen.Left);
            calRect.Y = Math.Max(rect.Y, ScreenManager.VirtualLogicalScreen.Top);
            calRect.Width = Math.Min(calRect.Width, ScreenManager.VirtualLogicalScreen.Width);
            calRect.Height = Math.Min(calRect.Height, ScreenManager.VirtualLogicalScreen.Height);
            return calRect;
        }

        /// <summary>
        /// 获取双线划动虚线选择框（LogicalUnit）
        /// </summary>
        /// <param name="ptStart">开始点击的屏幕位置</param>
        /// <param name="ptEnd">当前点击的位置</param>
        /// <returns></returns>
        Rect GetDragRect(Point ptStart, Point ptEnd)
        {
            // Builds the rect between two logical points, inset by one unit on each side; for
            // (100,100) to (151,80): left 101, top 81, width max(0,51-2)=49 rounded down to even
            // 48, height 18, giving (101,81,48,18).
            double left = Math.Min(ptStart.X, ptEnd.X) + 1;
            double top = Math.Min(ptStart.Y, ptEnd.Y) + 1;
            // 录制内容为偶数像素
            double width = Math.Max(0, Math.Abs(ptStart.X - ptEnd.X) - 2);
            double height = Math.Max(0, Math.Abs(ptStart.Y - ptEnd.Y) - 2);
            // Shifting right then left by one clears the lowest bit, so sizes are always even;
            // fractional values are truncated first.
            width = ((int)width >> 1) << 1;
            height = ((int)height >> 1) << 1;
            return new Rect(left, top, width, height);
        }

        /// <summary>
        /// 判断是否为微移动（阈值）
        /// </summary>
        bool IsTinyMove(Point pt1, Point pt2)
        {
            // Resizes never count as tiny, so every resize step is applied.
            if (isResizing) return false;

            double widthDiff = Math.Abs(pt1.X - pt2.X);
            double heightDiff = Math.Abs(pt1.Y - pt2.Y);
            // Uses the sum of the X and Y distances: a move of (3,4) totals 7 and is tiny, (6,5)
            // totals 11 and is not.
            return (widthDiff + heightDiff) < 10;
        }

        /// <summary>
        /// The grip resizes the area when not recording and moves it while recording or paused.
        /// </summary>
        private void ResizeGripMouseDown(object sender, MouseButtonEventArgs e)
        {
            Point screenPos = e.GetPosition(this);
            Point pixelPoint = ScreenManager.MouseToLogical(screenPos, ScreenManager.VirtualLogicalScreen.TopLeft);

            // 处于调整大小模式
            if (!ViewModel.RecordingOrPaused)
            {
                isResizing = true;
                // The current area is saved before the owner hides so Escape can restore it.
                saveDeviceRect = DeviceRecordingRect;

                ViewModel.SetResizingMode(true);
                mainWindow.Hide();

                // 以距离鼠标最远的顶点作为拖拽起点
                Rect logicalRect = ScreenManager.DeviceToLogical(DeviceRecordingRect);
                // The corner farthest from the press point becomes the fixed anchor, so dragging
                // moves the grabbed corner; for area (0,0,100,100) and press (98,97), distances
                // are 195, 99, 101 and 5, so TopLeft is chosen.
                Point[] corners = { logicalRect.TopLeft, logicalRect.TopRight, logicalRect.BottomLeft, logicalRect.BottomRight };
                Point farthest = default(Point);
                double maxDistance = 0;
                foreach (Point corner in corners)
                {
                    double distance = Math.Abs(corner.X - pixelPoint.X) + Math.Abs(corner.Y - pixelPoint.Y);
                    // Strictly greater keeps the first corner on ties; if every distance is 0,
                    // farthest stays at (0,0).
                    if (distance > maxDistance)
                    {
                        maxDistance = distance;
                        farthest = corner;
                    }
                }
                startPoint = farthest;
            }
            else
            {
                // 处于移动拖拽位置模式
                isMoving = true;
                ViewModel.SetResizingMode(true);
                lastPoint = pixelPoint;

                // 去掉遮盖层
                mainWindow.Hide();
                // Marks the routed event handled so handlers further up do not also react to this
                // press.
                e.Handled = true;
            }
        }

        /// <summary>
        /// 尝试移动录制区域（PhysicalUnit）
        /// </summary>
        Rect TryMoveRegion(MouseEventArgs e)
        {
            // Returns the area shifted by the mouse change since lastPoint, kept inside the work
            // area; when not moving it returns the current area unchanged.
            Point screenPos = e.GetPosition(this);
            Point pixelPoint = ScreenManager.MouseToLogical(screenPos, ScreenManager.VirtualLogicalScreen.TopLeft);

            if (isMoving)
            {
                Rect tryMoveRect = DeviceRecordingRect;

                // The logical delta is converted to physical pixels using the DPI at the current
                // point, then lastPoint advances so each event applies only its own change.
                Vector move = ScreenManager.LogicalToDevice(pixelPoint - lastPoint, pixelPoint);
                lastPoint = pixelPoint;
                tryMoveRect.Offset(move);

                Rect rcWork = ScreenManager.VirtualPhysicalScreen;

                // While recording or paused the area may not leave the monitor under the cursor;
                // otherwise it may go anywhere on the virtual physical desktop.
                if (ViewModel.RecordingOrPaused)
                {
                    // 录制过程或暂停过程限制于所在的屏幕
                    IxveTor.Native.ScreenInfo screen = ScreenManager.GetScreenByPoint(pixelPoint, CoordinateMode.Logical);
                    rcWork = screen.NativeArea.ToRect();
                }

                // A second offset pushes the area back inside: for X=1850, width 100 and work
                // right edge 1920, Right is 1950 so move.X is -30 and X becomes 1820. If the area
                // is wider than the work area, the left edge wins.
                move.X = 
                    tryMoveRect.X < rcWork.Left ? rcWork.Left - tryMoveRect.X :
                    tryMoveRect.Right > rcWork.Right ? rcWork.Right - tryMoveRect.Right : 0;
                move.Y =
                    tryMoveRect.Y < rcWork.Top ? rcWork.Top - tryMoveRect.Top :
                    tryMoveRect.Bottom > rcWork.Bottom ? rcWork.Bottom - tryMoveRect.Bottom : 0;
                tryMoveRect.Offset(move);
                return tryMoveRect;
            }
            return DeviceRecordingRect;
        }


        #endregion

        #region 屏幕指定框

        /// <summary>
        /// 计算并跳转指定录制区域大小到鼠标位置（新位置参考屏幕边界）
        /// </summary>
        /// <param name="mousePos">物理屏幕坐标</param>
        Rect GetAroundRect(Point mousePos)
        {
            // 指定窗口移动到鼠标位置
            mousePos.Offset(-AroundSize.Width / 2, -AroundSize.Height / 2);

            // Centers the fixed size on the physical mouse point and then keeps it on the active
            // screen; right and bottom are checked first, so if the size exceeds the screen the
            // left and top edges win.
            Rect activeRect = ScreenManager.GetActiveScreenRect(CoordinateMode.Physical);
            // Example with size 400x300 on a 0..1920 by 0..1080 screen and mouse (1900,50):
            // centering gives (1700,-100), X is pulled back to 1520 and Y up to 0, giving
            // (1520,0,400,300).
            if (mousePos.X + AroundSize.Width > activeRect.Right)
                mousePos.X = activeRect.Right - AroundSize.Width;
            if (mousePos.Y + AroundSize.Height > activeRect.Bottom)
                mousePos.Y = activeRect.Bottom - AroundSize.Height;
            if (mousePos.X < activeRect.Left) mousePos.X = activeRect.Left;
            if (mousePos.Y < activeRect.Top) mousePos.Y = activeRect.Top;
            return new Rect(mousePos, AroundSize);
        }

        public bool StartHookMouse()
        {
            // 校验或者初始化指定区域框
            bool isAround = mainWindow.ViewModel.IsAround;
            // The hook helper and its three handlers are created once and reused by later calls.
            if (mouseHookHelper == null)
            {
                mouseHookHelper = new MouseHookHelper();
                mouseHookHelper.OnMouseMove += MouseHookHelper_OnMouseMove;
                mouseHookHelper.OnLButtonDown += MouseHookHelper_OnLButtonDown;
                mouseHookHelper.OnRButtonDown += MouseHookHelper_OnRButtonDown;
            }

            // An already running hook returns true without re-centering the around area.
            if (mouseHookHelper.Hooked)
                return true;

            if (isAround)
            {
                // Reads the cursor position through WinForms in screen pixels, so it fits the
                // physical coordinates GetAroundRect expects.
                Point mousePos = new Point(System.Windows.Forms.Control.MousePosition.X, System.Windows.Forms.Control.MousePosition.Y);
                RecordManager.Current.RecordingRect = GetAroundRect(mousePos);
            }

            // 启用鼠标钩子
            if (!mouseHookHelper.Start())
            {
                // A failed hook is logged and reported as false to the caller.
                DebugHelper.WriteException("Mouse Hook Failed!", "Exception");
                return false;
            }
            return true;
        }

        /// <summary>
        /// While recording, a right button press is reported to the native layer through
        /// SetClickStatus with its own value, distinct from the left button's.
        /// </summary>
        private void MouseHookHelper_OnRButtonDown(int X, int Y)
        {
            // 录制中标记右键点击状态
            if (ViewModel.UIStatus == RecordingUIStatus.Recording)
                NativeMethods.SetClickStatus(-5);
        }

        private void MouseHookHelper_OnLButtonDown(int X, int Y)
        {
            // 录制中标记左键点击状态
            if (ViewModel.UIStatus == RecordingUIStatus.Recording)
                NativeMethods.SetClickStatus(5);
        }

        /// <summary>
        /// In around mode each hooked move re-centers the fixed-size area on the cursor and sends
        /// it to the recorder.
        /// </summary>
        private void MouseHookHelper_OnMouseMove(int X, int Y)
        {
            // 指定窗口录制模式下主控制线程同步新位置
            if (ViewModel.UIStatus == RecordingUIStatus.Recording && mainWindow.ViewModel.IsAround)
            {
                Rect aroundRect = GetAroundRect(new Point(X, Y));
                RecordManager.Current.MoveRecordingRect(aroundRect);
            }
        }

        public void StopHookMouse()
        {
            if (mouseHookHelper.Hooked)
                mouseHookHelper.Stop();
        }
        #endregion


        #region 楔形内部区域显示+文本

        /// <summary>
        /// 清除内边框和尺寸文本
        /// </summary>
        public void ClearInnerRegionAndText()
        {
            // Takes every inner border line and the size text off the canvas; UpdateInnerRegions
            // puts them back on the next update.
            InnerBorderManager.Current.AllLines.ForEach(line =>
            {
                PainterCanvas.Children.Remove(line);
            });
            PainterCanvas.Children.Remove(InnerBorderManager.Current.SizeText);
        }

        /// <summary>
        /// 更新录制区域的大小（Logical Screen）
        /// </summary>
        /// <param name="rect">逻辑大小的指定位置</param>
        void UpdateInnerRegions(Rect rect)
        {
            // The manager gets the logical rect plus the physical size, so the size text can show
            // device pixels.
            InnerBorderManager.Current.SetRecordingRect(rect, DeviceRecordingRect.Size);

            // Only the lines listed in DelLines are removed and those in AddLines added, applied
            // in that order.
            InnerBorderManager.Current.DelLines.ForEach(line =>
            {
                PainterCanvas.Children.Remove(line);
            });
            InnerBorderManager.Current.AddLines.ForEach(line =>
            {
                PainterCanvas.Children.Add(line);
            });

            // The text is removed first because WPF throws when an element that is already a child
            // is added again.
            PainterCanvas.Children.Remove(InnerBorderManager.Current.SizeText);
            // The condition reduces to ScreenShotMode or not recording/paused, so the size label
            // is hidden only during video recording.
            if (ViewModel.ScreenShotMode || !ViewModel.ScreenShotMode && !ViewModel.RecordingOrPaused)
            {
                // Places the label 5 units inside the area's top-left corner, converted to canvas
                // coordinates by subtracting the virtual screen origin.
                Canvas.SetLeft(InnerBorderManager.Current.SizeText, rect.Left + 5 - ScreenManager.VirtualLogicalScreen.Left);
                Canvas.SetTop(InnerBorderManager.Current.SizeText, rect.Top + 5 - ScreenManager.VirtualLogicalScreen.Top);
                PainterCanvas.Children.Add(InnerBorderManager.Current.SizeText);
            }
        }
        #endregion

        #region 手动调整录制范围
        /// <summary>
        /// 更新录制区域的大小（Logical/Device ofScreen）
        /// </summary>
        /// <param name="rect">指定位置</param>
        /// <param name="coordMode">不同坐标系</param>
        /// <param name="updateDevice">true 则同步更新 <see cref="DeviceRecordingRect"/></param>
        void UpdateRecordingRect(Rect rect, CoordinateMode coordMode, bool updateDevice)
        {
            // 转换到 Logical Pixel
            Rect logicalRect = coordMode == CoordinateMode.Logical ? rect : ScreenManager.DeviceToLogical(rect);
            // 转换成 Logical Screen Position
            Rect screenRect = ScreenManager.LogicalToScreen(logicalRect);

            // The four margins are the distances from each virtual screen edge to the area, so the
            // middle grid cell becomes the clear hole.
            Rect screenArea = ScreenManager.VirtualLogicalScreen;

            // 去掉动画，Resizing 时必须移除，否则拖动时会感到不及时
            LeftColumn.BeginAnimation(ColumnDefinition.WidthProperty, null);
            // A running animation overrides the local value, so the animations are removed first
            // or the new widths would not show.
            RightColumn.BeginAnimation(ColumnDefinition.WidthProperty, null);
            TopRow.BeginAnimation(RowDefinition.HeightProperty, null);
            BottomRow.BeginAnimation(RowDefinition.HeightProperty, null);

            // Example with a screen of (0,0,1920,1080) and an area of (100,200,800,600): left 100,
            // right 1020, top 200, bottom 280; negatives are clamped to 0.
            LeftColumn.Width = new GridLength(Math.Max(screenRect.Left - screenArea.Left, 0));
            RightColumn.Width = new GridLength(Math.Max(screenArea.Right - screenRect.Right, 0));
            TopRow.Height = new GridLength(Math.Max(screenRect.Top - screenArea.Top, 0));
            BottomRow.Height = new GridLength(Math.Max(screenArea.Bottom - screenRect.Bottom, 0));
            // With updateDevice the physical value is taken directly, or converted from logical,
            // and becomes the stored area.
            if (updateDevice)
            {
                // 更新物理坐标
                Rect deviceRect = (coordMode == CoordinateMode.Physical) ? rect : ScreenManager.LogicalToDevice(rect);
                DeviceRecordingRect = deviceRect;
            }

            // 顺便更新内边框
            UpdateInnerRegions(logicalRect);

            // 录制中经校正后仍要同步到录制核心
            if (ViewModel.RecordingOrPaused)
            {
                // While recording or paused, every area change, including clamped moves, is
                // forwarded to the recorder.
                RecordManager.Current.MoveRecordingRect(DeviceRecordingRect);
            }
        }
        #endregion

        #region 动画显示录制区域
        /// <summary>
        /// 通过动画更新录制区域的大小
        /// </summary>
        /// <param name="rect">Logical Pixel</param>
        void UpdateRecordingRectAnimation(Rect rect, int milliseconds)
        {
            // 逻辑像素转成屏幕逻辑大小
            Rect screenRect = ScreenManager.LogicalToScreen(rect);
            // Computes the same four margins as UpdateRecordingRect but animates to them; callers
            // must set DeviceRecordingRect themselves.
            Rect screenArea = ScreenManager.VirtualLogicalScreen;

            Duration time = new Duration(TimeSpan.FromMilliseconds(milliseconds));
            double left = Math.Max(screenRect.Left - screenArea.Left, 0);
            double right = Math.Max(screenArea.Right - screenRect.Right, 0);
            double top = Math.Max(screenRect.Top - screenArea.Top, 0);
            double bottom = Math.Max(screenArea.Bottom - screenRect.Bottom, 0);
            // Each animation starts from the current GridLength value, so a new hover target
            // restarts smoothly from wherever the last one stopped.
            LeftColumn.BeginAnimation(ColumnDefinition.WidthProperty, new GridLengthAnimation(
                new GridLength(LeftColumn.Width.Value), new GridLength(left), time));
            RightColumn.BeginAnimation(ColumnDefinition.WidthProperty, new GridLengthAnimation(
                new GridLength(RightColumn.Width.Value), new GridLength(right), time));
            TopRow.BeginAnimation(RowDefinition.HeightProperty, new GridLengthAnimation(
                new GridLength(TopRow.Height.Value), new GridLength(top), time));
            BottomRow.BeginAnimation(RowDefinition.HeightProperty, new GridLengthAnimation(
                new GridLength(BottomRow.Height.Value), new GridLength(bottom), time));

            // 顺便更新内边框
            UpdateInnerRegions(rect);
        }
        #endregion

        #region 更新放大镜位置和内容图像
        /// <summary>
        /// 更新放大镜位置和内容图像
        /// </summary>
        /// <param name="screenPos">LogicalScreen Position</param>
        /// <param name="mousePos">相对于主窗口的位置</param>
        private void UpdateMagnifierBmp(Point screenPos, Point mousePos)
        {
            // 获取放大镜图形
            Bitmap bmpMagn = new Bitmap(120, 120);
            // Builds a 120x120 zoom of a 15x15 source area around the cursor, so each source pixel
            // becomes an 8x8 block.
            using (Graphics g = Graphics.FromImage(bmpMagn))
            {
                // 实际上此放大镜算法只适用于 100% 缩放比
                const int side = 15;
                // 需要转换为物理屏幕坐标
                Rect zoomRect = ScreenManager.LogicalToDevice(new Rect(screenPos - new Vector((side + 1) >> 1, (side + 1) >> 1),
                    new Vector(side, side)));
                // 外面的大小
                zoomRect.Offset(-ScreenManager.VirtualPhysicalScreen.Left, -ScreenManager.VirtualPhysicalScreen.Top);

                // Nearest-neighbor scaling with a half-pixel offset keeps each source pixel a
                // sharp square instead of blending neighbors.
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
                // The source rect is offset by the virtual desktop origin because the capture
                // bitmap starts at 0,0.
                g.DrawImage(screenImg, new Rectangle(0, 0, 120, 120), zoomRect.ToRectangle(), GraphicsUnit.Pixel);

                g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.None;
                using (SolidBrush br = new SolidBrush(Color.FromArgb(40, Color.LightGreen)))
                {
                    // Four translucent strips form a crosshair 8 pixels wide, one source pixel,
                    // with the center square at 56..64 left unpainted.
                    g.FillRectangle(br, new Rectangle(0, 56, 56, 8));
                    g.FillRectangle(br, new Rectangle(64, 56, 56, 8));
                    g.FillRectangle(br, new Rectangle(56, 0, 8, 56));
                    g.FillRectangle(br, new Rectangle(56, 64, 8, 56));
                }
            }

            // 再获取背景
            Bitmap bmp = new Bitmap(120, 120);
            using (Graphics g = Graphics.FromImage(bmp))
            using (TextureBrush br = new TextureBrush(bmpMagn))
            {
                // The zoom is used as a texture brush so only a circle of it is drawn, ringed in
                // white and then black just inside.
                g.FillEllipse(br, 0, 0, 120, 120);
                g.DrawEllipse(System.Drawing.Pens.White, 0, 0, 119, 119);
                g.DrawEllipse(System.Drawing.Pens.Black, 1, 1, 117, 117);
            }
            bmpMagn.Dispose();

            // 显示位图
            IntPtr hbmp = bmp.GetHbitmap();
            // GetHbitmap creates a separate GDI bitmap, so the managed bitmap can be freed right
            // away; the handle is deleted once WPF has made its own BitmapSource.
            bmp.Dispose();
            BitmapSource image = Imaging.CreateBitmapSourceFromHBitmap(hbmp, IntPtr.Zero,
                Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            NativeMethods.DeleteObject(hbmp);

            ImgMagnifier.Source = image;

            // 控件位置
            // 当前鼠标指向的屏幕
            ScreenInfo activeScreen = ScreenManager.GetScreenByPoint(screenPos, CoordinateMode.Logical);
            // 使用屏幕原始坐标（无 DPI 变换）
            Rect screenBounds = activeScreen.MonitorArea.ToRect();

            // Places the magnifier 20 units right of and below the cursor; if the 130-unit box
            // would pass the monitor's right or bottom edge it flips to 120 units left or above
            // the cursor.
            double magnifierRight = screenPos.X + 20 + 130;
            double magnifierBottom = screenPos.Y + 20 + 130;
            // 边界修正
            double left = magnifierRight > screenBounds.Right ? mousePos.X + 20 - 140 : mousePos.X + 20;
            double top = magnifierBottom > screenBounds.Bottom ? mousePos.Y + 20 - 140 : mousePos.Y + 20;
            // 设置位置
            Canvas.SetLeft(ImgMagnifier, left);
            Canvas.SetTop(ImgMagnifier, top);
            // 大小调整（根据当前屏幕 DPI 缩放）
            double scale = ScreenManager.GetDisplayScale(activeScreen.Scaling);
            // The displayed size follows the DPI scale of the monitor under the cursor.
            ImgMagnifier.Width = 120 * scale;
            ImgMagnifier.Height = 120 * scale;
        }
        #endregion

        #region 快捷键操作

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // In scheduled setup, Enter stores the physical area for the recorder and Escape
            // stores Rect.Empty; both close the mask and show the owner.
            if (ViewModel.ScheduleMode)
            {
                if (e.Key == Key.Escape || e.Key == Key.Return)
                {
                    RecordManager.Current.RecordingRect = e.Key == Key.Return 
                        ? DeviceRecordingRect : Rect.Empty;
                    mainWindow.ClearMaskWindow(true);
                    mainWindow.Show();
                    return;
                }
            }

            // ESC 取消或者退出
            if (e.Key == Key.Escape)
            {
                // Escape in painting mode only cancels painting.
                if (PaintingMode)
                {
                    mainWindow.ViewModel.CancelPainting();
                    return;
                }

                // && binds tighter than ||, so the cancel runs in Recting status, during a resize,
                // or during a move in Resizing status.
                if (ViewModel.UIStatus == RecordingUIStatus.Recting ||
                    isResizing || isMoving && (ViewModel.UIStatus == RecordingUIStatus.Resizing))
                {
                    CancelRectResize();
                }
            }
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn != null)
            {
                // A Tag of "1" stores the current physical area for the recorder; any other tag
                // stores Rect.Empty, and the mask closes in both cases.
                RecordManager.Current.RecordingRect = btn.Tag.ToString() == "1"
                   ? DeviceRecordingRect : Rect.Empty;
                mainWindow.ClearMaskWindow(true);
                mainWindow.Show();
            }
        }
        #endregion
    }
}
