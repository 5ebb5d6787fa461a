/*
 * Stands in for comctl32.dll, written for SYRIREL.
 *
 * Mono on Linux has no comctl32.dll. src/DragTool.cs imports InitCommonControls (its
 * static constructor calls it, so without this library every drag-and-drop handler
 * that touches DragTool fails with DllNotFoundException) and the ImageList_* calls
 * that show a "ghost" image of the dragged items on Windows.
 *
 * Here they only answer: success (TRUE) and no drawing. Showing the dragged image is
 * the window system's part; Mono's Windows Forms draws no ghost image, and the drag
 * itself works without one. The BOOL results are 4-byte ints, as the C# declarations
 * (Boolean return, default marshalling) expect.
 */

#include <stdint.h>

#define EXPORT __attribute__((visibility("default")))

typedef int32_t BOOL;
#define TRUE 1

EXPORT BOOL InitCommonControls(void)
{
	return TRUE;
}

EXPORT BOOL ImageList_BeginDrag(void *himlTrack, int iTrack, int dxHotspot, int dyHotspot)
{
	(void)himlTrack; (void)iTrack; (void)dxHotspot; (void)dyHotspot;
	return TRUE;
}

EXPORT BOOL ImageList_DragMove(int x, int y)
{
	(void)x; (void)y;
	return TRUE;
}

EXPORT void ImageList_EndDrag(void)
{
}

EXPORT BOOL ImageList_DragEnter(void *hwndLock, int x, int y)
{
	(void)hwndLock; (void)x; (void)y;
	return TRUE;
}

EXPORT BOOL ImageList_DragLeave(void *hwndLock)
{
	(void)hwndLock;
	return TRUE;
}

EXPORT BOOL ImageList_DragShowNolock(BOOL fShow)
{
	(void)fShow;
	return TRUE;
}
