/*
 * Stand-in for IxveTor.Core.dll, the product's native renderer/encoder (screen and audio capture),
 * called through src/NativeMethods.cs. It captures nothing: StartCapture writes the settings it was
 * given into the output file as "key=value" text lines, and the step callback reports
 * Working (1), Paused (2) and Idle (0, once the file is closed).
 * Linux:   gcc -shared -fPIC -o libIxveTor.Core.so core.c
 * Windows: x86_64-w64-mingw32-gcc -shared -o IxveTor.Core.dll core.c -Wl,--kill-at
 */
#include <stdio.h>
#include <stdint.h>
#include <string.h>

#ifdef _WIN32
#define API __declspec(dllexport)
#define CB __stdcall
#else
#define API __attribute__((visibility("default")))
#define CB
#endif

typedef void (CB *StepCallback)(int step);
typedef void (CB *VoidCallback)(void);
typedef void (CB *LogCallback)(uint16_t *message, int type);

enum { Idle, Working, Paused };

static int regLeft, regTop, regWidth, regHeight, gdiOnly, useDx, dxLeft, dxTop, dxScreen;
static int cursor, frameRate, quality, wmLeft, wmTop, wmWidth, wmHeight, wmAlpha, wmSet;
static int colorNormal, colorLeft, colorRight, clickStatus, speaker, microphone;
static int speakerVolume, micVolume, logDetail, peak, status = Idle;
static uint16_t micDevice[256];
static FILE *output;
static StepCallback stepCallback;
static VoidCallback terminatedCallback, overloadedCallback;
static LogCallback logCallback;

/* UTF-16 to UTF-8 (surrogate pairs included) */
static void ToUtf8(const uint16_t *s, char *out, size_t size)
{
	size_t n = 0;
	for (; s && *s && n + 5 < size; s++) {
		uint32_t c = *s;
		if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
		if (c < 0x80) out[n++] = (char)c;
		else if (c < 0x800) { out[n++] = 0xC0 | c >> 6; out[n++] = 0x80 | (c & 0x3F); }
		else if (c < 0x10000) { out[n++] = 0xE0 | c >> 12; out[n++] = 0x80 | (c >> 6 & 0x3F); out[n++] = 0x80 | (c & 0x3F); }
		else { out[n++] = 0xF0 | c >> 18; out[n++] = 0x80 | (c >> 12 & 0x3F); out[n++] = 0x80 | (c >> 6 & 0x3F); out[n++] = 0x80 | (c & 0x3F); }
	}
	out[n] = 0;
}

/* ASCII to UTF-16, NUL-terminated */
static void ToUtf16(const char *s, uint16_t *out, size_t size)
{
	size_t n = 0;
	for (; *s && n + 1 < size; s++) out[n++] = (unsigned char)*s;
	out[n] = 0;
}

/* one log line: text, then the UTF-16 file name when given */
static void Log(const char *text, const uint16_t *file)
{
	uint16_t message[1024];
	size_t n;
	if (!logCallback) return;
	ToUtf16(text, message, 1024);
	for (n = strlen(text); file && *file && n + 1 < 1024; file++) message[n++] = *file;
	message[n] = 0;
	logCallback(message, 0);
}

static void Step(int newStatus)
{
	status = newStatus;
	if (stepCallback) stepCallback(newStatus);
}

API void CB SetCaptureRegion(int left, int top, int width, int height, int gdi)
{
	regLeft = left; regTop = top; regWidth = width; regHeight = height; gdiOnly = gdi; useDx = 0;
}

API void CB SetCaptureRegionDx(int screenLeft, int screenTop, int screenID)
{
	dxLeft = screenLeft; dxTop = screenTop; dxScreen = screenID; useDx = 1;
}

API void CB SetCaptureCursor(int captureCursor) { cursor = captureCursor; }

API void CB SetVideoCaptureQuality(int rate, int q) { frameRate = rate; quality = q; }

API void CB SetVideoWaterMark(uint8_t *markARGB, int left, int top, int width, int height, int alpha)
{
	wmSet = markARGB != NULL;
	wmLeft = left; wmTop = top; wmWidth = width; wmHeight = height; wmAlpha = alpha;
}

API void CB SetMouseColor(int normal, int leftClick, int rightClick)
{
	colorNormal = normal; colorLeft = leftClick; colorRight = rightClick;
}

API void CB SetClickStatus(int click) { clickStatus = click; }

/* names separated by '|' */
API void CB GetMicrophoneDevices(uint16_t *deviceNames)
{
	ToUtf16("Microphone (Stand-in Audio)|Line In (Stand-in Audio)|Headset Microphone (Stand-in USB)", deviceNames, 256);
}

API void CB SetCaptureSpeaker(int captureSpeaker) { speaker = captureSpeaker; }

API void CB SetCaptureMicrophone(int captureMicrophone) { microphone = captureMicrophone; }

API void CB SetMicrophoneDevice(const uint16_t *device)
{
	size_t n = 0;
	for (; device && device[n] && n + 1 < 256; n++) micDevice[n] = device[n];
	micDevice[n] = 0;
}

API void CB SetSoundVolume(int speakerVol, int micVol) { speakerVolume = speakerVol; micVolume = micVol; }

API void CB StartCapture(int mode, const uint16_t *outputFilename)
{
	char path[1024], device[1024];
	if (status != Idle) return;
#ifdef _WIN32
	output = _wfopen((const wchar_t *)outputFilename, L"w");
#else
	ToUtf8(outputFilename, path, sizeof path);
	output = fopen(path, "w");
#endif
	if (!output) return;
	fprintf(output, "mode=%d\n", mode);
	if (useDx)
		fprintf(output, "screenLeft=%d\nscreenTop=%d\nscreenID=%d\n", dxLeft, dxTop, dxScreen);
	else
		fprintf(output, "left=%d\ntop=%d\nwidth=%d\nheight=%d\ngdiOnly=%d\n", regLeft, regTop, regWidth, regHeight, gdiOnly);
	fprintf(output, "cursor=%d\nframeRate=%d\nquality=%d\n", cursor, frameRate, quality);
	if (wmSet)
		fprintf(output, "watermark=%d,%d,%d,%d\nwatermarkAlpha=%d\n", wmLeft, wmTop, wmWidth, wmHeight, wmAlpha);
	else
		fprintf(output, "watermark=none\n");
	fprintf(output, "mouseColors=%d,%d,%d\nclickStatus=%d\n", colorNormal, colorLeft, colorRight, clickStatus);
	ToUtf8(micDevice, device, sizeof device);
	fprintf(output, "speaker=%d\nmicrophone=%d\nmicDevice=%s\n", speaker, microphone, device);
	fprintf(output, "speakerVolume=%d\nmicVolume=%d\n", speakerVolume, micVolume);
	fflush(output);
	Log("Capture started: ", outputFilename);
	Step(Working);
}

API void CB PauseCapture(void) { if (status == Working) Step(Paused); }

API void CB ResumeCapture(void) { if (status == Paused) Step(Working); }

API void CB StopCapture(void)
{
	if (status == Idle) return;
	fclose(output);
	output = NULL;
	Log("Capture stopped", NULL);
	Step(Idle);
}

API int CB GetCurrentMicrophoneVolumePeak(void)
{
	peak = (peak + 13) % 101;
	return peak;
}

API void CB CloseCurrentMicrophone(void) { peak = 0; }

API void CB TerminatedClean(void)
{
	if (output) fclose(output);
	output = NULL;
	status = Idle;
}

API void CB ShowLogDetail(int showDetail) { logDetail = showDetail; }

API void CB SetProcessStepCallback(StepCallback callback) { stepCallback = callback; }

API void CB SetTerminatedCallback(VoidCallback callback) { terminatedCallback = callback; }

API void CB SetOverloadedCallback(VoidCallback callback) { overloadedCallback = callback; }

API void CB SetLogCallback(LogCallback callback) { logCallback = callback; }
