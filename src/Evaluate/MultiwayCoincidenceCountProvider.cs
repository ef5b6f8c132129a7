namespace PRITAVIO.Evaluate
{
    /// <summary>
    /// Class 1 + the number of layers whose class lies in its range, so ClassCount is the layer
    /// count + 1. Nodata cells of MultiwayContinuousMaskProvider become 0, 254 or 255.
    /// </summary>
    public class MultiwayCoincidenceCountProvider : ClassifiedDataProvider
    {
        MultiwayContinuousMaskProvider counts;
        int classCount;
        int width;
        float[] fdata;

        public MultiwayCoincidenceCountProvider(ClassifiedDataProvider[] data, MultiMapItem[] mapping, int width)
        {
            counts = new MultiwayContinuousMaskProvider(data, mapping, width);
            classCount = data.Length + 1;
            this.width = width;
            fdata = new float[width];
        }

        public override int ClassCount()
        {
            return classCount;
        }

        public override void GetRow(int row, byte[] data)
        {
            counts.GetRow(row, fdata);
            for (int i = 0; i < width; i++)
            {
                float fv = fdata[i];
                if (float.IsNaN(fv))
                    data[i] = 0;
                else if (fv == -9998f)
                    data[i] = 254;
                else if (fv == -9999f)
                    data[i] = 255;
                else
                    data[i] = (byte)(1 + fv);
            }
        }
    }
}
