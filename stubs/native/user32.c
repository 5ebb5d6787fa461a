/*
 * Stands in for user32.dll's GetDesktopWindow, ShowWindow and SetForegroundWindow, written for SYRIREL.
 *
 * Under Mono on Linux, user32.dll's SendMessage resolves to Mono's own support library
 * and must stay as it is; every other user32 entry throws EntryPointNotFoundException.
 * src/DragTool.cs calls GetDesktopWindow only to hand the result to the comctl32
 * stand-in's ImageList_DragEnter/DragLeave, which ignore it. So SYRIREL.exe.config
 * sends these entries here with a <dllentry> (see src/App.config). Mono then sends the
 * other user32 entries here as well, so src/App.config maps SendMessage back explicitly to
 * the function it resolved to before (SendMessageA in Mono's libMonoSupportW.so).
 *
 * GetDesktopWindow returns a fixed dummy handle: not zero (zero would mean failure), and
 * not a real window.
 *
 * ShowWindow and SetForegroundWindow are called by src/WinAPI.cs WakeupWindow with the
 * handle of the running SYRIREL's main window, which under Mono is an X window on the same
 * display: they restore and raise its top-level window (the one the window manager
 * manages, or the child of the root window when none runs). Built with libX11 (libx11-dev).
 */

#include <stdint.h>
#include <X11/Xlib.h>

#define EXPORT __attribute__((visibility("default")))

EXPORT void *GetDesktopWindow(void)
{
	return (void *)(intptr_t)0x10010;
}

static int IgnoreError(Display *d, XErrorEvent *e)
{
	return 0;
}

/* The top-level window of w; *managed tells whether a window manager manages it (it has WM_STATE). */
static Window TopLevel(Display *d, Window w, int *managed)
{
	Atom state = XInternAtom(d, "WM_STATE", False), type;
	*managed = 0;
	for (;;) {
		Window root, parent, *children = NULL;
		unsigned int n;
		int format;
		unsigned long items, after;
		unsigned char *data = NULL;
		if (XGetWindowProperty(d, w, state, 0, 0, False, AnyPropertyType, &type, &format, &items, &after, &data) == Success) {
			if (data) XFree(data);
			if (type != None) { *managed = 1; return w; }
		}
		if (!XQueryTree(d, w, &root, &parent, &children, &n)) return None;
		if (children) XFree(children);
		if (parent == root) return w;
		w = parent;
	}
}

static XErrorHandler oldHandler;

/* Opens the display and finds hWnd's top-level window; None when there is none. */
static Window Begin(Display **d, void *hWnd, int *managed)
{
	*d = XOpenDisplay(NULL);
	if (!*d) return None;
	oldHandler = XSetErrorHandler(IgnoreError);   /* a window that is gone only fails the call */
	return TopLevel(*d, (Window)(uintptr_t)hWnd, managed);
}

static int End(Display *d, Window w)
{
	if (!d) return 0;
	XSync(d, False);
	XSetErrorHandler(oldHandler);
	XCloseDisplay(d);
	return w != None;
}

/* Every show command the program gives (SW_RESTORE) maps the window: a minimized one is restored. */
EXPORT int ShowWindow(void *hWnd, int nCmdShow)
{
	Display *d;
	int managed;
	Window w = Begin(&d, hWnd, &managed);
	if (w != None) XMapWindow(d, w);
	return End(d, w);
}

/* Asks the window manager to activate the window (EWMH _NET_ACTIVE_WINDOW); raises it where none runs. */
EXPORT int SetForegroundWindow(void *hWnd)
{
	Display *d;
	int managed;
	Window w = Begin(&d, hWnd, &managed);
	if (w != None && managed) {
		XEvent e = { 0 };
		e.xclient.type = ClientMessage;
		e.xclient.window = w;
		e.xclient.message_type = XInternAtom(d, "_NET_ACTIVE_WINDOW", False);
		e.xclient.format = 32;
		e.xclient.data.l[0] = 2;   /* source: a pager, as the user asked for it */
		e.xclient.data.l[1] = CurrentTime;
		XSendEvent(d, DefaultRootWindow(d), False, SubstructureRedirectMask | SubstructureNotifyMask, &e);
	}
	else if (w != None) {
		XMapRaised(d, w);
	}
	return End(d, w);
}
