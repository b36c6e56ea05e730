/*
 * Stand-in for a part of the renderer (GDI+): Debian's libgdiplus can't draw into 16-bit bitmaps,
 * so where a PixelFormat16bppRGB555 bitmap is asked for, this library makes a PixelFormat32bppRGB
 * one. Colours are then not cut to 5 bits per channel. Every call goes on to libgdiplus's own
 * GdipCreateBitmapFromScan0; every other Gdip* function is libgdiplus's, found through the
 * dependency on it. gdiplus16.sh builds it and points Mono at it.
 */
#define _GNU_SOURCE
#include <dlfcn.h>

#define PIXELFORMAT_16BPP_RGB555 0x00021005
#define PIXELFORMAT_32BPP_RGB 0x00022009

typedef int (*create_bitmap)(int, int, int, int, void *, void **);

int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, void *scan0, void **bitmap)
{
	static create_bitmap next = 0;
	if (!next)
	{
		next = (create_bitmap)dlsym(RTLD_NEXT, "GdipCreateBitmapFromScan0");
	}
	if (format == PIXELFORMAT_16BPP_RGB555)
	{
		format = PIXELFORMAT_32BPP_RGB;
	}
	return next(width, height, stride, format, scan0, bitmap);
}
