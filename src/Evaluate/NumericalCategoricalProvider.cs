/*
 * Turns a numeric row of class values into category weights taken from the layer's
 * AppliedCategoryWeights. The dictionary is read again on every GetRow call. Each value is
 * truncated to int and looked up. NaN and -9998 pass through unchanged, -9999 stays -9999, and
 * classes with no weight become -9999. Only the first width cells are rewritten.
 */
using System.Collections.Generic;

namespace PRITAVIO.Evaluate
{
    public class NumericalCategoricalProvider : FloatDataProvider
    {
        DataLayerItem layer;
        FloatDataProvider provider;
        int width;

        public NumericalCategoricalProvider(DataLayerItem layer, FloatDataProvider provider, int width)
        {
            this.provider = provider;
            this.layer = layer;
            this.width = width;
        }

        
        public override void GetRow(int row, float[] data)
        {
            Dictionary<int, float> weights = layer.AppliedCategoryWeights;
            
            provider.GetRow(row, data);
            for (int i = 0; i < width; i++)
            {
                float v = data[i];
                if (float.IsNaN(v) || v == -9998f) continue;
                else if (v == -9999f)
                {
                    data[i] = -9999f;
                }
                else
                {
                    int cls = (int)v;
                    if (weights.ContainsKey(cls))
                    {
                        data[i] = weights[cls];
                    }
                    else
                    {
                        data[i] = -9999f;
                    }
                }
            }
            
        }
    }
}
