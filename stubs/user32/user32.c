/* Stand-in for Windows' user32.dll, built to libuser32.so beside the exe so that Mono finds it.
 * Mono's windows are not native windows of this library: no window is ever found, and the calls
 * on a window handle do nothing and report failure. */
#include <stdint.h>

typedef void *HWND;

HWND FindWindow(const uint16_t *className, const uint16_t *windowName) { return 0; }
HWND FindWindowW(const uint16_t *className, const uint16_t *windowName) { return 0; }
intptr_t SendMessage(HWND hWnd, uint32_t msg, intptr_t wParam, intptr_t lParam) { return 0; }
intptr_t SendMessageW(HWND hWnd, uint32_t msg, intptr_t wParam, intptr_t lParam) { return 0; }
HWND GetForegroundWindow(void) { return 0; }
HWND SetFocus(HWND hWnd) { return 0; }
int ShowWindow(HWND hWnd, int cmdShow) { return 0; }
int SetForegroundWindow(HWND hWnd) { return 0; }
