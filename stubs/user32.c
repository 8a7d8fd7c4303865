/* Stand-in for the Windows DLLs user32 and gdi32, built as libUser32.so and libGDI32.so: only
 * the functions that IE Ink calls. A window handle is an X11 window id. GetWindowRect is real;
 * the device context functions are a plain stand-in that copies no pixels. */
#include <X11/Xlib.h>

typedef struct { int left, top, right, bottom; } RECT;

void GetWindowRect(Window hWnd, RECT *lpRect)
{
	Display *display = XOpenDisplay(NULL);
	XWindowAttributes attributes;
	Window child;
	if (display == NULL) return;
	if (XGetWindowAttributes(display, hWnd, &attributes)) {
		XTranslateCoordinates(display, hWnd, attributes.root, 0, 0, &lpRect->left, &lpRect->top, &child);
		lpRect->right = lpRect->left + attributes.width;
		lpRect->bottom = lpRect->top + attributes.height;
	}
	XCloseDisplay(display);
}

void *GetWindowDC(Window hWnd) { return (void *)hWnd; }

int ReleaseDC(Window hWnd, void *hDC) { return 1; }

int BitBlt(void *hdcDest, int nXDest, int nYDest, int nWidth, int nHeight, void *hdcSrc, int nXSrc, int nYSrc, int dwRop) { return 1; }
