using System;

namespace PRITAVIO.Evaluate
{
    /// <summary>
    /// Samples an engine layer at the centre of each cell of a width x height grid laid over
    /// bounds (left, top, right, bottom), taking the nearest source cell. Cells off the layer and
    /// cells holding the layer's nodata value give NaN. With a projection, bounds are WGS84
    /// longitude and latitude, and each centre is taken back through ReverseTransformCoords into
    /// the projection that EstablishTransformProjection set.
    /// </summary>
    public class DirectFloatDataProvider : FloatDataProvider
    {
        IntPtr layer;
        double[] bounds;
        int width;
        int height;
        bool reproject;

        double[] transform = new double[6];
        int layerWidth;
        int layerHeight;
        float noData;
        float[] source;

        public DirectFloatDataProvider(IntPtr layer, double[] bounds, int width, int height, string projection)
        {
            this.layer = layer;
            this.bounds = bounds;
            this.width = width;
            this.height = height;
            this.reproject = projection != null;
            DataLayerItem.GetLayerAffineTransform(layer, transform);
            DataLayerItem.GetLayerSize(layer, out layerWidth, out layerHeight);
            noData = DataLayerItem.LayerGetNoData(layer);
            source = new float[layerWidth];
        }

        /// <summary>
        /// Finds the source column c and row r under output cell (i, row); false when the cell
        /// lies off the layer. The transform is taken to be north-up, as CalcDataGeoBounds does.
        /// </summary>
        internal bool Locate(int i, int row, out int c, out int r)
        {
            double x = bounds[0] + (bounds[2] - bounds[0]) * (i + 0.5) / width;
            double y = bounds[1] + (bounds[3] - bounds[1]) * (row + 0.5) / height;
            if (reproject)
                DataLayerItem.ReverseTransformCoords(ref x, ref y);
            double cx = Math.Floor((x - transform[0]) / transform[1]);
            double ry = Math.Floor((y - transform[3]) / transform[5]);
            bool inside = cx >= 0 && cx < layerWidth && ry >= 0 && ry < layerHeight;
            c = inside ? (int)cx : -1;
            r = inside ? (int)ry : -1;
            return inside;
        }

        public override void GetRow(int row, float[] data)
        {
            // The source row is read again on each call, so edits to the layer show at once.
            int sourceRow = -1;
            for (int i = 0; i < width; i++)
            {
                int c, r;
                if (!Locate(i, row, out c, out r))
                {
                    data[i] = float.NaN;
                    continue;
                }
                if (r != sourceRow)
                {
                    DataLayerItem.LayerGetFloatRow(layer, r, source);
                    sourceRow = r;
                }
                float v = source[c];
                data[i] = v == noData ? float.NaN : v;
            }
        }
    }
}
