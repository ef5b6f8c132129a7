namespace PRITAVIO.Evaluate
{
    /// <summary>
    /// Gives each cell its class number as a value. Class 0 becomes NaN, 254 becomes -9998, and
    /// 255 or any class above binCount becomes -9999.
    /// </summary>
    public class ClassFloatProvider : FloatDataProvider
    {
        int binCount;
        int width;
        byte[] xrow;
        ClassifiedDataProvider provider;

        public ClassFloatProvider(int binCount, int width, ClassifiedDataProvider provider)
        {
            this.binCount = binCount;
            this.width = width;
            this.provider = provider;
            xrow = new byte[width];
        }

        public override void GetRow(int row, float[] data)
        {
            provider.GetRow(row, xrow);
            for (int i = 0; i < width; i++)
            {
                byte cls = xrow[i];
                if (cls == 0)
                    data[i] = float.NaN;
                else if (cls == 254)
                    data[i] = -9998f;
                else if (cls == 255 || cls > binCount)
                    data[i] = -9999f;
                else
                    data[i] = cls;
            }
        }
    }
}
