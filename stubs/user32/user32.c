/* Stand-in for Windows' user32.dll, which can't be had under Mono: the two functions that MainForm
   imports, SetCursorPos and mouse_event, done on the X display the program runs on through Xlib and
   XTest. Mono loads it for DllImport("user32.dll") as libuser32.so from beside the program:
   gcc -shared -fPIC -o libuser32.so user32.c -lX11 -lXtst */
#include <X11/Xlib.h>
#include <X11/extensions/XTest.h>

#define MOUSEEVENTF_LEFTDOWN 0x02
#define MOUSEEVENTF_LEFTUP 0x04
#define MOUSEEVENTF_RIGHTDOWN 0x08
#define MOUSEEVENTF_RIGHTUP 0x10

static Display *display(void)
{
    static Display *opened = NULL;
    if (opened == NULL) opened = XOpenDisplay(NULL);
    return opened;
}

int SetCursorPos(int x, int y)
{
    Display *d = display();
    if (d == NULL) return 0;
    XWarpPointer(d, None, DefaultRootWindow(d), 0, 0, 0, 0, x, y);
    XFlush(d);
    return 1;
}

void mouse_event(unsigned int flags, unsigned int dx, unsigned int dy, unsigned int data, int extra)
{
    Display *d = display();
    if (d == NULL) return;
    if (flags & MOUSEEVENTF_LEFTDOWN) XTestFakeButtonEvent(d, 1, True, CurrentTime);
    if (flags & MOUSEEVENTF_LEFTUP) XTestFakeButtonEvent(d, 1, False, CurrentTime);
    if (flags & MOUSEEVENTF_RIGHTDOWN) XTestFakeButtonEvent(d, 3, True, CurrentTime);
    if (flags & MOUSEEVENTF_RIGHTUP) XTestFakeButtonEvent(d, 3, False, CurrentTime);
    XFlush(d);
}
