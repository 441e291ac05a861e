/* Stand-in for Windows' user32.dll, built to libuser32.so beside the exe so that Mono finds it.
 * FindWindow finds a window by its title on the X display, and SendMessage(WM_CLOSE) closes it as a
 * user closes a message box, with the Escape key. The other calls do nothing and report failure. */
#include <stdint.h>
#include <string.h>
#include <X11/Xlib.h>
#include <X11/Xatom.h>
#include <X11/keysym.h>

typedef void *HWND;

static Display *display;
static XErrorHandler previous;

/* A window gone meanwhile is no reason to end the program, as Xlib's default handler would. */
static int IgnoreError(Display *d, XErrorEvent *error)
{
    return d == display ? 0 : previous(d, error);
}

static Display *Open(void)
{
    if (!display && (display = XOpenDisplay(NULL)))
    {
        previous = XSetErrorHandler(IgnoreError);
    }
    return display;
}

static int HasTitle(Window window, const char *name)
{
    Atom names[] = { XInternAtom(display, "_NET_WM_NAME", False), XA_WM_NAME };
    for (int i = 0; i < 2; i++)
    {
        Atom type;
        int format, same;
        unsigned long count, after;
        unsigned char *title = NULL;
        if (XGetWindowProperty(display, window, names[i], 0, 1024, False, AnyPropertyType, &type, &format, &count, &after, &title) == Success && title)
        {
            same = strcmp((char *)title, name) == 0;
            XFree(title);
            return same;
        }
    }
    return 0;
}

static Window Find(Window window, const char *name)
{
    Window root, parent, *children, found = 0;
    unsigned int count;
    if (HasTitle(window, name))
    {
        return window;
    }
    if (XQueryTree(display, window, &root, &parent, &children, &count))
    {
        for (unsigned int i = 0; i < count && !found; i++)
        {
            found = Find(children[i], name);
        }
        if (children)
        {
            XFree(children);
        }
    }
    return found;
}

HWND FindWindow(const char *className, const char *windowName)
{
    return windowName && Open() ? (HWND)Find(DefaultRootWindow(display), windowName) : 0;
}

intptr_t SendMessage(HWND hWnd, uint32_t msg, intptr_t wParam, intptr_t lParam)
{
    if (msg == 0x10 && Open())
    {
        XKeyEvent key = { 0 };
        key.display = display;
        key.window = (Window)hWnd;
        key.root = DefaultRootWindow(display);
        key.same_screen = True;
        key.keycode = XKeysymToKeycode(display, XK_Escape);
        key.type = KeyPress;
        XSendEvent(display, key.window, True, KeyPressMask, (XEvent *)&key);
        key.type = KeyRelease;
        XSendEvent(display, key.window, True, KeyReleaseMask, (XEvent *)&key);
        XSync(display, False);
    }
    return 0;
}

HWND FindWindowW(const uint16_t *className, const uint16_t *windowName) { return 0; }
intptr_t SendMessageW(HWND hWnd, uint32_t msg, intptr_t wParam, intptr_t lParam) { return 0; }
HWND GetForegroundWindow(void) { return 0; }
HWND SetFocus(HWND hWnd) { return 0; }
int ShowWindow(HWND hWnd, int cmdShow) { return 0; }
int SetForegroundWindow(HWND hWnd) { return 0; }
