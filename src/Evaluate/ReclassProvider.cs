/*
 * Remaps classified byte codes through a byte-to-byte table. The special codes 0, 254 and 255 pass
 * through untouched. Codes found in the table are replaced, and any other code becomes 1. The
 * class count reported is the stored binCount, not a value derived from the table. Example: with
 * map {3→2}, a 3 becomes 2 and a 7 becomes 1.
 */
using System.Collections.Generic;

namespace PRITAVIO.Evaluate
{
    public class ReclassProvider : ClassifiedDataProvider
    {
        int width;
        int binCount;
        byte[] xrow;

        ClassifiedDataProvider provider;

        Dictionary<byte, byte> map;

        public ReclassProvider(DataLayerItem layer, ClassifiedDataProvider provider, int width)
        {
            // The layer's CategoricalMap keys are cast to byte when copied into map.
            this.binCount = layer.BinCount;
            this.map = new Dictionary<byte, byte>();
            foreach (int i in layer.CategoricalMap.Keys)
            {
                byte newCode = layer.CategoricalMap[i];
                map[(byte)i] = newCode;
            }
            this.xrow = new byte[width];
            this.provider = provider;
            this.width = width;
        }

        public ReclassProvider(ClassifiedDataProvider provider, Dictionary<byte, byte> map,
            int width, int binCount)
        {
            this.binCount = binCount;
            this.map = map;
            this.xrow = new byte[width];
            this.provider = provider;
            this.width = width;
        }

        public override int ClassCount()
        {
            return binCount;
        }

        public override void GetRow(int row, byte[] data)
        {
            provider.GetRow(row, xrow);
            for (int i = 0; i < width; i++)
            {
                byte cls = xrow[i];

                // Special codes are checked before the table, so a map entry for 0, 254 or 255 is
                // never used.
                if (cls == 255)
                {
                    data[i] = 255;
                }
                else if (cls == 254)
                {
                    data[i] = 254;
                }
                else if (cls == 0)
                {
                    data[i] = 0;
                }
                else if (this.map.ContainsKey(cls))
                {
                    byte newCode = map[cls];
                    data[i] = newCode;
                }
                else
                {
                    data[i] = 1;
                }
            }
        }
    }
}
