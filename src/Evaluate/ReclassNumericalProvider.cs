/*
 * Converts a byte class row into float weights. Code 0 becomes NaN, 255 becomes -9999 and 254
 * becomes -9998. Any other class gets its weight, or -9999 if it has none. xrow is a reused buffer
 * for the wrapped provider's row.
 */
using System.Collections.Generic;

namespace PRITAVIO.Evaluate
{
    public class ReclassNumericalProvider : FloatDataProvider
    {
        Dictionary<byte, float> weights;
        ClassifiedDataProvider provider;
        int width;
        byte[] xrow;

        /// <summary>
        /// Copies the layer's AppliedCategoryWeights into a new byte-keyed dictionary, casting each
        /// key to byte. Later changes to the layer do not reach this provider.
        /// </summary>
        public ReclassNumericalProvider(DataLayerItem layer, ClassifiedDataProvider provider, int width)
        {
            this.provider = provider;

            weights = new Dictionary<byte, float>();
            foreach (KeyValuePair<int, float> pair in layer.AppliedCategoryWeights)
            {
                weights[(byte)pair.Key] = pair.Value;
            }
            this.width = width;
            xrow = new byte[width];
        }

        /// <summary>
        /// Uses the caller's dictionary directly, so changes the caller makes to it are seen on
        /// later rows.
        /// </summary>
        public ReclassNumericalProvider(ClassifiedDataProvider provider, 
            Dictionary<byte, float> weights, int width)
        {
            this.provider = provider;
            this.weights = weights;
            this.width = width;
            xrow = new byte[width];
        }
        
        public override void GetRow(int row, float[] data)
        {
            provider.GetRow(row, xrow);
            for (int i = 0; i < width; i++)
            {
                byte cls = xrow[i];
                if (cls == 0)
                {
                    data[i] = float.NaN;
                }
                else if (cls == 255)
                {
                    data[i] = -9999f;
                }
                else if (cls == 254)
                {
                    data[i] = -9998f;
                }
                else
                {
                    if (weights.ContainsKey(cls))
                        data[i] = weights[cls];
                    else
                    {
                        data[i] = -9999f;
                    }
                }
            }
            
        }
    }
}
