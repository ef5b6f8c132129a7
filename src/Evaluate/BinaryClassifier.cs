/*
 * Turns each float row of the wrapped provider into class bytes, refilling one float buffer of the
 * given width on every call.
 */
namespace PRITAVIO.Evaluate
{
    /// <summary>
    /// Two classes from a 0/1 mask: 0.5 and above is class 2 (in), below is class 1 (out). NaN
    /// becomes 0, -9998 becomes 254 and -9999 becomes 255.
    /// </summary>
    public class BinaryClassifier : ClassifiedDataProvider
    {
        FloatDataProvider provider;
        int width;
        /// <summary>
        /// Holds one row from the provider; both it and the caller's byte array must have at least
        /// width entries.
        /// </summary>
        float[] fdata;

        public BinaryClassifier(FloatDataProvider provider, int width)
        {
            this.provider = provider;
            this.width = width;
            fdata = new float[width];
        }

        public override int ClassCount()
        {
            return 2;
        }

        public override void GetRow(int row, byte[] data)
        {
            provider.GetRow(row, fdata);
            for (int i = 0; i < width; i++)
            {
                float fv = fdata[i];
                // NaN must be caught first, since NaN >= 0.5f is false and would otherwise become
                // class 1; for example, 0.5 gives 2 and 0.49 gives 1.
                if (float.IsNaN(fv))
                    data[i] = 0;
                else if (fv == -9998f)
                    data[i] = 254;
                else if (fv == -9999f)
                    data[i] = 255;
                else
                    data[i] = (byte)(fv >= 0.5f ? 2 : 1);
            }
        }
    }
}
