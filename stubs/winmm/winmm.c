/*
 * Stand-in for the Windows mixer device (winmm.dll): Mono binds DllImport("winmm.dll") to this
 * libwinmm.so. Each device has one speakers line with a volume control (ID 1, 0 to 65535) and a
 * mute control (ID 2); WINMM_MIXER_DEVICES sets how many devices there are (default 1). Structs
 * are laid out as src/VolumeControl.cs marshals them. Every successful write posts
 * MM_MIXM_CONTROL_CHANGE to each handle opened with CALLBACK_WINDOW on that device, as Mono's X11
 * WinForms takes a posted message; with no X display nothing is posted.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <X11/Xlib.h>

#define MMSYSERR_NOERROR 0
#define MMSYSERR_BADDEVICEID 2
#define MMSYSERR_INVALHANDLE 5
#define MMSYSERR_NOMEM 7
#define MIXERR_INVALLINE 1024
#define MIXERR_INVALCONTROL 1025
#define MIXERLINE_COMPONENTTYPE_DST_SPEAKERS 4
#define CALLBACK_WINDOW 0x00010000
#define MM_MIXM_CONTROL_CHANGE 0x3D1
#define SPEAKERS_LINE_ID 1
#define MAX_DEVICES 8
#define MAX_HANDLES 1024

typedef struct
{
	int32_t cbStruct, dwControlID, cChannels, cMultipleItems, cbDetails;
	void *paDetails;
} MIXERCONTROLDETAILS;

typedef struct
{
	int32_t cbStruct, dwLineID, dwControlType, cControls, cbmxctrl;
	void *pamxctrl;
} MIXERLINECONTROLS;

typedef struct
{
	int32_t cbStruct, dwControlID, dwControlType, fdwControl, cMultipleItems;
	char szShortName[16], szName[64];
	int32_t lMinimum, lMaximum, reserved[10];
} MIXERCONTROL;

typedef struct
{
	int32_t cbStruct, dwDestination, dwSource, dwLineID, fdwLine, dwUser, dwComponentType,
		cChannels, cConnections, cControls;
	char szShortName[16], szName[64];
	int32_t dwType, dwDeviceID;
	int16_t wMid, wPid;
	int32_t vDriverVersion;
	char szPname[32];
} MIXERLINE;

/* The speakers line's controls; a control's ID is its index + 1. */
static const struct { int32_t type, maximum; const char *name; } controls[] =
{
	{ 1342373889, 65535, "Volume" },
	{ 536936450, 1, "Mute" },
};

/* Each device's control values, by control index: the volume starts part way up, the mute clear. */
static int32_t values[MAX_DEVICES][2] = { [0 ... MAX_DEVICES - 1] = { 40000, 0 } };

/* A handle is its index + 1 and is never reused: the device + 1 while open, 0 once closed. */
static int device_of[MAX_HANDLES];
static unsigned long window_of[MAX_HANDLES];
static int handles;
static Display *display;

static int device(intptr_t hmx)
{
	return hmx > 0 && hmx <= handles ? device_of[hmx - 1] - 1 : -1;
}

static int32_t find(intptr_t hmx, int32_t id, int32_t **value)
{
	if (device(hmx) < 0)
		return MMSYSERR_INVALHANDLE;
	if (id < 1 || id > 2)
		return MIXERR_INVALCONTROL;
	*value = &values[device(hmx)][id - 1];
	return MMSYSERR_NOERROR;
}

static void post(int mixer, int32_t id)
{
	if (!display && !(display = XOpenDisplay(NULL)))
		return;
	for (int i = 0; i < handles; i++)
	{
		if (device_of[i] != mixer + 1 || !window_of[i])
			continue;
		XEvent event = { 0 };
		event.xclient.type = ClientMessage;
		event.xclient.window = window_of[i];
		event.xclient.message_type = XInternAtom(display, "_SWF_PostMessageAtom", False);
		event.xclient.format = 32;
		event.xclient.data.l[0] = window_of[i];
		event.xclient.data.l[1] = MM_MIXM_CONTROL_CHANGE;
		event.xclient.data.l[2] = i + 1;
		event.xclient.data.l[3] = id;
		XSendEvent(display, window_of[i], False, NoEventMask, &event);
	}
	XFlush(display);
}

int32_t mixerOpen(intptr_t *phmx, int32_t uMxId, uintptr_t dwCallback, int32_t dwInstance, int32_t fdwOpen)
{
	const char *count = getenv("WINMM_MIXER_DEVICES");

	*phmx = 0;
	if (uMxId < 0 || uMxId >= (count ? atoi(count) : 1) || uMxId >= MAX_DEVICES)
		return MMSYSERR_BADDEVICEID;
	if (handles == MAX_HANDLES)
		return MMSYSERR_NOMEM;
	device_of[handles] = uMxId + 1;
	window_of[handles] = fdwOpen & CALLBACK_WINDOW ? dwCallback : 0;
	*phmx = ++handles;
	return MMSYSERR_NOERROR;
}

int32_t mixerClose(intptr_t hmx)
{
	if (device(hmx) < 0)
		return MMSYSERR_INVALHANDLE;
	device_of[hmx - 1] = 0;
	return MMSYSERR_NOERROR;
}

int32_t mixerGetLineInfo(intptr_t hmx, MIXERLINE *line, int32_t fdwInfo)
{
	if (device(hmx) < 0)
		return MMSYSERR_INVALHANDLE;
	if (line->dwComponentType != MIXERLINE_COMPONENTTYPE_DST_SPEAKERS)
		return MIXERR_INVALLINE;
	line->dwLineID = SPEAKERS_LINE_ID;
	line->cChannels = 1;
	line->cControls = 2;
	strcpy(line->szShortName, "Speakers");
	strcpy(line->szName, "Speakers");
	return MMSYSERR_NOERROR;
}

int32_t mixerGetLineControls(intptr_t hmx, MIXERLINECONTROLS *mlc, int32_t fdwControls)
{
	MIXERCONTROL *control = mlc->pamxctrl;

	if (device(hmx) < 0)
		return MMSYSERR_INVALHANDLE;
	if (mlc->dwLineID != SPEAKERS_LINE_ID)
		return MIXERR_INVALLINE;
	for (int i = 0; i < 2; i++)
	{
		if (controls[i].type != mlc->dwControlType)
			continue;
		memset(control, 0, sizeof *control);
		control->cbStruct = sizeof *control;
		control->dwControlID = i + 1;
		control->dwControlType = controls[i].type;
		control->lMaximum = controls[i].maximum;
		strcpy(control->szShortName, controls[i].name);
		strcpy(control->szName, controls[i].name);
		return MMSYSERR_NOERROR;
	}
	return MIXERR_INVALCONTROL;
}

int32_t mixerGetControlDetails(intptr_t hmx, MIXERCONTROLDETAILS *mcd, int32_t fdwDetails)
{
	int32_t *value, result = find(hmx, mcd->dwControlID, &value);

	if (result == MMSYSERR_NOERROR)
		*(int32_t *)mcd->paDetails = *value;
	return result;
}

int32_t mixerSetControlDetails(intptr_t hmx, MIXERCONTROLDETAILS *mcd, int32_t fdwDetails)
{
	int32_t *value, result = find(hmx, mcd->dwControlID, &value);

	if (result == MMSYSERR_NOERROR)
	{
		*value = *(int32_t *)mcd->paDetails;
		post(device(hmx), mcd->dwControlID);
	}
	return result;
}
