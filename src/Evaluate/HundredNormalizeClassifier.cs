/*
 * Turns each row of floats from the wrapped provider into class bytes. The special values are
 * checked first, and everything else is clamped into 1..100. One float buffer the width of the
 * grid is reused for every row.
 */
using System;

namespace PRITAVIO.Evaluate
{
    /// <summary>
    /// Buckets values in 0..1 into classes 1..100, as TenNormalizeClassifier does into ten: 0.5
    /// gives 51 and 1 gives 100. NaN becomes 0, -9998 becomes 254 and -9999 becomes 255.
    /// </summary>
    public class HundredNormalizeClassifier : ClassifiedDataProvider
    {
        FloatDataProvider provider;
        int width;
        float[] fdata;

        public HundredNormalizeClassifier(FloatDataProvider provider, int width)
        {
            this.provider = provider;
            this.width = width;
            this.fdata = new float[width];
        }

        public override int ClassCount()
        {
            return 100;
        }

        public override void GetRow(int row, byte[] data)
        {
            provider.GetRow(row, fdata);
            for (int i = 0; i < width; i++)
            {
                float fv = fdata[i];
                // The order of tests matters: NaN and the two negative codes come before the
                // clamp, otherwise -9998 and -9999 would fall into class 1. Example: 0.234 gives
                // floor(1 + 23.4) = 24, and 0.999 gives floor(100.9) = 100.
                if (float.IsNaN(fv))
                    data[i] = 0;
                else if (fv == -9998f)
                    data[i] = 254;
                else if (fv == -9999f)
                    data[i] = 255;
                else if (fv <= 0)
                    data[i] = 1;
                else if (fv >= 1)
                    data[i] = 100;
                else
                    data[i] = (byte)Math.Floor(1d + fv * 100f);
            }
        }
    }
}
