// Layer bitmaps: rows of classes or gray values into a libgdiplus 32bpp ARGB bitmap, with
// overlay paths, mask shading and the live-report highlight.
#include "engine.h"
#include <algorithm>
#include <cmath>
#include <map>
#include <set>

extern "C" {
int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, uint8_t* scan0, void** bitmap);
int GdipDisposeImage(void* image);
int GdipGetImageGraphicsContext(void* image, void** graphics);
int GdipDeleteGraphics(void* graphics);
int GdipSetSmoothingMode(void* graphics, int mode);
}
static const int PixelFormat32bppARGB = 0x0026200A, SmoothingModeAntiAlias = 4;

static const uint32_t TRANSPARENT = 0x00FFFFFF, MASKED_COLOR = 0xFFE0E0E0;

struct Build {
    int width = 0, height = 0, row = 0;
    std::vector<uint32_t> pixels;
    uint32_t gray[256];
};
static Build g_build;
static std::map<void*, std::vector<uint32_t>> g_bitmapMemory;
static std::vector<std::pair<const Overlay*, uint32_t>> g_overlays;

struct LiveReport {
    const Layer* regions = nullptr;
    std::set<float> items;
    int mode = 0, startClass = 0, endClass = 255;
};
static LiveReport g_live;

static void defaultGray()
{
    for (int t = 0; t < 256; t++) {
        uint32_t g = 240 - 140 * t / 255;
        g_build.gray[t] = 0xFF000000 | g << 16 | g << 8 | g;
    }
}

EXPORT void StartBuildClassifiedBitmap(int width, int height)
{
    g_build.width = std::max(width, 0);
    g_build.height = std::max(height, 0);
    g_build.row = 0;
    g_build.pixels.assign((size_t)g_build.width * g_build.height, TRANSPARENT);
    defaultGray();
}

EXPORT void SetGrayScaleColors(const int32_t* colors)
{
    std::copy(colors, colors + 256, g_build.gray);
}

// Regions are cells of the region layer whose value is one of the items; while a live report
// is on, cells outside the selected regions or outside the selected class range are faded.
EXPORT void LayerLiveReport(Layer* regionLayer, float category)
{
    g_live = LiveReport();
    g_live.regions = regionLayer;
    if (regionLayer) g_live.items.insert(category);
}

EXPORT void LayerLiveReportAddItem(float category) { g_live.items.insert(category); }

EXPORT void LayerLiveClassRange(int mode, int startClass, int endClass)
{
    g_live.mode = mode;
    g_live.startClass = std::min(startClass, endClass);
    g_live.endClass = std::max(startClass, endClass);
}

static uint32_t fade(uint32_t c)
{
    uint32_t r = c >> 16 & 255, g = c >> 8 & 255, b = c & 255;
    uint32_t l = 200 + (r * 30 + g * 59 + b * 11) / 100 * 55 / 255;
    return (c & 0xFF000000) | l << 16 | l << 8 | l;
}

// Shared per-pixel treatment: maskData 0 shades a drawn cell as masked; the live report fades
// cells that are not in the selection.
static void finishRow(uint32_t* out, const uint8_t* drawn, const uint8_t* maskData,
                      const float* liveReport, const uint8_t* liveClasses)
{
    bool live = g_live.regions && liveReport && liveClasses;
    for (int x = 0; x < g_build.width; x++) {
        if (!drawn[x]) continue;
        if (maskData && maskData[x] == 0) out[x] = MASKED_COLOR;
        else if (live && !(g_live.items.count(liveReport[x]) && liveClasses[x] >= g_live.startClass &&
                           liveClasses[x] <= g_live.endClass))
            out[x] = fade(out[x]);
    }
}

// colors[c] is the ARGB colour of class c (colors[0] for class 0); class 254 (masked) is drawn
// light gray and class 255 (-9999) transparent.
EXPORT void AddClassifiedBitmapRow(const uint8_t* data, const int32_t* colors, const uint8_t* maskData,
                                   const float* liveReport, const uint8_t* liveClasses)
{
    if (g_build.row >= g_build.height) return;
    uint32_t* out = &g_build.pixels[(size_t)g_build.row++ * g_build.width];
    std::vector<uint8_t> drawn(g_build.width);
    for (int x = 0; x < g_build.width; x++) {
        uint8_t c = data[x];
        out[x] = c == CLASS_MASKED ? MASKED_COLOR : c == CLASS_9999 ? TRANSPARENT : (uint32_t)colors[c];
        drawn[x] = c != CLASS_NONE && c != CLASS_9999;
    }
    finishRow(out, drawn.data(), maskData, liveReport, liveClasses);
}

// data holds normalised values 0..1 drawn through the 256-entry gray palette; NaN and -9999
// are transparent and -9998 (masked) light gray.
EXPORT void AddGrayBitmapRow(const float* data, const uint8_t* maskData, const float* liveReport,
                             const uint8_t* liveClasses)
{
    if (g_build.row >= g_build.height) return;
    uint32_t* out = &g_build.pixels[(size_t)g_build.row++ * g_build.width];
    std::vector<uint8_t> drawn(g_build.width);
    for (int x = 0; x < g_build.width; x++) {
        float v = data[x];
        drawn[x] = !(std::isnan(v) || v == -9999.f);
        if (!drawn[x]) out[x] = TRANSPARENT;
        else if (v == -9998.f) out[x] = MASKED_COLOR;
        else out[x] = g_build.gray[(int)std::clamp(v * 256.f, 0.f, 255.f)];
    }
    finishRow(out, drawn.data(), maskData, liveReport, liveClasses);
}

EXPORT void ClearOverlays() { g_overlays.clear(); }

// col is an ARGB colour; a colour with zero alpha is taken as opaque.
EXPORT void AddOverlay(const Overlay* overlay, int col)
{
    uint32_t c = (uint32_t)col;
    if (overlay) g_overlays.emplace_back(overlay, (c >> 24) ? c : c | 0xFF000000);
}

// Pixel (0,0)'s top left corner sits at (left, top); a pixel steps stepX, stepY in map units. Returns a
// libgdiplus GpBitmap*, released with DisposeLayerBitmap.
EXPORT void* CompleteBuildBitmap(double left, double top, double stepX, double stepY)
{
    if (g_build.width == 0 || g_build.height == 0) return nullptr;
    std::vector<uint32_t> mem;
    mem.swap(g_build.pixels);
    void* bmp = nullptr;
    if (GdipCreateBitmapFromScan0(g_build.width, g_build.height, g_build.width * 4,
                                  PixelFormat32bppARGB, (uint8_t*)mem.data(), &bmp) != 0 || !bmp)
        return nullptr;
    void* gr = nullptr;
    if (!g_overlays.empty() && stepX != 0 && stepY != 0 && GdipGetImageGraphicsContext(bmp, &gr) == 0) {
        GdipSetSmoothingMode(gr, SmoothingModeAntiAlias);
        for (auto& o : g_overlays) drawOverlayPaths(gr, g_build.width, g_build.height, o.first, o.second, left, top, stepX, stepY);
        GdipDeleteGraphics(gr);
    }
    g_bitmapMemory[bmp].swap(mem);
    g_build.width = g_build.height = 0;
    return bmp;
}

EXPORT void DisposeLayerBitmap(void* bmp)
{
    if (!bmp) return;
    GdipDisposeImage(bmp);
    g_bitmapMemory.erase(bmp);
}
