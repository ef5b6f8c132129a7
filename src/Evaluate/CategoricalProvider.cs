using System.Collections.Generic;

namespace PRITAVIO.Evaluate
{
    /// <summary>
    /// Gives each category value (its integer part) the class that the layer's CategoricalMap
    /// assigns; a category missing from the map falls into class 1. NaN becomes 0, -9998 becomes
    /// 254 and -9999 becomes 255.
    /// </summary>
    public class CategoricalProvider : ClassifiedDataProvider
    {
        FloatDataProvider provider;
        int width;
        int binCount;
        Dictionary<int, byte> map;
        float[] fdata;

        public CategoricalProvider(DataLayerItem layer, FloatDataProvider provider, int width)
        {
            this.provider = provider;
            this.width = width;
            binCount = layer.BinCount;
            map = layer.CategoricalMap;
            fdata = new float[width];
        }

        public override int ClassCount()
        {
            return binCount;
        }

        public override void GetRow(int row, byte[] data)
        {
            provider.GetRow(row, fdata);
            for (int i = 0; i < width; i++)
            {
                float fv = fdata[i];
                byte cls;
                if (float.IsNaN(fv))
                    data[i] = 0;
                else if (fv == -9998f)
                    data[i] = 254;
                else if (fv == -9999f)
                    data[i] = 255;
                else if (map.TryGetValue((int)fv, out cls))
                    data[i] = cls;
                else
                    data[i] = 1;
            }
        }
    }
}
