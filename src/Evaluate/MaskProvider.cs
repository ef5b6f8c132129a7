/*
 * Builds a 0/1 mask by comparing each float from the wrapped provider with every chosen index, one
 * row at a time.
 */
using System.Collections;

namespace PRITAVIO.Evaluate
{
    /// <summary>
    /// 1 where the mask layer's value is one of the chosen mask indices (boxed ints), 0 elsewhere,
    /// NaN included.
    /// </summary>
    public class MaskProvider : ClassifiedDataProvider
    {
        FloatDataProvider provider;
        int width;
        float[] indices;
        float[] fdata;

        public MaskProvider(FloatDataProvider provider, int width, ArrayList indices)
        {
            this.provider = provider;
            this.width = width;
            // Each entry must be a boxed int; it is unboxed as int and widened to float, so
            // whole-number values compare exactly against the layer's floats.
            this.indices = new float[indices.Count];
            for (int k = 0; k < indices.Count; k++)
                this.indices[k] = (int)indices[k];
            fdata = new float[width];
        }

        public override int ClassCount()
        {
            return 1;
        }

        public override void GetRow(int row, byte[] data)
        {
            provider.GetRow(row, fdata);
            for (int i = 0; i < width; i++)
            {
                data[i] = 0;
                // NaN equals no index, so NaN cells stay 0. The loop continues after a match,
                // which only sets 1 again.
                foreach (float index in indices)
                {
                    if (fdata[i] == index)
                        data[i] = 1;
                }
            }
        }
    }
}
