namespace PRITAVIO.Evaluate
{
    /// <summary>
    /// Linear map of minVal..maxVal onto 0..1. Values at or below minVal give 0 and values at or
    /// above maxVal give 1, then reverse turns v into 1 - v. NaN, -9998 and -9999 pass through.
    /// </summary>
    public class EvenNormalizeProvider : FloatDataProvider
    {
        FloatDataProvider provider;
        float minVal;
        float maxVal;
        bool reverse;

        public EvenNormalizeProvider(FloatDataProvider provider, float minVal, float maxVal, bool reverse)
        {
            this.provider = provider;
            this.minVal = minVal;
            this.maxVal = maxVal;
            this.reverse = reverse;
        }

        public override void GetRow(int row, float[] data)
        {
            provider.GetRow(row, data);
            for (int i = 0; i < data.Length; i++)
            {
                float fv = data[i];
                if (float.IsNaN(fv) || fv == -9998f || fv == -9999f)
                    continue;
                if (fv <= minVal) fv = 0;
                else if (fv >= maxVal) fv = 1;
                else fv = (fv - minVal) / (maxVal - minVal);
                data[i] = reverse ? 1f - fv : fv;
            }
        }
    }
}
