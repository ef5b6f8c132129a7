/* Stand-in for the two Windows user32 calls the program makes (GetKeyState, ScrollWindowEx), on X11 for Mono. */
#include <X11/Xlib.h>
#include <X11/keysym.h>
#include <stdint.h>

static Display *display(void)
{
	static Display *d;
	if (!d)
		d = XOpenDisplay(NULL);
	return d;
}

/* The high bit is set while the virtual key is down: 16 shift, 17 control, 32 space. */
short GetKeyState(int nVirtKey)
{
	KeySym syms[2] = { 0, 0 };
	char keys[32];
	Display *d = display();
	if (!d)
		return 0;
	if (nVirtKey == 16) { syms[0] = XK_Shift_L; syms[1] = XK_Shift_R; }
	else if (nVirtKey == 17) { syms[0] = XK_Control_L; syms[1] = XK_Control_R; }
	else if (nVirtKey == 32) syms[0] = XK_space;
	else return 0;
	XQueryKeymap(d, keys);
	for (int i = 0; i < 2 && syms[i]; i++) {
		KeyCode k = XKeysymToKeycode(d, syms[i]);
		if (k && (keys[k / 8] & (1 << (k % 8))))
			return (short)0x8000;
	}
	return 0;
}

/* Asks for the whole window to be drawn again (SW_INVALIDATE); the pixels are not moved. */
int ScrollWindowEx(void *hWnd, int dx, int dy, void *scrollRect, void *clipRect, void *hrgn, void *updateRect, unsigned flags)
{
	Display *d = display();
	if (!d || !hWnd)
		return 0;
	XClearArea(d, (Window)(uintptr_t)hWnd, 0, 0, 0, 0, True);
	XFlush(d);
	return 1;
}
