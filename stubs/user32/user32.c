/* Stand-in for user32.dll (Windows' window manager): what xbPerfView's Win32APIs and PIX (TreeGrid, FullPagePanel,
   DebuggerSourceView) call. Under Mono a control's Handle is its X11 window.
   - ScrollWindow, InvalidateRect: make Mono repaint the whole window (XClearArea with exposures), which draws it at the new
     scroll position (no pixels are moved here).
   - GetDC gives the screen's device context as an X display connection (the gdi32 stand-in's GetDeviceCaps reads it);
     ReleaseDC closes it.
   - SendMessage keeps a combo box's item data (CB_SETITEMDATA, CB_GETITEMDATA; CB_ERR for an index never set). Mono's controls
     are managed and never see messages sent here: any other message (list view, header, edit) returns 0, as from a window
     that does not handle it.
   - GetScrollInfo: Mono's scroll bars are not Win32 ones: it fails (0), as for a window without a scroll bar.
   - GetSysColor: COLOR_MENUBAR (30), the only index asked, in Windows' default colour scheme (Mono's SystemColors.MenuBar). */
#include <stdint.h>
#include <stdlib.h>
#include <X11/Xlib.h>

#define CB_GETITEMDATA 0x0150
#define CB_SETITEMDATA 0x0151

static Display *display;
static struct { void *hwnd; int index; intptr_t data; } *items;
static int nitems;

static int repaint(void *hwnd)
{
    if (!display && !(display = XOpenDisplay(NULL))) return 0;
    XClearArea(display, (Window)(uintptr_t)hwnd, 0, 0, 0, 0, True);
    XFlush(display);
    return 1;
}

int ScrollWindow(void *hwnd, int dx, int dy, const void *scroll, const void *clip) { return repaint(hwnd); }
int InvalidateRect(void *hwnd, const void *rect, int erase) { return repaint(hwnd); }
void *GetDC(void *hwnd) { return XOpenDisplay(NULL); }
int ReleaseDC(void *hwnd, void *hdc) { return hdc ? (XCloseDisplay(hdc), 1) : 0; }
int GetScrollInfo(void *hwnd, int bar, void *info) { return 0; }
uint32_t GetSysColor(int index) { return index == 30 ? 0xF0F0F0 : 0; }

intptr_t SendMessage(void *hwnd, uint32_t msg, intptr_t wParam, intptr_t lParam)
{
    int index = (int)wParam, i;
    if (msg != CB_SETITEMDATA && msg != CB_GETITEMDATA) return 0;
    for (i = 0; i < nitems && (items[i].hwnd != hwnd || items[i].index != index); i++) ;
    if (msg == CB_GETITEMDATA) return i < nitems ? items[i].data : -1;
    if (i == nitems) items = realloc(items, ++nitems * sizeof *items);
    items[i].hwnd = hwnd;
    items[i].index = index;
    items[i].data = lParam;
    return 0;
}
