/*
 * STAND-IN for Windows' User32.DLL, which Mono on Linux has not. It keeps the one window the
 * engine's stand-in makes foreground, so Core.DoEvent finds its own window active.
 */
static void *foreground = 0;

void *GetActiveWindow(void) { return foreground; }

void *GetForegroundWindow(void) { return foreground; }

int SetForegroundWindow(void *window)
{
	foreground = window;
	return window != 0;
}
