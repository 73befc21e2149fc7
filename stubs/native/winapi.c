/*
 * Stands in for the five calls of Windows' user32.dll and gdi32.dll that TerminalControl makes
 * (CreateRectRgn, DeleteObject, GetUpdateRgn, ScrollWindowEx, PostMessage) when it runs under Mono on Linux,
 * where the assembly's .config maps both DLL names to this library. A region handle is a
 * libgdiplus region, as Mono's Region.FromHrgn expects; no pixels are moved, so a scrolled
 * rectangle is simply repainted; a posted message goes to Mono's own Windows Forms queue.
 */
#include <stddef.h>

typedef struct { int x, y, width, height; } GpRect;

extern int GdipCreateRegionRectI(const GpRect *rect, void **region);
extern int GdipCombineRegionRectI(void *region, const GpRect *rect, int mode);
extern int GdipDeleteRegion(void *region);

/* The embedding API, exported by the running mono executable; callers are managed threads. */
extern void *mono_image_loaded(const char *name);
extern void *mono_class_from_name(void *image, const char *name_space, const char *name);
extern void *mono_class_get_method_from_name(void *klass, const char *name, int param_count);
extern void *mono_runtime_invoke(void *method, void *obj, void **params, void **exc);

#define NULLREGION 1
#define COMBINE_REPLACE 0

/* A region holding the rectangle; Region.FromHrgn clones it. */
void *CreateRectRgn(int left, int top, int right, int bottom)
{
	GpRect rect = { left, top, right - left, bottom - top };
	void *region = NULL;
	GdipCreateRegionRectI(&rect, &region);
	return region;
}

/* The only objects made here are regions; nonzero when the region is released. */
int DeleteObject(void *object)
{
	return GdipDeleteRegion(object) == 0;
}

/* The window system keeps no update region here: the paint event's clip rectangle tells it. */
int GetUpdateRgn(void *window, void *region, int erase)
{
	return NULLREGION;
}

/* Moves no pixels: the whole clip rectangle (left, top, right, bottom) becomes the update region. */
int ScrollWindowEx(void *window, int dx, int dy, void *scroll, const int *clip, void *update, void *updateRect, unsigned flags)
{
	GpRect rect = { clip[0], clip[1], clip[2] - clip[0], clip[3] - clip[1] };
	if (update != NULL) {
		GdipCombineRegionRectI(update, &rect, COMBINE_REPLACE);
	}
	return NULLREGION;
}

/*
 * Queues the message with System.Windows.Forms.XplatUI.PostMessage, so WndProc gets it on the UI
 * thread; it runs in the caller's application domain, whose Windows Forms state holds the window
 * (a managed thread calling in here is attached to the runtime already).
 */
int PostMessage(void *window, int message, void *wParam, void *lParam)
{
	static void *method;
	void *exception = NULL;
	void *args[] = { &window, &message, &wParam, &lParam };
	if (method == NULL) {
		void *image = mono_image_loaded("System.Windows.Forms");
		void *klass = image == NULL ? NULL : mono_class_from_name(image, "System.Windows.Forms", "XplatUI");
		method = klass == NULL ? NULL : mono_class_get_method_from_name(klass, "PostMessage", 4);
		if (method == NULL) {
			return 0;
		}
	}
	mono_runtime_invoke(method, NULL, args, &exception);
	return exception == NULL;
}
