// Raster layers: opening, georeference, row access, class data, painting and saving.
#include "engine.h"
#include <cpl_conv.h>
#include <ogr_srs_api.h>
#include <algorithm>
#include <cmath>
#include <cstdio>
#include <cstring>
#include <limits>
#include <set>

Layer::Layer() : noData(std::numeric_limits<float>::quiet_NaN()) {}
Layer::~Layer() { if (ds) GDALClose(ds); }

bool Layer::isNoData(float v) const { return std::isnan(v) || v == noData; }

static uint8_t classOf(const Layer& l, float v)
{
    if (l.isNoData(v)) return CLASS_NONE;
    if (v == -9999.f) return CLASS_9999;
    if (v == -9998.f) return CLASS_MASKED;
    long c = std::lround(v);
    return (c < 0 || c > 253) ? (uint8_t)CLASS_NONE : (uint8_t)c;
}

void Layer::readFloat(int row, float* out) const
{
    if (row < 0 || row >= height) return;
    if (binned) {
        const uint8_t* b = &bins[(size_t)row * width];
        for (int x = 0; x < width; x++)
            out[x] = b[x] == CLASS_9999 ? -9999.f : b[x] == CLASS_MASKED ? -9998.f : (float)b[x];
    } else if (ds) {
        if (GDALRasterIO(GDALGetRasterBand(ds, 1), GF_Read, 0, row, width, 1, out, width, 1,
                         GDT_Float32, 0, 0) != CE_None)
            std::fill(out, out + width, noData);
    }
}

void Layer::readBytes(int row, uint8_t* out) const
{
    if (row < 0 || row >= height) return;
    if (binned) {
        memcpy(out, &bins[(size_t)row * width], width);
        return;
    }
    std::vector<float> f(width, noData);
    readFloat(row, f.data());
    for (int x = 0; x < width; x++) out[x] = classOf(*this, f[x]);
}

// Class data replaces the float source; class 0 becomes the no-data value.
void Layer::makeBinned()
{
    if (binned) return;
    bins.assign((size_t)width * height, 0);
    for (int y = 0; y < height; y++) readBytes(y, &bins[(size_t)y * width]);
    binned = true;
    noData = 0;
    if (ds) { GDALClose(ds); ds = nullptr; }
}

static std::string wktFromUser(const char* proj)
{
    std::string out;
    if (!proj || !*proj) return out;
    OGRSpatialReferenceH srs = OSRNewSpatialReference(nullptr);
    char* wkt = nullptr;
    if (OSRSetFromUserInput(srs, proj) == OGRERR_NONE && OSRExportToWkt(srs, &wkt) == OGRERR_NONE)
        out = wkt;
    CPLFree(wkt);
    OSRDestroySpatialReference(srs);
    return out;
}

static Layer* openRaster(const char* path)
{
    if (!path) return nullptr;
    GDALDatasetH ds = GDALOpenEx(path, GDAL_OF_RASTER | GDAL_OF_READONLY, nullptr, nullptr, nullptr);
    if (!ds) return nullptr;
    if (GDALGetRasterCount(ds) < 1) { GDALClose(ds); return nullptr; }
    Layer* l = new Layer;
    l->ds = ds;
    l->width = GDALGetRasterXSize(ds);
    l->height = GDALGetRasterYSize(ds);
    GDALGetGeoTransform(ds, l->gt);
    if (const char* p = GDALGetProjectionRef(ds)) l->proj = p;
    int has = 0;
    double nd = GDALGetRasterNoDataValue(GDALGetRasterBand(ds, 1), &has);
    if (has) l->noData = (float)nd;
    return l;
}

EXPORT Layer* OpenDataLayer(const char* filename) { return openRaster(filename); }

EXPORT Layer* OpenClassifiedLayer(const char* filename)
{
    Layer* l = openRaster(filename);
    if (l) l->makeBinned();
    return l;
}

EXPORT Layer* LayerCreateCombination() { return new Layer; }
EXPORT void LayerDispose(Layer* l) { delete l; }
EXPORT void LayerSetType(Layer* l, int type) { if (l) l->type = type; }
EXPORT void LayerMarkClassifiedData(Layer* l) { if (l) l->makeBinned(); }

EXPORT void LayerSetColors(Layer* l, int n, const int32_t* colors)
{
    if (l) l->colors.assign(colors, colors + std::max(n, 0));
}

EXPORT void GetLayerSize(Layer* l, int* w, int* h)
{
    *w = l ? l->width : 0;
    *h = l ? l->height : 0;
}

EXPORT void GetLayerAffineTransform(Layer* l, double* m)
{
    static const double unit[6] = {0, 1, 0, 0, 0, 1};
    memcpy(m, l ? l->gt : unit, sizeof unit);
}

// The caller's buffer holds 2048 chars; a WKT that does not fit is replaced by an
// authority code or a PROJ string, which the engine's own save and transform accept.
EXPORT void GetLayerProjection(Layer* l, char* out)
{
    const size_t cap = 2048;
    std::string s = l ? l->proj : "";
    if (s.size() >= cap) {
        OGRSpatialReferenceH srs = OSRNewSpatialReference(s.c_str());
        const char *auth = OSRGetAuthorityName(srs, nullptr), *code = OSRGetAuthorityCode(srs, nullptr);
        char* p4 = nullptr;
        if (auth && code) s = std::string(auth) + ":" + code;
        else if (OSRExportToProj4(srs, &p4) == OGRERR_NONE) s = p4;
        else s.clear();
        CPLFree(p4);
        OSRDestroySpatialReference(srs);
        if (s.size() >= cap) s.clear();
    }
    memcpy(out, s.c_str(), s.size() + 1);
}

EXPORT float LayerGetNoData(Layer* l) { return l ? l->noData : std::numeric_limits<float>::quiet_NaN(); }
EXPORT void LayerGetFloatRow(Layer* l, int row, float* buf) { if (l) l->readFloat(row, buf); }
EXPORT void LayerReadRow(Layer* l, int row, float* buf) { if (l) l->readFloat(row, buf); }
EXPORT void LayerGetByteRow(Layer* l, int row, uint8_t* buf) { if (l) l->readBytes(row, buf); }

// Scans valid cells (not no-data, NaN, -9999, -9998); fails on a fractional value,
// on more than maxDistinct values, or on a value outside [lo, hi].
static bool integralValues(const Layer* l, size_t maxDistinct, double lo, double hi)
{
    if (!l || l->width == 0) return false;
    std::set<long> seen;
    std::vector<float> row(l->width);
    for (int y = 0; y < l->height; y++) {
        l->readFloat(y, row.data());
        for (float v : row) {
            if (l->isNoData(v) || v == -9999.f || v == -9998.f) continue;
            if (v != std::floor(v) || v < lo || v > hi) return false;
            if (seen.insert((long)v).second && seen.size() > maxDistinct) return false;
        }
    }
    return !seen.empty();
}

// Categorical: whole numbers with at most 100 distinct values (the user is asked to confirm).
EXPORT int LayerIsCategorical(Layer* l) { return integralValues(l, 100, -1e9, 1e9); }

// Loosely categorical: whole numbers that all fit the class codes 0..253.
EXPORT int LayerIsCategoricalLoose(Layer* l) { return integralValues(l, 254, 0, 253); }

EXPORT void LayerRecreateBin(Layer* l, const char* projection, const double* gt, int w, int h)
{
    if (!l) return;
    if (l->ds) { GDALClose(l->ds); l->ds = nullptr; }
    l->width = std::max(w, 0);
    l->height = std::max(h, 0);
    memcpy(l->gt, gt, sizeof l->gt);
    l->proj = wktFromUser(projection);
    l->bins.assign((size_t)l->width * l->height, 0);
    l->binned = true;
    l->noData = 0;
}

EXPORT void LayerSetBinRow(Layer* l, int row, const uint8_t* data)
{
    if (!l || row < 0 || row >= l->height) return;
    l->makeBinned();
    memcpy(&l->bins[(size_t)row * l->width], data, l->width);
}

// clip: 0 paints every cell, 1 leaves no-data cells alone, 2 also leaves -9999 cells alone.
EXPORT void LayerFillRectClass(Layer* l, int x, int y, int w, int h, int v, int clip)
{
    if (!l) return;
    l->makeBinned();
    int x0 = std::max(x, 0), y0 = std::max(y, 0);
    int x1 = std::min(x + w, l->width), y1 = std::min(y + h, l->height);
    for (int r = y0; r < y1; r++)
        for (int c = x0; c < x1; c++) {
            uint8_t& b = l->bins[(size_t)r * l->width + c];
            if ((clip >= 1 && b == CLASS_NONE) || (clip >= 2 && b == CLASS_9999)) continue;
            b = (uint8_t)v;
        }
}

// ---- Saving ----

struct SaveState {
    GDALDatasetH ds = nullptr;
    FILE* flt = nullptr;
    int width = 0, height = 0;
};
static SaveState g_save;

static void closeSave()
{
    if (g_save.ds) GDALClose(g_save.ds);
    if (g_save.flt) fclose(g_save.flt);
    g_save = SaveState();
}

static GDALDatasetH createTiff(const char* path, GDALDataType t, const char* projection,
                               const double* gt, int w, int h, double noData)
{
    const char* opts[] = {"COMPRESS=DEFLATE", "TILED=YES", "BIGTIFF=IF_SAFER", nullptr};
    GDALDatasetH ds = GDALCreate(GDALGetDriverByName("GTiff"), path, w, h, 1, t, (char**)opts);
    if (!ds) return nullptr;
    GDALSetGeoTransform(ds, (double*)gt);
    std::string wkt = wktFromUser(projection);
    if (!wkt.empty()) GDALSetProjection(ds, wkt.c_str());
    GDALSetRasterNoDataValue(GDALGetRasterBand(ds, 1), noData);
    return ds;
}

// format 0: GeoTIFF; format 1: ESRI float grid, the raw .flt only (the caller writes the .hdr
// beside it).
static BOOL startSave(int format, const char* path, const char* projection, const double* gt,
                      int w, int h, double noData, GDALDataType t)
{
    closeSave();
    if (!path || w <= 0 || h <= 0) return 0;
    if (format == 1) g_save.flt = fopen(path, "wb");
    else g_save.ds = createTiff(path, t, projection, gt, w, h, noData);
    if (!g_save.ds && !g_save.flt) return 0;
    g_save.width = w;
    g_save.height = h;
    return 1;
}

EXPORT BOOL LayerStartFloatSave(int format, const char* path, const char* projection,
                                const double* gt, int w, int h, float noData)
{
    return startSave(format, path, projection, gt, w, h, noData, GDT_Float32);
}

EXPORT BOOL LayerStartClassifiedSave(int format, const char* path, const char* projection,
                                     const double* gt, int w, int h, int noData)
{
    return startSave(format, path, projection, gt, w, h, noData, GDT_Int32);
}

// ESRI float grids are written big-endian: the .hdr the caller writes names no byte order,
// and readers then take MSBFIRST.
static void addRow(int y, int xsize, const void* data, GDALDataType t)
{
    int n = std::min(xsize, g_save.width);
    if (y < 0 || y >= g_save.height || n <= 0) return;
    if (g_save.ds)
        (void)!GDALRasterIO(GDALGetRasterBand(g_save.ds, 1), GF_Write, 0, y, n, 1, (void*)data, n, 1,
                            t, 0, 0);
    else if (g_save.flt) {
        std::vector<float> f(n);
        GDALCopyWords(data, t, GDALGetDataTypeSizeBytes(t), f.data(), GDT_Float32, 4, n);
        for (float& v : f) CPL_MSBPTR32(&v);
        fseek(g_save.flt, (long)y * g_save.width * 4, SEEK_SET);
        fwrite(f.data(), 4, n, g_save.flt);
    }
}

EXPORT void LayerSaveAddFloatRow(int y, int xsize, const float* data) { addRow(y, xsize, data, GDT_Float32); }
EXPORT void LayerSaveAddIntRow(int y, int xsize, const int32_t* data) { addRow(y, xsize, data, GDT_Int32); }
EXPORT void LayerSaveComplete() { closeSave(); }

// Writes the layer as GeoTIFF. Class data is written as Int16 with 0 as no data and class 255
// as -9999, the form that OpenClassifiedLayer reads back; float data keeps the layer's values.
EXPORT BOOL SaveLayer(Layer* l, const char* filename, BOOL useFloat)
{
    if (!l || l->width == 0) return 0;
    bool asFloat = useFloat || !l->binned;
    float nd = asFloat ? (std::isnan(l->noData) ? -9999.f : l->noData) : 0.f;
    if (!startSave(0, filename, l->proj.c_str(), l->gt, l->width, l->height, nd,
                   asFloat ? GDT_Float32 : GDT_Int16))
        return 0;
    std::vector<float> row(l->width);
    std::vector<uint8_t> cls(l->width);
    for (int y = 0; y < l->height; y++) {
        if (asFloat) {
            l->readFloat(y, row.data());
            for (float& v : row) if (std::isnan(v)) v = nd;
        } else {
            l->readBytes(y, cls.data());
            for (int x = 0; x < l->width; x++) row[x] = cls[x] == CLASS_9999 ? -9999.f : cls[x];
        }
        LayerSaveAddFloatRow(y, l->width, row.data());
    }
    closeSave();
    return 1;
}

// Export binary (.mcb): int32 width, int32 height, float32 no-data, then the rows as float32,
// all in native byte order (the layout DataLayerItem.WriteAsExportBinary writes).
EXPORT void LayerSaveFast(Layer* l, const char* filename)
{
    if (!l || !filename) return;
    FILE* f = fopen(filename, "wb");
    if (!f) return;
    fwrite(&l->width, 4, 1, f);
    fwrite(&l->height, 4, 1, f);
    fwrite(&l->noData, 4, 1, f);
    std::vector<float> row(l->width);
    for (int y = 0; y < l->height; y++) {
        l->readFloat(y, row.data());
        fwrite(row.data(), 4, row.size(), f);
    }
    fclose(f);
}

static struct RegisterDrivers {
    RegisterDrivers() { CPLSetConfigOption("GDAL_PAM_ENABLED", "NO"); GDALAllRegister(); }
} registerDrivers;
