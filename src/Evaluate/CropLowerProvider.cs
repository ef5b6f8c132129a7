namespace PRITAVIO.Evaluate
{
    /// <summary>
    /// TruncateData raises values below the bound to the bound; DiscardData turns values at or
    /// below it into NaN; None leaves them. NaN, -9998 and -9999 pass through.
    /// </summary>
    public class CropLowerProvider : FloatDataProvider
    {
        FloatDataProvider provider;
        float bound;
        CropMode mode;

        public CropLowerProvider(FloatDataProvider provider, float bound, CropMode mode)
        {
            this.provider = provider;
            this.bound = bound;
            this.mode = mode;
        }

        public override void GetRow(int row, float[] data)
        {
            provider.GetRow(row, data);
            for (int i = 0; i < data.Length; i++)
            {
                float fv = data[i];
                if (float.IsNaN(fv) || fv == -9998f || fv == -9999f)
                    continue;
                if (mode == CropMode.TruncateData && fv < bound)
                    data[i] = bound;
                else if (mode == CropMode.DiscardData && fv <= bound)
                    data[i] = float.NaN;
            }
        }
    }
}
