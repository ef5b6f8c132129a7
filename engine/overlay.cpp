// Vector overlays read through OGR (shapefile folders, ArcInfo coverages), their drawing and
// XML export, and the transform to WGS84 longitude/latitude.
#include "engine.h"
#include <ogr_api.h>
#include <ogr_srs_api.h>
#include <cpl_conv.h>
#include <algorithm>
#include <cmath>
#include <cstdio>
#include <cstring>
#include <functional>

extern "C" {
struct GpPointF { float X, Y; };
int GdipCreatePen1(uint32_t argb, float width, int unit, void** pen);
int GdipDeletePen(void* pen);
int GdipDrawLines(void* graphics, void* pen, const GpPointF* points, int count);
}
static const int UnitPixel = 2;

struct OverlayPoint {
    const Overlay* owner;
    size_t index;
    double x, y, data;
    std::string name;
};
struct OverlayPath {
    const Overlay* owner;
    size_t index;
    std::vector<double> xy;
};
struct Overlay {
    GDALDatasetH ds = nullptr;
    bool coverage = false;
    std::vector<OverlayPoint> points;
    std::vector<OverlayPath> paths;
};

static void collect(OGRGeometryH g, std::vector<std::vector<double>>& lines, std::vector<double>& pts)
{
    if (!g) return;
    OGRwkbGeometryType t = wkbFlatten(OGR_G_GetGeometryType(g));
    if (t == wkbPoint) {
        pts.push_back(OGR_G_GetX(g, 0));
        pts.push_back(OGR_G_GetY(g, 0));
    } else if (t == wkbLineString || t == wkbLinearRing) {
        std::vector<double> xy;
        for (int i = 0, n = OGR_G_GetPointCount(g); i < n; i++) {
            xy.push_back(OGR_G_GetX(g, i));
            xy.push_back(OGR_G_GetY(g, i));
        }
        if (xy.size() >= 4) lines.push_back(std::move(xy));
    } else if (OGR_G_GetGeometryCount(g) > 0) {
        for (int i = 0, n = OGR_G_GetGeometryCount(g); i < n; i++)
            collect(OGR_G_GetGeometryRef(g, i), lines, pts);
    } else if (OGR_GT_IsCurve(t) || OGR_GT_IsSurface(t)) {
        OGRGeometryH lin = OGR_G_GetLinearGeometry(g, 0, nullptr);
        if (lin && wkbFlatten(OGR_G_GetGeometryType(lin)) != t) collect(lin, lines, pts);
        OGR_G_DestroyGeometry(lin);
    }
}

// Coverages: arcs give the paths; label points are points only in a coverage without
// polygons. Other sources: every layer gives both.
static void eachFeature(const Overlay* o, bool forPoints, const std::function<void(OGRFeatureH)>& fn)
{
    bool hasPolygons = o->coverage && GDALDatasetGetLayerByName(o->ds, "PAL");
    for (int i = 0, n = GDALDatasetGetLayerCount(o->ds); i < n; i++) {
        OGRLayerH layer = GDALDatasetGetLayer(o->ds, i);
        if (o->coverage) {
            const char* name = OGR_L_GetName(layer);
            if (forPoints ? (hasPolygons || !EQUAL(name, "LAB")) : !EQUAL(name, "ARC")) continue;
        }
        OGR_L_ResetReading(layer);
        while (OGRFeatureH f = OGR_L_GetNextFeature(layer)) {
            fn(f);
            OGR_F_Destroy(f);
        }
    }
}

EXPORT Overlay* OpenOverlay(const char* path)
{
    if (!path) return nullptr;
    GDALDatasetH ds = GDALOpenEx(path, GDAL_OF_VECTOR | GDAL_OF_READONLY, nullptr, nullptr, nullptr);
    if (!ds) return nullptr;
    Overlay* o = new Overlay;
    o->ds = ds;
    o->coverage = EQUAL(GDALGetDriverShortName(GDALGetDatasetDriver(ds)), "AVCBin");
    eachFeature(o, false, [&](OGRFeatureH f) {
        std::vector<std::vector<double>> lines;
        std::vector<double> pts;
        collect(OGR_F_GetGeometryRef(f), lines, pts);
        for (auto& l : lines) o->paths.push_back({o, o->paths.size(), std::move(l)});
    });
    return o;
}

// Reads the point features, taking `data` from the numeric field and `name` from the name
// field (0 and "" where a field is missing); returns the first point or NULL.
EXPORT OverlayPoint* FirstOverlayPoint(Overlay* o, const char* numericField, const char* nameField)
{
    if (!o) return nullptr;
    o->points.clear();
    eachFeature(o, true, [&](OGRFeatureH f) {
        std::vector<std::vector<double>> lines;
        std::vector<double> pts;
        collect(OGR_F_GetGeometryRef(f), lines, pts);
        if (pts.empty()) return;
        int di = numericField ? OGR_F_GetFieldIndex(f, numericField) : -1;
        int ni = nameField ? OGR_F_GetFieldIndex(f, nameField) : -1;
        double data = di >= 0 ? OGR_F_GetFieldAsDouble(f, di) : 0;
        std::string name = ni >= 0 ? OGR_F_GetFieldAsString(f, ni) : "";
        for (size_t i = 0; i < pts.size(); i += 2)
            o->points.push_back({o, o->points.size(), pts[i], pts[i + 1], data, name});
    });
    return o->points.empty() ? nullptr : &o->points[0];
}

EXPORT OverlayPoint* NextOverlayPoint(OverlayPoint* p)
{
    if (!p) return nullptr;
    auto& v = const_cast<Overlay*>(p->owner)->points;
    return p->index + 1 < v.size() ? &v[p->index + 1] : nullptr;
}

EXPORT double GetOverlayPointX(OverlayPoint* p) { return p ? p->x : 0; }
EXPORT double GetOverlayPointY(OverlayPoint* p) { return p ? p->y : 0; }
EXPORT double GetOverlayPointData(OverlayPoint* p) { return p ? p->data : 0; }

// The caller's buffer holds 512 chars; longer names are cut at a UTF-8 character boundary.
EXPORT void GetOverlayPointName(OverlayPoint* p, char* out)
{
    std::string s = p ? p->name : "";
    size_t n = std::min<size_t>(s.size(), 511);
    while (n > 0 && n < s.size() && ((unsigned char)s[n] & 0xC0) == 0x80) n--;
    memcpy(out, s.data(), n);
    out[n] = 0;
}

EXPORT OverlayPath* FirstOverlayPath(Overlay* o)
{
    return o && !o->paths.empty() ? &o->paths[0] : nullptr;
}

EXPORT OverlayPath* NextOverlayPath(OverlayPath* p)
{
    if (!p) return nullptr;
    auto& v = const_cast<Overlay*>(p->owner)->paths;
    return p->index + 1 < v.size() ? &v[p->index + 1] : nullptr;
}

EXPORT int GetOverlayPathCount(OverlayPath* p) { return p ? (int)p->xy.size() / 2 : 0; }
EXPORT double GetOverlayPathPointX(OverlayPath* p, int i) { return p ? p->xy[2 * i] : 0; }
EXPORT double GetOverlayPathPointY(OverlayPath* p, int i) { return p ? p->xy[2 * i + 1] : 0; }

// Liang-Barsky clip of segment a-b to [lo, hi] on both axes.
static bool clipSegment(double& ax, double& ay, double& bx, double& by, double lox, double loy,
                        double hix, double hiy)
{
    double t0 = 0, t1 = 1, dx = bx - ax, dy = by - ay;
    double p[4] = {-dx, dx, -dy, dy}, q[4] = {ax - lox, hix - ax, ay - loy, hiy - ay};
    for (int i = 0; i < 4; i++) {
        if (p[i] == 0) { if (q[i] < 0) return false; continue; }
        double r = q[i] / p[i];
        if (p[i] < 0) t0 = std::max(t0, r); else t1 = std::min(t1, r);
        if (t0 > t1) return false;
    }
    double nax = ax + t0 * dx, nay = ay + t0 * dy;
    bx = ax + t1 * dx; by = ay + t1 * dy;
    ax = nax; ay = nay;
    return true;
}

void drawOverlayPaths(void* graphics, int width, int height, const Overlay* o, uint32_t argb,
                      double left, double top, double stepX, double stepY)
{
    void* pen = nullptr;
    if (!o || GdipCreatePen1(argb, 1.0f, UnitPixel, &pen) != 0) return;
    std::vector<GpPointF> run;
    auto flush = [&] {
        if (run.size() >= 2) GdipDrawLines(graphics, pen, run.data(), (int)run.size());
        run.clear();
    };
    for (const OverlayPath& p : o->paths) {
        for (size_t i = 2; i + 1 < p.xy.size(); i += 2) {
            // GDI+ puts pixel centres at whole coordinates; map (left, top) is pixel (0,0)'s corner.
            double ax = (p.xy[i - 2] - left) / stepX - .5, ay = (p.xy[i - 1] - top) / stepY - .5;
            double bx = (p.xy[i] - left) / stepX - .5, by = (p.xy[i + 1] - top) / stepY - .5;
            if (!clipSegment(ax, ay, bx, by, -2, -2, width + 2, height + 2)) { flush(); continue; }
            GpPointF a{(float)ax, (float)ay}, b{(float)bx, (float)by};
            if (run.empty() || run.back().X != a.X || run.back().Y != a.Y) { flush(); run.push_back(a); }
            run.push_back(b);
        }
        flush();
    }
    GdipDeletePen(pen);
}

static std::string xmlEscape(const std::string& s)
{
    std::string r;
    for (char c : s) {
        switch (c) {
        case '&': r += "&amp;"; break;
        case '<': r += "&lt;"; break;
        case '>': r += "&gt;"; break;
        case '"': r += "&quot;"; break;
        default: r += c;
        }
    }
    return r;
}

// Writes the overlay as XML: <point> elements with every attribute field and <path> elements
// with "x,y x,y ..." vertex lists. With coordLayer the coordinates are pixel positions (column,
// row) in that layer's grid, otherwise map coordinates.
EXPORT void ExportOverlayXML(Overlay* o, const char* filename, Layer* coordLayer)
{
    if (!o || !filename) return;
    FILE* f = fopen(filename, "w");
    if (!f) return;
    auto xy = [&](double x, double y, double& ox, double& oy) {
        if (coordLayer) geoToPixel(coordLayer->gt, x, y, ox, oy);
        else { ox = x; oy = y; }
        // Adding 0.0 turns -0 into 0, so "-0" is never written.
        ox += 0.0;
        oy += 0.0;
    };
    fprintf(f, "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n");
    if (coordLayer)
        fprintf(f, "<overlay coordinates=\"pixel\" width=\"%d\" height=\"%d\">\n", coordLayer->width,
                coordLayer->height);
    else
        fprintf(f, "<overlay coordinates=\"map\">\n");
    eachFeature(o, true, [&](OGRFeatureH feat) {
        std::vector<std::vector<double>> lines;
        std::vector<double> pts;
        collect(OGR_F_GetGeometryRef(feat), lines, pts);
        for (size_t i = 0; i < pts.size(); i += 2) {
            double x, y;
            xy(pts[i], pts[i + 1], x, y);
            fprintf(f, "  <point x=\"%.10g\" y=\"%.10g\">", x, y);
            for (int k = 0, n = OGR_F_GetFieldCount(feat); k < n; k++)
                fprintf(f, "<field name=\"%s\" value=\"%s\"/>",
                        xmlEscape(OGR_Fld_GetNameRef(OGR_F_GetFieldDefnRef(feat, k))).c_str(),
                        xmlEscape(OGR_F_GetFieldAsString(feat, k)).c_str());
            fprintf(f, "</point>\n");
        }
    });
    for (const OverlayPath& p : o->paths) {
        fprintf(f, "  <path points=\"");
        for (size_t i = 0; i + 1 < p.xy.size(); i += 2) {
            double x, y;
            xy(p.xy[i], p.xy[i + 1], x, y);
            fprintf(f, "%s%.10g,%.10g", i ? " " : "", x, y);
        }
        fprintf(f, "\"/>\n");
    }
    fprintf(f, "</overlay>\n");
    fclose(f);
}

// ---- Layer coordinates to WGS84 longitude/latitude ----

static OGRCoordinateTransformationH g_toWgs84 = nullptr, g_fromWgs84 = nullptr;

EXPORT void EstablishTransformProjection(const char* projection)
{
    if (g_toWgs84) OCTDestroyCoordinateTransformation(g_toWgs84);
    if (g_fromWgs84) OCTDestroyCoordinateTransformation(g_fromWgs84);
    g_toWgs84 = g_fromWgs84 = nullptr;
    if (!projection || !*projection) return;
    OGRSpatialReferenceH src = OSRNewSpatialReference(nullptr), dst = OSRNewSpatialReference(nullptr);
    if (OSRSetFromUserInput(src, projection) == OGRERR_NONE && OSRSetWellKnownGeogCS(dst, "WGS84") == OGRERR_NONE) {
        OSRSetAxisMappingStrategy(src, OAMS_TRADITIONAL_GIS_ORDER);
        OSRSetAxisMappingStrategy(dst, OAMS_TRADITIONAL_GIS_ORDER);
        g_toWgs84 = OCTNewCoordinateTransformation(src, dst);
        g_fromWgs84 = OCTNewCoordinateTransformation(dst, src);
    }
    OSRDestroySpatialReference(src);
    OSRDestroySpatialReference(dst);
}

// Leaves x, y unchanged when no projection is established or the point cannot be transformed.
EXPORT void TransformCoords(double* x, double* y)
{
    double tx = *x, ty = *y;
    if (g_toWgs84 && OCTTransform(g_toWgs84, 1, &tx, &ty, nullptr)) {
        *x = tx;
        *y = ty;
    }
}

// The inverse of TransformCoords: WGS84 longitude/latitude back to the established projection.
EXPORT void ReverseTransformCoords(double* x, double* y)
{
    double tx = *x, ty = *y;
    if (g_fromWgs84 && OCTTransform(g_fromWgs84, 1, &tx, &ty, nullptr)) {
        *x = tx;
        *y = ty;
    }
}
