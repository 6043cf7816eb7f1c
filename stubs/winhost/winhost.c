/*
 * winhost.c -- STAND-IN FOR WINDOWS (user32, gdi32, oleacc, oleaut32) ON LINUX/X11.
 *
 * This is not part of the product.  It is a plain stand-in for the Windows host, used only when the program
 * runs under Mono on Linux: App.config maps user32, gdi32, oleacc and oleaut32 (os="!windows", with and without
 * ".dll") to libwinhost.so beside the program; build/winhost.props builds it during `dotnet build` on Linux:
 *   gcc -shared -fPIC -O2 -Wall -fvisibility=hidden -o libwinhost.so winhost.c -lX11 -lXtst -lXfixes -lpthread
 * (Debian: libx11-dev, libxtst-dev, libxfixes-dev).  dwmapi is not mapped: Linux is a host without DWM.
 *
 * It exports exactly the entry points the program's own P/Invokes call (NativeMethods, WinUser, Logging), each
 * doing the plain work from the X server:
 *   - HWND is the X window id.  Mono's Control.Handle is its X "client" window, which Mono puts inside a "whole"
 *     window carrying WM_NAME; such a pair is one window here (text and rectangle from the whole window).
 *   - low-level hooks: a listener thread watches the input of all X clients (RECORD extension) and runs the
 *     WH_MOUSE_LL / WH_KEYBOARD_LL hooks with it on the thread that installed them, while that thread pumps
 *     messages.  It only watches: a hook cannot take an event back from its target, so the picture of a click is
 *     taken just after the target got it.  SendInput injects with XTEST (without RECORD it calls the calling
 *     thread's hooks first).  A hot key's WM_HOTKEY comes after the keyboard hooks passed its key press on.
 *   - PostMessage and WM_HOTKEY (RegisterHotKey = a passive key grab) use Mono's own X11 client message
 *     convention (_SWF_PostMessageAtom: window, message, wParam, lParam).
 *   - GDI: device contexts, bitmaps (32 bpp, 1 bpp) and regions live in memory; BitBlt from a window DC reads
 *     what the screen shows there (XGetImage); the cursor comes from XFixes.
 *   - oleacc: IAccessible objects are window proxies, as oleacc makes for plain windows: the window object
 *     (role window, one child: the client object) and the client object (role client, children: the window
 *     objects of the child windows); name = window text, location = window rectangle, hit test = X tree.
 *   - oleaut32: BSTR with the 4-byte length prefix Mono itself uses on Linux (malloc/free).
 *   - errors are reported through errno, which Mono reads for SetLastError=true.
 * Each call uses this library's own X connection under a lock; the hotkey listener thread has a second one, the
 * input listener two more.
 * When the program P/Invokes a new entry point of these DLLs, add it here.
 */
#define _GNU_SOURCE
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <X11/Xatom.h>
#include <X11/keysym.h>
#include <X11/XKBlib.h>
#include <X11/extensions/XTest.h>
#include <X11/extensions/Xfixes.h>
#include <X11/extensions/record.h>
#include <dlfcn.h>
#include <pthread.h>
#include <poll.h>
#include <errno.h>
#include <stdint.h>
#include <stdlib.h>
#include <stdio.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))

typedef int32_t BOOL;
typedef uint32_t DWORD;
typedef int32_t LONG;
typedef uint32_t UINT;
typedef uint16_t WCHAR;
typedef WCHAR *BSTR;
typedef int32_t HRESULT;
typedef intptr_t LRESULT;
typedef uintptr_t WPARAM;
typedef intptr_t LPARAM;
typedef void *HWND;
typedef void *HANDLE;

typedef struct { LONG x, y; } POINT;
typedef struct { LONG left, top, right, bottom; } RECT;
typedef struct { uint8_t b[16]; } GUID;

#define S_OK 0
#define S_FALSE 1
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_POINTER ((HRESULT)0x80004003)
#define E_FAIL ((HRESULT)0x80004005)
#define E_INVALIDARG ((HRESULT)0x80070057)
#define DISP_E_MEMBERNOTFOUND ((HRESULT)0x80020003)

#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_INVALID_WINDOW_HANDLE 1400
#define ERROR_INVALID_HOOK_HANDLE 1404
#define ERROR_HOTKEY_ALREADY_REGISTERED 1409
#define ERROR_INVALID_INDEX 1413
#define ERROR_HOTKEY_NOT_REGISTERED 1419
#define ERROR_CONTROL_ID_NOT_FOUND 1421
#define ERROR_INVALID_HANDLE 6

/* ------------------------------------------------------------------ X connection */

static Display *dpy;
static pthread_mutex_t xlock;
static pthread_once_t once = PTHREAD_ONCE_INIT;
static Atom a_post, a_wm_name, a_net_wm_name, a_utf8, a_wm_protocols, a_net_active, a_motif,
	a_net_state, a_above, a_wtype, a_utility, a_toolbar, a_opacity, a_wm_state, a_hidden;

static void init_once(void) {
	pthread_mutexattr_t a;
	pthread_mutexattr_init(&a);
	pthread_mutexattr_settype(&a, PTHREAD_MUTEX_RECURSIVE);
	pthread_mutex_init(&xlock, &a);
	dpy = XOpenDisplay(NULL);
	if (!dpy) return;
	a_post = XInternAtom(dpy, "_SWF_PostMessageAtom", False);
	a_wm_name = XA_WM_NAME;
	a_net_wm_name = XInternAtom(dpy, "_NET_WM_NAME", False);
	a_utf8 = XInternAtom(dpy, "UTF8_STRING", False);
	a_wm_protocols = XInternAtom(dpy, "WM_PROTOCOLS", False);
	a_net_active = XInternAtom(dpy, "_NET_ACTIVE_WINDOW", False);
	a_motif = XInternAtom(dpy, "_MOTIF_WM_HINTS", False);
	a_net_state = XInternAtom(dpy, "_NET_WM_STATE", False);
	a_above = XInternAtom(dpy, "_NET_WM_STATE_ABOVE", False);
	a_hidden = XInternAtom(dpy, "_NET_WM_STATE_HIDDEN", False);
	a_wtype = XInternAtom(dpy, "_NET_WM_WINDOW_TYPE", False);
	a_utility = XInternAtom(dpy, "_NET_WM_WINDOW_TYPE_UTILITY", False);
	a_toolbar = XInternAtom(dpy, "_NET_WM_WINDOW_TYPE_TOOLBAR", False);
	a_opacity = XInternAtom(dpy, "_NET_WM_WINDOW_OPACITY", False);
	a_wm_state = XInternAtom(dpy, "WM_STATE", False);
}

/* Locks the connection; returns 0 (errno set) when there is no X display. */
static int lock(void) {
	pthread_once(&once, init_once);
	if (!dpy) { errno = ERROR_INVALID_HANDLE; return 0; }
	pthread_mutex_lock(&xlock);
	return 1;
}
static void unlock(void) { pthread_mutex_unlock(&xlock); }

/* X errors of this connection are caught around each call; other connections' go to the previous handler. */
static int (*prev_handler)(Display *, XErrorEvent *);
static int x_failed;
static Display *hk_dpy;
static int handler(Display *d, XErrorEvent *e) {
	if (d == dpy || (hk_dpy && d == hk_dpy)) { x_failed = e->error_code ? e->error_code : 1; return 0; }
	return prev_handler ? prev_handler(d, e) : 0;
}
static void trap_on(Display *d) { XSync(d, False); x_failed = 0; prev_handler = XSetErrorHandler(handler); }
static int untrap_on(Display *d) { XSync(d, False); XSetErrorHandler(prev_handler); return x_failed; }
static void trap(void) { trap_on(dpy); }
static int untrap(void) { return untrap_on(dpy); }

#define ROOT DefaultRootWindow(dpy)
#define W(h) ((Window)(uintptr_t)(h))
#define H(w) ((HWND)(uintptr_t)(w))

/* ------------------------------------------------------------------ window helpers (called with the lock) */

static int alive(Window w, XWindowAttributes *wa) {
	XWindowAttributes tmp;
	if (!wa) wa = &tmp;
	if (!w) return 0;
	trap();
	Status s = XGetWindowAttributes(dpy, w, wa);
	return !untrap() && s;
}

static int tree(Window w, Window *parent, Window **kids, unsigned *n) {
	Window root, p, *k = NULL;
	unsigned c = 0;
	trap();
	Status s = XQueryTree(dpy, w, &root, &p, &k, &c);
	if (untrap() || !s) { if (k) XFree(k); return 0; }
	if (parent) *parent = p;
	if (kids) *kids = k; else if (k) XFree(k);
	if (n) *n = c;
	return 1;
}

static int has_prop(Window w, Atom a) {
	Atom t = None; int f; unsigned long n, after; unsigned char *d = NULL;
	trap();
	XGetWindowProperty(dpy, w, a, 0, 0, False, AnyPropertyType, &t, &f, &n, &after, &d);
	untrap();
	if (d) XFree(d);
	return t != None;
}

static int prop_count(Window w) {
	int n = 0;
	trap();
	Atom *l = XListProperties(dpy, w, &n);
	untrap();
	if (l) XFree(l);
	return n;
}

/* Mono's "whole" window: carries WM_PROTOCOLS and holds exactly one child, the client window (no properties). */
static Window client_of_outer(Window w) {
	Window *k; unsigned n;
	if (w == ROOT || !has_prop(w, a_wm_protocols) || !tree(w, NULL, &k, &n)) return 0;
	Window c = (n == 1 && prop_count(k[0]) == 0) ? k[0] : 0;
	if (k) XFree(k);
	return c;
}

/* The outer (whole) window of a client window, or 0. */
static Window outer_of(Window w) {
	Window p;
	if (!tree(w, &p, NULL, NULL) || !p || p == ROOT) return 0;
	return client_of_outer(p) == w ? p : 0;
}

/* One HWND per Mono window pair: the client window. */
static Window canon(Window w) {
	Window c = client_of_outer(w);
	return c ? c : w;
}

/* The X window standing for the whole of hwnd (the outer window when there is one). */
static Window frame_of(Window w) {
	Window o = outer_of(w);
	return o ? o : w;
}

/* X parent of the window pair, or 0 (root) for a top-level window (also one a window manager reparented). */
static Window parent_of(Window w) {
	Window p, pp;
	if (w == ROOT || !tree(frame_of(w), &p, NULL, NULL)) return 0;
	if (p == ROOT || !p) return 0;
	if (tree(p, &pp, NULL, NULL) && pp == ROOT && !has_prop(p, a_wm_protocols)) return 0; /* WM frame */
	return canon(p);
}

static Window toplevel_of(Window w) {
	Window p;
	while ((p = parent_of(w)) != 0) w = p;
	return w;
}

static int get_text_prop(Window w, Atom prop, Atom type, char **out) {
	Atom t; int f; unsigned long n, after; unsigned char *d = NULL;
	trap();
	int r = XGetWindowProperty(dpy, w, prop, 0, 65536, False, type, &t, &f, &n, &after, &d);
	if (untrap() || r != Success || !d || t == None) { if (d) XFree(d); return 0; }
	*out = strndup((char *)d, n);
	XFree(d);
	return 1;
}

/* The window text as UTF-8 (malloc'd), from _NET_WM_NAME or WM_NAME of the window pair; NULL on a dead window. */
static char *window_text(Window w) {
	char *s = NULL;
	Window f = frame_of(w);
	if (!alive(w, NULL)) return NULL;
	if (get_text_prop(f, a_net_wm_name, a_utf8, &s)) return s;
	if (get_text_prop(f, a_wm_name, XA_STRING, &s)) return s;
	if (f != w && get_text_prop(w, a_wm_name, XA_STRING, &s)) return s;
	return strdup("");
}

static unsigned long *card_prop(Window w, Atom a, Atom type, unsigned long *n) {
	Atom t; int f; unsigned long after; unsigned char *d = NULL;
	trap();
	int r = XGetWindowProperty(dpy, w, a, 0, 1024, False, type, &t, &f, n, &after, &d);
	if (untrap() || r != Success || t == None || f != 32) { if (d) XFree(d); *n = 0; return NULL; }
	return (unsigned long *)d;
}

static int window_rect(Window w, RECT *r) {
	Window f = frame_of(w), child;
	XWindowAttributes wa;
	int x, y;
	if (!alive(f, &wa)) return 0;
	trap();
	XTranslateCoordinates(dpy, f, ROOT, 0, 0, &x, &y, &child);
	if (untrap()) return 0;
	r->left = x; r->top = y; r->right = x + wa.width; r->bottom = y + wa.height;
	return 1;
}

static int client_rect(Window w, RECT *r) {
	Window child;
	XWindowAttributes wa;
	int x, y;
	if (!alive(w, &wa)) return 0;
	trap();
	XTranslateCoordinates(dpy, w, ROOT, 0, 0, &x, &y, &child);
	if (untrap()) return 0;
	r->left = x; r->top = y; r->right = x + wa.width; r->bottom = y + wa.height;
	return 1;
}

static int in_rect(const RECT *r, int x, int y) { return x >= r->left && x < r->right && y >= r->top && y < r->bottom; }

static int viewable(Window w) {
	XWindowAttributes wa;
	return alive(w, &wa) && wa.map_state == IsViewable;
}

/* Topmost viewable InputOutput child window pair of w whose area holds screen point (x,y); 0 if none. */
static Window child_at(Window w, int x, int y, int skip_invisible) {
	Window *k, res = 0; unsigned n;
	if (!tree(w, NULL, &k, &n)) return 0;
	for (int i = (int)n - 1; i >= 0 && !res; --i) {
		XWindowAttributes wa;
		RECT r;
		if (!alive(k[i], &wa) || wa.class == InputOnly) continue;
		if (skip_invisible && wa.map_state != IsViewable) continue;
		Window c = canon(k[i]);
		if (window_rect(c, &r) && in_rect(&r, x, y)) res = c;
	}
	if (k) XFree(k);
	return res;
}

/* Direct child window pairs of w (the X children of its client window), bottom to top. */
static int children_of(Window w, Window **out) {
	Window *k; unsigned n; int m = 0;
	if (!tree(w, NULL, &k, &n)) { *out = NULL; return 0; }
	*out = malloc(sizeof(Window) * (n ? n : 1));
	for (unsigned i = 0; i < n; ++i) {
		XWindowAttributes wa;
		if (alive(k[i], &wa) && wa.class == InputOutput) (*out)[m++] = canon(k[i]);
	}
	if (k) XFree(k);
	return m;
}

static Window point_window(int x, int y) {
	Window w = ROOT, c;
	while ((c = child_at(w, x, y, 1)) != 0) w = c;
	return w;
}

static int utf8_to_wide(const char *s, WCHAR *out, int max) {
	/* decodes UTF-8 into UTF-16; writes at most max units when out != NULL; returns the full length */
	int n = 0;
	const unsigned char *p = (const unsigned char *)s;
	while (*p) {
		uint32_t c = *p++;
		if (c >= 0xF0 && p[0] && p[1] && p[2]) { c = ((c & 7) << 18) | ((p[0] & 63) << 12) | ((p[1] & 63) << 6) | (p[2] & 63); p += 3; }
		else if (c >= 0xE0 && p[0] && p[1]) { c = ((c & 15) << 12) | ((p[0] & 63) << 6) | (p[1] & 63); p += 2; }
		else if (c >= 0xC0 && p[0]) { c = ((c & 31) << 6) | (p[0] & 63); p += 1; }
		if (c >= 0x10000) {
			c -= 0x10000;
			if (out && n < max) out[n] = 0xD800 | (c >> 10);
			n++;
			if (out && n < max) out[n] = 0xDC00 | (c & 0x3FF);
			n++;
		} else {
			if (out && n < max) out[n] = c;
			n++;
		}
	}
	return n;
}

/* Copies s into a WCHAR buffer of cch units (truncated, NUL-terminated); returns the units copied. */
static int copy_wide(const char *s, WCHAR *buf, int cch) {
	if (!buf || cch <= 0) return 0;
	int n = utf8_to_wide(s, buf, cch - 1);
	if (n > cch - 1) n = cch - 1;
	buf[n] = 0;
	return n;
}

static void cursor_pos(int *x, int *y);

/* ------------------------------------------------------------------ user32: windows */

EXPORT HWND WindowFromPoint(POINT pt) {
	if (!lock()) return NULL;
	Window w = point_window(pt.x, pt.y);
	unlock();
	return H(w);
}

EXPORT HWND ChildWindowFromPointEx(HWND hwnd, POINT pt, UINT flags) {
	if (!lock()) return NULL;
	Window w = W(hwnd), res = 0;
	RECT r;
	if (client_rect(w, &r)) {
		int x = r.left + pt.x, y = r.top + pt.y;
		if (in_rect(&r, x, y)) {
			res = child_at(w, x, y, flags & 1 /* CWP_SKIPINVISIBLE */);
			if (!res) res = w;
		}
	} else errno = ERROR_INVALID_WINDOW_HANDLE;
	unlock();
	return H(res);
}

EXPORT BOOL ScreenToClient(HWND hwnd, POINT *pt) {
	if (!lock()) return 0;
	RECT r;
	int ok = client_rect(W(hwnd), &r);
	if (ok) { pt->x -= r.left; pt->y -= r.top; }
	else errno = ERROR_INVALID_WINDOW_HANDLE;
	unlock();
	return ok;
}

/* The owner of a top-level window: its WM_TRANSIENT_FOR window. */
static Window owner_of(Window w) {
	Window tf = 0;
	if (parent_of(w)) return 0;
	trap();
	XGetTransientForHint(dpy, frame_of(w), &tf);
	if (untrap()) return 0;
	return tf && tf != ROOT ? canon(tf) : 0;
}

EXPORT HWND GetAncestor(HWND hwnd, UINT flags) {
	if (!lock()) return NULL;
	Window w = W(hwnd), res = 0, p;
	if (alive(w, NULL) && w != ROOT) {
		switch (flags) {
		case 1: /* GA_PARENT */
			p = parent_of(w);
			res = p ? p : ROOT;
			break;
		case 2: /* GA_ROOT */
			res = toplevel_of(w);
			break;
		case 3: /* GA_ROOTOWNER */
			res = toplevel_of(w);
			while ((p = owner_of(res)) != 0) res = toplevel_of(p);
			break;
		}
	}
	unlock();
	return H(res);
}

EXPORT HWND GetWindow(HWND hwnd, UINT cmd) {
	if (!lock()) return NULL;
	Window w = W(hwnd), res = 0, *k = NULL;
	int n = 0, i;
	if (!alive(w, NULL)) { errno = ERROR_INVALID_WINDOW_HANDLE; unlock(); return NULL; }
	switch (cmd) {
	case 4: /* GW_OWNER */
		res = owner_of(w);
		break;
	case 5: /* GW_CHILD: topmost child */
		n = children_of(w, &k);
		if (n) res = k[n - 1];
		break;
	case 0: case 1: case 2: case 3: { /* HWNDFIRST, HWNDLAST, HWNDNEXT (below), HWNDPREV (above) */
		Window p = parent_of(w);
		n = children_of(p ? p : ROOT, &k);
		for (i = 0; i < n && k[i] != w; ++i) ;
		if (cmd == 0 && n) res = k[n - 1];
		else if (cmd == 1 && n) res = k[0];
		else if (cmd == 2 && i < n && i > 0) res = k[i - 1];
		else if (cmd == 3 && i + 1 < n) res = k[i + 1];
		break;
	}
	default:
		errno = ERROR_INVALID_PARAMETER;
	}
	free(k);
	unlock();
	return H(res);
}

EXPORT BOOL GetWindowRect(HWND hwnd, RECT *r) {
	if (!lock()) return 0;
	int ok = window_rect(W(hwnd), r);
	if (!ok) errno = ERROR_INVALID_WINDOW_HANDLE;
	unlock();
	return ok;
}

/* The window's class: WM_CLASS (res_class) of the window pair, the desktop class for the root window, else the
   X class of the window (InputOutput / InputOnly). */
static int class_name(Window w, WCHAR *buf, int cch) {
	XClassHint ch = {0};
	XWindowAttributes wa;
	int n;
	if (!alive(w, &wa)) { errno = ERROR_INVALID_WINDOW_HANDLE; return 0; }
	if (!buf || cch <= 0) { errno = ERROR_INSUFFICIENT_BUFFER; return 0; }
	if (w == ROOT) return copy_wide("#32769", buf, cch);
	trap();
	Status s = XGetClassHint(dpy, frame_of(w), &ch);
	untrap();
	if (s && ch.res_class) n = copy_wide(ch.res_class, buf, cch);
	else n = copy_wide(wa.class == InputOnly ? "InputOnly" : "InputOutput", buf, cch);
	if (ch.res_class) XFree(ch.res_class);
	if (ch.res_name) XFree(ch.res_name);
	return n;
}

EXPORT int GetClassNameW(HWND hwnd, WCHAR *buf, int cch) {
	if (!lock()) return 0;
	int n = class_name(W(hwnd), buf, cch);
	unlock();
	return n;
}

EXPORT UINT RealGetWindowClassW(HWND hwnd, WCHAR *buf, UINT cch) {
	if (!lock()) return 0;
	int n = class_name(W(hwnd), buf, (int)cch);
	unlock();
	return n;
}

EXPORT int GetWindowTextW(HWND hwnd, WCHAR *buf, int cch) {
	if (!lock()) return 0;
	char *s = window_text(W(hwnd));
	int n = 0;
	if (!s) errno = ERROR_INVALID_WINDOW_HANDLE;
	else { n = copy_wide(s, buf, cch); errno = 0; free(s); }
	unlock();
	return n;
}

EXPORT int GetWindowTextLengthW(HWND hwnd) {
	if (!lock()) return 0;
	char *s = window_text(W(hwnd));
	int n = 0;
	if (!s) errno = ERROR_INVALID_WINDOW_HANDLE;
	else { n = utf8_to_wide(s, NULL, 0); errno = 0; free(s); }
	unlock();
	return n;
}

static int atom_in(Window w, Atom prop, Atom value) {
	unsigned long n, *v = card_prop(w, prop, XA_ATOM, &n);
	int found = 0;
	for (unsigned long i = 0; i < n; ++i) if (v[i] == value) found = 1;
	if (v) XFree(v);
	return found;
}

/* Window styles from X: WS_VISIBLE from the map state, WS_CHILD for child windows, the caption/frame bits of a
   top-level window from its _MOTIF_WM_HINTS decorations, WS_MINIMIZE from WM_STATE / _NET_WM_STATE_HIDDEN. */
static LONG window_style(Window w) {
	uint32_t s = 0;
	Window f = frame_of(w);
	if (viewable(w)) s |= 0x10000000;                           /* WS_VISIBLE */
	if (parent_of(w)) s |= 0x40000000;                          /* WS_CHILD */
	else {
		unsigned long n, *m = card_prop(f, a_motif, a_motif, &n);
		uint32_t deco = (m && n >= 3 && (m[0] & 2)) ? (uint32_t)m[2] : (m ? 0 : 0x7E);
		if (m) XFree(m);
		if (deco & 0x02) s |= 0x00800000;                         /* WS_BORDER */
		if (deco & 0x04) s |= 0x00040000;                         /* WS_THICKFRAME */
		if (deco & 0x08) s |= 0x00C00000;                         /* WS_CAPTION */
		if (deco & 0x10) s |= 0x00080000;                         /* WS_SYSMENU */
		if (deco & 0x20) s |= 0x00020000;                         /* WS_MINIMIZEBOX */
		if (deco & 0x40) s |= 0x00010000;                         /* WS_MAXIMIZEBOX */
		unsigned long k, *st = card_prop(f, a_wm_state, a_wm_state, &k);
		if ((st && k >= 1 && st[0] == IconicState) || atom_in(f, a_net_state, a_hidden)) s |= 0x20000000; /* WS_MINIMIZE */
		if (st) XFree(st);
	}
	return (LONG)s;
}

static LONG window_exstyle(Window w) {
	uint32_t s = 0;
	Window f = frame_of(w);
	if (atom_in(f, a_net_state, a_above)) s |= 0x00000008;      /* WS_EX_TOPMOST */
	if (atom_in(f, a_wtype, a_utility) || atom_in(f, a_wtype, a_toolbar)) s |= 0x00000080; /* WS_EX_TOOLWINDOW */
	if (has_prop(f, a_opacity)) s |= 0x00080000;                /* WS_EX_LAYERED */
	return (LONG)s;
}

EXPORT LONG GetWindowLongW(HWND hwnd, int index) {
	if (!lock()) return 0;
	Window w = W(hwnd);
	LONG v = 0;
	if (!alive(w, NULL)) errno = ERROR_INVALID_WINDOW_HANDLE;
	else if (index == -16) { v = window_style(w); errno = 0; }
	else if (index == -20) { v = window_exstyle(w); errno = 0; }
	else errno = ERROR_INVALID_INDEX;
	unlock();
	return v;
}

/* X windows have no class styles: GCL_STYLE is 0. */
EXPORT DWORD GetClassLongW(HWND hwnd, int index) {
	if (!lock()) return 0;
	if (!alive(W(hwnd), NULL)) errno = ERROR_INVALID_WINDOW_HANDLE;
	else if (index == -26) errno = 0;
	else errno = ERROR_INVALID_INDEX;
	unlock();
	return 0;
}

EXPORT BOOL IsWindow(HWND hwnd) {
	if (!lock()) return 0;
	int ok = alive(W(hwnd), NULL);
	unlock();
	return ok;
}

EXPORT HWND GetDesktopWindow(void) {
	if (!lock()) return NULL;
	Window w = ROOT;
	unlock();
	return H(w);
}

/* _NET_ACTIVE_WINDOW when a window manager keeps it, else the top-level window holding the input focus (with
   PointerRoot focus, the one under the pointer). */
EXPORT HWND GetForegroundWindow(void) {
	if (!lock()) return NULL;
	Window w = 0;
	unsigned long n, *v = card_prop(ROOT, a_net_active, XA_WINDOW, &n);
	if (v && n) w = v[0];
	if (v) XFree(v);
	if (!w) {
		int rev;
		XGetInputFocus(dpy, &w, &rev);
		if (w == PointerRoot) {      /* keyboard input goes to the top-level window under the pointer */
			int x, y;
			cursor_pos(&x, &y);
			w = point_window(x, y);
			if (w == ROOT) w = 0;
		} else if (w == ROOT) w = 0;
	}
	if (w && alive(w, NULL)) w = toplevel_of(canon(w));
	else w = 0;
	unlock();
	return H(w);
}

/* X windows have no dialog control ids. */
EXPORT HWND GetDlgItem(HWND hdlg, int id) {
	if (!lock()) return NULL;
	errno = alive(W(hdlg), NULL) ? ERROR_CONTROL_ID_NOT_FOUND : ERROR_INVALID_WINDOW_HANDLE;
	unlock();
	(void)id;
	return NULL;
}

/* SetWindowPos on the window pair's X window: move/resize, stacking (HWND_TOP 0, HWND_BOTTOM 1, HWND_TOPMOST -1,
   HWND_NOTOPMOST -2 or below a sibling), SWP_SHOWWINDOW / SWP_HIDEWINDOW. */
EXPORT BOOL SetWindowPos(HWND hwnd, HWND after, int x, int y, int cx, int cy, UINT flags) {
	if (!lock()) return 0;
	Window w = W(hwnd), f = frame_of(w);
	if (!alive(f, NULL)) { errno = ERROR_INVALID_WINDOW_HANDLE; unlock(); return 0; }
	XWindowChanges c;
	unsigned mask = 0;
	if (!(flags & 0x0002)) { c.x = x; c.y = y; mask |= CWX | CWY; } /* SWP_NOMOVE; x, y in the parent's client area */
	if (!(flags & 0x0001) && cx > 0 && cy > 0) { c.width = cx; c.height = cy; mask |= CWWidth | CWHeight; }
	if (!(flags & 0x0004)) { /* SWP_NOZORDER */
		intptr_t a = (intptr_t)after;
		if (a == 0 || a == -1 || a == -2) { c.stack_mode = Above; mask |= CWStackMode; }
		else if (a == 1) { c.stack_mode = Below; mask |= CWStackMode; }
		else if (alive(frame_of(W(after)), NULL)) { c.sibling = frame_of(W(after)); c.stack_mode = Below; mask |= CWStackMode | CWSibling; }
	}
	trap();
	if (mask) XConfigureWindow(dpy, f, mask, &c);
	if (f != w && (mask & (CWWidth | CWHeight))) XResizeWindow(dpy, w, c.width, c.height);
	if (flags & 0x0040) { XMapWindow(dpy, f); if (f != w) XMapWindow(dpy, w); }
	if (flags & 0x0080) XUnmapWindow(dpy, f);
	int failed = untrap();
	if (failed) errno = ERROR_INVALID_PARAMETER;
	unlock();
	return !failed;
}

/* ------------------------------------------------------------------ user32: messages, hotkeys, keys */

static int post(Window w, UINT msg, WPARAM wp, LPARAM lp) {
	XEvent e;
	memset(&e, 0, sizeof e);
	e.xclient.type = ClientMessage;
	e.xclient.display = dpy;
	e.xclient.window = w;
	e.xclient.message_type = a_post;
	e.xclient.format = 32;
	e.xclient.data.l[0] = (long)w;
	e.xclient.data.l[1] = (long)msg;
	e.xclient.data.l[2] = (long)wp;
	e.xclient.data.l[3] = (long)lp;
	trap();
	XSendEvent(dpy, w, False, NoEventMask, &e);
	return !untrap();
}

/* Delivers (hwnd, msg, wParam, lParam) to the Mono window as Mono's own PostMessage does (ClientMessage with
   _SWF_PostMessageAtom: window, message, wParam, lParam). */
EXPORT BOOL PostMessage(HWND hwnd, UINT msg, WPARAM wp, LPARAM lp) {
	if (!lock()) return 0;
	int ok = hwnd && alive(W(hwnd), NULL) && post(W(hwnd), msg, wp, lp);
	if (!ok) errno = ERROR_INVALID_WINDOW_HANDLE;
	unlock();
	return ok;
}

static KeySym vk_keysym(int vk) {
	if (vk >= 'A' && vk <= 'Z') return XK_a + (vk - 'A');
	if (vk >= '0' && vk <= '9') return XK_0 + (vk - '0');
	if (vk >= 0x70 && vk <= 0x87) return XK_F1 + (vk - 0x70);
	if (vk >= 0x60 && vk <= 0x69) return XK_KP_0 + (vk - 0x60);
	switch (vk) {
	case 0x03: return XK_Break;     case 0x08: return XK_BackSpace; case 0x09: return XK_Tab;
	case 0x0C: return XK_Clear;     case 0x0D: return XK_Return;    case 0x10: return XK_Shift_L;
	case 0x11: return XK_Control_L; case 0x12: return XK_Alt_L;     case 0x13: return XK_Pause;
	case 0x14: return XK_Caps_Lock; case 0x1B: return XK_Escape;    case 0x20: return XK_space;
	case 0x21: return XK_Prior;     case 0x22: return XK_Next;      case 0x23: return XK_End;
	case 0x24: return XK_Home;      case 0x25: return XK_Left;      case 0x26: return XK_Up;
	case 0x27: return XK_Right;     case 0x28: return XK_Down;      case 0x2C: return XK_Print;
	case 0x2D: return XK_Insert;    case 0x2E: return XK_Delete;    case 0x5B: return XK_Super_L;
	case 0x5C: return XK_Super_R;   case 0x5D: return XK_Menu;      case 0x6A: return XK_KP_Multiply;
	case 0x6B: return XK_KP_Add;    case 0x6D: return XK_KP_Subtract; case 0x6E: return XK_KP_Decimal;
	case 0x6F: return XK_KP_Divide; case 0x90: return XK_Num_Lock;  case 0x91: return XK_Scroll_Lock;
	case 0xA0: return XK_Shift_L;   case 0xA1: return XK_Shift_R;   case 0xA2: return XK_Control_L;
	case 0xA3: return XK_Control_R; case 0xA4: return XK_Alt_L;     case 0xA5: return XK_Alt_R;
	case 0xBA: return XK_semicolon; case 0xBB: return XK_equal;     case 0xBC: return XK_comma;
	case 0xBD: return XK_minus;     case 0xBE: return XK_period;    case 0xBF: return XK_slash;
	case 0xC0: return XK_grave;     case 0xDB: return XK_bracketleft; case 0xDC: return XK_backslash;
	case 0xDD: return XK_bracketright; case 0xDE: return XK_apostrophe;
	}
	return NoSymbol;
}

static int key_down(const char *keys, KeySym s) {
	KeyCode k = s == NoSymbol ? 0 : XKeysymToKeycode(dpy, s);
	return k && (keys[k / 8] & (1 << (k % 8)));
}

/* State of a virtual key from the X server: 0x8000 when down (keymap or pointer buttons), bit 0 = the lock
   indicator for Caps / Num / Scroll Lock. */
static short key_state(int vk) {
	char keys[32];
	short r = 0;
	Window rw, cw; int rx, ry, wx, wy; unsigned mask = 0;
	XQueryKeymap(dpy, keys);
	XQueryPointer(dpy, ROOT, &rw, &cw, &rx, &ry, &wx, &wy, &mask);
	int down;
	switch (vk) {
	case 0x01: down = mask & Button1Mask; break;
	case 0x02: down = mask & Button3Mask; break;
	case 0x04: down = mask & Button2Mask; break;
	case 0x10: down = key_down(keys, XK_Shift_L) || key_down(keys, XK_Shift_R); break;
	case 0x11: down = key_down(keys, XK_Control_L) || key_down(keys, XK_Control_R); break;
	case 0x12: down = key_down(keys, XK_Alt_L) || key_down(keys, XK_Alt_R); break;
	default: down = key_down(keys, vk_keysym(vk));
	}
	if (down) r |= (short)0x8000;
	const char *ind = vk == 0x14 ? "Caps Lock" : vk == 0x90 ? "Num Lock" : vk == 0x91 ? "Scroll Lock" : NULL;
	if (ind) {
		Bool on = False;
		XkbGetNamedIndicator(dpy, XInternAtom(dpy, ind, False), NULL, &on, NULL, NULL);
		if (on) r |= 1;
	}
	return r;
}

EXPORT short GetKeyState(int vk) {
	if (!lock()) return 0;
	short r = key_state(vk);
	unlock();
	return r;
}

EXPORT short GetAsyncKeyState(int vk) {
	if (!lock()) return 0;
	short r = key_state(vk) & (short)0x8000;
	unlock();
	return r;
}

/* Hotkeys: a passive key grab on the root window of a second connection, read by a listener thread that posts
   WM_HOTKEY (wParam = id, lParam = vk << 16 | modifiers) to the registering window. */
typedef struct hotkey { Window hwnd; int id, mods, vk; KeyCode code; unsigned xmods; struct hotkey *next; } hotkey;
static hotkey *hotkeys;
static pthread_mutex_t hk_lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_t hk_thread;

static volatile int rec_on;      /* 1 while the input listener records (it then posts the hot keys), -1 if it cannot */

/* Posts WM_HOTKEY for the hot keys of a key press (X keycode, modifier state before the press). */
static void post_hotkeys(unsigned code, unsigned state) {
	unsigned m = state & (ShiftMask | ControlMask | Mod1Mask | Mod4Mask);
	pthread_mutex_lock(&hk_lock);
	for (hotkey *h = hotkeys; h; h = h->next)
		if (h->code == code && h->xmods == m && lock()) {
			post(h->hwnd, 0x0312, (WPARAM)h->id, (LPARAM)((h->vk << 16) | (h->mods & 0xF)));
			unlock();
		}
	pthread_mutex_unlock(&hk_lock);
}

static void *hk_listen(void *arg) {
	(void)arg;
	struct pollfd p = { ConnectionNumber(hk_dpy), POLLIN, 0 };
	for (;;) {
		XEvent e;
		int got = 0;
		pthread_mutex_lock(&hk_lock);
		if (XPending(hk_dpy)) { XNextEvent(hk_dpy, &e); got = 1; }
		pthread_mutex_unlock(&hk_lock);
		if (!got) poll(&p, 1, 50);
		else if (e.type == KeyPress && rec_on <= 0) post_hotkeys(e.xkey.keycode, e.xkey.state);
	}
	return NULL;
}

static int grab(hotkey *h, int on) {
	static const unsigned locks[] = { 0, LockMask, Mod2Mask, LockMask | Mod2Mask };
	Window root = DefaultRootWindow(hk_dpy);
	if (!lock()) return 0;
	trap_on(hk_dpy);
	for (int i = 0; i < 4; ++i)
		if (on) XGrabKey(hk_dpy, h->code, h->xmods | locks[i], root, False, GrabModeAsync, GrabModeAsync);
		else XUngrabKey(hk_dpy, h->code, h->xmods | locks[i], root);
	int failed = untrap_on(hk_dpy);
	unlock();
	return !failed;
}

EXPORT BOOL RegisterHotKey(HWND hwnd, int id, int mods, int vk) {
	pthread_once(&once, init_once);
	if (!dpy) { errno = ERROR_INVALID_HANDLE; return 0; }
	pthread_mutex_lock(&hk_lock);
	if (!hk_dpy && (hk_dpy = XOpenDisplay(NULL)) != NULL) pthread_create(&hk_thread, NULL, hk_listen, NULL);
	int ok = 0;
	KeySym s = vk_keysym(vk);
	KeyCode code = hk_dpy && s != NoSymbol ? XKeysymToKeycode(hk_dpy, s) : 0;
	hotkey *h;
	for (h = hotkeys; h; h = h->next) if (h->hwnd == W(hwnd) && h->id == id) break;
	if (h || !code) errno = h ? ERROR_HOTKEY_ALREADY_REGISTERED : ERROR_HOTKEY_NOT_REGISTERED;
	else {
		h = calloc(1, sizeof *h);
		h->hwnd = W(hwnd); h->id = id; h->mods = mods; h->vk = vk; h->code = code;
		h->xmods = (mods & 1 ? Mod1Mask : 0) | (mods & 2 ? ControlMask : 0) | (mods & 4 ? ShiftMask : 0) | (mods & 8 ? Mod4Mask : 0);
		if (XkbKeycodeToKeysym(hk_dpy, code, 0, 0) != s) /* the key's symbol is on a higher level of its key */
			h->xmods |= XkbKeycodeToKeysym(hk_dpy, code, 0, 1) == s ? ShiftMask : s == XK_Break ? ControlMask : 0;
		for (hotkey *o = hotkeys; o; o = o->next) if (o->code == code && o->xmods == h->xmods) { free(h); h = NULL; break; }
		if (h && grab(h, 1)) { h->next = hotkeys; hotkeys = h; ok = 1; }
		else { if (h) { grab(h, 0); free(h); } errno = ERROR_HOTKEY_ALREADY_REGISTERED; }
	}
	pthread_mutex_unlock(&hk_lock);
	return ok;
}

EXPORT BOOL UnregisterHotKey(HWND hwnd, int id) {
	pthread_mutex_lock(&hk_lock);
	int ok = 0;
	for (hotkey **p = &hotkeys; *p; p = &(*p)->next)
		if ((*p)->hwnd == W(hwnd) && (*p)->id == id) {
			hotkey *h = *p;
			*p = h->next;
			grab(h, 0);
			free(h);
			ok = 1;
			break;
		}
	if (!ok) errno = ERROR_HOTKEY_NOT_REGISTERED;
	pthread_mutex_unlock(&hk_lock);
	return ok;
}

/* ------------------------------------------------------------------ user32: hooks and input */

typedef LRESULT (*HOOKPROC)(int, WPARAM, LPARAM);
typedef struct hook { int type; HOOKPROC proc; pthread_t thread; void *domain; uint32_t control, action; struct hook *next; } hook;
static hook *hooks;            /* newest first */
static pthread_mutex_t hooks_lock = PTHREAD_MUTEX_INITIALIZER;
static __thread hook *current_hook;
static void take_invoker(hook *h);
static void free_invoker(hook *h);
static void start_listener(void);

EXPORT HANDLE SetWindowsHookExW(int type, HOOKPROC proc, HANDLE hmod, DWORD tid) {
	(void)hmod; (void)tid;
	if (type != 13 && type != 14) { errno = ERROR_INVALID_PARAMETER; return NULL; } /* WH_KEYBOARD_LL, WH_MOUSE_LL */
	if (!proc) { errno = 1427 /* ERROR_INVALID_FILTER_PROC */; return NULL; }
	hook *h = calloc(1, sizeof *h);
	h->type = type; h->proc = proc; h->thread = pthread_self();
	take_invoker(h);
	start_listener();
	pthread_mutex_lock(&hooks_lock);
	h->next = hooks; hooks = h;
	pthread_mutex_unlock(&hooks_lock);
	return h;
}

EXPORT BOOL UnhookWindowsHookEx(HANDLE hhk) {
	int ok = 0;
	pthread_mutex_lock(&hooks_lock);
	for (hook **p = &hooks; *p; p = &(*p)->next)
		if (*p == hhk) { *p = ((hook *)hhk)->next; ok = 1; break; }
	pthread_mutex_unlock(&hooks_lock);
	if (ok) { free_invoker(hhk); free(hhk); }
	else errno = ERROR_INVALID_HOOK_HANDLE;
	return ok;
}

/* Calls the hooks of the chain from h on (those this thread installed); returns the first result. */
static LRESULT call_chain(hook *h, int type, int code, WPARAM wp, LPARAM lp) {
	pthread_mutex_lock(&hooks_lock);
	hook *first = NULL;
	for (hook *p = hooks; p; p = p->next) if (p == h) { first = p; break; }
	if (!h) first = hooks;
	while (first && (first->type != type || !pthread_equal(first->thread, pthread_self()))) first = first->next;
	pthread_mutex_unlock(&hooks_lock);
	if (!first) return 0;
	hook *saved = current_hook;
	current_hook = first;
	LRESULT r = first->proc(code, wp, lp);
	current_hook = saved;
	return r;
}

EXPORT LRESULT CallNextHookEx(HANDLE hhk, int code, WPARAM wp, LPARAM lp) {
	hook *cur = current_hook ? current_hook : (hook *)hhk;
	if (!cur) return 0;
	pthread_mutex_lock(&hooks_lock);
	hook *next = NULL;
	int type = 0;
	for (hook *p = hooks; p; p = p->next) if (p == cur) { next = p->next; type = p->type; break; }
	pthread_mutex_unlock(&hooks_lock);
	if (!next) return 0;
	return call_chain(next, type, code, wp, lp);
}

typedef struct { LONG dx, dy; DWORD mouseData, dwFlags, time; uintptr_t dwExtraInfo; } MOUSEINPUT;
typedef struct { uint16_t wVk, wScan; DWORD dwFlags, time; uintptr_t dwExtraInfo; } KEYBDINPUT;
typedef struct { DWORD type; union { MOUSEINPUT mi; KEYBDINPUT ki; } u; } INPUT;
typedef struct { POINT pt; DWORD mouseData, flags, time; uintptr_t dwExtraInfo; } MSLLHOOKSTRUCT;
typedef struct { DWORD vkCode, scanCode, flags, time; uintptr_t dwExtraInfo; } KBDLLHOOKSTRUCT;

static DWORD tick(void) {
	struct timespec t;
	clock_gettime(CLOCK_MONOTONIC, &t);
	return (DWORD)(t.tv_sec * 1000 + t.tv_nsec / 1000000);
}

static void cursor_pos(int *x, int *y) {
	Window rw, cw; int wx, wy; unsigned m;
	XQueryPointer(dpy, ROOT, &rw, &cw, x, y, &wx, &wy, &m);
}

/* While the listener records, SendInput's input reaches the hooks through it alone (not twice). */
static int mouse_hook(int msg, int x, int y, DWORD data, const MOUSEINPUT *mi) {
	if (rec_on > 0) return 0;
	MSLLHOOKSTRUCT s = { { x, y }, data, 1 /* LLMHF_INJECTED */, mi->time ? mi->time : tick(), mi->dwExtraInfo };
	return call_chain(NULL, 14, 0 /* HC_ACTION */, (WPARAM)msg, (LPARAM)&s) != 0;
}

static void send_mouse(const MOUSEINPUT *mi) {
	int x, y;
	lock(); cursor_pos(&x, &y); unlock();
	DWORD f = mi->dwFlags;
	if (f & 0x0001) { /* MOUSEEVENTF_MOVE */
		int nx = x + mi->dx, ny = y + mi->dy;
		if (f & 0x8000) { /* ABSOLUTE: 0..65535 over the screen */
			lock();
			int w = DisplayWidth(dpy, DefaultScreen(dpy)), h = DisplayHeight(dpy, DefaultScreen(dpy));
			unlock();
			nx = (int)(((int64_t)mi->dx * w) / 65536);
			ny = (int)(((int64_t)mi->dy * h) / 65536);
		}
		if (!mouse_hook(0x0200, nx, ny, 0, mi)) {
			lock();
			XTestFakeMotionEvent(dpy, DefaultScreen(dpy), nx, ny, CurrentTime);
			XSync(dpy, False);
			unlock();
			x = nx; y = ny;
		}
	}
	static const struct { DWORD flag; int msg; int button; int press; } b[] = {
		{ 0x0002, 0x0201, 1, 1 }, { 0x0004, 0x0202, 1, 0 }, { 0x0008, 0x0204, 3, 1 }, { 0x0010, 0x0205, 3, 0 },
		{ 0x0020, 0x0207, 2, 1 }, { 0x0040, 0x0208, 2, 0 }, { 0x0080, 0x020B, 8, 1 }, { 0x0100, 0x020C, 8, 0 },
	};
	for (unsigned i = 0; i < sizeof b / sizeof b[0]; ++i) {
		if (!(f & b[i].flag)) continue;
		int button = b[i].button;
		if (button == 8 && (mi->mouseData & 2)) button = 9; /* XBUTTON2 */
		if (mouse_hook(b[i].msg, x, y, b[i].button == 8 ? (mi->mouseData << 16) : 0, mi)) continue;
		lock();
		XTestFakeButtonEvent(dpy, button, b[i].press, CurrentTime);
		XSync(dpy, False);
		unlock();
	}
	if (f & 0x0800) { /* MOUSEEVENTF_WHEEL: WHEEL_DELTA 120 per notch, up = button 4 */
		int delta = (int)mi->mouseData;
		if (!mouse_hook(0x020A, x, y, (DWORD)delta << 16, mi)) {
			lock();
			for (int n = abs(delta) / 120 > 0 ? abs(delta) / 120 : 1; n > 0; --n) {
				XTestFakeButtonEvent(dpy, delta > 0 ? 4 : 5, True, CurrentTime);
				XTestFakeButtonEvent(dpy, delta > 0 ? 4 : 5, False, CurrentTime);
			}
			XSync(dpy, False);
			unlock();
		}
	}
}

static void send_key(const KEYBDINPUT *ki) {
	int up = ki->dwFlags & 0x0002; /* KEYEVENTF_KEYUP */
	int vk = ki->wVk;
	lock();
	KeySym s = (ki->dwFlags & 0x0004) ? (KeySym)(ki->wScan < 0x100 ? ki->wScan : 0x01000000 | ki->wScan) : vk_keysym(vk);
	KeyCode code = s == NoSymbol ? 0 : XKeysymToKeycode(dpy, s);
	int alt = key_state(0x12) < 0;
	unlock();
	KBDLLHOOKSTRUCT k = { (DWORD)vk, ki->wScan ? ki->wScan : (code > 8 ? code - 8 : 0),
		(up ? 0x80 : 0) | 0x10 /* LLKHF_INJECTED */ | (ki->dwFlags & 1) | (alt ? 0x20 : 0),
		ki->time ? ki->time : tick(), ki->dwExtraInfo };
	int msg = (alt || vk == 0x12 || vk == 0xA4 || vk == 0xA5) ? (up ? 0x0105 : 0x0104) : (up ? 0x0101 : 0x0100);
	if ((rec_on <= 0 && call_chain(NULL, 13, 0, (WPARAM)msg, (LPARAM)&k)) || !code) return;
	lock();
	XTestFakeKeyEvent(dpy, code, !up, CurrentTime);
	XSync(dpy, False);
	unlock();
}

/* Each input goes first through the low-level hooks the calling thread installed, then to the X server (XTEST). */
EXPORT UINT SendInput(UINT n, INPUT *inputs, int cb) {
	if (!lock()) return 0;
	unlock();
	if (cb != (int)sizeof(INPUT) || !inputs) { errno = ERROR_INVALID_PARAMETER; return 0; }
	UINT done = 0;
	for (; done < n; ++done) {
		INPUT *in = &inputs[done];
		if (in->type == 0) send_mouse(&in->u.mi);
		else if (in->type == 1) send_key(&in->u.ki);
		else { errno = ERROR_INVALID_PARAMETER; break; }
	}
	return done;
}

/* ------------------------------------------------------------------ user32: input of all X clients to the hooks */

/* Windows calls low-level hooks on the thread that installed them, for the input of the whole desktop.  Here a
   listener thread with its own X connections watches all device input with the RECORD extension, queues each
   event for the threads whose hooks take it, and has each such thread run them: Control.BeginInvoke on a control
   that SetWindowsHookExW made on that thread (Mono's WindowsFormsSynchronizationContext posts to the first UI thread
   of the process, not to its own), through the embedding API of the Mono runtime that loaded this library.  The
   listener never attaches to Mono (a thread attached to Mono that waits in Xlib stalls its garbage collector and
   its exit); a short-lived thread attaches for each BeginInvoke.  RECORD only watches: a hook's nonzero result
   cannot take the event back from its target, which has it already. */
static struct {
	void *(*domain)(void);
	void *(*attach)(void *, void **);
	void (*detach)(void *, void **);
	void *(*corlib)(void);
	void *(*image)(const char *);
	void *(*parent)(void *);
	void *(*class_from_name)(void *, const char *, const char *);
	void *(*method)(void *, const char *, int);
	void *(*invoke)(void *, void *, void **, void **);
	void *(*object_new)(void *, void *);
	void *(*class_type)(void *);
	void *(*type_object)(void *, void *);
	uint32_t (*gc_new)(void *, int);
	void *(*gc_target)(uint32_t);
	void (*gc_free)(uint32_t);
} mono;
static pthread_once_t mono_once = PTHREAD_ONCE_INIT;
static void *begin_invoke, *dispose;   /* Control.BeginInvoke(Delegate), Component.Dispose() */

typedef struct llevent { pthread_t thread; int type, hot; WPARAM msg; MSLLHOOKSTRUCT m; KBDLLHOOKSTRUCT k;
	unsigned code, state; struct llevent *next; } llevent;
static llevent *events;          /* oldest first, under hooks_lock */

/* Runs the queued events of this thread through its hooks; posts the hot key of a key press no hook took. */
static void drain(void) {
	for (;;) {
		pthread_mutex_lock(&hooks_lock);
		llevent **p = &events, *e;
		while (*p && !pthread_equal((*p)->thread, pthread_self())) p = &(*p)->next;
		if ((e = *p) != NULL) *p = e->next;
		pthread_mutex_unlock(&hooks_lock);
		if (!e) return;
		LRESULT r = call_chain(NULL, e->type, 0, e->msg, e->type == 14 ? (LPARAM)&e->m : (LPARAM)&e->k);
		if (e->hot && !r) post_hotkeys(e->code, e->state);
		free(e);
	}
}

static void mono_load(void) {
	static const char *const names[] = { "mono_domain_get", "mono_threads_attach_coop", "mono_threads_detach_coop",
		"mono_get_corlib", "mono_image_loaded", "mono_class_get_parent", "mono_class_from_name",
		"mono_class_get_method_from_name", "mono_runtime_invoke", "mono_object_new", "mono_class_get_type",
		"mono_type_get_object", "mono_gchandle_new", "mono_gchandle_get_target", "mono_gchandle_free" };
	void **fn = (void **)&mono;
	for (unsigned i = 0; i < sizeof names / sizeof names[0]; ++i)
		if (!(fn[i] = dlsym(RTLD_DEFAULT, names[i]))) { memset(&mono, 0, sizeof mono); return; }
}

/* In the thread's application domain: GC handles of a Control with a handle of this thread and of an Action that
   runs drain(); none when Windows Forms is not loaded or this is not Mono. */
static void take_invoker(hook *h) {
	pthread_once(&mono_once, mono_load);
	void *forms = mono.gc_free ? mono.image("System.Windows.Forms") : NULL;
	if (!forms) return;
	void *dummy, *dom = mono.domain(), *cookie = mono.attach(dom, &dummy), *exc = NULL, *fp = (void *)drain;
	void *corlib = mono.corlib(), *cc = mono.class_from_name(forms, "System.Windows.Forms", "Control");
	void *marshal = mono.class_from_name(corlib, "System.Runtime.InteropServices", "Marshal");
	void *args[] = { &fp, mono.type_object(dom, mono.class_type(mono.class_from_name(corlib, "System", "Action"))) };
	void *action = mono.invoke(mono.method(marshal, "GetDelegateForFunctionPointer", 2), NULL, args, &exc);
	void *control = mono.object_new(dom, cc);
	if (!exc) mono.invoke(mono.method(cc, ".ctor", 0), control, NULL, &exc);
	if (!exc) mono.invoke(mono.method(cc, "get_Handle", 0), control, NULL, &exc);
	begin_invoke = mono.method(cc, "BeginInvoke", 1);
	dispose = mono.method(mono.parent(cc), "Dispose", 0);
	if (!exc) { h->domain = dom; h->control = mono.gc_new(control, 0); h->action = mono.gc_new(action, 0); }
	mono.detach(cookie, &dummy);
}

/* Disposes of the control (on the thread that unhooks: the hook's own, as the program does). */
static void free_invoker(hook *h) {
	if (!h->control) return;
	void *dummy, *cookie = mono.attach(h->domain, &dummy), *exc = NULL;
	mono.invoke(dispose, mono.gc_target(h->control), NULL, &exc);
	mono.gc_free(h->control);
	mono.gc_free(h->action);
	mono.detach(cookie, &dummy);
}

/* control.BeginInvoke(drain) in the hook's domain, on a thread of its own attached to Mono for this alone. */
static void *begin_drain(void *arg) {
	hook *h = arg;
	void *dummy, *cookie = mono.attach(h->domain, &dummy), *exc = NULL;
	void *args[] = { mono.gc_target(h->action) };
	mono.invoke(begin_invoke, mono.gc_target(h->control), args, &exc);
	mono.detach(cookie, &dummy);
	return NULL;
}

/* Queues the event for the first hook of its type of each thread that has a control, and has that thread drain its
   queue (the thread that asks it is joined under hooks_lock, so no unhook frees the control meanwhile). */
static void deliver(const llevent *e) {
	int sent = 0;
	pthread_mutex_lock(&hooks_lock);
	for (hook *h = hooks; h; h = h->next) {
		hook *f = hooks;
		while (f->type != h->type || !pthread_equal(f->thread, h->thread)) f = f->next;
		if (f != h || h->type != e->type || !h->control) continue;
		llevent *c = malloc(sizeof *c), **p = &events;
		*c = *e;
		c->thread = h->thread; c->hot = e->hot && !sent; c->next = NULL;
		while (*p) p = &(*p)->next;
		*p = c;
		pthread_t t;
		if (!pthread_create(&t, NULL, begin_drain, h)) pthread_join(t, NULL);
		sent = 1;
	}
	pthread_mutex_unlock(&hooks_lock);
	if (e->hot && !sent) post_hotkeys(e->code, e->state);
}

/* A RECORD device event (X wire format) as the message and struct of a low-level hook. */
static void on_record(XPointer arg, XRecordInterceptData *d) {
	(void)arg;
	if (d->category == XRecordStartOfData) rec_on = 1;
	if (d->category == XRecordFromServer && d->data_len * 4 >= 32) {
		const uint8_t *x = d->data;
		int type = x[0] & 0x7F, detail = x[1], press = type == KeyPress || type == ButtonPress;
		uint32_t time; int16_t rx, ry; uint16_t state;
		memcpy(&time, x + 4, 4); memcpy(&rx, x + 20, 2); memcpy(&ry, x + 22, 2); memcpy(&state, x + 28, 2);
		llevent e = { .code = detail, .state = state };
		if (type == KeyPress || type == KeyRelease) {
			KeySym s = NoSymbol;
			int vk = 0xFE;
			if (lock()) { s = XkbKeycodeToKeysym(dpy, detail, 0, 0); unlock(); }
			while (vk > 0 && (s == NoSymbol || vk_keysym(vk) != s)) --vk;
			int alt = (state & Mod1Mask) || vk == 0xA4 || vk == 0xA5;
			e.type = 13; e.hot = press;
			e.msg = alt ? (press ? 0x0104 : 0x0105) : (press ? 0x0100 : 0x0101);
			e.k = (KBDLLHOOKSTRUCT){ (DWORD)vk, detail > 8 ? detail - 8 : 0, (press ? 0 : 0x80) | (alt ? 0x20 : 0), time, 0 };
		} else {
			static const int down[] = { 0, 0x0201, 0x0207, 0x0204 }, up[] = { 0, 0x0202, 0x0208, 0x0205 };
			DWORD data = 0;
			if (detail >= 1 && detail <= 3) e.msg = press ? down[detail] : up[detail];
			else if ((detail == 4 || detail == 5) && press) { e.msg = 0x020A; data = (DWORD)(detail == 4 ? 120 : -120) << 16; }
			else if (detail == 8 || detail == 9) { e.msg = press ? 0x020B : 0x020C; data = (DWORD)(detail - 7) << 16; }
			e.type = e.msg ? 14 : 0;
			e.m = (MSLLHOOKSTRUCT){ { rx, ry }, data, 0, time, 0 };
		}
		if (e.type) deliver(&e);
	}
	XRecordFreeData(d);
}

static void *rec_listen(void *arg) {
	Display *ctl = arg, *data = XOpenDisplay(NULL);
	XRecordClientSpec all = XRecordAllClients;
	XRecordRange *r = XRecordAllocRange();
	XRecordContext ctx = 0;
	if (data && r) {
		r->device_events.first = KeyPress;
		r->device_events.last = ButtonRelease;
		ctx = XRecordCreateContext(ctl, 0, &all, 1, &r, 1);
		XSync(ctl, False);
	}
	if (r) XFree(r);
	if (!ctx || !XRecordEnableContext(data, ctx, on_record, NULL)) rec_on = -1;  /* blocks while it records */
	return NULL;
}

/* Starts the listener once, and waits until it records (or cannot). */
static void start_listener(void) {
	static pthread_mutex_t m = PTHREAD_MUTEX_INITIALIZER;
	static pthread_t t;
	static int started;
	int major, minor;
	pthread_mutex_lock(&m);
	if (!started) {
		Display *ctl = XOpenDisplay(NULL);
		started = 1;
		if (!ctl || !XRecordQueryVersion(ctl, &major, &minor) || pthread_create(&t, NULL, rec_listen, ctl)) rec_on = -1;
	}
	for (int i = 0; i < 400 && !rec_on; ++i) usleep(5000);
	pthread_mutex_unlock(&m);
}

/* SystemParametersInfo: drop shadows (none without a compositing manager) and font smoothing (Xft.antialias)
   kept per process as this host has no system-wide setting to write. */
static int spi_init, spi_dropshadow, spi_fontsmoothing;
EXPORT BOOL SystemParametersInfoW(UINT action, UINT uparam, void *pv, UINT winini) {
	(void)winini;
	if (!lock()) return 0;
	if (!spi_init) {
		char sel[32];
		snprintf(sel, sizeof sel, "_NET_WM_CM_S%d", DefaultScreen(dpy));
		spi_dropshadow = XGetSelectionOwner(dpy, XInternAtom(dpy, sel, False)) != None;
		const char *aa = XGetDefault(dpy, "Xft", "antialias");
		spi_fontsmoothing = !aa || (aa[0] == '1' || aa[0] == 't' || aa[0] == 'T' || aa[0] == 'y' || aa[0] == 'Y');
		spi_init = 1;
	}
	int ok = 1;
	switch (action) {
	case 0x1024: if (pv) *(BOOL *)pv = spi_dropshadow; else ok = 0; break;        /* SPI_GETDROPSHADOW */
	case 0x1025: spi_dropshadow = pv != NULL; break;                                /* SPI_SETDROPSHADOW */
	case 0x004A: if (pv) *(BOOL *)pv = spi_fontsmoothing; else ok = 0; break;     /* SPI_GETFONTSMOOTHING */
	case 0x004B: spi_fontsmoothing = uparam != 0; break;                            /* SPI_SETFONTSMOOTHING */
	default: ok = 0;
	}
	if (!ok) errno = ERROR_INVALID_PARAMETER;
	unlock();
	return ok;
}

/* ------------------------------------------------------------------ GDI objects */

enum { OBJ_DC = 0x44430001, OBJ_BITMAP = 0x424d0002, OBJ_REGION = 0x52470003, OBJ_ICON = 0x49430004 };
typedef struct { int kind; int w, h, bpp; int stride; uint8_t *bits; int selected; } gdibitmap; /* top-down rows */
typedef struct { int kind; int nrects; RECT *rects; } gdiregion;
typedef struct { int kind; Window win; int whole; gdibitmap *sel; gdibitmap *def; } gdidc;  /* win 0 = memory DC */
typedef struct { int kind; int w, h, xhot, yhot, shared; uint32_t *argb; } gdiicon;

static void *track(void *p);
static void untrack(void *p);
static gdibitmap *new_bitmap(int w, int h, int bpp) {
	gdibitmap *b = calloc(1, sizeof *b);
	b->kind = OBJ_BITMAP; b->w = w; b->h = h; b->bpp = bpp;
	b->stride = bpp == 1 ? ((w + 31) / 32) * 4 : w * 4;
	b->bits = calloc((size_t)b->stride * (h ? h : 1), 1);
	return track(b);
}
/* Live GDI handles: a handle is used only when this library made it and it is not yet deleted. */
static void **live;
static size_t nlive, caplive;
static pthread_mutex_t live_lock = PTHREAD_MUTEX_INITIALIZER;
static void *track(void *p) {
	pthread_mutex_lock(&live_lock);
	if (nlive == caplive) { caplive = caplive ? caplive * 2 : 64; live = realloc(live, caplive * sizeof *live); }
	live[nlive++] = p;
	pthread_mutex_unlock(&live_lock);
	return p;
}
static void untrack(void *p) {
	pthread_mutex_lock(&live_lock);
	for (size_t i = 0; i < nlive; ++i) if (live[i] == p) { live[i] = live[--nlive]; break; }
	pthread_mutex_unlock(&live_lock);
}
static void *as(void *p, int kind) {
	int found = 0;
	pthread_mutex_lock(&live_lock);
	for (size_t i = 0; i < nlive && !found; ++i) found = live[i] == p;
	pthread_mutex_unlock(&live_lock);
	return found && *(int *)p == kind ? p : NULL;
}

static HANDLE window_dc(HWND hwnd) {
	if (!lock()) return NULL;
	Window w = hwnd ? W(hwnd) : ROOT;
	gdidc *dc = NULL;
	if (alive(w, NULL)) { dc = track(calloc(1, sizeof *dc)); dc->kind = OBJ_DC; dc->win = w; }
	else errno = ERROR_INVALID_WINDOW_HANDLE;
	unlock();
	return dc;
}

EXPORT HANDLE GetWindowDC(HWND hwnd) {
	gdidc *dc = window_dc(hwnd);
	if (dc) dc->whole = 1;
	return dc;
}

EXPORT int ReleaseDC(HWND hwnd, HANDLE hdc) {
	gdidc *dc = as(hdc, OBJ_DC);
	(void)hwnd;
	if (!dc || !dc->win) return 0;
	untrack(dc);
	dc->kind = 0;
	free(dc);
	return 1;
}

EXPORT HANDLE CreateCompatibleDC(HANDLE hdc) {
	(void)hdc;
	gdidc *dc = track(calloc(1, sizeof *dc));
	dc->kind = OBJ_DC;
	dc->def = new_bitmap(1, 1, 1);
	dc->sel = dc->def;
	dc->def->selected = 1;
	return dc;
}

EXPORT BOOL DeleteDC(HANDLE hdc) {
	gdidc *dc = as(hdc, OBJ_DC);
	if (!dc || dc->win) { errno = ERROR_INVALID_HANDLE; return 0; }
	if (dc->sel) dc->sel->selected = 0;
	untrack(dc->def); free(dc->def->bits); free(dc->def);
	untrack(dc);
	dc->kind = 0;
	free(dc);
	return 1;
}

/* A bitmap compatible with the screen (32 bits per pixel); with a memory DC, compatible with its bitmap. */
EXPORT HANDLE CreateCompatibleBitmap(HANDLE hdc, int cx, int cy) {
	gdidc *dc = as(hdc, OBJ_DC);
	if (!dc || cx < 0 || cy < 0) { errno = ERROR_INVALID_PARAMETER; return NULL; }
	return new_bitmap(cx ? cx : 1, cy ? cy : 1, (!dc->win && dc->sel && dc->sel->bpp == 1) ? 1 : 32);
}

EXPORT HANDLE SelectObject(HANDLE hdc, HANDLE obj) {
	gdidc *dc = as(hdc, OBJ_DC);
	gdibitmap *b = as(obj, OBJ_BITMAP);
	if (!dc || dc->win || !b || (b->selected && b != dc->sel)) { errno = ERROR_INVALID_PARAMETER; return NULL; }
	gdibitmap *old = dc->sel;
	old->selected = 0;
	dc->sel = b;
	b->selected = 1;
	return old;
}

EXPORT BOOL DeleteObject(HANDLE obj) {
	gdibitmap *b = as(obj, OBJ_BITMAP);
	gdiregion *r = as(obj, OBJ_REGION);
	if (b && !b->selected) { untrack(b); b->kind = 0; free(b->bits); free(b); return 1; }
	if (r) { untrack(r); r->kind = 0; free(r->rects); free(r); return 1; }
	return 0;
}

EXPORT int GetObjectW(HANDLE h, int c, void *pv) {
	gdibitmap *b = as(h, OBJ_BITMAP);
	struct { LONG bmType, bmWidth, bmHeight, bmWidthBytes; uint16_t bmPlanes, bmBitsPixel; void *bmBits; } bm;
	if (!b) { errno = ERROR_INVALID_HANDLE; return 0; }
	if (!pv) return sizeof bm;
	memset(&bm, 0, sizeof bm);
	bm.bmWidth = b->w; bm.bmHeight = b->h; bm.bmPlanes = 1; bm.bmBitsPixel = b->bpp;
	bm.bmWidthBytes = b->bpp == 1 ? ((b->w + 15) / 16) * 2 : b->w * 4;
	if (c < (int)sizeof bm) { errno = ERROR_INVALID_PARAMETER; return 0; }
	memcpy(pv, &bm, sizeof bm);
	return sizeof bm;
}

static int get_px1(gdibitmap *b, int x, int y) { return (b->bits[y * b->stride + x / 8] >> (7 - x % 8)) & 1; }
static void set_px1(gdibitmap *b, int x, int y, int v) {
	uint8_t *p = &b->bits[y * b->stride + x / 8];
	if (v) *p |= 0x80 >> (x % 8); else *p &= ~(0x80 >> (x % 8));
}

/* Reads a screen area (screen coordinates) into 32bpp pixels of dst at (dx,dy); parts off the screen stay black. */
static int read_screen(gdibitmap *dst, int dx, int dy, int sx, int sy, int cx, int cy) {
	int sw = DisplayWidth(dpy, DefaultScreen(dpy)), sh = DisplayHeight(dpy, DefaultScreen(dpy));
	int x0 = sx < 0 ? 0 : sx, y0 = sy < 0 ? 0 : sy;
	int x1 = sx + cx > sw ? sw : sx + cx, y1 = sy + cy > sh ? sh : sy + cy;
	for (int y = 0; y < cy; ++y)
		if (dy + y >= 0 && dy + y < dst->h)
			for (int x = 0; x < cx; ++x)
				if (dx + x >= 0 && dx + x < dst->w) ((uint32_t *)(dst->bits + (dy + y) * dst->stride))[dx + x] = 0;
	if (x1 <= x0 || y1 <= y0) return 1;
	trap();
	XImage *img = XGetImage(dpy, ROOT, x0, y0, x1 - x0, y1 - y0, AllPlanes, ZPixmap);
	if (untrap() || !img) { if (img) XDestroyImage(img); return 0; }
	unsigned long rm = img->red_mask, gm = img->green_mask, bm = img->blue_mask;
	int rs = __builtin_ctzl(rm), gs = __builtin_ctzl(gm), bs = __builtin_ctzl(bm);
	for (int y = y0; y < y1; ++y) {
		int ty = dy + (y - sy);
		if (ty < 0 || ty >= dst->h) continue;
		uint32_t *row = (uint32_t *)(dst->bits + ty * dst->stride);
		for (int x = x0; x < x1; ++x) {
			int tx = dx + (x - sx);
			if (tx < 0 || tx >= dst->w) continue;
			unsigned long p = XGetPixel(img, x - x0, y - y0);
			uint32_t r = (p & rm) >> rs, g = (p & gm) >> gs, b = (p & bm) >> bs;
			if ((rm >> rs) != 0xFF) r = r * 255 / (rm >> rs);
			if ((gm >> gs) != 0xFF) g = g * 255 / (gm >> gs);
			if ((bm >> bs) != 0xFF) b = b * 255 / (bm >> bs);
			row[tx] = (r << 16) | (g << 8) | b;
		}
	}
	XDestroyImage(img);
	return 1;
}

/* BitBlt with SRCCOPY (CAPTUREBLT accepted): from a window / screen DC (what is on the screen there) or from a
   memory DC, into a memory DC. */
EXPORT BOOL BitBlt(HANDLE hdc, int x, int y, int cx, int cy, HANDLE hsrc, int x1, int y1, DWORD rop) {
	gdidc *dst = as(hdc, OBJ_DC), *src = as(hsrc, OBJ_DC);
	if (!dst || !src || dst->win || (rop & ~0x40000000u) != 0x00CC0020) { errno = ERROR_INVALID_PARAMETER; return 0; }
	gdibitmap *d = dst->sel;
	if (src->win) {
		if (!lock()) return 0;
		RECT r;
		int ok = (src->whole ? window_rect(src->win, &r) : client_rect(src->win, &r));
		if (ok && d->bpp == 32) ok = read_screen(d, x, y, r.left + x1, r.top + y1, cx, cy);
		else if (ok) ok = 0;
		unlock();
		if (!ok) errno = ERROR_INVALID_HANDLE;
		return ok;
	}
	gdibitmap *s = src->sel;
	for (int j = 0; j < cy; ++j)
		for (int i = 0; i < cx; ++i) {
			int sx = x1 + i, sy = y1 + j, tx = x + i, ty = y + j;
			if (sx < 0 || sy < 0 || sx >= s->w || sy >= s->h || tx < 0 || ty < 0 || tx >= d->w || ty >= d->h) continue;
			uint32_t v = s->bpp == 1 ? (get_px1(s, sx, sy) ? 0xFFFFFF : 0) : ((uint32_t *)(s->bits + sy * s->stride))[sx];
			if (d->bpp == 1) set_px1(d, tx, ty, (v & 0xFFFFFF) != 0);
			else ((uint32_t *)(d->bits + ty * d->stride))[tx] = v;
		}
	return 1;
}

typedef struct {
	DWORD biSize; LONG biWidth, biHeight; uint16_t biPlanes, biBitCount; DWORD biCompression, biSizeImage;
	LONG biXPelsPerMeter, biYPelsPerMeter; DWORD biClrUsed, biClrImportant;
	uint32_t colors[2];
} BITMAPINFO;

/* GetDIBits: with bits NULL and biBitCount 0 fills the header; else copies lines as 32, 24 or 1 bpp DIB rows
   (top-down for a negative biHeight). */
EXPORT int GetDIBits(HANDLE hdc, HANDLE hbm, UINT start, UINT lines, void *bits, BITMAPINFO *bmi, UINT usage) {
	gdibitmap *b = as(hbm, OBJ_BITMAP);
	(void)hdc; (void)usage;
	if (!b || !bmi || bmi->biSize < 40) { errno = ERROR_INVALID_PARAMETER; return 0; }
	if (!bits && bmi->biBitCount == 0) {
		bmi->biWidth = b->w; bmi->biHeight = b->h; bmi->biPlanes = 1; bmi->biBitCount = b->bpp;
		bmi->biCompression = 0;
		bmi->biSizeImage = (DWORD)((((b->w * b->bpp) + 31) / 32) * 4 * b->h);
		return b->h;
	}
	int bpp = bmi->biBitCount, topdown = bmi->biHeight < 0;
	int h = topdown ? -bmi->biHeight : bmi->biHeight;
	if (bpp != 1 && bpp != 24 && bpp != 32) { errno = ERROR_INVALID_PARAMETER; return 0; }
	if (bpp == 1) { bmi->colors[0] = 0x000000; bmi->colors[1] = 0xFFFFFF; }
	if (!bits) {
		bmi->biSizeImage = (DWORD)((((bmi->biWidth * bpp) + 31) / 32) * 4 * h);
		return b->h;
	}
	int stride = ((bmi->biWidth * bpp + 31) / 32) * 4, n = 0;
	for (UINT l = start; l < start + lines && (int)l < h; ++l, ++n) {
		int sy = topdown ? (int)l : h - 1 - (int)l;      /* DIB line l -> bitmap row */
		uint8_t *out = (uint8_t *)bits + (size_t)(l - start) * stride;
		memset(out, 0, stride);
		if (sy >= b->h) continue;
		for (int x = 0; x < bmi->biWidth && x < b->w; ++x) {
			uint32_t v = b->bpp == 1 ? (get_px1(b, x, sy) ? 0xFFFFFF : 0) : ((uint32_t *)(b->bits + sy * b->stride))[x];
			if (bpp == 32) ((uint32_t *)out)[x] = v;
			else if (bpp == 24) { out[x * 3] = v; out[x * 3 + 1] = v >> 8; out[x * 3 + 2] = v >> 16; }
			else if (v & 0xFFFFFF) out[x / 8] |= 0x80 >> (x % 8);
		}
	}
	return n;
}

EXPORT HANDLE CreateRectRgn(int x1, int y1, int x2, int y2) {
	gdiregion *r = track(calloc(1, sizeof *r));
	r->kind = OBJ_REGION;
	r->nrects = 1;
	r->rects = malloc(sizeof(RECT));
	r->rects[0] = (RECT){ x1 < x2 ? x1 : x2, y1 < y2 ? y1 : y2, x1 < x2 ? x2 : x1, y1 < y2 ? y2 : y1 };
	return r;
}

/* The window's bounding shape (XFixes), in window coordinates: ERROR (0) when the window has no shape of its
   own (its region is its whole rectangle), SIMPLEREGION (2) or COMPLEXREGION (3) otherwise. */
EXPORT int GetWindowRgn(HWND hwnd, HANDLE hrgn) {
	gdiregion *rg = as(hrgn, OBJ_REGION);
	if (!rg || !lock()) return 0;
	Window f = frame_of(W(hwnd));
	XWindowAttributes wa;
	int res = 0, n = 0;
	if (alive(f, &wa)) {
		trap();
		XserverRegion reg = XFixesCreateRegionFromWindow(dpy, f, 0 /* WindowRegionBounding */);
		XRectangle *rs = XFixesFetchRegion(dpy, reg, &n);
		XFixesDestroyRegion(dpy, reg);
		if (!untrap() && rs && !(n == 1 && rs[0].x == -wa.border_width && rs[0].y == -wa.border_width &&
			rs[0].width == wa.width + 2 * wa.border_width && rs[0].height == wa.height + 2 * wa.border_width)) {
			free(rg->rects);
			rg->rects = malloc(sizeof(RECT) * (n ? n : 1));
			rg->nrects = n;
			for (int i = 0; i < n; ++i) rg->rects[i] = (RECT){ rs[i].x, rs[i].y, rs[i].x + rs[i].width, rs[i].y + rs[i].height };
			res = n == 0 ? 1 /* NULLREGION */ : n == 1 ? 2 : 3;
		}
		if (rs) XFree(rs);
	}
	unlock();
	return res;
}

/* ------------------------------------------------------------------ cursor (XFixes) */

static gdiicon *cursor_icon;     /* the current cursor, shared as Windows shares cursor handles */
static unsigned long cursor_serial;

EXPORT BOOL GetCursorPos(POINT *pt) {
	if (!lock()) return 0;
	int x, y;
	cursor_pos(&x, &y);
	pt->x = x; pt->y = y;
	unlock();
	return 1;
}

typedef struct { DWORD cbSize, flags; HANDLE hCursor; POINT ptScreenPos; } CURSORINFO;

EXPORT BOOL GetCursorInfo(CURSORINFO *ci) {
	if (!ci || ci->cbSize != sizeof(CURSORINFO)) { errno = ERROR_INVALID_PARAMETER; return 0; }
	if (!lock()) return 0;
	XFixesCursorImage *img = XFixesGetCursorImage(dpy);
	int ok = img != NULL;
	if (ok) {
		if (!cursor_icon || img->cursor_serial != cursor_serial) {
			gdiicon *ic = track(calloc(1, sizeof *ic));
			ic->kind = OBJ_ICON; ic->w = img->width; ic->h = img->height; ic->xhot = img->xhot; ic->yhot = img->yhot;
			ic->shared = 1;
			ic->argb = malloc(sizeof(uint32_t) * ic->w * ic->h);
			for (int i = 0; i < ic->w * ic->h; ++i) ic->argb[i] = (uint32_t)img->pixels[i];
			cursor_icon = ic;    /* a previous shared cursor stays valid for holders of its handle */
			cursor_serial = img->cursor_serial;
		}
		ci->flags = 1; /* CURSOR_SHOWING */
		ci->hCursor = cursor_icon;
		ci->ptScreenPos.x = img->x; ci->ptScreenPos.y = img->y;
		XFree(img);
	} else errno = ERROR_INVALID_HANDLE;
	unlock();
	return ok;
}

EXPORT HANDLE CopyIcon(HANDLE h) {
	gdiicon *s = as(h, OBJ_ICON);
	if (!s) { errno = ERROR_INVALID_HANDLE; return NULL; }
	gdiicon *c = track(malloc(sizeof *c));
	*c = *s;
	c->shared = 0;
	c->argb = malloc(sizeof(uint32_t) * s->w * s->h);
	memcpy(c->argb, s->argb, sizeof(uint32_t) * s->w * s->h);
	return c;
}

EXPORT BOOL DestroyIcon(HANDLE h) {
	gdiicon *s = as(h, OBJ_ICON);
	if (!s) { errno = ERROR_INVALID_HANDLE; return 0; }
	if (!s->shared) { untrack(s); s->kind = 0; free(s->argb); free(s); }
	return 1;
}

typedef struct { BOOL fIcon; DWORD xHotspot, yHotspot; HANDLE hbmMask, hbmColor; } ICONINFO;

/* Colour bitmap (32bpp ARGB) and AND mask (1 where the cursor is transparent). */
EXPORT BOOL GetIconInfo(HANDLE h, ICONINFO *ii) {
	gdiicon *s = as(h, OBJ_ICON);
	if (!s || !ii) { errno = ERROR_INVALID_HANDLE; return 0; }
	gdibitmap *color = new_bitmap(s->w, s->h, 32), *mask = new_bitmap(s->w, s->h, 1);
	for (int y = 0; y < s->h; ++y)
		for (int x = 0; x < s->w; ++x) {
			uint32_t v = s->argb[y * s->w + x];
			((uint32_t *)(color->bits + y * color->stride))[x] = v;
			set_px1(mask, x, y, (v >> 24) == 0);
		}
	ii->fIcon = 0;
	ii->xHotspot = s->xhot; ii->yHotspot = s->yhot;
	ii->hbmMask = mask; ii->hbmColor = color;
	return 1;
}

/* ------------------------------------------------------------------ oleaut32: BSTR, VARIANT */

/* Mono's own BSTR layout on Linux: a 4-byte byte-length prefix, UTF-16 text, a 2-byte NUL; malloc/free
   (Marshal.PtrToStringBSTR / FreeBSTR read and free it the same way). */
static BSTR SysAllocStringLen(const WCHAR *s, UINT len) {
	uint8_t *p = malloc(4 + (size_t)len * 2 + 2);
	if (!p) return NULL;
	*(uint32_t *)p = len * 2;
	BSTR b = (BSTR)(p + 4);
	if (s) memcpy(b, s, (size_t)len * 2); else memset(b, 0, (size_t)len * 2);
	b[len] = 0;
	return b;
}


EXPORT void SysFreeString(BSTR b) { if (b) free((uint8_t *)b - 4); }


static BSTR bstr_utf8(const char *s) {
	int n = utf8_to_wide(s, NULL, 0);
	BSTR b = SysAllocStringLen(NULL, n);
	if (b) utf8_to_wide(s, b, n);
	return b;
}

typedef struct IUnk IUnk;
typedef struct { HRESULT (*QueryInterface)(IUnk *, const GUID *, void **); uint32_t (*AddRef)(IUnk *); uint32_t (*Release)(IUnk *); } IUnkVtbl;
struct IUnk { IUnkVtbl *v; };

typedef struct {
	uint16_t vt, r1, r2, r3;
	union { int32_t lVal; BSTR bstrVal; IUnk *punkVal; int64_t llVal; } u;
	void *pad;
} VARIANT;
#define VT_EMPTY 0
#define VT_I4 3
#define VT_BSTR 8
#define VT_DISPATCH 9
#define VT_UNKNOWN 13

EXPORT void VariantInit(VARIANT *v) { if (v) v->vt = VT_EMPTY; }

EXPORT HRESULT VariantClear(VARIANT *v) {
	if (!v) return E_INVALIDARG;
	if (v->vt == VT_BSTR) SysFreeString(v->u.bstrVal);
	else if ((v->vt == VT_DISPATCH || v->vt == VT_UNKNOWN) && v->u.punkVal) v->u.punkVal->v->Release(v->u.punkVal);
	v->vt = VT_EMPTY;
	v->u.llVal = 0;
	return S_OK;
}

/* ------------------------------------------------------------------ oleacc: window proxies */

/* An accessible object standing for an X window pair, as oleacc's default proxies do for plain windows:
   the window object (OBJID_WINDOW: role window, one child = the client object) and the client object
   (OBJID_CLIENT: role client, children = the window objects of the child windows). */
typedef struct acc { void **v; int refs; Window win; int client; } acc;
static void *acc_vtbl[28];
static const GUID IID_IUnknown = {{0,0,0,0, 0,0, 0,0, 0xC0,0,0,0,0,0,0,0x46}};
static const GUID IID_IDispatch = {{0x00,0x04,0x02,0x00, 0,0, 0,0, 0xC0,0,0,0,0,0,0,0x46}};
static const GUID IID_IAccessible = {{0xE0,0x36,0x87,0x61, 0x3D,0x3C, 0xCF,0x11, 0x81,0x0C,0x00,0xAA,0x00,0x38,0x9B,0x71}};

#define ROLE_SYSTEM_WINDOW 9
#define ROLE_SYSTEM_CLIENT 10
#define STATE_SYSTEM_FOCUSED 0x4
#define STATE_SYSTEM_INVISIBLE 0x8000
#define STATE_SYSTEM_OFFSCREEN 0x10000
#define STATE_SYSTEM_SIZEABLE 0x20000
#define STATE_SYSTEM_MOVEABLE 0x40000
#define STATE_SYSTEM_FOCUSABLE 0x100000

static acc *new_acc(Window w, int client) {
	acc *a = calloc(1, sizeof *a);
	a->v = acc_vtbl; a->refs = 1; a->win = w; a->client = client;
	return a;
}
static acc *our(void *p) { return p && ((acc *)p)->v == acc_vtbl ? p : NULL; }
static int is_self(VARIANT c) { return c.vt == VT_I4 && c.u.lVal == 0; }

static HRESULT a_QueryInterface(acc *a, const GUID *iid, void **out) {
	if (!out) return E_POINTER;
	if (!memcmp(iid, &IID_IUnknown, 16) || !memcmp(iid, &IID_IDispatch, 16) || !memcmp(iid, &IID_IAccessible, 16)) {
		a->refs++; *out = a; return S_OK;
	}
	*out = NULL;
	return E_NOINTERFACE;
}
static uint32_t a_AddRef(acc *a) { return (uint32_t)__sync_add_and_fetch(&a->refs, 1); }
static uint32_t a_Release(acc *a) {
	int r = __sync_sub_and_fetch(&a->refs, 1);
	if (r == 0) { a->v = NULL; free(a); }
	return (uint32_t)r;
}
static HRESULT a_GetTypeInfoCount(acc *a, UINT *n) { (void)a; if (n) *n = 0; return S_OK; }
static HRESULT a_notimpl(void) { return E_NOTIMPL; }

static HRESULT a_get_accParent(acc *a, void **out) {
	if (!out) return E_POINTER;
	*out = NULL;
	if (a->client) { *out = new_acc(a->win, 0); return S_OK; }
	if (!lock()) return E_FAIL;
	Window p = a->win == ROOT ? 0 : parent_of(a->win);
	if (!p && a->win != ROOT) p = ROOT;
	int ok = alive(a->win, NULL);
	unlock();
	if (!ok) return E_FAIL;
	if (!p) return S_FALSE;
	*out = new_acc(p, 1);
	return S_OK;
}

static int acc_children(acc *a, Window **k) {
	if (!a->client) { *k = malloc(sizeof(Window)); (*k)[0] = a->win; return 1; }
	if (!lock()) { *k = NULL; return 0; }
	int n = children_of(a->win, k);
	unlock();
	return n;
}

static HRESULT a_get_accChildCount(acc *a, LONG *n) {
	Window *k;
	if (!n) return E_POINTER;
	*n = acc_children(a, &k);
	free(k);
	return S_OK;
}

static HRESULT a_get_accChild(acc *a, VARIANT c, void **out) {
	Window *k;
	if (!out) return E_POINTER;
	*out = NULL;
	if (c.vt != VT_I4) return E_INVALIDARG;
	int n = acc_children(a, &k);
	HRESULT hr = E_INVALIDARG;
	if (c.u.lVal >= 1 && c.u.lVal <= n) {
		/* child windows in Z order, top first (as oleacc lists them) */
		*out = a->client ? new_acc(k[n - c.u.lVal], 0) : new_acc(a->win, 1);
		hr = S_OK;
	}
	free(k);
	return hr;
}

static HRESULT a_get_accName(acc *a, VARIANT c, BSTR *out) {
	if (!out) return E_POINTER;
	*out = NULL;
	if (!is_self(c)) return E_INVALIDARG;
	if (!lock()) return E_FAIL;
	char *s = window_text(a->win);
	unlock();
	if (!s) return E_FAIL;
	if (a->win == ROOT && !*s) { free(s); s = strdup("Desktop"); }
	HRESULT hr = *s ? S_OK : S_FALSE;
	if (*s) *out = bstr_utf8(s);
	free(s);
	return hr;
}

static HRESULT a_get_accValue(acc *a, VARIANT c, BSTR *out) {
	(void)a;
	if (!out) return E_POINTER;
	*out = NULL;
	return is_self(c) ? DISP_E_MEMBERNOTFOUND : E_INVALIDARG;
}

static HRESULT a_no_string(acc *a, VARIANT c, BSTR *out) {
	(void)a;
	if (!out) return E_POINTER;
	*out = NULL;
	return is_self(c) ? S_FALSE : E_INVALIDARG;
}

static HRESULT a_get_accRole(acc *a, VARIANT c, VARIANT *out) {
	if (!out) return E_POINTER;
	if (!is_self(c)) return E_INVALIDARG;
	out->vt = VT_I4;
	out->u.llVal = 0;
	out->u.lVal = a->client ? ROLE_SYSTEM_CLIENT : ROLE_SYSTEM_WINDOW;
	return S_OK;
}

static HRESULT a_get_accState(acc *a, VARIANT c, VARIANT *out) {
	if (!out) return E_POINTER;
	if (!is_self(c)) return E_INVALIDARG;
	if (!lock()) return E_FAIL;
	XWindowAttributes wa;
	int ok = alive(a->win, &wa);
	uint32_t s = 0;
	if (ok) {
		RECT r;
		int sw = DisplayWidth(dpy, DefaultScreen(dpy)), sh = DisplayHeight(dpy, DefaultScreen(dpy));
		if (!viewable(a->win)) s |= STATE_SYSTEM_INVISIBLE;
		else if (window_rect(a->win, &r) && (r.right <= 0 || r.bottom <= 0 || r.left >= sw || r.top >= sh)) s |= STATE_SYSTEM_OFFSCREEN;
		s |= STATE_SYSTEM_FOCUSABLE;
		Window f; int rev;
		XGetInputFocus(dpy, &f, &rev);
		if (f == a->win || f == frame_of(a->win)) s |= STATE_SYSTEM_FOCUSED;
		if (!a->client && !parent_of(a->win)) {
			LONG st = window_style(a->win);
			if (st & 0x00040000) s |= STATE_SYSTEM_SIZEABLE;
			if (st & 0x00C00000) s |= STATE_SYSTEM_MOVEABLE;
		}
	}
	unlock();
	if (!ok) return E_FAIL;
	out->vt = VT_I4;
	out->u.llVal = 0;
	out->u.lVal = (int32_t)s;
	return S_OK;
}

static HRESULT a_accLocation(acc *a, LONG *x, LONG *y, LONG *cx, LONG *cy, VARIANT c) {
	if (!x || !y || !cx || !cy) return E_POINTER;
	if (!is_self(c)) return E_INVALIDARG;
	if (!lock()) return E_FAIL;
	RECT r;
	int ok = a->client ? client_rect(a->win, &r) : window_rect(a->win, &r);
	unlock();
	if (!ok) return E_FAIL;
	*x = r.left; *y = r.top; *cx = r.right - r.left; *cy = r.bottom - r.top;
	return S_OK;
}

/* Hit test in screen coordinates: the window object answers its client object (or itself on the frame); the client
   object answers the window object of the child window at the point, or itself. */
static HRESULT a_accHitTest(acc *a, LONG x, LONG y, VARIANT *out) {
	if (!out) return E_POINTER;
	out->vt = VT_EMPTY;
	out->u.llVal = 0;
	if (!lock()) return E_FAIL;
	RECT r, cr;
	int ok = window_rect(a->win, &r);
	Window hit = 0;
	int inside = ok && in_rect(&r, x, y), in_client = 0;
	if (inside) {
		in_client = client_rect(a->win, &cr) && in_rect(&cr, x, y);
		if (a->client && in_client) hit = child_at(a->win, x, y, 1);
	}
	unlock();
	if (!ok) return E_FAIL;
	if (!inside || (a->client && !in_client)) return S_FALSE;
	if (!a->client && in_client) { out->vt = VT_DISPATCH; out->u.punkVal = (IUnk *)new_acc(a->win, 1); }
	else if (hit) { out->vt = VT_DISPATCH; out->u.punkVal = (IUnk *)new_acc(hit, 0); }
	else { out->vt = VT_I4; out->u.lVal = 0; }
	return S_OK;
}

static void init_vtbl(void) {
	for (int i = 0; i < 28; ++i) acc_vtbl[i] = (void *)a_notimpl;
	acc_vtbl[0] = (void *)a_QueryInterface; acc_vtbl[1] = (void *)a_AddRef; acc_vtbl[2] = (void *)a_Release;
	acc_vtbl[3] = (void *)a_GetTypeInfoCount;
	acc_vtbl[7] = (void *)a_get_accParent; acc_vtbl[8] = (void *)a_get_accChildCount; acc_vtbl[9] = (void *)a_get_accChild;
	acc_vtbl[10] = (void *)a_get_accName; acc_vtbl[11] = (void *)a_get_accValue; acc_vtbl[12] = (void *)a_no_string;
	acc_vtbl[13] = (void *)a_get_accRole; acc_vtbl[14] = (void *)a_get_accState; acc_vtbl[15] = (void *)a_no_string;
	acc_vtbl[17] = (void *)a_no_string; acc_vtbl[20] = (void *)a_no_string;
	acc_vtbl[22] = (void *)a_accLocation; acc_vtbl[24] = (void *)a_accHitTest;
}
__attribute__((constructor)) static void winhost_init(void) { init_vtbl(); }

typedef HRESULT (*hittest_fn)(void *, LONG, LONG, VARIANT *);
typedef HRESULT (*child_fn)(void *, VARIANT, void **);
typedef HRESULT (*parent_fn)(void *, void **);
typedef HRESULT (*count_fn)(void *, LONG *);
#define VT(p, i) ((*(void ***)(p))[i])

EXPORT HRESULT AccessibleObjectFromWindow(HWND hwnd, DWORD id, const GUID *riid, void **out) {
	if (!out) return E_POINTER;
	*out = NULL;
	if (!lock()) return E_FAIL;
	int ok = alive(W(hwnd), NULL);
	unlock();
	if (!ok) return E_INVALIDARG;
	if (id != 0 /* OBJID_WINDOW */ && id != 0xFFFFFFFC /* OBJID_CLIENT */) return E_INVALIDARG;
	acc *a = new_acc(W(hwnd), id != 0);
	HRESULT hr = a_QueryInterface(a, riid ? riid : &IID_IAccessible, out);
	a_Release(a);
	return hr;
}

/* The deepest accessible object at the point: hit testing from the desktop down. */
EXPORT HRESULT AccessibleObjectFromPoint(POINT pt, void **out, VARIANT *child) {
	if (!out || !child) return E_POINTER;
	*out = NULL;
	if (!lock()) return E_FAIL;
	Window root = ROOT;
	unlock();
	void *cur = new_acc(root, 1);
	for (int depth = 0; depth < 256; ++depth) {
		VARIANT v;
		HRESULT hr = ((hittest_fn)VT(cur, 24))(cur, pt.x, pt.y, &v);
		if (hr != S_OK || v.vt == VT_EMPTY) { v.vt = VT_I4; v.u.lVal = 0; }
		if (v.vt == VT_DISPATCH && v.u.punkVal) {
			((IUnkVtbl *)*(void **)cur)->Release(cur);
			cur = v.u.punkVal;
			continue;
		}
		*out = cur;
		*child = v;
		return S_OK;
	}
	*out = cur;
	child->vt = VT_I4; child->u.lVal = 0;
	return S_OK;
}

EXPORT HRESULT AccessibleObjectFromEvent(HWND hwnd, DWORD id, DWORD childid, void **out, VARIANT *child) {
	if (!out || !child) return E_POINTER;
	void *a;
	HRESULT hr = AccessibleObjectFromWindow(hwnd, id, &IID_IAccessible, &a);
	if (hr != S_OK) return hr;
	child->vt = VT_I4; child->u.llVal = 0; child->u.lVal = 0;
	if (childid != 0) {
		VARIANT c = { .vt = VT_I4 };
		c.u.lVal = (int32_t)childid;
		void *d = NULL;
		if (((child_fn)VT(a, 9))(a, c, &d) == S_OK && d) { ((IUnkVtbl *)*(void **)a)->Release(a); a = d; }
		else child->u.lVal = (int32_t)childid;
	}
	*out = a;
	return S_OK;
}

/* The window of an accessible object: its own for a window proxy, else the nearest proxy among its parents. */
EXPORT HRESULT WindowFromAccessibleObject(void *p, HWND *hwnd) {
	if (!p || !hwnd) return E_INVALIDARG;
	*hwnd = NULL;
	IUnk *cur = p;
	cur->v->AddRef(cur);
	for (int depth = 0; depth < 256 && cur; ++depth) {
		acc *a = our(cur);
		if (a) { *hwnd = H(a->win); cur->v->Release(cur); return S_OK; }
		void *par = NULL;
		HRESULT hr = ((parent_fn)VT(cur, 7))(cur, &par);
		cur->v->Release(cur);
		cur = hr == S_OK ? par : NULL;
	}
	if (cur) cur->v->Release(cur);
	return E_FAIL;
}

/* Children from get_accChildCount / get_accChild: VT_DISPATCH for a full object, else VT_I4 child id. */
EXPORT HRESULT AccessibleChildren(void *p, LONG start, LONG count, VARIANT *out, LONG *got) {
	if (!p || !out || !got) return E_INVALIDARG;
	LONG n = 0;
	*got = 0;
	HRESULT hr = ((count_fn)VT(p, 8))(p, &n);
	if (hr != S_OK) return hr;
	LONG i;
	for (i = 0; i < count && start + i < n; ++i) {
		VARIANT c = { .vt = VT_I4 };
		c.u.lVal = start + i + 1;
		void *d = NULL;
		memset(&out[i], 0, sizeof(VARIANT));
		if (((child_fn)VT(p, 9))(p, c, &d) == S_OK && d) { out[i].vt = VT_DISPATCH; out[i].u.punkVal = d; }
		else { out[i].vt = VT_I4; out[i].u.lVal = start + i + 1; }
	}
	*got = i;
	return i < count ? S_FALSE : S_OK;
}

static const char *const role_text[] = {
	NULL, "title bar", "menu bar", "scroll bar", "grip", "sound", "cursor", "caret", "alert", "window", "client",
	"popup menu", "menu item", "tool tip", "application", "document", "pane", "chart", "dialog", "border",
	"grouping", "separator", "tool bar", "status bar", "table", "column header", "row header", "column", "row",
	"cell", "link", "help balloon", "character", "list", "list item", "outline", "outline item", "page tab",
	"property page", "indicator", "graphic", "text", "editable text", "push button", "check box", "radio button",
	"combo box", "drop down", "progress bar", "dial", "hot key field", "slider", "spin box", "diagram", "animation",
	"equation", "drop down button", "menu button", "grid drop down button", "white space", "page tab list", "clock",
	"split button", "IP address", "outline button",
};
static UINT text_out(const char *s, WCHAR *buf, UINT cch) {
	if (!buf) return (UINT)utf8_to_wide(s, NULL, 0);
	return (UINT)copy_wide(s, buf, (int)cch);
}

EXPORT UINT GetRoleTextW(DWORD role, WCHAR *buf, UINT cch) {
	const char *s = role < sizeof role_text / sizeof role_text[0] && role_text[role] ? role_text[role] : "unknown object";
	return text_out(s, buf, cch);
}

/* The oleacc version this stand-in implements: 7.2 build 0.0 (the oleacc of Windows 10). */
EXPORT void GetOleaccVersionInfo(DWORD *ver, DWORD *build) {
	if (ver) *ver = (7u << 16) | 2u;
	if (build) *build = 0;
}
