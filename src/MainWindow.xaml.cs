/*
 * Drives the recorder's main window: it wires the XAML controls, the Windows Forms tray icon and
 * two global hotkeys to MainViewModel, RecordManager and TaskManager, and keeps the MaskWindow
 * (the capture frame) and the optional WebCamWindow in step with the recording state. The
 * constructor builds the labels, tray menu, device buttons and mask, and creates a stopped 500 ms
 * timer. ContentRendered then checks the licence and trial, scheduled tasks and updates, and
 * starts that timer. From then on UpdateTimer_Tick drives the elapsed-time display, planned
 * auto-stop, tray icon blinking and scheduled starts. The RecordingUIStatus setter is the one
 * place that changes the state which the tray menu, the mask and the closing logic all read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Windows.Threading;
using System.Security.AccessControl;
using System.Security.Principal;

namespace IxveTor {
	using UI;
	using Native;
	using System.Windows.Forms;
	using Button = System.Windows.Controls.Button;
	using ContextMenu = System.Windows.Controls.ContextMenu;
	using ListView = System.Windows.Controls.ListView;
	using Application = System.Windows.Application;

	public partial class MainWindow : AvalonWindow {
		/// <summary>
		/// Hotkey identifiers passed to RegisterHotKey and matched against wParam of WM_HOTKEY in
		/// WndProc; they only need to differ from each other within this window.
		/// </summary>
		const int HotKeyStop = 9527;
		const int HotKeyPauseResume = 9526;
		const int WM_HOTKEY = 0x0312;
		const int WM_DEVICECHANGE = 0x0219;
		/// <summary>
		/// Height and margin assumed by RecalcPositionAndShow when deciding whether the window fits
		/// below the recording area.
		/// </summary>
		public const double MainWinHeight = 156;
		const double MenuHeight = 10;
		/// <summary>
		/// Lower bound for CalcWebCamRect's halving loop: the webcam size is never halved once its
		/// width is at or below this.
		/// </summary>
		const double RecWebCamMinWidth = 160;

		/// <summary>
		/// Created stopped in the constructor and started only at the end of
		/// MainWindow_ContentRendered; MainWindow_Closing tests IsEnabled to tell whether startup
		/// has finished.
		/// </summary>
		readonly DispatcherTimer updateTimer;
		NotifyIcon trayIcon;

		public static MainWindow StaticMainWin;

		public MainViewModel ViewModel { get; }

		public WebCamWindow WebCamWin;
		public MaskWindow MaskWin;

		/// <summary>
		/// Cycles 0..3 while recording; 0 and 1 show the idle icon and 2 and 3 the recording icon,
		/// so at 500 ms per tick each icon shows for one second.
		/// </summary>
		int icoCounter = 0;
		readonly Icon iconWaiting, iconRecording;

		System.Windows.Forms.ContextMenu trayIconMenu;
		System.Windows.Forms.MenuItem miStartStop, miPauseResume, miExit;

		/// <summary>
		/// Starts as Resizing, meaning no recording is running and the user can still adjust the
		/// area.
		/// </summary>
		RecordingUIStatus mainUIStatus = RecordingUIStatus.Resizing;

		/// <summary>
		/// exitRequested is set only by MIExit_Click; it skips the close query in
		/// MainWindow_Closing and stops OnAppDeactivated from hiding the mask during shutdown.
		/// </summary>
		bool hotKeyRegistered, exitRequested;

		public MainWindow() {
			// The icons are loaded before InitializeComponent because InitTrayIcon, called later
			// in this constructor, assigns iconWaiting to the tray icon.
			iconWaiting = new Icon(Application.GetResourceStream(new Uri("Resources/app.ico", UriKind.Relative)).Stream);
			iconRecording = new Icon(Application.GetResourceStream(new Uri("Resources/recording.ico", UriKind.Relative)).Stream);

			InitializeComponent();

			StaticMainWin = this;
			this.LinkNavigator = new CommandsNavigator();

			ViewModel = new MainViewModel(this);
			this.DataContext = ViewModel;
			this.Title = "PrireVel Screen Recorder";

			this.Width = 600;
			PanelPaint.Width = 0;

			// Shows the recent-records list newest first by sorting on each item's DateTime
			// property.
			ListRecords.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("DateTime", System.ComponentModel.ListSortDirection.Descending));

			this.CommandBindings.AddRange(ViewModel.GetCommandBindings());

			InitLabels();

			InitTrayIcon();

			InitAudioDeviceLinks();
			RefreshScreenDevices();

			BtnRecCustom.ShowDropDown = true;

			// The mask must exist before the timer or any handler calls into MaskWin;
			// BtnRecFullScreen_DropDownClick and the RecordingUIStatus setter use it without a
			// null check.
			MaskWin = new MaskWindow(this);

			// This DispatcherTimer constructor starts the timer at once, so the next line stops it
			// again until the window has rendered.
			updateTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(500), DispatcherPriority.Render, UpdateTimer_Tick, Application.Current.Dispatcher);
			updateTimer.Stop();
		}

		void InitLabels() {
			VolSound.ToolTip = ViewModel.ResStrSpeaker + " " + ViewModel.ResStrVolume + ": 100";
			VolMic.ToolTip = ViewModel.ResStrMicrophone + " " + ViewModel.ResStrVolume + ": 100";

			BtnRecCustom.ToolTip = ResourceStringHelper.GetResourceString("HintCustom") + "\n" + ResourceStringHelper.GetResourceString("HintCustomOptions");
			BtnSound.ToolTip = ResourceStringHelper.GetResourceString("HintSpeaker");
		}

		void RefreshScreenDevices() {
			// A drop-down listing each screen is offered only when more than one screen is
			// present; the timer calls this again while idle, so monitors added or removed later
			// are picked up.
			BtnRecFullScreen.ShowDropDown = ScreenManager.Screens.Count > 1;
			BtnRecFullScreen.ToolTip = BtnRecFullScreen.ShowDropDown ? ResourceStringHelper.GetResourceString("HintFullScreen") + "\n" + ResourceStringHelper.GetResourceString("HintEachScreen") : ResourceStringHelper.GetResourceString("HintFullScreen");
		}

		/// <summary>
		/// Rebuilds the enabled state, drop-down arrows and tooltips of the webcam, speaker and
		/// microphone buttons from the current device lists; WndProc calls it again after
		/// WM_DEVICECHANGE has cleared the cached devices.
		/// </summary>
		void InitAudioDeviceLinks() {
			var webCams = RecordManager.Current.WebcamDevices;
			BtnWebCam.ShowDropDown = webCams.Count > 1;
			BtnWebCam.IsEnabled = webCams.Count > 0;
			BtnWebCam.ToolTip = BtnWebCam.ShowDropDown ? ResourceStringHelper.GetResourceString("HintWebCam") + "\n" + ResourceStringHelper.GetResourceString("HintEachCam") : ResourceStringHelper.GetResourceString("HintWebCam");

			// The speaker button depends only on whether any wave output device exists, since
			// speakers have no chooser here.
			BtnSound.IsEnabled = Native.NativeMethods.GetWaveOutDeviceCount() > 0;

			BtnMic.ShowDropDown = RecordManager.Current.MicrophoneDevices.Count > 1;
			BtnMic.IsEnabled = RecordManager.Current.MicrophoneDevices.Count > 0;
			BtnMic.ToolTip = BtnMic.ShowDropDown ? ResourceStringHelper.GetResourceString("HintMic") + "\n" + ResourceStringHelper.GetResourceString("HintEachMic") : ResourceStringHelper.GetResourceString("HintMic");
		}

		private void BtnRecFullScreen_DropDownClick(object sender, RoutedEventArgs e) {
			ContextMenu cm = new ContextMenu { PlacementTarget = BtnRecFullScreen, Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom };

			// Returns the screen whose bounds match the mask's current rectangle, or null for a
			// custom area, so at most one screen item ends up checked.
			var fullScreen = ScreenManager.CheckDeviceRectIsFullScreen(MaskWin.DeviceRecordingRect);
			foreach (var scr in ScreenManager.Screens) {
				cm.Items.Add(new System.Windows.Controls.MenuItem() { Header = scr.SystemName, Command = MainViewModel.SetRecAreaCommand, CommandParameter = scr, IsChecked = scr.Equals(fullScreen) });
			}

			cm.IsOpen = true;
		}

		/// <summary>
		/// Every preset item sends an AreaSelectMode through SetRecAreaCommand; the top-level sizes
		/// use the LastRegion and Fixed_* modes and the "around mouse" submenu uses the Around_* modes with
		/// the same sizes.
		/// </summary>
		private void BtnRecCustom_DropDownClick(object sender, RoutedEventArgs e) {
			ContextMenu cm = new ContextMenu { PlacementTarget = BtnRecCustom, Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom };

			var sel = ResourceStringHelper.GetResourceString("SelectRegion");

			cm.Items.Add(new System.Windows.Controls.MenuItem() { Header = sel, Command = MainViewModel.SetRecAreaCommand, CommandParameter = AreaSelectMode.Custom });

			var lastRegionText = ResourceStringHelper.GetResourceString("LastRegion");
			var lastRegion = AppRecSettings.Settings.LastRegion;
			var item = new System.Windows.Controls.MenuItem() { Command = MainViewModel.SetRecAreaCommand, CommandParameter = AreaSelectMode.LastRegion };
			// The "last region" label shows the size saved in settings, for example "… - 800 x
			// 600".
			item.Header = string.Format("{0} - {1} x {2}", lastRegionText, lastRegion.Width, lastRegion.Height);
			cm.Items.Add(item);

			var mouseItem = new System.Windows.Controls.MenuItem() { Header = ResourceStringHelper.GetResourceString("AroundMouse") };
			cm.Items.Add(mouseItem);

			var mouseLastItem = new System.Windows.Controls.MenuItem() { Command = MainViewModel.SetRecAreaCommand, CommandParameter = AreaSelectMode.Around_Last };
			// This label uses the same LastRegion size as the "last region" item above.
			mouseLastItem.Header = string.Format("{0} - {1} x {2}", ResourceStringHelper.GetResourceString("LastCustom"), lastRegion.Width, lastRegion.Height);
			mouseItem.Items.Add(mouseLastItem);

			mouseItem.Items.Add(new System.Windows.Controls.Separator());

			mouseItem.Items.Add(new System.Windows.Controls.MenuItem() { Header = "1280 x 720 (720P)", Command = MainViewModel.SetRecAreaCommand, CommandParameter = AreaSelectMode.Around_720P });
			mouseItem.Items.Add(new System.Windows.Controls.MenuItem() { Header = "854 x 480 (480P)", Command = MainViewModel.SetRecAreaCommand, CommandParameter = AreaSelectMode.Around_480P });
			mouseItem.Items.Add(new System.Windows.Controls.MenuItem() { Header = "1024 x 768", Command = MainViewModel.SetRecAreaCommand, CommandParameter = AreaSelectMode.Around_1024x768 });
			mouseItem.Items.Add(new System.Windows.Controls.MenuItem() { Header = "800 x 600", Command = MainViewModel.SetRecAreaCommand, CommandParameter = AreaSelectMode.Around_800x600 });
			mouseItem.Items.Add(new System.Windows.Controls.MenuItem() { Header = "640 x 480", Command = MainViewModel.SetRecAreaCommand, CommandParameter = AreaSelectMode.Around_640x480 });
			mouseItem.Items.Add(new System.Windows.Controls.MenuItem() { Header = "640 x 360", Command = MainViewModel.SetRecAreaCommand, CommandParameter = AreaSelectMode.Around_640x360 });

			cm.Items.Add(new System.Windows.Controls.Separator());

			cm.Items.Add(new System.Windows.Controls.MenuItem() { Header = "1280 x 720 (720P)", Command = MainViewModel.SetRecAreaCommand, CommandParameter = AreaSelectMode.Fixed_720P });
			cm.Items.Add(new System.Windows.Controls.MenuItem() { Header = "854 x 480 (480P)", Command = MainViewModel.SetRecAreaCommand, CommandParameter = AreaSelectMode.Fixed_480P });
			cm.Items.Add(new System.Windows.Controls.MenuItem() { Header = "1024 x 768", Command = MainViewModel.SetRecAreaCommand, CommandParameter = AreaSelectMode.Fixed_1024x768 });
			cm.Items.Add(new System.Windows.Controls.MenuItem() { Header = "800 x 600", Command = MainViewModel.SetRecAreaCommand, CommandParameter = AreaSelectMode.Fixed_800x600 });
			cm.Items.Add(new System.Windows.Controls.MenuItem() { Header = "640 x 480", Command = MainViewModel.SetRecAreaCommand, CommandParameter = AreaSelectMode.Fixed_640x480 });
			cm.Items.Add(new System.Windows.Controls.MenuItem() { Header = "640 x 360", Command = MainViewModel.SetRecAreaCommand, CommandParameter = AreaSelectMode.Fixed_640x360 });

			cm.IsOpen = true;
		}

		/// <summary>
		/// Lists webcams by name and checks the saved device if it is still connected; otherwise
		/// the first webcam is checked. For example, with cameras A and B and a saved "B", only B
		/// is checked; with a saved "C", A is checked.
		/// </summary>
		private void BtnWebCam_DropDownClick(object sender, RoutedEventArgs e) {
			var webCams = RecordManager.Current.WebcamDevices;

			var lastDevice = AppRecSettings.Settings.WebcamDevice;
			// The null-or-empty test keeps Keys.Contains from being called with an unset saved
			// name.
			bool hasLast = !string.IsNullOrEmpty(lastDevice) && webCams.Keys.Contains(lastDevice);

			bool lastChecked = false;
			ContextMenu cm = new ContextMenu { PlacementTarget = BtnWebCam, Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom };
			foreach (var webCam in webCams) {
				var item = new System.Windows.Controls.MenuItem() { Header = webCam.Key };
				item.Click += WebcamItem_Click;
				// lastChecked makes sure at most one item gets checked, even if the loop continues
				// past the match.
				if (!lastChecked) {
					if (hasLast) {
						if (webCam.Key == AppRecSettings.Settings.WebcamDevice) {
							item.IsChecked = true;
							lastChecked = true;
						}
					} else {
						item.IsChecked = true;
						lastChecked = true;
					}
				}
				cm.Items.Add(item);
			}

			cm.IsOpen = true;
		}

		private void WebcamItem_Click(object sender, RoutedEventArgs e) {
			var menu = sender as System.Windows.Controls.MenuItem;
			if (menu != null) {
				// Opens a preview for the chosen camera and then marks the webcam input (index 1)
				// as active in the view model.
				AppRecSettings.Settings.WebcamDevice = RecordSettingsModel.Current.WebcamDevice = menu.Header.ToString();
				ShowWebcamWindow(true, menu.Header.ToString());
				ViewModel.UpdateInput(1);
			}
		}

		/// <summary>
		/// Sizes the webcam overlay to fit inside the recording area by halving the saved size
		/// until it fits or its width is at or below RecWebCamMinWidth. For example, 640x480 in a
		/// 400x300 area becomes 320x240, which fits. The saved position is an offset: a positive X
		/// is measured from the area's left edge, and zero or a negative X from its right edge,
		/// minus the overlay width. Y works the same way with top and bottom.
		/// </summary>
		private Rect CalcWebCamRect() {
			var camSize = AppRecSettings.Settings.WebcamDefaultSize;
			Rect recordingRect = MaskWin.ViewModel.RecordingRect;

			var camPos = AppRecSettings.GetWebcamPosition(AppRecSettings.Settings.WebcamPosition);

			while (true) {
				if (camSize.Width <= RecWebCamMinWidth) {
					break;
				}
				if (recordingRect.Width >= camSize.Width && recordingRect.Height >= camSize.Height) {
					break;
				}
				// The size may still be larger than the area when the loop stops on the minimum
				// width, so the overlay can extend past the area.
				camSize.Width /= 2;
				camSize.Height /= 2;
			}

			double left = camPos.X > 0 ? recordingRect.Left + camPos.X : (recordingRect.Right + camPos.X - camSize.Width);
			double top = camPos.Y > 0 ? recordingRect.Top + camPos.Y : (recordingRect.Bottom + camPos.Y - camSize.Height);

			return new Rect(left, top, camSize.Width, camSize.Height);
		}

		/// <summary>
		/// Keeps at most one WebCamWindow. Asking for the camera already shown does nothing. A
		/// different camera closes the old capturer and window before opening a new one, and hiding
		/// releases the capturer and clears the field.
		/// </summary>
		public void ShowWebcamWindow(bool show, string webcam = null) {
			if (show) {
				// With no name given, the webcam device from the current record settings is used.
				var sWebCam = webcam ?? RecordSettingsModel.Current.WebcamDevice;

				if (WebCamWin != null) {
					if (WebCamWin.WebcamName == sWebCam) {
						return;
					}
					WebCamWin.CloseCapturer();
					WebCamWin.Close();
				}

				WebCamWin = new WebCamWindow(sWebCam, CalcWebCamRect());
				WebCamWin.Show();

			} else {
				if (WebCamWin != null) {
					WebCamWin.CloseCapturer();
					WebCamWin.Close();
					WebCamWin = null;
				}
			}
		}

		private void BtnMic_DropDownClick(object sender, RoutedEventArgs e) {
			var mics = RecordManager.Current.MicrophoneDevices;

			// Same selection rule as the webcam menu: the saved microphone is checked if it is
			// listed, otherwise the first one is.
			bool hasLast = mics.Contains(AppRecSettings.Settings.AudioInputDevice);
			bool lastChecked = false;
			ContextMenu cm = new ContextMenu { PlacementTarget = BtnMic, Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom };
			foreach (var mic in mics) {
				var item = new System.Windows.Controls.MenuItem() { Header = mic };
				item.Click += MicItem_Click;
				if (!lastChecked) {
					if (hasLast) {
						if (mic == AppRecSettings.Settings.AudioInputDevice) {
							item.IsChecked = true;
							lastChecked = true;
						}
					} else {
						item.IsChecked = true;
						lastChecked = true;
					}
				}
				cm.Items.Add(item);
			}

			cm.IsOpen = true;
		}

		private void MicItem_Click(object sender, RoutedEventArgs e) {
			var menu = sender as System.Windows.Controls.MenuItem;
			if (menu != null) {
				// Switching microphones goes straight to RecordManager's active device, then marks
				// the microphone input (index 3) active.
				RecordManager.Current.ActiveMicDevice = menu.Header.ToString();
				ViewModel.UpdateInput(3);
			}
		}

		/// <summary>
		/// Reuses one MaskWindow, recreating it only if it was cleared. For scheduled use it is
		/// shown modally, so this call does not return until the mask dialog closes.
		/// </summary>
		public void ShowMaskWindow(AreaSelectMode recordMethod, Rect deviceRect, bool isSchedule) {
			if (MaskWin == null) {
				MaskWin = new MaskWindow(this);
			}
			MaskWin.Prepare(recordMethod, deviceRect, isSchedule);
			if (isSchedule) {
				MaskWin.ShowDialog();
			} else {
				MaskWin.Show();
			}
		}

		/// <summary>
		/// Places the window centred under the recording area, clamped to the primary monitor
		/// horizontally, or above the area if it would not fit below. Example on 1920x1080 with a
		/// 600-wide window: an area at X=100, width 800 gives left = 100 + 100 = 200. If the area's
		/// bottom is 1000, top would be 1020 and 1020 + 156 + 10 &gt; 1080, so with an area top of
		/// 200 the window moves to 200 − 156 − 20 = 24.
		/// </summary>
		public void RecalcPositionAndShow(Rect recordingRect) {
			var primaryArea = ScreenManager.PrimaryScreen.MonitorArea.ToRect();
			double left = Math.Min(Math.Max(0, recordingRect.X + (recordingRect.Width - this.Width) / 2), primaryArea.Right - this.Width);
			double top = recordingRect.Bottom + 20;
			if (top + MainWinHeight + MenuHeight > primaryArea.Height) {
				// When the area starts too close to the top to fit the window above it, the window
				// is pinned near the bottom of the monitor instead.
				top = recordingRect.Top > MainWinHeight + 30 ? recordingRect.Top - MainWinHeight - 20 : primaryArea.Height - MainWinHeight - 50;
			}
			// Removing any running animation on Top is needed, otherwise the animation would
			// override the Top value set below.
			BeginAnimation(Window.TopProperty, null);
			Left = left;
			Top = top;
			Topmost = true;
			Show();
			BtnRecStart.Focus();
		}

		private void ListTab_MouseDown(object sender, MouseButtonEventArgs e) {
			// Any sender other than the video or audio tab selects the screenshot list.
			ViewModel.RecentListType = sender == VideoTab ? RecentListType.Videos : sender == AudioTab ? RecentListType.Audios : RecentListType.Screenshots;
		}

		private void ListRecords_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			ViewModel.SelectedItems = (sender as ListView).SelectedItems;
		}

		private void ListRecords_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
			MainViewModel.PlaySelectedCommand.Execute(null);
		}

		private void PanelPaint_MouseDown(object sender, MouseButtonEventArgs e) {
			ViewModel.CancelPainting();
		}

		/// <summary>
		/// Runs every 500 ms on the UI thread. While recording it updates the duration, microphone
		/// peak and blinking icons, and stops once a planned duration is used up. While idle it
		/// counts down to the next waiting task and also refreshes the screen drop-down. When
		/// paused it does nothing.
		/// </summary>
		private void UpdateTimer_Tick(object sender, EventArgs e) {
			if (mainUIStatus == RecordingUIStatus.Recording) {
				var ts = RecordManager.Current.RecordDuration;
				// A planned duration of zero means there is no limit. Otherwise recording stops as
				// soon as the elapsed time reaches the plan; for example, a 10:00 plan stops on
				// the first tick at or after 10:00.
				if (RecordManager.Current.PlanRecordDuration > TimeSpan.Zero && (RecordManager.Current.PlanRecordDuration - ts <= TimeSpan.Zero)) {
					// Read before StopRecording because stopping may change the task's state. The
					// completion action is taken from the running task if there is one, otherwise
					// from the auto-stop setting.
					var isNextTask = TaskManager.NextTask != null && TaskManager.NextTask.Status == TaskStatus.Working;
					ViewModel.StopRecording(sender, null);
					if (isNextTask || TaskManager.IsAutoStop) {
						TaskManager.ExecuteAction(isNextTask ? TaskManager.NextTask.CompleteAction : TaskManager.AutoStopCompleteAction);
					}
					return;
				}
				TitleDuration.Text = ts.ToString(@"hh\:mm\:ss");

				if (ViewModel.UseMicrophone) {
					VolPeakBar.Value = RecordManager.GetCurrentMicrophoneVolumePeak();
				}

				trayIcon.Icon = icoCounter < 2 ? iconWaiting : iconRecording;
				// The counter is advanced after the icon is chosen, so the mask's brush switch
				// receives the next counter value.
				icoCounter = icoCounter >= 3 ? 0 : icoCounter + 1;
				MaskWin?.ViewModel.SwitchRecordingBrush(icoCounter);

			} else if (mainUIStatus != RecordingUIStatus.Paused) {
				if (TaskManager.IsActive && TaskManager.NextTask != null && TaskManager.NextTask.Status == TaskStatus.Queuing) {
					// Countdown rule: more than 3 s left shows the remaining time; between 0 and 3
					// s the task starts now; at or past the start time the task list is rechecked
					// instead of starting late.
					TimeSpan span = TaskManager.NextTask.StartTime - DateTime.Now;
					if (span > TimeSpan.FromSeconds(3)) {
						var countdown = TaskManager.GetShortString(span);
						ViewModel.UpdateTaskCountdown(countdown);

					} else if (span > TimeSpan.Zero) {
						StartRecordingByTask(TaskManager.NextTask);

					} else {
						TaskManager.CheckTasks(false);
					}
				}

				RefreshScreenDevices();
			}
		}

		/// <summary>
		/// Turns on the task's chosen inputs, opens the mask on the task's rectangle and starts
		/// recording. The status is set to Working last, which is what UpdateTimer_Tick checks when
		/// deciding which completion action to run on auto-stop.
		/// </summary>
		private void StartRecordingByTask(RecordingTask task) {
			if (task.UseWebCam) {
				ViewModel.UpdateInput(1);
				ShowWebcamWindow(true, task.WebCamName);
			}

			if (task.UseSpeaker) {
				ViewModel.UpdateInput(2);
				RecordManager.Current.CaptureSpeaker = true;
			}

			if (task.UseMicrophone) {
				ViewModel.UpdateInput(3);
				RecordManager.Current.CaptureMicrophone = true;
			}

			ShowMaskWindow(AreaSelectMode.Specified, task.RecordingRect, false);

			ViewModel.StartRecording(null, null);

			task.Status = TaskStatus.Working;
		}

		private void VolSound_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
			// The slider runs from 0 to 100 and the fraction is truncated, so 73.9 is applied as
			// 73.
			int val = (int)e.NewValue;
			RecordManager.Current.SpeakerVolume = val;
			// ViewModel is assigned only after InitializeComponent, so this check covers a change
			// raised while the window is still being built; the volume itself is still applied.
			if (ViewModel != null) {
				VolSound.ToolTip = string.Format("{0} {1}: {2}", ViewModel.ResStrSpeaker, ViewModel.ResStrVolume, val);
			}
		}

		private void VolMic_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
			int val = (int)e.NewValue;
			RecordManager.Current.MicVolume = val;
			if (ViewModel != null) {
				VolMic.ToolTip = string.Format("{0} {1}: {2}", ViewModel.ResStrMicrophone, ViewModel.ResStrVolume, val);
			}
		}

		/// <summary>
		/// Removes all drawings, leaves painting mode and clears the mask's inner region and text;
		/// hiding is optional so the mask can stay visible between recordings.
		/// </summary>
		public void ClearMaskWindow(bool hide) {
			PaintManager.Current.ClearAll();
			MaskWin.SetPaintingMode(false);
			MaskWin.ClearInnerRegionAndText();
			if (hide) {
				MaskWin.Hide();
			}
		}

		/// <summary>
		/// The tray menu has Start/Stop, Pause/Resume (disabled until recording) and Exit. Their
		/// labels are rewritten by UpdateUIByStatus whenever the status changes.
		/// </summary>
		void InitTrayIcon() {
			trayIcon = new NotifyIcon() {
				Icon = iconWaiting,
				Text = "PrireVel Screen Recorder",
				Visible = true
			};

			trayIcon.MouseDown += TrayIcon_MouseDown;

			miStartStop = new System.Windows.Forms.MenuItem(ResourceStringHelper.GetResourceString("Start"), MIStartStop_Click);
			miPauseResume = new System.Windows.Forms.MenuItem(ResourceStringHelper.GetResourceString("Pause"), MIPauseResume_Click) { Enabled = false };
			miExit = new System.Windows.Forms.MenuItem(ResourceStringHelper.GetResourceString("Exit"), MIExit_Click);
			trayIconMenu = new System.Windows.Forms.ContextMenu(new System.Windows.Forms.MenuItem[] { miStartStop, miPauseResume, new System.Windows.Forms.MenuItem("-"), miExit });
			trayIcon.ContextMenu = trayIconMenu;
		}

		/// <summary>
		/// Called to refresh the tray menu's text; Exit is set here, and the other two items are
		/// set by UpdateUIByStatus.
		/// </summary>
		public void UpdateTrayIconMenu() {
			miExit.Text = ResourceStringHelper.GetResourceString("Exit");
			
			UpdateUIByStatus();
		}

		private void TrayIcon_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
			// A left click restores the window and puts it back in the taskbar, undoing the
			// minimize-to-tray done in MainWindow_Closing.
			if (e.Button == System.Windows.Forms.MouseButtons.Left) {
				this.WindowState = WindowState.Normal;
				this.ShowInTaskbar = true;
			}
		}

		private void MIStartStop_Click(object sender, EventArgs e) {
			if (RecordingOrPaused) {
				ViewModel.StopRecording(sender, null);
			} else {
				ViewModel.StartRecording(sender, null);
			}
		}

		private void MIPauseResume_Click(object sender, EventArgs e) {
			ViewModel.PauseResumeRecording(sender, null);
		}

		/// <summary>
		/// When a recording is running or paused it asks before exiting and stops the recording on
		/// Yes. The dialog has no owner while minimized, so it is not tied to a hidden window.
		/// </summary>
		public void MIExit_Click(object sender, EventArgs e) {
			if (RecordingOrPaused) {
				var str = ResourceStringHelper.GetResourceString("ExitWhileRecording");
				var win = (this.WindowState == WindowState.Minimized) ? null : this;
				var res = AvalonDialog.ShowMessage(str, "PrireVel Screen Recorder", MessageBoxButton.YesNo, win);
				if (res == MessageBoxResult.No) {
					return;
				}
				ViewModel.StopRecording(sender, null);
			}
			// Setting exitRequested before Close lets MainWindow_Closing skip the close query and
			// the minimize-to-tray action. Closing at Background priority lets the stop that
			// RecordManager posted (Normal priority) run first, while the mask still exists.
			exitRequested = true;
			Dispatcher.BeginInvoke(new Action(Close), DispatcherPriority.Background);
		}

		/// <summary>
		/// Resets the tray icon and blink counter and relabels the tray items for the current
		/// status. Dispatcher.Invoke keeps the control updates on the window's thread even when the
		/// status is set from another thread.
		/// </summary>
		void UpdateUIByStatus() {
			icoCounter = 0;
			trayIcon.Icon = iconWaiting;
			string resStr = RecordingOrPaused ? "Stop" : "Start";
			miStartStop.Text = ResourceStringHelper.GetResourceString(resStr);
			resStr = (mainUIStatus == RecordingUIStatus.Paused) ? "Resume" : "Pause";
			miPauseResume.Text = ResourceStringHelper.GetResourceString(resStr);
			miPauseResume.Enabled = RecordingOrPaused;

			this.Dispatcher.Invoke(() => {
				if (mainUIStatus != RecordingUIStatus.Recording) {
					// The peak bar is zeroed in every state except Recording, and the duration
					// text is reset only when going back to Resizing, so a paused recording keeps
					// showing its time.
					VolPeakBar.Value = 0;
				}
				if (mainUIStatus == RecordingUIStatus.Resizing) {
					TitleDuration.Text = "00:00:00";
				}
			});
		}

		public bool RecordingOrPaused {
			get {
				return mainUIStatus == RecordingUIStatus.Recording || mainUIStatus == RecordingUIStatus.Paused;
			}
		}

		public RecordingUIStatus RecordingUIStatus {
			get {
				return mainUIStatus;
			}
			// Only a real change does anything: the new value is stored before UpdateUIByStatus
			// reads it, then the mask is told both the new and the old status.
			set {
				if (value != mainUIStatus) {
					var oldStatus = mainUIStatus;
					mainUIStatus = value;
					UpdateUIByStatus();
					MaskWin.ViewModel.NotifyUIStatus(mainUIStatus, oldStatus);
				}
			}
		}

		/// <summary>
		/// Needs the window handle, so it only works after SourceInitialized. Each hotkey's
		/// modifiers and key code are split out of the saved Keys value. hotKeyRegistered is reused
		/// for both calls, so after this method it holds only the pause/resume result.
		/// </summary>
		public void RegisterHotKey() {
			try {
				//Stop recording
				int fsModifiers = (int)InputHelper.GetKeysModifiers(AppRecSettings.Settings.StopRecordingHotKey);
				Keys vk = AppRecSettings.Settings.StopRecordingHotKey & Keys.KeyCode;

				hotKeyRegistered = NativeMethods.RegisterHotKey(new WindowInteropHelper(this).Handle, HotKeyStop, fsModifiers, vk);
				CheckRegisterHotKey("stop");

				//Pause/Resume
				fsModifiers = (int)InputHelper.GetKeysModifiers(AppRecSettings.Settings.PauseResumeHotKey);
				vk = AppRecSettings.Settings.PauseResumeHotKey & Keys.KeyCode;

				hotKeyRegistered = NativeMethods.RegisterHotKey(new WindowInteropHelper(this).Handle, HotKeyPauseResume, fsModifiers, vk);
				CheckRegisterHotKey("pause/resume");

			} catch (Exception e) {
				DebugHelper.WriteException(e, "Exception caught in RegisterHotKey.");
			}
		}

		void CheckRegisterHotKey(string func) {
			if (!hotKeyRegistered) {
				// Error 1409 is reported as the hotkey already being registered by another
				// process; any other failure is logged as an unknown reason.
				var str = System.Runtime.InteropServices.Marshal.GetLastWin32Error() == 1409
					? "Hotkey already registered by another process."
					: "Unknown reason.";
				DebugHelper.WriteLine("Register hotkey for " + func + " failed: " + str);
			} else {
				DebugHelper.WriteLine("Register hotkey for " + func + " succeed.");
			}
		}

		public void UnregisterHotKey() {
			NativeMethods.UnregisterHotKey(new WindowInteropHelper(this).Handle, HotKeyStop);
			NativeMethods.UnregisterHotKey(new WindowInteropHelper(this).Handle, HotKeyPauseResume);
			DebugHelper.WriteLine("Hotkey unregistered.");
		}

		/// <summary>
		/// Window message hook: global hotkeys call stop or pause/resume on the view model, and a
		/// device change clears RecordManager's device cache before the input buttons are rebuilt.
		/// Other messages are left for WPF to handle.
		/// </summary>
		private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) {
			switch (msg) {
			case WM_HOTKEY:
				var idHotKey = wParam.ToInt32();
				if (idHotKey == HotKeyStop) {
					ViewModel.StopRecording(this, null);
				} else if (idHotKey == HotKeyPauseResume) {
					ViewModel.PauseResumeRecording(this, null);
				}
				handled = true;
				break;
			case WM_DEVICECHANGE:
				RecordManager.Current.ClearDevices();
				InitAudioDeviceLinks();
				handled = true;
				break;
			default:
				handled = false;
				break;
			}
			return IntPtr.Zero;
		}

		private void MainWindow_SourceInitialized(object sender, EventArgs e) {
			// The HwndSource exists from SourceInitialized onwards, so the hook is added here and
			// not in the constructor.
			var src = (HwndSource)HwndSource.FromVisual(this);
			src?.AddHook(new HwndSourceHook(WndProc));
		}

		private void MainWindow_Loaded(object sender, RoutedEventArgs e) {
			// If settings cannot be saved the application shuts down before the mask or inputs are
			// set up.
			if (AppSettings.HasAccessError) {
				AvalonDialog.ShowResourceMessage("SettingsCannotSave");
				Application.Current.Shutdown();
				return;
			}

			if (!AppRecSettings.CanAccessOutputPath()) {
				AvalonDialog.ShowResourceMessage("OutputDirCannotAccess");
			}

			// Shows the capture frame on the last saved region at startup, then marks the speaker
			// (2) and microphone (3) inputs.
			ShowMaskWindow(AreaSelectMode.Specified, AppRecSettings.Settings.LastRegion, false);

			ViewModel.UpdateInput(2);

			ViewModel.UpdateInput(3);
		}

		void MainWindow_ContentRendered(object sender, EventArgs e) {
			// check license
			if (!RegisterHelper.IsRegistered) {
				// Runs in the background: with a trial limit the remaining days (never below zero)
				// go to the register form on the UI thread; without one the form gets
				// Int32.MaxValue.
				TaskHelper.Run(async () => {
					if (AppSettings.TrialDaysLimit) {
						//防止重装系统或安装另一份应用后失去限制
						int daysLeft = await CheckTrialDays();
						this.Dispatcher.Invoke(() => {
							RegisterHelper.ShowRegisterForm(daysLeft < 0 ? 0 : daysLeft);
						});
					} else {
						this.Dispatcher.Invoke(() => {
							RegisterHelper.ShowRegisterForm(Int32.MaxValue);
						});
						await LogHelper.UserLogon;
					}
				});
			} else {
				TaskHelper.Run(async () => {
					var dt = await LogHelper.UserLogon;
					// Registered users report their registration through LogHelper depending on
					// the logon date returned.
					if ((dt.Item1 - DateTime.UtcNow).Days < 1) {
						LogHelper.UserRegister(RegisterHelper.UserName, AppRecSettings.Settings.LicenseCode);
					}
				});
			}
			UpdateRegisterButtons();

			TaskManager.CheckTasks(true);

			CheckUpdate();

			// A saved region that matches a whole screen selects the full-screen area button (1);
			// any other region selects the custom button (2).
			var fullScreen = ScreenManager.CheckDeviceRectIsFullScreen(AppRecSettings.Settings.LastRegion);
			ViewModel.UpdateAreas(fullScreen != null ? 1 : 2);

			Activate();
			// 置顶保持活动
			this.Topmost = true;
			// The timer starts only now, so scheduled tasks and the auto-stop logic run only after
			// startup checks are done.
			updateTimer.Start();
		}

		public void UpdateRegisterButtons() {
			BuyBtn.Visible = !RegisterHelper.IsRegistered;
			RegisterBtn.Visible = !RegisterHelper.IsRegistered;
		}

		/// <summary>
		/// Works out trial days left from two records. The first is a local first-run time in the
		/// registry, stored as now when the registry returns DateTime.MaxValue. The second is an
		/// online registration date and last login from LogHelper.UserLogon. For example, with
		/// TrialDays = 15 and an online date 10 days ago, it returns 15 − 10 = 5. With no online
		/// record it uses the local time instead.
		/// </summary>
		async Task<int> CheckTrialDays() {
			var now = DateTime.UtcNow;
			var logonTime = RegistryHelper.GetLogonTime();
			if (logonTime == DateTime.MaxValue) {
				// 第一次检测到
				RegistryHelper.SetLogonTime(now);
				logonTime = now;
			}
			var daySpan = now - logonTime;
			// 按本地记录判断试用期是否已满
			var trialQuit = daySpan > TimeSpan.FromDays(AppSettings.TrialDays);

			// 在线检测
			var online = true;
			var regWeb = await LogHelper.UserLogon;
			var regDate = regWeb.Item1;
			var lastLogin = regWeb.Item2;
			// DateTime.MaxValue from the online lookup means no record, so the local calculation
			// is used. Otherwise a differing local time is replaced by the online date.
			if (regDate == DateTime.MaxValue) {
				// 无法获取在线记录，按本地记录计算
				regDate = now;
				lastLogin = now;
				online = false;
			} else if (logonTime != regDate) {
				RegistryHelper.SetLogonTime(regDate);
			}

			// 当系统时间提前以避免试用期检测时，有两种情况。
			//   1.假设设置时间提前几天，程序启动时已用天数不会增加。
			//     若程序始终运行并且记住已用天数，结果正确。
			//   2.假设程序没有启动的情况下调整系统时间，再启动程序，
			//     记录文件里机器标识上次时间会比当前时间晚很多。
			bool badLogin = lastLogin > now;
			var regSpan = now - regDate;
			// A last login later than now, or more days used than the trial allows, gives zero
			// days left.
			var onlineQuit = badLogin || regSpan > TimeSpan.FromDays(AppSettings.TrialDays);

			var daysLeft = online ? (onlineQuit ? 0 : AppSettings.TrialDays - regSpan.Days) : (trialQuit ? 0 : AppSettings.TrialDays - daySpan.Days);
			return daysLeft;
		}

		/// <summary>
		/// Runs the update check without blocking startup. If an update is available or forced, it
		/// shows a dialog with the mask hidden. A No result shuts the application down; any other
		/// result brings the mask back.
		/// </summary>
		async void CheckUpdate() {
			await UpdateHelper.CheckUpdate();
			this.Dispatcher.Invoke(() => {
				if (UpdateHelper.Status == UpdateStatus.UpdateAvailable || UpdateHelper.Status == UpdateStatus.UpdateForced) {
					HideMask();
					var frm = new UpdateForm() { ForceUpdate = UpdateHelper.Status == UpdateStatus.UpdateForced };
					var title = "PrireVel Screen Recorder - " + ResourceStringHelper.GetResourceString("SoftwareUpdate");
					var dialog = new AvalonDialog { Title = title, Content = frm };
					frm.ParentDialog = dialog;
					var btnOK = new System.Windows.Controls.Button() { Content = ResourceStringHelper.GetResourceString("UpdateNow"), Command = frm.UpdateCommand, IsDefault = true, IsCancel = false, MinHeight = 21, MinWidth = 65, Margin = new Thickness(4, 0, 0, 0) };
					var btnCancel = new System.Windows.Controls.Button() { Content = ResourceStringHelper.GetResourceString("UpdateLater"), Command = frm.CancelCommand, IsDefault = false, IsCancel = true, MinHeight = 21, MinWidth = 65, Margin = new Thickness(4, 0, 0, 0) };
					dialog.Buttons = new Button[] { btnCancel, btnOK };
					// The dialog's system close is disabled, so the update form's buttons decide
					// the result.
					dialog.DisableSystemClose = true;
					dialog.ShowDialog();
					if (dialog.MessageBoxResult == MessageBoxResult.No) {
						Application.Current.Shutdown();
					} else {
						ShowMask();
					}
				}
			});
		}

		private void MainWindow_StateChanged(object sender, EventArgs e) {
			if (this.WindowState == WindowState.Minimized) {
				ViewModel.CancelPainting();
				// The mask is hidden or shown with the window only while idle (Resizing); during a
				// recording the frame stays on screen.
				if (mainUIStatus == RecordingUIStatus.Resizing) {
					HideMask();
				}
			} else {
				if (mainUIStatus == RecordingUIStatus.Resizing) {
					ShowMask();
				}
				this.ShowInTaskbar = true;
			}
		}

		public void HideMask() {
			MaskWin.Hide();
		}

		public void ShowMask() {
			if (MaskWin == null) {
				MaskWin = new MaskWindow(this);
			}
			MaskWin.Show();
		}

		public void OnAppActivated() {
			ShowMask();
			this.Topmost = true;
		}

		/// <summary>
		/// While a recording is running or paused the mask stays visible when the app loses focus;
		/// during exit it is left alone.
		/// </summary>
		public void OnAppDeactivated() {
			if (exitRequested) {
				return;
			}
			if (!RecordingOrPaused) {
				HideMask();
			}
			this.Topmost = false;
		}

		/// <summary>
		/// Before the timer starts, closing is never intercepted. After that, a running, paused or
		/// counting-down recording minimizes to the tray instead of closing. When idle it hides the
		/// webcam and mask, then asks for the close action unless a saved choice or an exit request
		/// makes that unnecessary.
		/// </summary>
		private void MainWindow_Closing(object sender, CancelEventArgs e) {
			if (updateTimer != null && updateTimer.IsEnabled) {
				bool showCountDown = MaskWin != null && MaskWin.ViewModel.CountdownVisibility == Visibility.Visible;
				if (RecordingOrPaused || showCountDown) {
					e.Cancel = true;
					this.WindowState = WindowState.Minimized;
					this.ShowInTaskbar = false;
				} else {
					ShowWebcamWindow(false);
					HideMask();
					if (exitRequested) {
						return;
					}
					if (!AppRecSettings.Settings.UseLastCloseAction) {
						// TaskManager is paused while the modal query is open and resumed
						// afterwards, whatever the answer.
						TaskManager.IsActive = false;
						var frm = new CloseQuery();
						var dialog = new AvalonDialog { Title = "PrireVel Screen Recorder", Content = frm };
						dialog.Buttons = new Button[] { dialog.OkButton, dialog.CancelButton };
						dialog.ShowDialog();
						TaskManager.IsActive = true;
						if (dialog.MessageBoxResult == MessageBoxResult.Cancel) {
							e.Cancel = true;
							ShowMask();
							Activate();
							return;
						}
						// The answer is saved only on OK; Cancel returned earlier and keeps the
						// window open.
						if (dialog.MessageBoxResult == MessageBoxResult.OK) {
							AppRecSettings.Settings.MainFormCloseAction = frm.MainFormCloseAction;
							AppRecSettings.Settings.UseLastCloseAction = frm.UseLastCloseAction;
							SettingsManager.SaveSettings();
						}
					}
					// With minimize chosen, the close is cancelled and the window goes to the
					// tray, where a left click on the icon restores it.
					if (AppRecSettings.Settings.MainFormCloseAction == AppCloseAction.MinimizeToTray) {
						e.Cancel = true;
						this.WindowState = WindowState.Minimized;
						this.ShowInTaskbar = false;
					}
				}
			}
		}

		private void MainWindow_Closed(object sender, EventArgs e) {
			if (MaskWin != null) {
				// Clears drawings before closing the mask. The tray icon is hidden before disposal
				// so it does not stay in the notification area.
				ClearMaskWindow(true);
				MaskWin.Close();
				MaskWin = null;
			}
			if (trayIcon != null) {
				trayIcon.Visible = false;
				trayIcon.Dispose();
				trayIcon = null;
			}
		}
	}

}
