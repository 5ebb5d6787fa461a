/*
 * Stands in for user32.dll's GetDesktopWindow, written for SYRIREL.
 *
 * Under Mono on Linux, user32.dll's SendMessage resolves to Mono's own support library
 * and must stay as it is; every other user32 entry throws EntryPointNotFoundException.
 * src/DragTool.cs calls GetDesktopWindow only to hand the result to the comctl32
 * stand-in's ImageList_DragEnter/DragLeave, which ignore it. So SYRIREL.exe.config
 * sends this single entry here with a <dllentry> (see src/App.config). Mono then sends the
 * other user32 entries here as well, so src/App.config maps SendMessage back explicitly to
 * the function it resolved to before (SendMessageA in Mono's libMonoSupportW.so).
 *
 * It returns a fixed dummy handle: not zero (zero would mean failure), and not a real
 * window.
 */

#include <stdint.h>

#define EXPORT __attribute__((visibility("default")))

EXPORT void *GetDesktopWindow(void)
{
	return (void *)(intptr_t)0x10010;
}
