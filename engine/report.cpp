// Current mask state and per-region class reports.
#include "engine.h"
#include <algorithm>
#include <cmath>
#include <cstdio>
#include <cstring>
#include <map>

// Pixel mask set by SetMask/SetCurrentMask/UnionMask, in the mask layer's grid.
struct MaskState {
    bool set = false;
    int mode = 0, width = 0, height = 0;
    std::vector<uint8_t> cells;
    bool inside(int x, int y) const { return cells[(size_t)y * width + x] != 0; }
};
static MaskState g_mask;

void geoToPixel(const double gt[6], double gx, double gy, double& px, double& py)
{
    double det = gt[1] * gt[5] - gt[2] * gt[4];
    if (det == 0) { px = py = -1; return; }
    double dx = gx - gt[0], dy = gy - gt[3];
    px = (gt[5] * dx - gt[2] * dy) / det;
    py = (gt[1] * dy - gt[4] * dx) / det;
}

// data holds height rows of `stride` bytes; a non-zero byte is a cell inside the mask.
EXPORT void SetMask(const uint8_t* data, int width, int height, int stride)
{
    g_mask.set = true;
    g_mask.width = std::max(width, 0);
    g_mask.height = std::max(height, 0);
    g_mask.cells.assign((size_t)g_mask.width * g_mask.height, 0);
    for (int y = 0; y < g_mask.height; y++)
        for (int x = 0; x < g_mask.width; x++)
            g_mask.cells[(size_t)y * g_mask.width + x] = data[(size_t)y * stride + x] ? 1 : 0;
}

EXPORT void ClearMask()
{
    g_mask.set = false;
    g_mask.width = g_mask.height = 0;
    g_mask.cells.clear();
}

// Adds the cells of `mask` whose value equals maskIndex (the first call sets the grid).
EXPORT void UnionMask(Layer* mask, int maskIndex)
{
    if (!mask) return;
    if (!g_mask.set) {
        g_mask.set = true;
        g_mask.width = mask->width;
        g_mask.height = mask->height;
        g_mask.cells.assign((size_t)mask->width * mask->height, 0);
    }
    int w = std::min(mask->width, g_mask.width), h = std::min(mask->height, g_mask.height);
    std::vector<float> row(mask->width);
    for (int y = 0; y < h; y++) {
        mask->readFloat(y, row.data());
        for (int x = 0; x < w; x++)
            if (row[x] == (float)maskIndex) g_mask.cells[(size_t)y * g_mask.width + x] = 1;
    }
}

EXPORT void SetCurrentMask(Layer* mask, int maskIndex)
{
    ClearMask();
    UnionMask(mask, maskIndex);
}

// 0 masks the display only; any other value also masks data.
EXPORT void SetCurrentMaskMode(int mode) { g_mask.mode = mode; }

// Bounding box of the cells inside the mask, in mask pixels; false when no mask is set.
EXPORT BOOL GetCurrentMaskBounds(int* left, int* top, int* width, int* height)
{
    *left = *top = *width = *height = 0;
    if (!g_mask.set) return 0;
    int x0 = g_mask.width, y0 = g_mask.height, x1 = -1, y1 = -1;
    for (int y = 0; y < g_mask.height; y++)
        for (int x = 0; x < g_mask.width; x++)
            if (g_mask.inside(x, y)) {
                x0 = std::min(x0, x); x1 = std::max(x1, x);
                y0 = std::min(y0, y); y1 = std::max(y1, y);
            }
    if (x1 >= 0) {
        *left = x0; *top = y0;
        *width = x1 - x0 + 1; *height = y1 - y0 + 1;
    }
    return 1;
}

static std::string csvField(const std::string& s)
{
    if (s.find_first_of(",\"") == std::string::npos) return s;
    std::string q = "\"";
    for (char c : s) q += c == '"' ? std::string("\"\"") : std::string(1, c);
    return q + "\"";
}

// Writes a CSV: the caller's header line, then one line per region value found in reportLayer
// (ascending): the region name (rowHeadings holds names for regions 1..200, each ended by
// '\x01'; an unnamed region shows its number), then, when a mask is set, the region's extent
// inside the mask, then columnCount columns for classes 1..columnCount. Cells of `layer` are
// matched to the region cell under their centre. Extents are cell counts when bCellCount,
// otherwise areas in map units. With a data mask (mode != 0), masked cells are not counted in
// the class columns. The mask applies when it has the layer's size.
EXPORT BOOL LayerGenerateReport(Layer* layer, const char* filename, Layer* reportLayer,
                                const char* header, const char* rowHeadings, int columnCount,
                                BOOL bCellCount)
{
    if (!layer || !reportLayer || !filename) return 0;
    FILE* f = fopen(filename, "w");
    if (!f) return 0;
    std::vector<std::string> names;
    for (const char* p = rowHeadings ? rowHeadings : ""; *p;) {
        const char* e = strchr(p, '\x01');
        names.emplace_back(p, e ? e - p : strlen(p));
        p = e ? e + 1 : p + strlen(p);
    }
    bool maskCol = g_mask.set;
    bool maskFits = maskCol && g_mask.width == layer->width && g_mask.height == layer->height;
    int cols = std::max(columnCount, 0) + 1;    // slot 0 holds the in-mask extent
    std::map<long, std::vector<double>> counts;
    std::vector<uint8_t> cls(layer->width);
    std::vector<float> reg(reportLayer->width);
    int regRow = -1;
    for (int y = 0; y < layer->height; y++) {
        layer->readBytes(y, cls.data());
        for (int x = 0; x < layer->width; x++) {
            double gx = layer->gt[0] + (x + .5) * layer->gt[1] + (y + .5) * layer->gt[2];
            double gy = layer->gt[3] + (x + .5) * layer->gt[4] + (y + .5) * layer->gt[5];
            double px, py;
            geoToPixel(reportLayer->gt, gx, gy, px, py);
            int rx = (int)std::floor(px), ry = (int)std::floor(py);
            if (rx < 0 || ry < 0 || rx >= reportLayer->width || ry >= reportLayer->height) continue;
            if (ry != regRow) reportLayer->readFloat(regRow = ry, reg.data());
            float r = reg[rx];
            if (reportLayer->isNoData(r) || r == -9999.f || r == -9998.f) continue;
            std::vector<double>& c = counts[std::lround(r)];
            if (c.empty()) c.assign(cols, 0);
            bool in = !maskFits || g_mask.inside(x, y);
            if (in) c[0]++;
            if (!in && g_mask.mode != 0) continue;
            if (cls[x] >= 1 && cls[x] < cols) c[cls[x]]++;
        }
    }
    double cellArea = std::fabs(layer->gt[1] * layer->gt[5] - layer->gt[2] * layer->gt[4]);
    fprintf(f, "%s\n", header ? header : "");
    for (auto& kv : counts) {
        long id = kv.first;
        std::string name = id >= 1 && id <= (long)names.size() && !names[id - 1].empty()
                               ? names[id - 1] : std::to_string(id);
        fputs(csvField(name).c_str(), f);
        for (int i = maskCol ? 0 : 1; i < cols; i++) {
            if (bCellCount) fprintf(f, ",%.0f", kv.second[i]);
            else fprintf(f, ",%.10g", kv.second[i] * cellArea);
        }
        fputc('\n', f);
    }
    fclose(f);
    return 1;
}
