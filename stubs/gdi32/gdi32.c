/* Stand-in for gdi32.dll: GetDeviceCaps, for xbPerfView's Win32APIs. The device context is the X display connection that the
   user32 stand-in's GetDC gives: BITSPIXEL (12) is the screen's depth, PLANES (14) 1; no other index is asked (0). */
#include <X11/Xlib.h>

int GetDeviceCaps(void *hdc, int index)
{
    Display *d = hdc;
    if (!d) return 0;
    return index == 12 ? DefaultDepth(d, DefaultScreen(d)) : index == 14 ? 1 : 0;
}
