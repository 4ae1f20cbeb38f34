/*
 * Backs the main recording window with routed commands, whose handlers come from
 * GetCommandBindings, and bindable properties that the view re-reads when change notifications
 * name them. Area, input, paint and mode choices become calls on the mask window,
 * PaintManager.Current and RecordManager.Current. A recording runs StartRecording, then
 * AfterCountdown, then StopRecording. The manager's ProcessStopped event then names and logs the
 * file, restores the panels and resets to video mode. Screenshots are copied from the screen
 * directly. Finished outputs go into a history list shown as a recent list split into video, audio
 * and screenshot tabs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using IxveTor.Native;
using IxveTor.UI;
using IxveTor.Properties;

namespace IxveTor
{
    /// <summary>
    /// Most getters here are computed, so the view only sees a change when the matching property
    /// name is raised; every handler below ends by raising the names whose inputs it altered.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        readonly MainWindow mainWindow;
        readonly RecordManager recordManager;
        /// <summary>
        /// Selected tab of the recent list; its public wrapper raises tab styling and RecentItems
        /// only when the value actually changes.
        /// </summary>
        RecentListType recentListType = RecentListType.Videos;
        /// <summary>
        /// The list object taken from the history manager in the constructor; the tab filters below
        /// enumerate it afresh on each read.
        /// </summary>
        readonly List<HistoryItem> historyItems;
        readonly HistoryManager historyManager;
        /// <summary>
        /// Fully transparent background used while painting is off; panelLightBrush, white at alpha
        /// 0x40 (64 of 255, about 25 percent), replaces it while painting is on.
        /// </summary>
        readonly SolidColorBrush panelBrush;
        readonly SolidColorBrush panelLightBrush;

        /// <summary>
        /// Suffixes for RefreshResourceStrings, which raises "ResStr" plus each entry as a property
        /// name, so an entry only refreshes a binding when that concatenated name is a property.
        /// </summary>
        readonly string[] resStrings = new[] { "Area", "FullScreen", "Custom", "WebCam", "Speaker", "Microphone",
            "Volume", "REC", "Video", "Audio", "Screenshot", "ScheduledTasks", "AutoStop", "RecentList", "Filename",
            "Duration", "Resolution", "Size", "CreateTime", "Play", "Edit", "OpenFolder", "Remove", "Delete", "Paint",
            "Rectangle", "Ellipse", "Line", "Arrow", "Pencil", "Highlight", "Text", "Number", "Eraser", "ClearAll",
            "Undo", "Redo", "On", "Off", "Thin", "Medium", "Thick", "VeryThick", "Minimize", "Maximize", "Restore",
            "Close" };

        /// <summary>
        /// Keeps the window and the shared record manager, loads history from the configured file
        /// and subscribes to the manager's four lifecycle events; the handlers send their UI work
        /// through the window's Dispatcher.
        /// </summary>
        public MainViewModel(MainWindow mainWindow)
        {
            this.mainWindow = mainWindow;
            recordManager = RecordManager.Current;
            historyManager = new HistoryManager(AppSettings.HistoryFilePath);
            historyItems = historyManager.HistoryItems;
            panelBrush = new SolidColorBrush(Color.FromArgb(0x00, 0x00, 0x00, 0x00));
            panelLightBrush = new SolidColorBrush(Color.FromArgb(0x40, 0xff, 0xff, 0xff));

            recordManager.ProcessStopped += OnRecordProcessStopped;
            recordManager.ProcessStepChanged += OnRecordProcessStepChanged;
            recordManager.ProcessTerminated += OnRecordTerminated;
            recordManager.ProcessOverloaded += OnRecordOverloaded;
        }

        #region ICommands

        /// <summary>
        /// Each command is static, so all instances share it; it does nothing until a
        /// CommandBinding from GetCommandBindings is added to an element on its route.
        /// </summary>
        static readonly ICommand setVideoRecorderCommand = new RoutedCommand("VideoRecorder", typeof(MainViewModel));
        public static ICommand SetVideoRecorderCommand { get { return setVideoRecorderCommand; } }
        static readonly ICommand setAudioRecorderCommand = new RoutedCommand("AudioRecorder", typeof(MainViewModel));
        public static ICommand SetAudioRecorderCommand { get { return setAudioRecorderCommand; } }
        static readonly ICommand setScreenCapturerCommand = new RoutedCommand("ScreenCapturer", typeof(MainViewModel));
        public static ICommand SetScreenCapturerCommand { get { return setScreenCapturerCommand; } }
        static readonly ICommand setRecAreaCommand = new RoutedCommand("Area", typeof(MainViewModel));
        public static ICommand SetRecAreaCommand { get { return setRecAreaCommand; } }
        static readonly ICommand setRecInputCommand = new RoutedCommand("Input", typeof(MainViewModel));
        public static ICommand SetRecInputCommand { get { return setRecInputCommand; } }
        static readonly ICommand setPaintToolCommand = new RoutedCommand("PaintTool", typeof(MainViewModel));
        public static ICommand SetPaintToolCommand { get { return setPaintToolCommand; } }
        static readonly ICommand setLineWidthCommand = new RoutedCommand("LineWidth", typeof(MainViewModel));
        public static ICommand SetLineWidthCommand { get { return setLineWidthCommand; } }
        static readonly ICommand setPaintColorCommand = new RoutedCommand("PaintColor", typeof(MainViewModel));
        public static ICommand SetPaintColorCommand { get { return setPaintColorCommand; } }
        static readonly ICommand paintUndoCommand = new RoutedCommand("PaintUndo", typeof(MainViewModel));
        public static ICommand PaintUndoCommand { get { return paintUndoCommand; } }
        static readonly ICommand paintRedoCommand = new RoutedCommand("PaintRedo", typeof(MainViewModel));
        public static ICommand PaintRedoCommand { get { return paintRedoCommand; } }
        static readonly ICommand paintClearCommand = new RoutedCommand("PaintClear", typeof(MainViewModel));
        public static ICommand PaintClearCommand { get { return paintClearCommand; } }
        static readonly ICommand startRecordingCommand = new RoutedCommand("StartRec", typeof(MainViewModel));
        public static ICommand StartRecordingCommand { get { return startRecordingCommand; } }
        static readonly ICommand stopRecordingCommand = new RoutedCommand("StopRec", typeof(MainViewModel));
        public static ICommand StopRecordingCommand { get { return stopRecordingCommand; } }
        static readonly ICommand pauseResumeCommand = new RoutedCommand("PauseResume", typeof(MainViewModel));
        public static ICommand PauseResumeCommand { get { return pauseResumeCommand; } }
        static readonly ICommand takeScreenshotCommand = new RoutedCommand("TakeScreenshot", typeof(MainViewModel));
        public static ICommand TakeScreenshotCommand { get { return takeScreenshotCommand; } }
        static readonly ICommand setTasksCommand = new RoutedCommand("Tasks", typeof(MainViewModel));
        public static ICommand SetTasksCommand { get { return setTasksCommand; } }
        static readonly ICommand setAutoStopCommand = new RoutedCommand("AutoStop", typeof(MainViewModel));
        public static ICommand SetAutoStopCommand { get { return setAutoStopCommand; } }
        static readonly ICommand toggleListCommand = new RoutedCommand("ToggleList", typeof(MainViewModel));
        public static ICommand ToggleListCommand { get { return toggleListCommand; } }
        static readonly ICommand playSelectedCommand = new RoutedCommand("Play", typeof(MainViewModel));
        public static ICommand PlaySelectedCommand { get { return playSelectedCommand; } }
        static readonly ICommand editSelectedCommand = new RoutedCommand("Edit", typeof(MainViewModel));
        public static ICommand EditSelectedCommand { get { return editSelectedCommand; } }
        static readonly ICommand openFolderSelectedCommand = new RoutedCommand("OpenFolder", typeof(MainViewModel));
        public static ICommand OpenFolderSelectedCommand { get { return openFolderSelectedCommand; } }
        static readonly ICommand removeSelectedCommand = new RoutedCommand("Remove", typeof(MainViewModel));
        public static ICommand RemoveSelectedCommand { get { return removeSelectedCommand; } }
        static readonly ICommand deleteSelectedCommand = new RoutedCommand("Delete", typeof(MainViewModel));
        public static ICommand DeleteSelectedCommand { get { return deleteSelectedCommand; } }

        /// <summary>
        /// Pairs each command with its handler; bindings given no CanExecute handler are treated by
        /// WPF as always enabled, while mode switches, area, inputs and list operations are gated
        /// by the Can* handlers.
        /// </summary>
        public CommandBinding[] GetCommandBindings()
        {
            return new CommandBinding[] {
                new CommandBinding(setVideoRecorderCommand, SetVideoRecorder, CanSwitchMode),
                new CommandBinding(setAudioRecorderCommand, SetAudioRecorder, CanSwitchMode),
                new CommandBinding(setScreenCapturerCommand, SetScreenCapturer, CanSwitchMode),
                new CommandBinding(setRecAreaCommand, SetRecArea, CanSetRecArea),
                new CommandBinding(setRecInputCommand, SetRecInputs, CanSetRecInputs),
                new CommandBinding(setPaintToolCommand, SetPaintTool),
                new CommandBinding(setLineWidthCommand, SetLineWidth),
                new CommandBinding(setPaintColorCommand, SetPaintColor),
                new CommandBinding(paintUndoCommand, PaintUndo),
                new CommandBinding(paintRedoCommand, PaintRedo),
                new CommandBinding(paintClearCommand, PaintClear),
                new CommandBinding(startRecordingCommand, StartRecording),
                new CommandBinding(stopRecordingCommand, StopRecording),
                new CommandBinding(pauseResumeCommand, PauseResumeRecording),
                new CommandBinding(takeScreenshotCommand, TakeScreenshot),
                new CommandBinding(setTasksCommand, SetTasks),
                new CommandBinding(setAutoStopCommand, SetAutoStop),
                new CommandBinding(toggleListCommand, ToggleRecentList),
                new CommandBinding(playSelectedCommand, PlaySelected, CanOpOneRec),
                new CommandBinding(editSelectedCommand, EditSelected, CanOpOneRec),
                new CommandBinding(openFolderSelectedCommand, OpenFolderSelected, CanOpOneRec),
                new CommandBinding(removeSelectedCommand, RemoveSelected, CanOpMultiRec),
                new CommandBinding(deleteSelectedCommand, DeleteSelected, CanOpMultiRec),
            	};
        }

        #endregion

        #region Recording Mode

        /// <summary>
        /// Read through to the record manager; SetRecordingMode is where it is written.
        /// </summary>
        public RecordingMode RecordingMode { get { return recordManager.RecordingMode; } }

        #endregion

        #region Recording Area

        /// <summary>
        /// Area selection only applies to video and screenshot modes; audio and any other mode
        /// report no area.
        /// </summary>
        public bool CanSetArea => RecordingMode == RecordingMode.Video || RecordingMode == RecordingMode.Screenshot;
        public AreaSelectMode AreaMode { get; private set; }
        public bool IsFullScreen => AreaMode == AreaSelectMode.FullScreen;
        /// <summary>
        /// Relies on enum order: Custom and every value after it, including LastRegion, the fixed
        /// sizes and the Around modes, counts as custom.
        /// </summary>
        public bool IsCustom => AreaMode >= AreaSelectMode.Custom;
        /// <summary>
        /// Around_Last and every later enum value are the modes where a fixed-size frame follows
        /// the mouse instead of a fixed region.
        /// </summary>
        public bool IsAround => AreaMode >= AreaSelectMode.Around_Last;

        /// <summary>
        /// The enum name is used as the resource key, so each AreaSelectMode value needs a
        /// same-named resource string; modes without an area show "None".
        /// </summary>
        public string TitleArea
        {
            get
            {
                return ResStrArea + ": " + ResourceStringHelper.GetResourceString(
                    CanSetArea ? AreaMode.ToString() : "None");
            }
        }

        void CanSetRecArea(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanSetArea;
        }

        /// <summary>
        /// A ScreenInfo parameter selects one monitor as full screen; otherwise the parameter is an
        /// AreaSelectMode number. Every branch except Around shows the mask with Specified and a
        /// concrete rectangle, then refreshes the area titles and closes the recent list.
        /// </summary>
        void SetRecArea(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is ScreenInfo)
            {
                var scrInfo = e.Parameter as ScreenInfo;
                AreaMode = AreaSelectMode.FullScreen;

                // The monitor's native area is passed on as the physical-pixel rectangle to frame.
                var targetRect = scrInfo.NativeArea.ToRect();
                mainWindow.ShowMaskWindow(AreaSelectMode.Specified, targetRect, false);
            }
            else
            {
                AreaMode = (AreaSelectMode)Convert.ToInt32(e.Parameter);
                if (AreaMode == AreaSelectMode.FullScreen)
                {
                    Rect targetRect = ScreenManager.GetActiveScreenRect(CoordinateMode.Physical);
                    mainWindow.ShowMaskWindow(AreaSelectMode.Specified, targetRect, false);
                }
                else if (AreaMode == AreaSelectMode.Custom)
                {
                    mainWindow.ShowMaskWindow(AreaSelectMode.Custom, Rect.Empty, false);
                }
                else if (AreaMode >= AreaSelectMode.LastRegion && AreaMode < AreaSelectMode.Around_Last)
                {
                    if (AreaMode == AreaSelectMode.LastRegion)
                    {
                        // Reuses the region saved by AddToHistory after the last non-Around video
                        // recording.
                        mainWindow.ShowMaskWindow(AreaSelectMode.Specified, AppRecSettings.Settings.LastRegion, false);
                    }
                    else
                    {
                        Size fixedSize = Size.Empty;

                        switch (AreaMode)
                        {
                            case AreaSelectMode.Fixed_480P:
                                fixedSize = new Size(854, 480);
                                break;
                            case AreaSelectMode.Fixed_720P:
                                fixedSize = new Size(1280, 720);
                                break;
                            case AreaSelectMode.Fixed_640x360:
                                fixedSize = new Size(640, 360);
                                break;
                            case AreaSelectMode.Fixed_640x480:
                                fixedSize = new Size(640, 480);
                                break;
                            case AreaSelectMode.Fixed_800x600:
                                fixedSize = new Size(800, 600);
                                break;
                            case AreaSelectMode.Fixed_1024x768:
                                fixedSize = new Size(1024, 768);
                                break;
                            default:
                                break;
                        }

                        // Centres the fixed size on the active screen. Example for Fixed_720P on a
                        // 1920x1080 screen at (0,0): left = (1920 - 1280) / 2 = 320, top = (1080 -
                        // 720) / 2 = 180, giving (320, 180, 1280, 720).
                        var targetRect = ScreenManager.GetActiveScreenRect(CoordinateMode.Physical);
                        double targetLeft = targetRect.X + (targetRect.Width - fixedSize.Width) / 2.0;
                        double targetTop = targetRect.Y + (targetRect.Height - fixedSize.Height) / 2.0;
                        Rect tRect = new Rect(targetLeft, targetTop, fixedSize.Width, fixedSize.Height);
                        mainWindow.ShowMaskWindow(AreaSelectMode.Specified, tRect, false);
                    }
                }
                else
                {
                    // Around modes pass their own mode and only a size at the origin, since the
                    // mask places the frame; Around_Last takes its size from the saved last
                    // region.
                    var fixedSize = Size.Empty;

                    switch (AreaMode)
                    {
                        case AreaSelectMode.Around_Last:
                            fixedSize = AppRecSettings.Settings.LastRegion.Size;
                            break;
                        case AreaSelectMode.Around_720P:
                            fixedSize = new Size(1280, 720);
                            break;
                        case AreaSelectMode.Around_480P:
                            fixedSize = new Size(854, 480);
                            break;
                        case AreaSelectMode.Around_1024x768:
                            fixedSize = new Size(1024, 768);
                            break;
                        case AreaSelectMode.Around_800x600:
                            fixedSize = new Size(800, 600);
                            break;
                        case AreaSelectMode.Around_640x480:
                            fixedSize = new Size(640, 480);
                            break;
                        case AreaSelectMode.Around_640x360:
                            fixedSize = new Size(640, 360);
                            break;
                        default:
                            break;
                    }

                    mainWindow.ShowMaskWindow(AreaMode, new Rect(new Point(), fixedSize), false);
                    // Picking an Around mode starts recording at once and returns, skipping the
                    // title refresh and the recent-list close below.
                    StartRecording(sender, null);
                    return;
                }
            }

            UpdateAreas();
            SetRecentListVisible(false);
        }

        /// <summary>
        /// Called by other code to sync the area state: 1 means full screen, any other positive
        /// code means custom, and 0 or below only re-raises the area properties.
        /// </summary>
        public void UpdateAreas(int areaCode = 0)
        {
            if (areaCode > 0)
            {
                AreaMode = areaCode == 1 ? AreaSelectMode.FullScreen : AreaSelectMode.Custom;
            }

            OnPropertiesChanged("IsFullScreen", "IsCustom", "TitleArea");
        }

        #endregion

        #region Inputs

        public bool UseWebCam { get; private set; }
        public bool UseSpeaker { get; private set; }
        public bool UseMicrophone { get; private set; }

        /// <summary>
        /// Joins the enabled inputs, each followed by ", " except the microphone, then trims commas
        /// and spaces at both ends. Example: webcam alone gives "WebCam, ", trimmed to "WebCam";
        /// nothing enabled gives the "None" resource.
        /// </summary>
        public string TitleInputs
        {
            get
            {
                var inputs = $"{(UseWebCam ? ResStrWebCam + ", " : "")}{(UseSpeaker ? ResStrSpeaker + ", " : "")}{(UseMicrophone ? ResStrMicrophone : "")}";
                if (inputs.Length < 1)
                {
                    inputs = ResourceStringHelper.GetResourceString("None");
                }
            	else
            	{
                	inputs = inputs.Trim(' ', ',');
            	}

                return ResourceStringHelper.GetResourceString("Input") + ": " + inputs;
            }
        }

        /// <summary>
        /// Parameter "1" is the webcam, "2" the speaker and "3" the microphone, as SetRecInputs
        /// reads them. Audio mode disables only the webcam, screenshot mode enables only the
        /// webcam, and any mode not listed leaves CanExecute at its default false.
        /// </summary>
        void CanSetRecInputs(object sender, CanExecuteRoutedEventArgs e)
        {
            switch(RecordingMode)
            {
                case RecordingMode.Audio:
                    e.CanExecute = e.Parameter.ToString() != "1";
                    break;
                case RecordingMode.Screenshot:
                    e.CanExecute = e.Parameter.ToString() == "1";
                    break;
                case RecordingMode.Video:
                case RecordingMode.WebCam:
                    e.CanExecute = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Toggles one input and mirrors the audio flags into the record manager. In audio mode at
        /// least one audio source stays on. Example: speaker on and microphone off, toggling the
        /// speaker turns it off and forces the microphone on.
        /// </summary>
        void SetRecInputs(object sender, ExecutedRoutedEventArgs e)
        {
            switch (e.Parameter.ToString())
            {
                case "1":
                    UseWebCam = !UseWebCam;
                    // The webcam flag is only shown or hidden as a window here; the manager gets
                    // no webcam setting from this method.
                    mainWindow.ShowWebcamWindow(UseWebCam);
                    break;
                case "2":
                    UseSpeaker = !UseSpeaker;
                    RecordManager.Current.CaptureSpeaker = UseSpeaker;
                    if (RecordingMode == RecordingMode.Audio && !UseSpeaker)
                    {
                        UseMicrophone = true;
                        RecordManager.Current.CaptureMicrophone = true;
                    }
                    break;
                case "3":
                    UseMicrophone = !UseMicrophone;
                    RecordManager.Current.CaptureMicrophone = UseMicrophone;
                    if (RecordingMode == RecordingMode.Audio && !UseMicrophone)
                    {
                        UseSpeaker = true;
                        RecordManager.Current.CaptureSpeaker = true;
                    }
                    break;
                default:
                    break;
            }
        
            UpdateInputs();
            SetRecentListVisible(false);
        }
        
        /// <summary>
        /// Only switches inputs on, never off, using the same 1/2/3 codes; unlike SetRecInputs it
        /// does not show the webcam window.
        /// </summary>
        public void UpdateInput(int input)
        {
            switch (input)
            {
                case 1:
                    UseWebCam = true;
                    break;
                case 2:
                    UseSpeaker = true;
                    RecordManager.Current.CaptureSpeaker = true;
                    break;
                case 3:
                    UseMicrophone = true;
                    RecordManager.Current.CaptureMicrophone = true;
                    break;
            }
        
            UpdateInputs();
            SetRecentListVisible(false);
        }

        /// <summary>
        /// One notification batch covers the three flags and the title built from them.
        /// </summary>
        private void UpdateInputs()
        {
            OnPropertiesChanged("UseWebCam", "UseSpeaker", "UseMicrophone", "TitleInputs");
        }

        #endregion

        #region Paint

        public string TitlePaint
        {
            get
            {
                // Reads painting state from the mask window, so this and PaintPanelBrush must be
                // re-raised whenever SetPaintingMode is called.
                return ResStrPaint + ": " + (mainWindow.MaskWin.PaintingMode ? ResStrOn : ResStrOff);
            }
        }

        public SolidColorBrush PaintPanelBrush
        {
            get
            {
                return mainWindow.MaskWin.PaintingMode ? panelLightBrush : panelBrush;
            }
        }

        /// <summary>
        /// Each checked property is named after a PaintToolType value plus "ToolChecked";
        /// SetPaintTool raises them by building that string, so enum and property names must stay
        /// in step.
        /// </summary>
        public bool RectangleToolChecked => PaintManager.Current.ToolType == PaintToolType.Rectangle;

        public bool EllipseToolChecked => PaintManager.Current.ToolType == PaintToolType.Ellipse;

        public bool LineToolChecked => PaintManager.Current.ToolType == PaintToolType.Line;

        public bool ArrowToolChecked => PaintManager.Current.ToolType == PaintToolType.Arrow;

        public bool PencilToolChecked => PaintManager.Current.ToolType == PaintToolType.Pencil;

        public bool HighlightToolChecked => PaintManager.Current.ToolType == PaintToolType.Highlight;

        public bool TextToolChecked => PaintManager.Current.ToolType == PaintToolType.Text;

        public bool NumberToolChecked => PaintManager.Current.ToolType == PaintToolType.Number;

        public bool EraserToolChecked => PaintManager.Current.ToolType == PaintToolType.Eraser;

        /// <summary>
        /// Selecting the active tool again switches to None, so each tool button acts as a toggle.
        /// With null args the parameter converts to 0, giving the enum's zero value, or None when
        /// that value is already active. Painting mode follows whether any tool remains selected.
        /// </summary>
        private void SetPaintTool(object sender, ExecutedRoutedEventArgs e)
        {
            PaintToolType oldType = PaintManager.Current.ToolType;
            PaintToolType toolType = (PaintToolType)Convert.ToInt32(e?.Parameter);
            PaintManager.Current.ToolType = toolType == oldType ? PaintToolType.None : toolType;

            mainWindow.MaskWin.SetPaintingMode(PaintManager.Current.ToolType != PaintToolType.None);

            // Raises both the old and the new tool's checked property so exactly the current
            // button shows as checked; the mask cursor is refreshed to match the tool.
            OnPropertyChanged(oldType + "ToolChecked");
            OnPropertyChanged(PaintManager.Current.ToolType + "ToolChecked");
            OnPropertiesChanged("PaintPanelBrush", "TitlePaint");
            mainWindow.MaskWin.ViewModel.NotifyCursorChange();
        }

        /// <summary>
        /// Used before recording stops, clears and screenshots finish to turn the tool off through
        /// the same path as the toggle.
        /// </summary>
        public void CancelPainting()
        {
            SetPaintTool(null, null);
            OnPropertiesChanged("PaintPanelBrush", "TitlePaint");
        }

        public bool ThinWidthChecked => PaintManager.Current.LineWidth == PaintLineWidth.Thin;

        public bool MediumWidthChecked => PaintManager.Current.LineWidth == PaintLineWidth.Medium;

        public bool ThickWidthChecked => PaintManager.Current.LineWidth == PaintLineWidth.Thick;

        public bool VeryThickWidthChecked => PaintManager.Current.LineWidth == PaintLineWidth.VeryThick;

        /// <summary>
        /// Like the tools, width properties are named after the PaintLineWidth value plus
        /// "WidthChecked"; nothing is raised when the same width is chosen again.
        /// </summary>
        private void SetLineWidth(object sender, ExecutedRoutedEventArgs e)
        {
            var oldWidth = PaintManager.Current.LineWidth;
            PaintManager.Current.LineWidth = (PaintLineWidth)Convert.ToInt32(e.Parameter);
            if (oldWidth != PaintManager.Current.LineWidth)
            {
                OnPropertyChanged(oldWidth + "WidthChecked");
                OnPropertyChanged(PaintManager.Current.LineWidth + "WidthChecked");
                mainWindow.MaskWin.ViewModel.NotifyCursorChange();
            }
        }

        /// <summary>
        /// A new brush is built on every read from the manager's current color, so it must be
        /// re-raised after the color index changes.
        /// </summary>
        public SolidColorBrush PaintColorBrush => new SolidColorBrush(PaintManager.Current.CurrentColor);

        /// <summary>
        /// The parameter is an index into the paint manager's colors, not a color value; an
        /// unchanged index raises nothing.
        /// </summary>
        private void SetPaintColor(object sender, ExecutedRoutedEventArgs e)
        {
            var color = Convert.ToInt32(e.Parameter);
            if (color != PaintManager.Current.ColorIndex)
            {
                PaintManager.Current.ColorIndex = color;
                OnPropertyChanged("PaintColorBrush");
            }
        }

        private void PaintUndo(object sender, ExecutedRoutedEventArgs e)
        {
            PaintManager.Current.PerformUndo();
        }

        private void PaintRedo(object sender, ExecutedRoutedEventArgs e)
        {
            PaintManager.Current.PerformRedo();
        }

        /// <summary>
        /// Turns the tool off first, then clears all drawings, then re-raises width and color so
        /// the bindings re-read them after ClearAll.
        /// </summary>
        private void PaintClear(object sender, ExecutedRoutedEventArgs e)
        {
            CancelPainting();
            PaintManager.Current.ClearAll();
            OnPropertiesChanged("ThinWidthChecked", "MediumWidthChecked", "ThickWidthChecked", "VeryThickWidthChecked", "PaintColorBrush");
        }

        #endregion

        #region Recording Flow

        /// <summary>
        /// Pass-through status values from the record manager; their dependent titles are re-raised
        /// from the manager's event handlers.
        /// </summary>
        public RecordingCommandStatus CommandStatus => recordManager.CommandStatus;
        public RecordingCoreStatus CoreStatus => recordManager.CoreStatus;
        public bool RecordingTerminated => recordManager.RecordingTerminated;

        /// <summary>
        /// While a stop has been requested and the manager is still in StopInvoking, the stop
        /// button reads "Encoding".
        /// </summary>
        public string TitleStop
        {
            get
            {
                return ResourceStringHelper.GetResourceString(
                    CommandStatus == RecordingCommandStatus.StopInvoking ? "Encoding" : "Stop");
            }
        }

        public string TitlePauseResume
        {
            get
            {
                return ResourceStringHelper.GetResourceString(
                    CoreStatus == RecordingCoreStatus.Working ? "Pause" : "Resume");
            }
        }

        /// <summary>
        /// Pause, resume and stop are offered only while the core is not idle and no other command
        /// is being processed.
        /// </summary>
        public bool CanPauseResumeStop => CoreStatus != RecordingCoreStatus.Idle &&
            CommandStatus == RecordingCommandStatus.WaitForCommand;

        /// <summary>
        /// Screenshot mode hands off to TakeScreenshot. Otherwise a running or paused recording
        /// makes this a no-op. Audio mode shows the mask over the active screen only when a
        /// countdown will run; video mode opens the last region if the mask is hidden. The area
        /// panel then shrinks, the paint panel grows and the record button swaps with stop over 0.2
        /// s.
        /// </summary>
        public void StartRecording(object sender, ExecutedRoutedEventArgs e)
        {
            if (RecordingMode == RecordingMode.Screenshot)
            {
                TakeScreenshot(sender, e);
            }
            else
            {
                if (mainWindow.RecordingOrPaused)
                {
                    return;
                }

                if (RecordingMode == RecordingMode.Audio)
                {
                    if(AppRecSettings.Settings.ShowCountdown)
                    {
                        Rect targetRect = ScreenManager.GetActiveScreenRect(CoordinateMode.Physical);
                        mainWindow.ShowMaskWindow(AreaSelectMode.Specified, targetRect, false);
                    }
                }
                else if (!mainWindow.MaskWin.IsVisible)
                {
                    mainWindow.ShowMaskWindow(AreaSelectMode.Specified, AppRecSettings.Settings.LastRegion, false);
                }

                var animationDuration = new Duration(TimeSpan.FromSeconds(0.2));
                if (RecordingMode == RecordingMode.Video)
                {
                    mainWindow.PanelArea.Margin = new Thickness(0, 10, 0, 10);
                	mainWindow.PanelPaint.Margin = new Thickness(10, 10, 10, 10);

                    mainWindow.PanelArea.BeginAnimation(FrameworkElement.WidthProperty, new DoubleAnimation(150, 0, animationDuration));
                    mainWindow.PanelPaint.BeginAnimation(FrameworkElement.WidthProperty, new DoubleAnimation(0, 150, animationDuration));
                }
                mainWindow.PanelRec.BeginAnimation(FrameworkElement.WidthProperty, new DoubleAnimation(100, 0, animationDuration));
                mainWindow.PanelStop.BeginAnimation(FrameworkElement.WidthProperty, new DoubleAnimation(0, 100, animationDuration));
                SetRecentListVisible(false);

                // Lets the mask fix up its recording rectangle, given whether full-screen mode is
                // on, before capture reads DeviceRecordingRect.
                mainWindow.MaskWin.VerifyRecordingRect(IsFullScreen);

                if(IsAround)
                {
                    mainWindow.WindowState = WindowState.Minimized;
                }

                // With a countdown the mask's view model runs it; without one, capture starts at
                // once through AfterCountdown.
                if(AppRecSettings.Settings.ShowCountdown)
                {
                    mainWindow.MaskWin.ViewModel.StartCountdown();
                }
                else
                {
                    AfterCountdown();
                }
            }
        }

        /// <summary>
        /// Second half of starting. In video mode a mouse hook is needed for Around framing or
        /// cursor capture, and a failed hook shows a message and returns before capture. Non-Around
        /// recordings fix the rectangle from the mask; then capture starts, the UI switches to
        /// recording and hotkeys are registered.
        /// </summary>
        public void AfterCountdown()
        {
            if (RecordingMode == RecordingMode.Video)
            {
                if(IsAround || AppRecSettings.Settings.CaptureCursor)
                {
                    if (!mainWindow.MaskWin.StartHookMouse())
                    {
                        AvalonDialog.ShowResourceMessage("MouseHookFailed");
                        return;
                    }
                }

                if (!IsAround)
                {
                    RecordManager.Current.RecordingRect = mainWindow.MaskWin.DeviceRecordingRect;
                }
            }

            RecordManager.Current.StartCapture();

            mainWindow.RecordingUIStatus = RecordingUIStatus.Recording;

            mainWindow.RegisterHotKey();
        }

        /// <summary>
        /// Raises CanPauseResumeStop before issuing the call; the state change itself arrives later
        /// through OnRecordProcessStepChanged, which updates the title and UI status.
        /// </summary>
        public void PauseResumeRecording(object sender, ExecutedRoutedEventArgs e)
        {
            OnPropertyChanged("CanPauseResumeStop");

            if(CoreStatus == RecordingCoreStatus.Working)
            {
                RecordManager.Current.PauseCapture();
            }
            else
            {
                RecordManager.Current.ResumeCapture();
            }
        }

        /// <summary>
        /// Does nothing unless recording or paused. Shows a wait cursor, which
        /// OnRecordProcessStopped resets to the arrow, stops capture and unregisters hotkeys. In
        /// video mode it then removes the mouse hook, painting, mask contents and the webcam
        /// window.
        /// </summary>
        public void StopRecording(object sender, ExecutedRoutedEventArgs e)
        {
            if (!mainWindow.RecordingOrPaused)
            {
                return;
            }

            mainWindow.Cursor = Cursors.Wait;

            RecordManager.Current.StopCapture();

            mainWindow.UnregisterHotKey();

            if (RecordingMode == RecordingMode.Video)
            {
                if(IsAround || AppRecSettings.Settings.CaptureCursor)
                {
                    mainWindow.MaskWin.StopHookMouse();
                }

                CancelPainting();
                mainWindow.ClearMaskWindow(true);

                mainWindow.MaskWin.ViewModel.NotifyRecInProgress();

                UseWebCam = false;
                mainWindow.ShowWebcamWindow(false);
            }

            // Setting Topmost on and straight off brings the window to the front without leaving
            // it pinned above others.
            mainWindow.RecordingUIStatus = RecordingUIStatus.Resizing;

            mainWindow.Topmost = true;
            mainWindow.Topmost = false;
            mainWindow.WindowState = WindowState.Normal;
            OnPropertiesChanged("UseWebCam", "CanPauseResumeStop", "TitleStop");
        }

        /// <summary>
        /// Offers a save dialog in the output folder with a default name of the local time as
        /// yyyyMMddHHmmss plus the manager's extension. The task manager is deactivated while the
        /// modal dialog is open; cancelling returns an empty string.
        /// </summary>
        string ShowDialogOnEnd()
        {
            var fileExt = recordManager.OutputExtension;

            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                InitialDirectory = AppRecSettings.Settings.OutputPath,
                Filter = $"{fileExt} file (*.{fileExt})|*.{fileExt}",
                FileName = (DateTime.Now.ToString("yyyyMMddHHmmss.") + fileExt),
                RestoreDirectory = true,
                CheckPathExists = true
            };

            TaskManager.IsActive = false;
            bool? dialogResult = saveFileDialog.ShowDialog();
            TaskManager.IsActive = true;

            return dialogResult == true ? saveFileDialog.FileName : string.Empty;
        }

        /// <summary>
        /// Handles the end of a recording. Whether a scheduled task is running is captured first,
        /// since the task is marked finished later. A terminated run or empty filename skips naming
        /// and history, but the panel restore below still runs.
        /// </summary>
        private void OnRecordProcessStopped(string outputFilename)
        {
            bool skipAddToHistory = false;
            bool isScheduledTask = TaskManager.NextTask != null && TaskManager.NextTask.Status == TaskStatus.Working;

            if (!RecordingTerminated && !string.IsNullOrEmpty(outputFilename))
            {
                var newFileName = outputFilename;
                // Scheduled tasks never prompt for a name. A cancelled dialog returns empty, so
                // the output file is deleted and no history entry is added; a failed move keeps
                // the original path.
                if (AppRecSettings.Settings.CustomizeOutputFilename && !isScheduledTask)
                {
                    newFileName = ShowDialogOnEnd();
                    if (newFileName.Length > 1)
                    {
                        if(FileHelper.MoveFile(outputFilename, newFileName) != FileOperationResult.Success)
                        {
                            MainWindow.StaticMainWin.Dispatcher.Invoke(() =>
                            {
                                AvalonDialog.ShowResourceMessage("ResultFileNotFound");
                            });
                            newFileName = outputFilename;
                        }
                    }
                    else
                    {
                        FileHelper.DeleteFile(outputFilename);
                        skipAddToHistory = true;
                    }
                }

                if(!skipAddToHistory)
                {
                    // Any mode other than video is recorded as audio, with the mask rectangle only
                    // kept for video.
                    if (RecordingMode == RecordingMode.Video)
                    {
                        var selectedRect = mainWindow.MaskWin.DeviceRecordingRect;
                        AddToHistory(newFileName, recordManager.RecordDuration, selectedRect, (int)RecentListType.Videos);
                    }
                    else
                    {
                        AddToHistory(newFileName, recordManager.RecordDuration, Rect.Empty, (int)RecentListType.Audios);
                    }
                }
            }

            // Reverses the StartRecording panel animations, reopens the recent list and, for a
            // scheduled task, marks it finished, saves settings and rechecks tasks. The UI always
            // returns to video mode afterwards.
            mainWindow.Dispatcher.Invoke(delegate()
            {
                var animationDuration = new Duration(TimeSpan.FromSeconds(0.2));
                if (RecordingMode == RecordingMode.Video)
                {
                    mainWindow.PanelArea.Margin = new Thickness(10, 10, 0, 10);
                    mainWindow.PanelPaint.Margin = new Thickness(10, 10, 0, 10);

                    mainWindow.PanelArea.BeginAnimation(FrameworkElement.WidthProperty, new DoubleAnimation(0, 150, animationDuration));
                    mainWindow.PanelPaint.BeginAnimation(FrameworkElement.WidthProperty, new DoubleAnimation(150, 0, animationDuration));
                }
                mainWindow.PanelRec.BeginAnimation(FrameworkElement.WidthProperty, new DoubleAnimation(0, 100, animationDuration));
                mainWindow.PanelStop.BeginAnimation(FrameworkElement.WidthProperty, new DoubleAnimation(100, 0, animationDuration));
                SetRecentListVisible(true);

                OnPropertiesChanged("CanPauseResumeStop", "TitleStop");

                if (isScheduledTask)
                {
                    TaskManager.NextTask.Status = TaskStatus.Finished;
                    SettingsManager.SaveSettings();
                    TaskManager.CheckTasks(false);

                    OnPropertiesChanged("ClockBrush", "TaskTimerVisibility");
                }

                SetRecordingMode(IxveTor.RecordingMode.Video, false);

                mainWindow.Cursor = Cursors.Arrow;
            });
        }

        /// <summary>
        /// Any core status other than Working is shown as paused in the UI.
        /// </summary>
        private void OnRecordProcessStepChanged(RecordingCoreStatus newStatus, RecordingCoreStatus oldStatus)
        {
            mainWindow.Dispatcher.Invoke(delegate()
            {
                mainWindow.RecordingUIStatus = newStatus == RecordingCoreStatus.Working ? RecordingUIStatus.Recording : RecordingUIStatus.Paused;

                OnPropertiesChanged("TitlePauseResume", "CanPauseResumeStop");

                mainWindow.MaskWin.ViewModel.NotifyRecInProgress();
            });
        }

        /// <summary>
        /// Stops the recording and shows a crash log dialog. Dispatcher.Invoke waits until the
        /// modal dialog closes, so the manager's cleanup is scheduled 50 ms after that.
        /// </summary>
        private void OnRecordTerminated()
        {
            mainWindow.Dispatcher.Invoke(delegate()
            {
                StopRecording(null, null);

                CrashLog crashLog = new CrashLog();
                AvalonDialog dialog = new AvalonDialog
                {
                    Title = "PrireVel Screen Recorder",
                    Content = crashLog
                };
                dialog.Buttons = new Button[] { dialog.CloseButton };
                dialog.ShowDialog();
            });

            TaskHelper.RunDelayed(() => RecordManager.Current.TerminatedClean(), 50);
        }

        /// <summary>
        /// Same stop path as a manual stop, followed by a message and a debug line with the elapsed
        /// duration.
        /// </summary>
        private void OnRecordOverloaded()
        {
            mainWindow.Dispatcher.Invoke(delegate()
            {
                StopRecording(null, null);
                AvalonDialog.ShowResourceMessage("ProcessOverloaded");
                DebugHelper.WriteLine($"Overload detected after elapsed {recordManager.RecordDuration}");
            });
        }

        /// <summary>
        /// Records a finished output. Around recordings take their resolution from the mask's frame
        /// size, others from the region. Non-Around video saves its region as LastRegion, which
        /// feeds the LastRegion and Around_Last area modes.
        /// </summary>
        void AddToHistory(string fullPath, TimeSpan duration, Rect region, int recType)
        {
            var resolution = IsAround ? mainWindow.MaskWin.AroundSize : region.Size;

            var fileExt = Path.GetExtension(fullPath);
            var item = new HistoryItem(fullPath, duration, resolution, recType);
            historyManager.AppendItem(item);

            // Builds a log line; the extension keeps its dot, so ".mp4" yields "format v.mp4".
            // Durations format as hh:mm:ss, so 1 h 2 min 3 s prints "01:02:03"; screenshot lines
            // omit duration.
            var onlineLogString = "Complete recording" + ", ";
            switch (recType)
            {
                case (int)RecentListType.Videos:
                    onlineLogString += $"format v{fileExt}, ";
                    if (!IsAround)
                    {
                        onlineLogString += $"size {resolution}, ";
                        AppRecSettings.Settings.LastRegion = region;
                        SettingsManager.SaveSettings();
                    }    
                    else
                    {
                        onlineLogString += $"size {resolution}(around), ";
                    }    
            		onlineLogString += "duration " + duration.ToString("hh\\:mm\\:ss");
                    break;
                case (int)RecentListType.Audios:
                    onlineLogString += $"format a{fileExt}, ";
                    onlineLogString += "duration " + duration.ToString("hh\\:mm\\:ss");
                    break;
                case (int)RecentListType.Screenshots:
                    onlineLogString += $"format s{fileExt}, ";
                    onlineLogString += $"size {resolution}";
                    break;
            }
            DebugHelper.SendOnlineLog(onlineLogString, 3);

            // Switches to the tab for the new item; RecentItems is raised again because the setter
            // is silent when that tab was already selected.
            RecentListType = (RecentListType)recType;
            OnPropertyChanged("RecentItems");
        }

        #endregion

        #region Scheduled Tasks

        /// <summary>
        /// Grey text brush and orange accent brush; the clock and timer icons switch to the accent
        /// when a task is pending or auto-stop is on.
        /// </summary>
        readonly SolidColorBrush buttonTextBrush = new SolidColorBrush(Color.FromArgb(0xff, 0xb0, 0xb0, 0xb0));
        readonly SolidColorBrush accentBrush = new SolidColorBrush(Color.FromArgb(0xff, 0xff, 0x88, 0x66));

        public SolidColorBrush ClockBrush => TaskManager.NextTask == null ? buttonTextBrush : accentBrush;

        public SolidColorBrush TimerBrush => TaskManager.IsAutoStop ? accentBrush : buttonTextBrush;

        public string TaskCountdown { get; private set; }

        /// <summary>
        /// Hidden rather than Collapsed, so the timer keeps its layout space when no task is
        /// scheduled.
        /// </summary>
        public Visibility TaskTimerVisibility => TaskManager.NextTask == null ? Visibility.Hidden : Visibility.Visible;

        /// <summary>
        /// The task manager is deactivated and the mask hidden while the modal task list is open,
        /// then settings are saved and both are restored.
        /// </summary>
        private void SetTasks(object sender, ExecutedRoutedEventArgs e)
        {
            TaskManager.IsActive = false;

            mainWindow.HideMask();

            TaskList taskList = new TaskList();
            var dialogTitle = "PrireVel Screen Recorder - " + ResourceStringHelper.GetResourceString("ScheduledTasks");
            AvalonDialog dialog = new AvalonDialog
            {
                Title = dialogTitle,
                Content = taskList
            };
            taskList.SetParentDialog(dialog);
            dialog.Buttons = new Button[] { dialog.CloseButton };
            dialog.ShowDialog();
            SettingsManager.SaveSettings();

            mainWindow.ShowMask();

            TaskManager.IsActive = true;

            OnPropertiesChanged("ClockBrush", "TaskTimerVisibility");
        }

        /// <summary>
        /// Edits auto-stop settings in a modal dialog; only OK copies the three values into the app
        /// settings, and Cancel drops the edits.
        /// </summary>
        private void SetAutoStop(object sender, ExecutedRoutedEventArgs e)
        {
            TaskManager.IsActive = false;

            mainWindow.HideMask();

            TaskAutoStop taskAutoStop = new TaskAutoStop();
            var dialogTitle = "PrireVel Screen Recorder - " + ResourceStringHelper.GetResourceString("AutoStop");
            AvalonDialog dialog = new AvalonDialog();
            dialog.Title = dialogTitle;
            dialog.Content = taskAutoStop;
            dialog.Buttons = new Button[] { dialog.OkButton, dialog.CancelButton };
            dialog.ShowDialog();

            if (dialog.MessageBoxResult == MessageBoxResult.OK)
            {
                AppRecSettings.Settings.AutoStopSettings.IsAutoStop = taskAutoStop.AutoStopSettings.IsAutoStop;
                AppRecSettings.Settings.AutoStopSettings.Duration = taskAutoStop.AutoStopSettings.Duration;
                AppRecSettings.Settings.AutoStopSettings.CompleteAction = taskAutoStop.AutoStopSettings.CompleteAction;
            }

            mainWindow.ShowMask();

            TaskManager.IsActive = true;

            OnPropertyChanged("TimerBrush");
        }

        /// <summary>
        /// Repeated identical strings raise nothing; a new string also refreshes the clock brush
        /// and timer visibility, which depend on the next task.
        /// </summary>
        public void UpdateTaskCountdown(string timerStr)
        {
            if (TaskCountdown != timerStr)
            {
                TaskCountdown = timerStr;
                OnPropertiesChanged("TaskCountdown", "ClockBrush", "TaskTimerVisibility");
            }
        }

        #endregion

        #region Recent List

        public bool ShowRecentList { get; private set; }

        /// <summary>
        /// The list collapses to free its space, while the up and down arrows swap with Hidden so
        /// each keeps its slot.
        /// </summary>
        public Visibility ListVisibility => ShowRecentList ? Visibility.Visible : Visibility.Collapsed;
        public Visibility UpVisibility => ShowRecentList ? Visibility.Visible : Visibility.Hidden;
        public Visibility DownVisibility => ShowRecentList ? Visibility.Hidden : Visibility.Visible;
        public SolidColorBrush ControlBarBackground => ShowRecentList ? inactiveTabBackBrush : Brushes.Transparent;

        /// <summary>
        /// Unlike SetRecentListVisible, always animates, because the flag is flipped every time.
        /// </summary>
        void ToggleRecentList(object sender, ExecutedRoutedEventArgs e)
        {
            ShowRecentList = !ShowRecentList;
            UpdateRecentList();
        }

        /// <summary>
        /// Skips the animation when the list is already in the requested state.
        /// </summary>
        void SetRecentListVisible(bool show)
        {
            if (show != ShowRecentList)
            {
                ShowRecentList = show;
                UpdateRecentList();
            }
        }

        /// <summary>
        /// Animates the window height between MainWinHeight and 400 over 0.2 s. When opening would
        /// bring the bottom past 50 px above the virtual screen height, the top moves up by 400 -
        /// MainWinHeight. Example: at top 700 on a 1080-high screen, 1100 &gt; 1030, so with a 100
        /// px base height the top slides to 400.
        /// </summary>
        void UpdateRecentList()
        {
            double mainHeight = ShowRecentList ? MainWindow.MainWinHeight : 400;
            double toHeight = ShowRecentList ? 400 : MainWindow.MainWinHeight;
            Duration animationPeriod = new Duration(TimeSpan.FromSeconds(0.2));
            DoubleAnimation animation = new DoubleAnimation(mainHeight, toHeight, animationPeriod);
            mainWindow.BeginAnimation(FrameworkElement.HeightProperty, animation);
            if (ShowRecentList && mainWindow.Top + 400 > SystemParameters.VirtualScreenHeight - 50)
            {
                var top = mainWindow.Top;
                toHeight = mainWindow.Top - 400 + MainWindow.MainWinHeight;
                animation = new DoubleAnimation(top, toHeight, animationPeriod);
                mainWindow.BeginAnimation(MainWindow.TopProperty, animation);
            }

            OnPropertiesChanged("ListVisibility", "DownVisibility", "UpVisibility", "ControlBarBackground");
        }

        /// <summary>
        /// Dark grey at alpha 0xcc (204 of 255) behind inactive tabs and, while the list is open,
        /// the control bar.
        /// </summary>
        readonly SolidColorBrush inactiveTabBackBrush = new SolidColorBrush(Color.FromArgb(0xcc, 0x20, 0x20, 0x20));

        /// <summary>
        /// The active tab is transparent and bold; the others get the dark brush and normal weight.
        /// </summary>
        public SolidColorBrush VideoBrush => recentListType == RecentListType.Videos ? Brushes.Transparent : inactiveTabBackBrush;
        public SolidColorBrush AudioBrush => recentListType == RecentListType.Audios ? Brushes.Transparent : inactiveTabBackBrush;
        public SolidColorBrush ScreenShotBrush => recentListType == RecentListType.Screenshots ? Brushes.Transparent : inactiveTabBackBrush;
        public FontWeight VideoWeight => recentListType == RecentListType.Videos ? FontWeights.Bold : FontWeights.Normal;
        public FontWeight AudioWeight => recentListType == RecentListType.Audios ? FontWeights.Bold : FontWeights.Normal;
        public FontWeight ScreenShotWeight => recentListType == RecentListType.Screenshots ? FontWeights.Bold : FontWeights.Normal;
    
        /// <summary>
        /// Raises the styling of all three tabs plus RecentItems only when the tab changes.
        /// </summary>
        public RecentListType RecentListType
        {
            get { return recentListType; }
            set
            {
                if (value != recentListType)
                {
                    recentListType = value;
                    OnPropertiesChanged("VideoBrush", "AudioBrush", "ScreenShotBrush",
                        "VideoWeight", "AudioWeight", "ScreenShotWeight", "RecentItems");
                }
            }
        }

        /// <summary>
        /// Deferred LINQ filters, evaluated again each time they are enumerated, over the list
        /// captured in the constructor.
        /// </summary>
        IEnumerable<HistoryItem> VideoItems => historyItems.Where(item => item.RecType == (int)RecentListType.Videos);
        IEnumerable<HistoryItem> AudioItems => historyItems.Where(item => item.RecType == (int)RecentListType.Audios);
        IEnumerable<HistoryItem> ScreenShotItems => historyItems.Where(item => item.RecType == (int)RecentListType.Screenshots);

        /// <summary>
        /// Audios and Screenshots pick their filter; any other value falls back to videos.
        /// </summary>
        public IEnumerable<HistoryItem> RecentItems
        {
            get
            {
                if (recentListType == RecentListType.Audios)
                {
                    return AudioItems;
                }
                else if (recentListType == RecentListType.Screenshots)
                {
                    return ScreenShotItems;
                }

                return VideoItems;
            }
        }

        /// <summary>
        /// Set by the view from the list selection; when null, the CanExecute handlers below use ?.
        /// and report disabled.
        /// </summary>
        public IList SelectedItems { get; set; }

        void CanOpOneRec(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = SelectedItems?.Count == 1;
        }

        /// <summary>
        /// Opens the first selected item with its default handler through ShellExecute. The first
        /// play marks the item read and refreshes the list; a missing file shows a message instead.
        /// </summary>
        void PlaySelected(object sender, ExecutedRoutedEventArgs e)
        {
            if (SelectedItems.Count > 0 && SelectedItems[0] is HistoryItem item)
            {
                var fullPath = Path.Combine(item.Filepath, item.Filename);
                if (File.Exists(fullPath))
                {
                    NativeMethods.ShellExecute(IntPtr.Zero, "open", fullPath, "", "", ShowCommands.SW_SHOWNORMAL);
                    if (!item.Readed)
                    {
                        historyManager.SetItemReaded(item);
                        OnPropertyChanged("RecentItems");
                    }
                }
                else
                {
                    AvalonDialog.ShowResourceMessage("TargetFileNotFound");
                }
            }
        }

        void EditSelected(object sender, ExecutedRoutedEventArgs e)
        {
            AvalonDialog.ShowResourceMessage("FunctionNotImplemented");
        }

        /// <summary>
        /// Starts Explorer with /select on the quoted full path, so the folder opens with the file
        /// highlighted; any failure to start it shows a fixed message.
        /// </summary>
        void OpenFolderSelected(object sender, ExecutedRoutedEventArgs e)
        {
            if (SelectedItems.Count > 0 && SelectedItems[0] is HistoryItem item)
            {
                var fullPath = Path.Combine(item.Filepath, item.Filename);
                try
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    startInfo.FileName = "explorer.exe";
                    startInfo.Arguments = "/e" + ", " + "/select" + ", " + "\"" + fullPath + "\"";
                    startInfo.UseShellExecute = false;
                    Process.Start(startInfo);
                }
                catch
                {
                    AvalonDialog.ShowMessage("Cannot start explorer process!");
                }
            }
        }

        void CanOpMultiRec(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = SelectedItems?.Count > 0;
        }

        /// <summary>
        /// Drops the selected entries from history only, leaving files on disk. Each DeleteItem
        /// call passes false and the list is saved once after the loop.
        /// </summary>
        void RemoveSelected(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (var selected in SelectedItems)
            {
                if (selected is HistoryItem item)
                {
                    historyManager.DeleteItem(item, false);
                }
            }

            historyManager.SaveItems();
            OnPropertyChanged("RecentItems");
        }

        /// <summary>
        /// Same as RemoveSelected but also deletes each file at Filepath plus Filename.
        /// </summary>
        void DeleteSelected(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (var selected in SelectedItems)
            {
                if (selected is HistoryItem item)
                {
                    historyManager.DeleteItem(item, false);
                    FileHelper.DeleteFile(Path.Combine(item.Filepath, item.Filename), true);
                }
            }

            historyManager.SaveItems();
            OnPropertyChanged("RecentItems");
        }

        #endregion

        #region ScreenShot

        /// <summary>
        /// Clears the mask's inner region and text and hides the main window, then 200 ms later, on
        /// the UI thread, copies the mask's device rectangle from the screen. Sizes and offsets are
        /// truncated to int, so a 1280.6 px width gives a 1280 px bitmap.
        /// </summary>
        private void TakeScreenshot(object sender, ExecutedRoutedEventArgs e)
        {
            mainWindow.MaskWin.ClearInnerRegionAndText();
            mainWindow.Hide();

            TaskHelper.RunDelayed(() =>
            {
                mainWindow.Dispatcher.Invoke(() =>
                {
                    var selectedRect = mainWindow.MaskWin.DeviceRecordingRect;
                    System.Drawing.Bitmap screenShotBitmap = new System.Drawing.Bitmap((int)selectedRect.Width, (int)selectedRect.Height);
                    using (System.Drawing.Graphics gfx = System.Drawing.Graphics.FromImage(screenShotBitmap))
                    {
                        gfx.CopyFromScreen((int)selectedRect.Left, (int)selectedRect.Top, 0, 0, screenShotBitmap.Size);
                    }
                    var player = new System.Media.SoundPlayer();
                    player.Stream = Properties.Resources.sound_capture;
                    player.Play();

                    // GetHbitmap creates a new GDI bitmap, so the handle is released with
                    // DeleteObject once the BitmapSource has been built from it.
                    if (AppRecSettings.Settings.ScreenshotToClipboard)
                    {
                        IntPtr screenShotPtr = screenShotBitmap.GetHbitmap();
                        BitmapSource screenShotBmpSrc = Imaging.CreateBitmapSourceFromHBitmap(screenShotPtr, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                        NativeMethods.DeleteObject(screenShotPtr);
                        Clipboard.SetImage(screenShotBmpSrc);
                    }

                    // The file name is a timestamp plus the format's enum name; png and jpg get
                    // their encoders and any other format is saved as BMP.
                    string ssExt = AppRecSettings.Settings.ScreenshotFormat.ToString();
                    string fn = DateTime.Now.ToString("yyyyMMddHHmmss.") + ssExt;
                    string path = Path.Combine(AppRecSettings.Settings.OutputPath, fn);

                    System.Drawing.Imaging.ImageFormat format = AppRecSettings.Settings.ScreenshotFormat == ScreenshotFormat.png ? System.Drawing.Imaging.ImageFormat.Png :
                        AppRecSettings.Settings.ScreenshotFormat == ScreenshotFormat.jpg ? System.Drawing.Imaging.ImageFormat.Jpeg :
                        System.Drawing.Imaging.ImageFormat.Bmp;
                    screenShotBitmap.Save(path, format);
                    screenShotBitmap.Dispose();

                    // Duration is TimeSpan.MinValue since screenshots have none; the screenshot
                    // log line does not print it.
                    AddToHistory(path, TimeSpan.MinValue, selectedRect, (int)RecentListType.Screenshots);
                    OnPropertyChanged("RecentItems");

                    // Restores the window, reopens the recent list, clears the mask and returns to
                    // video mode.
                    CancelPainting();
                    mainWindow.Show();
                    SetRecentListVisible(true);
                    mainWindow.ClearMaskWindow(true);
                    SetRecordingMode(RecordingMode.Video, false);
                });
            }, 200);
        }

        #endregion

        #region String Resources

        /// <summary>
        /// Each read looks up the current resource, so a language change only shows once
        /// RefreshResourceStrings raises these names.
        /// </summary>
        public string ResStrArea => ResourceStringHelper.GetResourceString("Area");
        public string ResStrFullScreen => ResourceStringHelper.GetResourceString("FullScreen");
        public string ResStrCustom => ResourceStringHelper.GetResourceString("Custom");
        public string ResStrWebCam => ResourceStringHelper.GetResourceString("WebCam");
        public string ResStrSpeaker => ResourceStringHelper.GetResourceString("Speaker");
        public string ResStrMicrophone => ResourceStringHelper.GetResourceString("Microphone");
        public string ResStrVolume => ResourceStringHelper.GetResourceString("Volume");
        public string ResStrRec => ResourceStringHelper.GetResourceString("REC");
        public string ResStrVideo => ResourceStringHelper.GetResourceString("Video");
        public string ResStrAudio => ResourceStringHelper.GetResourceString("Audio");
        public string ResStrScreenshot => ResourceStringHelper.GetResourceString("Screenshot");
        public string ResStrScheduledTasks => ResourceStringHelper.GetResourceString("ScheduledTasks");
        public string ResStrAutoStop => ResourceStringHelper.GetResourceString("AutoStop");
        public string ResStrRecentList => ResourceStringHelper.GetResourceString("RecentList");
        public string ResStrFilename => ResourceStringHelper.GetResourceString("Filename");
        public string ResStrDuration => ResourceStringHelper.GetResourceString("Duration");
        public string ResStrResolution => ResourceStringHelper.GetResourceString("Resolution");
        public string ResStrSize => ResourceStringHelper.GetResourceString("Size");
        public string ResStrCreateTime => ResourceStringHelper.GetResourceString("CreateTime");
        public string ResStrPlay => ResourceStringHelper.GetResourceString("Play");
        public string ResStrEdit => ResourceStringHelper.GetResourceString("Edit");
        public string ResStrOpenFolder => ResourceStringHelper.GetResourceString("OpenFolder");
        public string ResStrRemove => ResourceStringHelper.GetResourceString("Remove");
        public string ResStrDelete => ResourceStringHelper.GetResourceString("Delete");
        public string ResStrPaint => ResourceStringHelper.GetResourceString("Paint");
        public string ResStrRectangle => ResourceStringHelper.GetResourceString("Rectangle");
        public string ResStrEllipse => ResourceStringHelper.GetResourceString("Ellipse");
        public string ResStrLine => ResourceStringHelper.GetResourceString("Line");
        public string ResStrArrow => ResourceStringHelper.GetResourceString("Arrow");
        public string ResStrPencil => ResourceStringHelper.GetResourceString("Pencil");
        public string ResStrHighlight => ResourceStringHelper.GetResourceString("Highlight");
        public string ResStrText => ResourceStringHelper.GetResourceString("Text");
        public string ResStrNumber => ResourceStringHelper.GetResourceString("Number");
        public string ResStrEraser => ResourceStringHelper.GetResourceString("Eraser");
        public string ResStrClear => ResourceStringHelper.GetResourceString("ClearAll");
        public string ResStrUndo => ResourceStringHelper.GetResourceString("Undo");
        public string ResStrRedo => ResourceStringHelper.GetResourceString("Redo");
        public string ResStrOn => ResourceStringHelper.GetResourceString("On");
        public string ResStrOff => ResourceStringHelper.GetResourceString("Off");
        public string ResStrThin => ResourceStringHelper.GetResourceString("Thin");
        public string ResStrMedium => ResourceStringHelper.GetResourceString("Medium");
        public string ResStrThick => ResourceStringHelper.GetResourceString("Thick");
        public string ResStrVeryThick => ResourceStringHelper.GetResourceString("VeryThick");
        public string ResStrMinimize => ResourceStringHelper.GetResourceString("Minimize");
        public string ResStrMaximize => ResourceStringHelper.GetResourceString("Maximize");
        public string ResStrRestore => ResourceStringHelper.GetResourceString("Restore");
        public string ResStrClose => ResourceStringHelper.GetResourceString("Close");

        /// <summary>
        /// After a language change, re-raises the string and title properties, then each title
        /// link, menu link and child link's DisplayName through a cast to NotifyPropertyChanged,
        /// and rebuilds the tray menu.
        /// </summary>
        public void RefreshResourceStrings()
        {
            Array.ForEach(resStrings, prop => OnPropertyChanged("ResStr" + prop));
            OnPropertiesChanged("TitleArea", "TitleInputs", "TitlePaint");

            foreach (var item in mainWindow.TitleLinks)
            {
                ((NotifyPropertyChanged)item).DoPropertyChanged("DisplayName");
            }

            foreach (var firstMenu in mainWindow.MenuLinks)
            {
                ((NotifyPropertyChanged)firstMenu).DoPropertyChanged("DisplayName");

                foreach (var secondMenu in firstMenu.ChildLinks)
                {
                    ((NotifyPropertyChanged)secondMenu).DoPropertyChanged("DisplayName");
                }
            }

            mainWindow.UpdateTrayIconMenu();
        }

        #endregion

        #region Recording Mode

        /// <summary>
        /// Mode buttons are disabled while a recording is running or paused.
        /// </summary>
        void CanSwitchMode(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !mainWindow.RecordingOrPaused;
        }

        void SetVideoRecorder(object sender, ExecutedRoutedEventArgs e)
        {
            SetRecordingMode(RecordingMode.Video, false);
        }

        void SetAudioRecorder(object sender, ExecutedRoutedEventArgs e)
        {
            SetRecordingMode(RecordingMode.Audio, false);
        }

        void SetScreenCapturer(object sender, ExecutedRoutedEventArgs e)
        {
            SetRecordingMode(RecordingMode.Screenshot, false);
        }

        /// <summary>
        /// init forces the update even when the mode is unchanged. Clearing paint runs through the
        /// routed command, which is sent from the focused element and only reaches PaintClear when
        /// a binding lies on that route. The menu title is picked by (int)mode, so child links must
        /// follow the enum order.
        /// </summary>
        public void SetRecordingMode(RecordingMode mode, bool init)
        {
            if (init || RecordingMode != mode)
            {
                PaintClearCommand.Execute(null);
                mainWindow.RecModeLink.DisplayName = mainWindow.RecModeLink.ChildLinks[(int)mode].DisplayName;
                
                mainWindow.RecVideoLink.IsChecked = mode == RecordingMode.Video;
                mainWindow.RecAudioLink.IsChecked = mode == RecordingMode.Audio;
                mainWindow.CapScreenLink.IsChecked = mode == RecordingMode.Screenshot;

                var animationDuration = new Duration(TimeSpan.FromSeconds(0.2));

                if (mode == RecordingMode.Screenshot)
                {
                    mainWindow.PanelPaint.Margin = new Thickness(10, 10, 10, 10);
                    mainWindow.PanelPaint.BeginAnimation(FrameworkElement.WidthProperty, new DoubleAnimation(0, 150, animationDuration));
                    mainWindow.PanelInputs.BeginAnimation(FrameworkElement.WidthProperty, new DoubleAnimation(310, 150, animationDuration));
                }
                else if (!init && RecordingMode == RecordingMode.Screenshot)
                {
                    mainWindow.PanelPaint.Margin = new Thickness(10, 10, 0, 10);
                    mainWindow.PanelPaint.BeginAnimation(FrameworkElement.WidthProperty, new DoubleAnimation(150, 0, animationDuration));
                    mainWindow.PanelInputs.BeginAnimation(FrameworkElement.WidthProperty, new DoubleAnimation(150, 310, animationDuration));
                }

                recordManager.RecordingMode = mode;

                // Checked after the assignment, so it tests the new mode. Audio hides the mask and
                // webcam and turns the speaker on when no audio source is selected.
                if (!CanSetArea)
                {
                    mainWindow.MaskWin.Hide();

                    if (mode == RecordingMode.Audio)
                    {
                        mainWindow.ShowWebcamWindow(false);

                        if (!UseSpeaker && !UseMicrophone)
                        {
                            UseSpeaker = true;
                            RecordManager.Current.CaptureSpeaker = true;
                        }
                    }
                }
                else
                {
                    // Video reopens the last saved region; screenshot mode frames the whole active
                    // screen.
                    var targetRect = RecordingMode == RecordingMode.Video 
                        ? AppRecSettings.Settings.LastRegion 
                        : ScreenManager.GetActiveScreenRect(CoordinateMode.Physical);

                    mainWindow.ShowMaskWindow(AreaSelectMode.Specified, targetRect, false);
                }

                RecordManager.Current.RecordingMode = RecordingMode;

                OnPropertiesChanged("TitleArea", "UseSpeaker", "UseMicrophone", "TitleInputs");
            }
        }
        #endregion
    }
}
