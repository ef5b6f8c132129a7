/*
 * Maps each output grid cell to a source column and row through a DirectFloatDataProvider that is
 * used only for Locate, then copies that cell's class byte from the engine layer. A buffer one
 * source row wide holds the last row read. Consecutive grid cells that land on the same source row
 * therefore cost a single read.
 */
using System;

namespace PRITAVIO.Evaluate
{
    /// <summary>
    /// Samples the class bytes of an engine layer on the same grid as DirectFloatDataProvider.
    /// Cells off the layer get class 0; the engine's own 0, 254 and 255 pass through.
    /// </summary>
    public class DirectClassifiedDataProvider : ClassifiedDataProvider
    {
        IntPtr layer;
        int binCount;
        int width;
        DirectFloatDataProvider grid;
        byte[] source;

        public DirectClassifiedDataProvider(IntPtr layer, int binCount, double[] bounds, int width, int height, string projection)
        {
            this.layer = layer;
            this.binCount = binCount;
            this.width = width;
            grid = new DirectFloatDataProvider(layer, bounds, width, height, projection);
            int layerWidth, layerHeight;
            DataLayerItem.GetLayerSize(layer, out layerWidth, out layerHeight);
            // Sized from the layer's own width, because Locate returns source columns, not grid
            // columns.
            source = new byte[layerWidth];
        }

        public override int ClassCount()
        {
            return binCount;
        }

        public override void GetRow(int row, byte[] data)
        {
            // Starting at -1 forces a read at the first located cell of each call; the cache is
            // not trusted across calls.
            int sourceRow = -1;
            for (int i = 0; i < width; i++)
            {
                int c, r;
                if (!grid.Locate(i, row, out c, out r))
                {
                    data[i] = 0;
                    continue;
                }
                // Under a projection, cells of one output row can map to different source rows, so
                // the row is re-read whenever r changes.
                if (r != sourceRow)
                {
                    DataLayerItem.LayerGetByteRow(layer, r, source);
                    sourceRow = r;
                }
                data[i] = source[c];
            }
        }
    }
}
