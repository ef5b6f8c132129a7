// Shared types and state of the FENDABEXEngine raster engine.
#pragma once
#include <gdal.h>
#include <cstdint>
#include <string>
#include <vector>

#define EXPORT extern "C" __attribute__((visibility("default")))
typedef int BOOL;

// Class bytes: 0 no data, 1..253 classes, 254 masked (-9998), 255 the -9999 value.
enum : uint8_t { CLASS_NONE = 0, CLASS_MASKED = 254, CLASS_9999 = 255 };

struct Layer {
    GDALDatasetH ds = nullptr;      // float source, when the layer is disk-backed and not binned
    int width = 0, height = 0, type = 0;
    double gt[6] = {0, 1, 0, 0, 0, 1};
    std::string proj;
    float noData;                   // NaN when the source declares none
    bool binned = false;            // class bytes in `bins` are the data
    std::vector<uint8_t> bins;
    std::vector<int32_t> colors;

    Layer();
    ~Layer();
    void readFloat(int row, float* out) const;
    void readBytes(int row, uint8_t* out) const;
    bool isNoData(float v) const;
    void makeBinned();
};

// Map coordinates to pixel for a geotransform (north-up or rotated).
void geoToPixel(const double gt[6], double gx, double gy, double& px, double& py);

struct Overlay;
void drawOverlayPaths(void* graphics, int width, int height, const Overlay* o, uint32_t argb,
                      double left, double top, double stepX, double stepY);
