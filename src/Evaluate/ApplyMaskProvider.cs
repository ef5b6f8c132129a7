namespace PRITAVIO.Evaluate
{
    /// <summary>
    /// Gives maskValue to every cell that has a value where the mask is 0. NaN cells stay NaN.
    /// </summary>
    public class ApplyMaskProvider : FloatDataProvider
    {
        FloatDataProvider provider;
        ClassifiedDataProvider mask;
        int width;
        float maskValue;
        byte[] maskRow;

        public ApplyMaskProvider(FloatDataProvider provider, ClassifiedDataProvider mask, int width, float maskValue)
        {
            this.provider = provider;
            this.mask = mask;
            this.width = width;
            this.maskValue = maskValue;
            maskRow = new byte[width];
        }

        public override void GetRow(int row, float[] data)
        {
            provider.GetRow(row, data);
            mask.GetRow(row, maskRow);
            for (int i = 0; i < width; i++)
            {
                if (maskRow[i] == 0 && !float.IsNaN(data[i]))
                    data[i] = maskValue;
            }
        }
    }
}
