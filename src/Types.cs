/*
 * Declares the enums and delegate types shared across the program: recording modes and states,
 * codec and format choices, hotkey modifiers, and the callback signatures through which the native
 * capture library reports back.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace IxveTor
{
	public enum AppCloseAction
	{
		MinimizeToTray,
		ExitProgram
	}

	/// <summary>
	/// The explicit values fix the numbering: None to LastRegion are 0–5, Fixed_480P and Fixed_720P
	/// 6–7, Fixed_640x360 to Fixed_1024x768 11–14, and the Around_ group 20–26, leaving 8–10 and
	/// 15–19 unused.
	/// </summary>
	public enum AreaSelectMode
	{
		None,
		VirtualScreen,
		FullScreen,
		Custom,
		Specified,
		LastRegion,
		Fixed_480P = 6,
		Fixed_720P,
		Fixed_640x360 = 11,
		Fixed_640x480,
		Fixed_800x600,
		Fixed_1024x768,
		Around_Last = 20,
		Around_720P,
		Around_480P,
		Around_1024x768,
		Around_800x600,
		Around_640x480,
		Around_640x360
	}

	/// <summary>
	/// Description holds display text that can be read through DescriptionAttribute;
	/// ScreenshotFormat, VideoCodec and WidgetPosition use the same pattern.
	/// </summary>
	public enum AudioCodec
	{
		[Description("MP3")]
		mp3,
		[Description("AAC")]
		aac,
		[Description("AC3")]
		ac3
	}

	public enum CoordinateMode
	{
		Physical,
		Logical
	}

	public enum FileOperationResult
	{
		Success,
		IOExceptionOccured,
		UnauthorizedAccessOccured,
		OtherExceptionOccured
	}

	/// <summary>
	/// The values combine bitwise, e.g. Control | Shift = 6, and equal the Win32 MOD_ values that
	/// RegisterHotKey takes.
	/// </summary>
	[Flags]
	public enum Modifiers
	{
		None = 0,
		Alt = 1,
		Control = 2,
		Shift = 4,
		Win = 8
	}

	public enum MouseColors
	{
		Transparent,
		Red,
		Yellow,
		Lime,
		Cyan,
		Blue,
		Magenta
	}

	/// <summary>
	/// StdCall matches the library's calling convention for callbacks registered through
	/// SetOverloadedCallback; the handler type below is a separate managed-only signature.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	public delegate void OverloadCallback();

	public delegate void ProcessOverloadedEventHandler();

	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	public delegate void ProcessStepCallback(int step);

	/// <summary>
	/// Receives both the new and the previous status, e.g. (Paused, Working) for a change from
	/// Working to Paused.
	/// </summary>
	public delegate void ProcessStepChangedEventHandler(RecordingCoreStatus newStatus, RecordingCoreStatus oldStatus);

	public delegate void ProcessStoppedEventHandler(string outputFilename);

	public delegate void ProcessTerminatedEventHandler();

	public enum RecentListType
	{
		Videos,
		Audios,
		Screenshots
	}

	public enum RecordingCommandStatus
	{
		WaitForCommand,
		StartInvoking,
		PauseInvoking,
		ResumeInvoking,
		StopInvoking
	}

	public enum RecordingCompleteAction
	{
		DoNothing,
		ExitProgram,
		Sleep,
		Shutdown
	}

	public enum RecordingCoreStatus
	{
		Idle,
		Working,
		Paused
	}

	public enum RecordingMode
	{
		Video,
		Audio,
		Screenshot,
		WebCam
	}

	public enum RecordingUIStatus
	{
		Recting,
		Resizing,
		Recording,
		Paused
	}

	public enum ScreenshotFormat
	{
		[Description("PNG")]
		png,
		[Description("JPG")]
		jpg,
		[Description("BMP")]
		bmp
	}

	public enum TaskStatus
	{
		Queuing,
		Working,
		Finished,
		Disabled,
		Expired,
		Overlapped
	}

	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	public delegate void TerminateCallback();

	public enum UpdateStatus
	{
		None,
		UpdateCheckFailed,
		UpdateAvailable,
		UpdateForced,
		UpToDate
	}

	public enum VideoCodec
	{
		[Description("MP4 (H264)")]
		mp4,
		[Description("MOV (H264)")]
		mov,
		[Description("AVI (MPEG4)")]
		avi
	}

	public enum WidgetPosition
	{
		[Description("Top Left Corner")]
		TopLeft,
		[Description("Top Right Corner")]
		TopRight,
		[Description("Bottom Left Corner")]
		BottomLeft,
		[Description("Bottom Right Corner")]
		BottomRight
	}
}
