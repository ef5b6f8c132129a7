namespace PRITAVIO.Evaluate
{
    /// <summary>
    /// Classes a layer's values at its ClassifySplits: below the first split is class 1, and a
    /// value equal to a split starts the next class. With reverse, class k becomes
    /// BinCount + 1 - k. NaN becomes 0, -9998 becomes 254 and -9999 becomes 255.
    /// </summary>
    public class ClassificationProvider : ClassifiedDataProvider
    {
        FloatDataProvider provider;
        int width;
        bool reverse;
        int binCount;
        float[] splits;
        float[] fdata;

        public ClassificationProvider(DataLayerItem layer, FloatDataProvider provider, int width, bool reverse)
        {
            this.provider = provider;
            this.width = width;
            this.reverse = reverse;
            binCount = layer.BinCount;
            splits = layer.ClassifySplits ?? new float[0];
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
                if (float.IsNaN(fv))
                {
                    data[i] = 0;
                }
                else if (fv == -9998f)
                {
                    data[i] = 254;
                }
                else if (fv == -9999f)
                {
                    data[i] = 255;
                }
                else
                {
                    int cls = 1;
                    while (cls <= splits.Length && fv >= splits[cls - 1])
                        cls++;
                    data[i] = (byte)(reverse ? binCount + 1 - cls : cls);
                }
            }
        }
    }
}
