/*
 * Plain stand-in for the host: the three user32.dll display-settings calls BrabeMex declares
 * (MMWinSettings/NativeMethods.cs: EnumDisplayDevices, EnumDisplaySettings, ChangeDisplaySettingsEx,
 * ANSI forms), for Mono on Linux, where user32 has no such entry points. BrabeMex.exe.config maps
 * just these three names of user32.dll to this library (<dllentry>), so other user32 calls keep
 * Mono's behaviour.
 *
 * It answers from the X display ($DISPLAY) through RandR: each RandR output that is not
 * disconnected is a display device \\.\DISPLAYn (n from 1, in RandR's order), attached to the
 * desktop when it drives a CRTC; its modes are the output's RandR modes, its current mode and
 * position the CRTC's. A mode whose rate X does not know (Xvfb's modes have no clock) is given
 * Win32's "hardware default" rate 1. All devices stand on one adapter; the description and PCI id
 * it reports name an Intel adapter (vendor 8086), so BrabeMex takes its Intel path.
 *
 * A change (ChangeDisplaySettingsEx) is recorded, never applied to the X server: with CDS_NORESET
 * it waits until the flush call (both names NULL), otherwise it takes effect at once; from then
 * on the enumeration reports the recorded mode, position, attachment and primary device.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <pthread.h>
#include <X11/Xlib.h>
#include <X11/extensions/Xrandr.h>

/* DEVMODEA as BrabeMex marshals it (display part of the union). */
typedef struct {
    char dmDeviceName[32];
    int16_t dmSpecVersion, dmDriverVersion, dmSize, dmDriverExtra;
    int32_t dmFields, dmPositionX, dmPositionY, dmDisplayOrientation, dmDisplayFixedOutput;
    int16_t dmColor, dmDuplex, dmYResolution, dmTTOption, dmCollate;
    char dmFormName[32];
    int16_t dmLogPixels;
    int32_t dmBitsPerPel, dmPelsWidth, dmPelsHeight, dmDisplayFlags, dmDisplayFrequency;
    int32_t dmICMMethod, dmICMIntent, dmMediaType, dmDitherType, dmReserved1, dmReserved2;
    int32_t dmPanningWidth, dmPanningHeight;
} DEVMODEA;

/* DISPLAY_DEVICEA */
typedef struct {
    int32_t cb;
    char DeviceName[32];
    char DeviceString[128];
    int32_t StateFlags;
    char DeviceID[128];
    char DeviceKey[128];
} DISPLAY_DEVICEA;

#define DISPLAY_DEVICE_ATTACHED_TO_DESKTOP 0x1
#define DISPLAY_DEVICE_PRIMARY_DEVICE 0x4
#define DM_POSITION 0x00000020
#define DM_BITSPERPEL 0x00040000
#define DM_PELSWIDTH 0x00080000
#define DM_PELSHEIGHT 0x00100000
#define DM_DISPLAYFLAGS 0x00200000
#define DM_DISPLAYFREQUENCY 0x00400000
#define CDS_SET_PRIMARY 0x00000010
#define CDS_NORESET 0x10000000
#define DISP_CHANGE_SUCCESSFUL 0
#define DISP_CHANGE_FAILED (-1)
#define DISP_CHANGE_BADMODE (-2)
#define DISP_CHANGE_BADPARAM (-5)

#define ADAPTER_STRING "Intel(R) Graphics (stand-in over the X display)"
#define ADAPTER_ID "PCI\\VEN_8086&DEV_0000&SUBSYS_00000000&REV_00"
#define ADAPTER_KEY "\\Registry\\Machine\\System\\CurrentControlSet\\Control\\Video\\{5B4E9C1E-0000-4D3A-8C00-0000000000B1}\\%04d"
#define MAX_DEVICES 16
#define MAX_MODES 128

typedef struct { int w, h, hz; } Mode;

/* One device as X shows it. */
typedef struct {
    char output[64];
    int attached, x, y, w, h, hz, primary;
    int nmodes;
    Mode modes[MAX_MODES];
} XDevice;

/* A recorded change: the fields of a DEVMODE that were given, and whether it was made primary. */
typedef struct {
    int set, fields, x, y, w, h, hz, bpp, primary;
} Change;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static Change current[MAX_DEVICES], pending[MAX_DEVICES];
static int primary_set = -1;  /* device made primary by a change, -1 while none */

static int rate_of(const XRRModeInfo *m)
{
    double dots = (double)m->hTotal * m->vTotal;
    if (m->dotClock == 0 || dots == 0)
        return 1;
    return (int)(m->dotClock / dots + 0.5);
}

/* Reads the devices from the X display; returns their count (0 without a display or RandR). */
static int read_devices(XDevice *devs, int *depth)
{
    Display *dpy = XOpenDisplay(NULL);
    if (!dpy)
        return 0;
    Window root = DefaultRootWindow(dpy);
    *depth = DefaultDepth(dpy, DefaultScreen(dpy));
    int ev, er, n = 0;
    XRRScreenResources *res = XRRQueryExtension(dpy, &ev, &er) ? XRRGetScreenResources(dpy, root) : NULL;
    if (res) {
        RROutput xprimary = XRRGetOutputPrimary(dpy, root);
        for (int o = 0; o < res->noutput && n < MAX_DEVICES; o++) {
            XRROutputInfo *out = XRRGetOutputInfo(dpy, res, res->outputs[o]);
            if (!out)
                continue;
            if (out->connection == RR_Disconnected) {
                XRRFreeOutputInfo(out);
                continue;
            }
            XDevice *d = &devs[n];
            memset(d, 0, sizeof *d);
            snprintf(d->output, sizeof d->output, "%s", out->name);
            d->primary = res->outputs[o] == xprimary;
            for (int m = 0; m < out->nmode && d->nmodes < MAX_MODES; m++)
                for (int k = 0; k < res->nmode; k++)
                    if (res->modes[k].id == out->modes[m]) {
                        Mode mode = { (int)res->modes[k].width, (int)res->modes[k].height, rate_of(&res->modes[k]) };
                        d->modes[d->nmodes++] = mode;
                    }
            if (out->crtc) {
                XRRCrtcInfo *crtc = XRRGetCrtcInfo(dpy, res, out->crtc);
                if (crtc && crtc->mode) {
                    d->attached = 1;
                    d->x = crtc->x;
                    d->y = crtc->y;
                    d->w = (int)crtc->width;
                    d->h = (int)crtc->height;
                    d->hz = 1;
                    for (int k = 0; k < res->nmode; k++)
                        if (res->modes[k].id == crtc->mode)
                            d->hz = rate_of(&res->modes[k]);
                }
                if (crtc)
                    XRRFreeCrtcInfo(crtc);
            }
            XRRFreeOutputInfo(out);
            n++;
        }
        XRRFreeScreenResources(res);
    }
    XCloseDisplay(dpy);
    /* Without a primary output named by X, the first attached device is the primary. */
    int hasPrimary = 0;
    for (int i = 0; i < n; i++)
        hasPrimary |= devs[i].primary && devs[i].attached;
    for (int i = 0; i < n && !hasPrimary; i++)
        if (devs[i].attached)
            devs[i].primary = hasPrimary = 1;
    return n;
}

/* X's view of a device with the recorded change laid over it. */
static void apply_change(XDevice *d, const Change *c)
{
    if (!c->set)
        return;
    if (c->fields & DM_POSITION) { d->x = c->x; d->y = c->y; }
    if (c->fields & DM_PELSWIDTH) d->w = c->w;
    if (c->fields & DM_PELSHEIGHT) d->h = c->h;
    if ((c->fields & DM_DISPLAYFREQUENCY) && c->hz > 1) d->hz = c->hz;
    /* A size of 0 takes the device off the desktop; a size puts it back. */
    d->attached = d->w > 0 && d->h > 0;
}

static int devices(XDevice *devs, int *depth)
{
    int n = read_devices(devs, depth);
    for (int i = 0; i < n; i++)
        apply_change(&devs[i], &current[i]);
    if (primary_set >= 0 && primary_set < n && devs[primary_set].attached)
        for (int i = 0; i < n; i++)
            devs[i].primary = i == primary_set;
    return n;
}

/* "\\.\DISPLAYn" to the device index n-1, or -1. */
static int device_index(const char *name, int n)
{
    const char *prefix = "\\\\.\\DISPLAY";
    size_t len = strlen(prefix);
    if (!name || strncasecmp(name, prefix, len) != 0)
        return -1;
    char *end;
    long i = strtol(name + len, &end, 10) - 1;
    if (end == name + len || *end != '\0' || i < 0 || i >= n)
        return -1;
    return (int)i;
}

static void fill_mode(DEVMODEA *dm, const char *name, int w, int h, int hz, int x, int y, int depth)
{
    snprintf(dm->dmDeviceName, sizeof dm->dmDeviceName, "%s", name);
    dm->dmSize = sizeof(DEVMODEA);
    dm->dmFields = DM_POSITION | DM_BITSPERPEL | DM_PELSWIDTH | DM_PELSHEIGHT | DM_DISPLAYFLAGS | DM_DISPLAYFREQUENCY;
    dm->dmPositionX = x;
    dm->dmPositionY = y;
    dm->dmBitsPerPel = depth;
    dm->dmPelsWidth = w;
    dm->dmPelsHeight = h;
    dm->dmDisplayFlags = 0;
    dm->dmDisplayFrequency = hz;
}

int EnumDisplayDevices(const char *lpDevice, uint32_t iDevNum, DISPLAY_DEVICEA *dd, uint32_t dwFlags)
{
    (void)dwFlags;
    XDevice devs[MAX_DEVICES];
    int depth, found = 0;
    pthread_mutex_lock(&lock);
    int n = devices(devs, &depth);
    pthread_mutex_unlock(&lock);
    if (lpDevice == NULL) {
        /* The adapter's outputs. */
        if (iDevNum < (uint32_t)n) {
            XDevice *d = &devs[iDevNum];
            snprintf(dd->DeviceName, sizeof dd->DeviceName, "\\\\.\\DISPLAY%u", iDevNum + 1);
            snprintf(dd->DeviceString, sizeof dd->DeviceString, "%s", ADAPTER_STRING);
            dd->StateFlags = (d->attached ? DISPLAY_DEVICE_ATTACHED_TO_DESKTOP : 0) | (d->attached && d->primary ? DISPLAY_DEVICE_PRIMARY_DEVICE : 0);
            snprintf(dd->DeviceID, sizeof dd->DeviceID, "%s", ADAPTER_ID);
            snprintf(dd->DeviceKey, sizeof dd->DeviceKey, ADAPTER_KEY, iDevNum);
            found = 1;
        }
    } else {
        /* The monitor on an output: the RandR output itself. */
        int i = device_index(lpDevice, n);
        if (i >= 0 && iDevNum == 0) {
            snprintf(dd->DeviceName, sizeof dd->DeviceName, "%s\\Monitor0", lpDevice);
            snprintf(dd->DeviceString, sizeof dd->DeviceString, "%s", devs[i].output);
            dd->StateFlags = devs[i].attached ? DISPLAY_DEVICE_ATTACHED_TO_DESKTOP : 0;
            snprintf(dd->DeviceID, sizeof dd->DeviceID, "MONITOR\\%s", devs[i].output);
            snprintf(dd->DeviceKey, sizeof dd->DeviceKey, ADAPTER_KEY, i);
            found = 1;
        }
    }
    return found;
}

int EnumDisplaySettings(const char *deviceName, int modeNum, DEVMODEA *dm)
{
    XDevice devs[MAX_DEVICES];
    int depth;
    pthread_mutex_lock(&lock);
    int n = devices(devs, &depth);
    pthread_mutex_unlock(&lock);
    int i = deviceName ? device_index(deviceName, n) : 0;
    if (i < 0 || i >= n)
        return 0;
    XDevice *d = &devs[i];
    char name[32];
    snprintf(name, sizeof name, "\\\\.\\DISPLAY%d", i + 1);
    if (modeNum < 0) {
        /* ENUM_CURRENT_SETTINGS (-1) and ENUM_REGISTRY_SETTINGS (-2): the mode in use. */
        if (!d->attached)
            return 0;
        fill_mode(dm, name, d->w, d->h, d->hz, d->x, d->y, depth);
        return 1;
    }
    if (modeNum >= d->nmodes)
        return 0;
    fill_mode(dm, name, d->modes[modeNum].w, d->modes[modeNum].h, d->modes[modeNum].hz, d->x, d->y, depth);
    return 1;
}

/* Checks a requested mode against the device's modes; 0 if it is one (or a detach). */
static int check_mode(const XDevice *d, const DEVMODEA *dm)
{
    int w = (dm->dmFields & DM_PELSWIDTH) ? dm->dmPelsWidth : d->w;
    int h = (dm->dmFields & DM_PELSHEIGHT) ? dm->dmPelsHeight : d->h;
    int hz = (dm->dmFields & DM_DISPLAYFREQUENCY) ? dm->dmDisplayFrequency : 0;
    if (w == 0 && h == 0)
        return 0;
    for (int m = 0; m < d->nmodes; m++)
        if (d->modes[m].w == w && d->modes[m].h == h && (hz <= 1 || d->modes[m].hz == hz))
            return 0;
    return DISP_CHANGE_BADMODE;
}

int ChangeDisplaySettingsEx(const char *lpszDeviceName, DEVMODEA *lpDevMode, void *hwnd, uint32_t dwflags, void *lParam)
{
    (void)hwnd;
    (void)lParam;
    XDevice devs[MAX_DEVICES];
    int depth, ret = DISP_CHANGE_SUCCESSFUL;
    pthread_mutex_lock(&lock);
    int n = devices(devs, &depth);
    if (lpszDeviceName == NULL && lpDevMode == NULL) {
        /* The flush: the waiting changes take effect. */
        for (int i = 0; i < MAX_DEVICES; i++)
            if (pending[i].set) {
                current[i] = pending[i];
                if (pending[i].primary)
                    primary_set = i;
                pending[i].set = 0;
            }
    } else {
        int i = device_index(lpszDeviceName, n);
        if (i < 0 || lpDevMode == NULL) {
            ret = DISP_CHANGE_BADPARAM;
        } else if ((ret = check_mode(&devs[i], lpDevMode)) == 0) {
            Change c = pending[i].set ? pending[i] : current[i];
            c.set = 1;
            c.fields |= lpDevMode->dmFields & (DM_POSITION | DM_PELSWIDTH | DM_PELSHEIGHT | DM_DISPLAYFREQUENCY);
            if (lpDevMode->dmFields & DM_POSITION) { c.x = lpDevMode->dmPositionX; c.y = lpDevMode->dmPositionY; }
            if (lpDevMode->dmFields & DM_PELSWIDTH) c.w = lpDevMode->dmPelsWidth;
            if (lpDevMode->dmFields & DM_PELSHEIGHT) c.h = lpDevMode->dmPelsHeight;
            if (lpDevMode->dmFields & DM_DISPLAYFREQUENCY) c.hz = lpDevMode->dmDisplayFrequency;
            c.primary = (dwflags & CDS_SET_PRIMARY) != 0;
            if (dwflags & CDS_NORESET) {
                pending[i] = c;
            } else {
                current[i] = c;
                if (c.primary)
                    primary_set = i;
            }
        }
    }
    pthread_mutex_unlock(&lock);
    return ret;
}
