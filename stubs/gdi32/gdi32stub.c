/*
 * gdi32stub.c - a stand-in for the Windows GDI/user32 functions that
 * Renvaren's VirtualBitmap calls, used only by the tests and the example on
 * Mono/Linux (through Renvaren.dll.config); it is not part of the library.
 * Build: gcc -shared -fPIC -O2 -o libgdi32stub.so gdi32stub.c -ldl
 *
 * Bitmaps and memory DCs are our own structs, kept in a list so that a handle
 * we did not make is never used as one of ours. Any other HDC is taken to be
 * what Mono's System.Drawing hands out as an HDC, a libgdiplus GpGraphics
 * pointer, and is drawn on through libgdiplus (looked up at run time).
 */
#include <dlfcn.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>

#define SRCCOPY 0x00CC0020u
#define BI_RGB 0
#define BI_BITFIELDS 3
#define MAX_SIDE 65536 /* largest width or height we accept */
#define GDIP_OK 0
#define UNIT_PIXEL 2
#define PIXEL_FORMAT_32BPP_ARGB 0x26200A

/* BITMAPINFOHEADER followed by the three BI_BITFIELDS colour masks */
typedef struct {
    uint32_t biSize;
    int32_t biWidth, biHeight; /* negative height: top-down rows */
    uint16_t biPlanes, biBitCount;
    uint32_t biCompression, biSizeImage;
    int32_t biXPelsPerMeter, biYPelsPerMeter;
    uint32_t biClrUsed, biClrImportant;
    uint32_t masks[3]; /* red, green, blue */
} BitmapInfo;

enum { KIND_BITMAP = 1, KIND_DC = 2 };

/* One of our objects: a bitmap (DIB section) or a memory DC. */
typedef struct Obj {
    struct Obj *next;
    int kind;
    struct Obj *bitmap; /* DC: the selected bitmap or NULL */
    int selected;       /* bitmap: number of DCs it is selected into */
    int width, height, bpp, stride, top_down;
    int is555;          /* 16 bpp bitmap: 1 = X1R5G5B5, 0 = R5G6B5 */
    unsigned char *bits;
} Obj;

/* The few libgdiplus functions we use; state 0 = not looked up, 1 = ok, -1 = missing. */
static struct {
    int state;
    int (*CreateBitmapFromScan0)(int, int, int, int, void *, void **);
    int (*GetImageGraphicsContext)(void *, void **);
    int (*DrawImageRectRectI)(void *, void *, int, int, int, int,
                              int, int, int, int, int, void *, void *, void *);
    int (*DisposeImage)(void *);
    int (*GetDC)(void *, void **);
    int (*ReleaseDC)(void *, void *);
} gdip;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static Obj *objects;    /* all our bitmaps and DCs */
static void *screen_dc; /* GpGraphics* of a 1x1 libgdiplus bitmap */

/* Returns h if it is one of our objects of that kind, else NULL. Lock held. */
static Obj *find(void *h, int kind)
{
    Obj *o = objects;
    while (o && (void *)o != h)
        o = o->next;
    return o && o->kind == kind ? o : NULL;
}

/* Adds o to the list. */
static void add(Obj *o)
{
    pthread_mutex_lock(&lock);
    o->next = objects;
    objects = o;
    pthread_mutex_unlock(&lock);
}

/* Takes o out of the list. Lock held. */
static void unlink_obj(Obj *o)
{
    Obj **p = &objects;
    while (*p != o)
        p = &(*p)->next;
    *p = o->next;
}

/* Looks up the libgdiplus functions once; returns nonzero if all were found. */
static int load_gdiplus(void)
{
    void *lib;

    if (gdip.state == 0) {
        gdip.state = -1;
        lib = dlopen("libgdiplus.so.0", RTLD_NOW); /* already loaded by Mono */
        if (!lib) return 0;
        gdip.CreateBitmapFromScan0 = dlsym(lib, "GdipCreateBitmapFromScan0");
        gdip.GetImageGraphicsContext = dlsym(lib, "GdipGetImageGraphicsContext");
        gdip.DrawImageRectRectI = dlsym(lib, "GdipDrawImageRectRectI");
        gdip.DisposeImage = dlsym(lib, "GdipDisposeImage");
        gdip.GetDC = dlsym(lib, "GdipGetDC");
        gdip.ReleaseDC = dlsym(lib, "GdipReleaseDC");
        if (gdip.CreateBitmapFromScan0 && gdip.GetImageGraphicsContext
            && gdip.DrawImageRectRectI && gdip.DisposeImage && gdip.GetDC && gdip.ReleaseDC)
            gdip.state = 1;
    }
    return gdip.state > 0;
}

/* Returns the start of row y (rows are stored bottom-up unless top_down). */
static unsigned char *row(Obj *b, int y)
{
    return b->bits + (size_t)(b->top_down ? y : b->height - 1 - y) * b->stride;
}

/* Reads pixel (x, y) as 0x00RRGGBB; 5/6-bit channels are widened to 8 bits. */
static uint32_t get_rgb(Obj *b, int x, int y)
{
    uint32_t v, r, g, bl;

    if (b->bpp == 32) return ((uint32_t *)row(b, y))[x] & 0xFFFFFF;
    v = ((uint16_t *)row(b, y))[x];
    r = b->is555 ? (v >> 10) & 31 : v >> 11;
    g = b->is555 ? (v >> 5) & 31 : (v >> 5) & 63;
    bl = v & 31;
    g = b->is555 ? (g << 3 | g >> 2) : (g << 2 | g >> 4);
    return (r << 3 | r >> 2) << 16 | g << 8 | (bl << 3 | bl >> 2);
}

/* Writes pixel (x, y) from 0x00RRGGBB. */
static void put_rgb(Obj *b, int x, int y, uint32_t c)
{
    uint32_t r = (c >> 16) & 255, g = (c >> 8) & 255, bl = c & 255;

    if (b->bpp == 32)
        ((uint32_t *)row(b, y))[x] = c & 0xFFFFFF;
    else if (b->is555)
        ((uint16_t *)row(b, y))[x] = (uint16_t)((r >> 3) << 10 | (g >> 3) << 5 | bl >> 3);
    else
        ((uint16_t *)row(b, y))[x] = (uint16_t)((r >> 3) << 11 | (g >> 2) << 5 | bl >> 3);
}

/*
 * Samples the rectangle (sx, sy, sw, sh) of src, scaled nearest-neighbour to
 * dw x dh, into a new 0xAARRGGBB buffer. Samples that fall outside src get
 * alpha 0 (they are not drawn), the others alpha 0xFF. NULL if out of memory.
 */
static uint32_t *sample(Obj *src, int sx, int sy, int sw, int sh, int dw, int dh)
{
    uint32_t *buf = malloc((size_t)dw * dh * 4);
    int i, j, x, y;

    for (j = 0; buf && j < dh; j++) {
        y = sy + (int)((2LL * j + 1) * sh / (2LL * dh));
        for (i = 0; i < dw; i++) {
            x = sx + (int)((2LL * i + 1) * sw / (2LL * dw));
            if (x < 0 || y < 0 || x >= src->width || y >= src->height)
                buf[(size_t)j * dw + i] = 0;
            else
                buf[(size_t)j * dw + i] = 0xFF000000u | get_rgb(src, x, y);
        }
    }
    return buf;
}

/*
 * Draws buf (w x h, 32bpp ARGB) 1:1 at (dx, dy) on a libgdiplus graphics. The
 * caller holds it through Graphics.GetHdc(), which marks it busy, so it is
 * released for the draw and taken again afterwards for the caller's ReleaseHdc.
 */
static int draw_on_graphics(void *graphics, int dx, int dy, uint32_t *buf, int w, int h)
{
    void *image = NULL, *hdc = NULL;
    int released, ok;

    if (!load_gdiplus()) return 0;
    if (gdip.CreateBitmapFromScan0(w, h, w * 4, PIXEL_FORMAT_32BPP_ARGB, buf, &image) != GDIP_OK)
        return 0;
    released = gdip.ReleaseDC(graphics, graphics) == GDIP_OK;
    ok = gdip.DrawImageRectRectI(graphics, image, dx, dy, w, h, 0, 0, w, h,
                                 UNIT_PIXEL, NULL, NULL, NULL) == GDIP_OK;
    if (released) gdip.GetDC(graphics, &hdc);
    gdip.DisposeImage(image);
    return ok;
}

/*
 * Shared body of BitBlt and StretchBlt. The source must be one of our DCs (a
 * foreign source fails); the destination is ours (written clipped to its
 * bitmap) or else a libgdiplus graphics.
 */
static int blit(void *hdst, int dx, int dy, int dw, int dh,
                void *hsrc, int sx, int sy, int sw, int sh, uint32_t rop)
{
    Obj *src, *dst;
    uint32_t *buf = NULL, c;
    int ok = 0, i, j, x, y;

    /* only SRCCOPY; empty and mirrored (negative size) rectangles fail */
    if (rop != SRCCOPY || dw <= 0 || dh <= 0 || sw <= 0 || sh <= 0 || !hdst)
        return 0;
    pthread_mutex_lock(&lock);
    src = find(hsrc, KIND_DC);
    dst = find(hdst, KIND_DC);
    if (src && src->bitmap && (!dst || dst->bitmap) && !find(hdst, KIND_BITMAP))
        buf = sample(src->bitmap, sx, sy, sw, sh, dw, dh);
    if (buf && dst) {
        for (j = 0, y = dy; j < dh; j++, y++) {
            for (i = 0, x = dx; i < dw; i++, x++) {
                c = buf[(size_t)j * dw + i];
                if (c >> 24 && x >= 0 && y >= 0 && x < dst->bitmap->width && y < dst->bitmap->height)
                    put_rgb(dst->bitmap, x, y, c);
            }
        }
        ok = 1;
    } else if (buf) {
        ok = draw_on_graphics(hdst, dx, dy, buf, dw, dh);
    }
    pthread_mutex_unlock(&lock);
    free(buf);
    return ok;
}

/*
 * user32 GetDC: GetDC(NULL) gives a "screen" DC, the graphics of a 1x1
 * libgdiplus bitmap, which Mono's Graphics.FromHdc accepts. NULL on failure.
 */
void *GetDC(void *hwnd)
{
    void *image = NULL, *graphics = NULL;

    if (hwnd) return NULL;
    pthread_mutex_lock(&lock);
    /* fails until Mono's System.Drawing has started libgdiplus: starting it here
       would leave Mono without its token, and its images would never be freed */
    if (!screen_dc && load_gdiplus()
        && gdip.CreateBitmapFromScan0(1, 1, 0, PIXEL_FORMAT_32BPP_ARGB, NULL, &image) == GDIP_OK) {
        if (gdip.GetImageGraphicsContext(image, &graphics) == GDIP_OK)
            screen_dc = graphics; /* kept, with its image, until the process ends */
        else
            gdip.DisposeImage(image);
    }
    graphics = screen_dc;
    pthread_mutex_unlock(&lock);
    return graphics;
}

/* user32 ReleaseDC: nothing to do for the screen DC. */
int ReleaseDC(void *hwnd, void *hdc)
{
    return hwnd == NULL && hdc != NULL && hdc == screen_dc;
}

/* gdi32 CreateDIBSection: a zeroed 16 bpp (565 or 555) or 32 bpp bitmap. */
void *CreateDIBSection(void *hdc, const BitmapInfo *bmi, unsigned int usage,
                       void **bits, void *section, unsigned int offset)
{
    Obj *b;
    int bpp = bmi ? bmi->biBitCount : 0;

    if (bits) *bits = NULL;
    if (!bmi || section || bmi->biWidth <= 0 || bmi->biWidth > MAX_SIDE
        || bmi->biHeight == 0 || bmi->biHeight < -MAX_SIDE || bmi->biHeight > MAX_SIDE)
        return NULL;
    if (!(bpp == 16 && (bmi->biCompression == BI_RGB || bmi->biCompression == BI_BITFIELDS))
        && !(bpp == 32 && bmi->biCompression == BI_RGB))
        return NULL;
    b = calloc(1, sizeof *b);
    if (!b) return NULL;
    b->kind = KIND_BITMAP;
    b->width = bmi->biWidth;
    b->top_down = bmi->biHeight < 0;
    b->height = b->top_down ? -bmi->biHeight : bmi->biHeight;
    b->bpp = bpp;
    b->stride = ((b->width * bpp + 31) & ~31) / 8;
    /* 16 bpp BI_RGB is 555; with BI_BITFIELDS the green mask tells 565 (0x7E0) from 555 */
    b->is555 = bpp == 16 && (bmi->biCompression == BI_RGB || bmi->masks[1] != 0x7E0);
    b->bits = calloc((size_t)b->stride, (size_t)b->height);
    if (!b->bits) {
        free(b);
        return NULL;
    }
    add(b);
    if (bits) *bits = b->bits;
    return b;
}

/* gdi32 DeleteObject: frees one of our bitmaps; fails while it is selected. */
int DeleteObject(void *obj)
{
    Obj *b;

    pthread_mutex_lock(&lock);
    b = find(obj, KIND_BITMAP);
    if (b && b->selected) b = NULL;
    if (b) unlink_obj(b);
    pthread_mutex_unlock(&lock);
    if (b) free(b->bits);
    free(b);
    return b != NULL;
}

/* gdi32 CreateCompatibleDC: a new memory DC with no bitmap selected. */
void *CreateCompatibleDC(void *hdc)
{
    Obj *d = calloc(1, sizeof *d);

    if (d) {
        d->kind = KIND_DC;
        add(d);
    }
    return d;
}

/* gdi32 DeleteDC: frees one of our memory DCs; its bitmap stays alive. */
int DeleteDC(void *hdc)
{
    Obj *d;

    pthread_mutex_lock(&lock);
    d = find(hdc, KIND_DC);
    if (d) {
        unlink_obj(d);
        if (d->bitmap) d->bitmap->selected--;
    }
    pthread_mutex_unlock(&lock);
    free(d);
    return d != NULL;
}

/*
 * gdi32 SelectObject: selects one of our bitmaps, or NULL to deselect, into
 * one of our DCs; returns the bitmap selected before (NULL at first, or on error).
 */
void *SelectObject(void *hdc, void *obj)
{
    Obj *d, *b, *old = NULL;

    pthread_mutex_lock(&lock);
    d = find(hdc, KIND_DC);
    b = find(obj, KIND_BITMAP);
    if (d && (b || !obj)) {
        old = d->bitmap;
        if (old) old->selected--;
        if (b) b->selected++;
        d->bitmap = b;
    }
    pthread_mutex_unlock(&lock);
    return old;
}

/* gdi32 BitBlt: SRCCOPY only. */
int BitBlt(void *hdst, int dx, int dy, int w, int h, void *hsrc, int sx, int sy, uint32_t rop)
{
    return blit(hdst, dx, dy, w, h, hsrc, sx, sy, w, h, rop);
}

/* gdi32 StretchBlt: SRCCOPY only, nearest-neighbour scaling. */
int StretchBlt(void *hdst, int dx, int dy, int dw, int dh,
               void *hsrc, int sx, int sy, int sw, int sh, uint32_t rop)
{
    return blit(hdst, dx, dy, dw, dh, hsrc, sx, sy, sw, sh, rop);
}
