namespace PRITAVIO.Evaluate
{
    /// <summary>
    /// TruncateData lowers values above the bound to the bound; DiscardData turns values above it
    /// into NaN; None leaves them. NaN, -9998 and -9999 pass through.
    /// </summary>
    public class CropUpperProvider : FloatDataProvider
    {
        FloatDataProvider provider;
        float bound;
        CropMode mode;

        public CropUpperProvider(FloatDataProvider provider, float bound, CropMode mode)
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
                if (fv > bound && mode == CropMode.TruncateData)
                    data[i] = bound;
                else if (fv > bound && mode == CropMode.DiscardData)
                    data[i] = float.NaN;
            }
        }
    }
}
