/*
 * Produces, for each cell of a raster grid, a value from a PointDistanceFinder built over an
 * overlay's points and line segments. Cells that are NaN, -9999 or -9998 in the domain row keep
 * those values. The constructor loads the overlay, adds its points, and simplifies each line path
 * before adding it. GetRow maps each remaining cell to a map coordinate and stores
 * RangeFromPoint's result there. With no overlay, or one with no points or line paths, every cell
 * is NaN.
 */
using System;
using System.Linq;

using PRITAVIO.Model;

namespace PRITAVIO.Evaluate
{
    public class OverlayRangeDataProvider : FloatDataProvider
    {
        private Overlay ovl;
        private int width;
        private int height;
        private double[] bounds;
        private FloatDataProvider domainProvider;
        private PointDistanceFinder rangeFinder;

        public OverlayRangeDataProvider(FloatDataProvider domainProvider,
            double[] bounds, int width, int height, string overlaySource, string projection)
        {
            ovl = Overlay.GetOverlay(overlaySource);

            this.width = width;
            this.height = height;
            this.bounds = bounds;
            this.domainProvider = domainProvider;
            if (ovl == null)
                return;

            rangeFinder = new PointDistanceFinder(bounds);
            for (int i = 0; i < ovl.Points.Count; i++)
            {
                OverlayPoint point = ovl.Points[i];
                rangeFinder.AddPoint(point);
            }

            // sr is the squared length of four cells along the coarser axis. Example: bounds
            // spanning 1000 by 500 over 100 by 50 cells gives 10 per cell, so sr = 40² = 1600.
            // Vertices closer than that to the last kept vertex are skipped.
            double sr = Math.Max(Math.Abs(bounds[2] - bounds[0]) / (width), 
                Math.Abs(bounds[3] - bounds[1]) / (height)) * 4;
            sr *= sr;
            for (int i = 0; i < ovl.LinePaths.Count; i++)
            {
                OverlayLinePath path = ovl.LinePaths[i] as OverlayLinePath;
                // points holds interleaved x,y pairs for count vertices. A path with a single
                // vertex adds no line.
                double sx = path.points[0];
                double sy = path.points[1];
                for (int j = 1; j < path.count; j++)
                {
                    double ex = path.points[j * 2];
                    double ey = path.points[j * 2 + 1];

                    // The last vertex always closes a segment, so a path's end is never dropped by
                    // the simplification.
                    if (j == path.count - 1 || (ex - sx) * (ex - sx) + (ey - sy) * (ey - sy) > sr)
                    {
                        OverlayLine line = new OverlayLine();
                        line.x = sx;
                        line.y = sy;
                        line.x2 = ex;
                        line.y2 = ey;
                        sx = ex;
                        sy = ey;

                        rangeFinder.AddLine(line);
                    }

                }
            }
        }

        public override void GetRow(int row, float[] data)
        {
            if (ovl == null || (ovl.Points.Count == 0 && ovl.LinePaths.Count == 0))
            {
                for (int i = 0; i < width; i++)
                {
                    data[i] = float.NaN;
                }
                return;
            }
                
            domainProvider.GetRow(row, data);

            // The cell's lower-left corner is used, not its center. Row 0 maps to bounds[1] and
            // column 0 to bounds[0].
            double tarY = bounds[1] + (bounds[3] - bounds[1]) * row / height;
            double unit = (bounds[2] - bounds[0]) / width;

            for (int i = 0; i < width; i++)
            {
                if (float.IsNaN(data[i]) || data[i] == -9999f || 
                    data[i] == -9998f)
                    continue;
                double tarX = bounds[0] + unit * i;
                data[i] = (float)rangeFinder.RangeFromPoint(tarX, tarY);
            }


        }
    }
}
