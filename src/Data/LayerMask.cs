/*
 * LayerMask holds a byte-per-cell mask of a native layer, with rows padded to a multiple of 4
 * bytes. A cell is set where the layer equals a given value, masks can be combined by union and
 * intersection, and SetMask passes the result to DataLayerItem.SetMask. ReportRegion is a pair of
 * counters, and Variance keeps a running mean and variance.
 */
using System;

namespace PRITAVIO.Data
{
    public class LayerMask
    {
        private byte[] data;
        private int stride;
        private int width, height;

        public LayerMask(IntPtr layer, double v)
        {
            int w, h;
            DataLayerItem.GetLayerSize(layer, out w, out h);
            width = w;
            height = h;
            // Rounds the width up to a multiple of 4; for example, a width of 10 gives a stride of
            // 12.
            stride = (w + 3) & ~3;
            data = new byte[stride * h];
            UnionMask(layer, v);
        }

        public void SetMask()
        {
            DataLayerItem.SetMask(data, width, height, stride);
        }

        /// <summary>
        /// Sets a cell to 1 where the layer value equals v exactly and never clears a cell, so
        /// repeated calls build a union. Cells beyond the narrower width or height are ignored.
        /// </summary>
        public void UnionMask(IntPtr layer, double v)
        {
            int w, h;
            DataLayerItem.GetLayerSize(layer, out w, out h);
            int s;
            if (w < width)
                s = w;
            else
                s = width;
            // Each row value is a float widened to double for the comparison, so a match needs v
            // to equal that float exactly.
            float[] rowdata = new float[w];
            for (int y = 0; y < h && y < height; y++)
            {
                int rowidx = stride * y;
                DataLayerItem.LayerGetFloatRow(layer, y, rowdata);
                for (int x = 0; x < s; x++)
                {
                    if (rowdata[x] == v)
                        data[rowidx + x] = 1;
                }
            }
        }

        /// <summary>
        /// Keeps a cell at 1 only if it is 1 in both masks, over the overlapping width and height.
        /// Cells outside the overlap in this mask are left as they were. Each mask is indexed with
        /// its own stride.
        /// </summary>
        public void IntersectMask(LayerMask b)
        {
            int w, h;
            if (width < b.width)
                w = width;
            else
                w = b.width;
            if (height < b.height)
                h = height;
            else
                h = b.height;

            for (int y = 0; y < h; y++)
            {
                int rowidxa = y * stride;
                int rowidxb = y * b.stride;
                for (int x = 0; x < w; x++)
                {
                    if (data[rowidxa + x] != 1 || b.data[rowidxb + x] != 1)
                        data[rowidxa + x] = 0;
                }
            }
        }
    }

    /// <summary>
    /// Two public counters with no logic of their own.
    /// </summary>
    public class ReportRegion
    {
        public int TotalCount;
        public int OnCount;
    }

    /// <summary>
    /// Welford's running algorithm. Adding 2 then 4 gives mean 2, M2 0, then mean 3 and M2 2, so
    /// the variance is 1 and the standard deviation is 1.
    /// </summary>
    public class Variance
    {
        private double n;
        private double mean;
        private double M2;

        public Variance()
        {
            n = mean = M2 = 0;
        }

        public void Add(double v)
        {
            n++;
            double delta = v - mean;
            mean += delta / n;
            M2 += delta * (v - mean);
        }

        /// <summary>
        /// Population variance, M2 / n. With no values added it is 0 / 0, which is NaN.
        /// </summary>
        public double CalcVariance()
        {
            return M2 / n;
        }

        public double CalcMean()
        {
            return mean;
        }

        public double CalcStandardDeviation()
        {
            return Math.Sqrt(CalcVariance());
        }

    }
}
