namespace PRITAVIO.Evaluate
{
    /// <summary>
    /// 1 where every layer's class lies in its range (or, with matchAny, at least one does),
    /// otherwise 0; a layer with no class there does not match. Nodata cells follow
    /// MultiwayContinuousMaskProvider.
    /// </summary>
    public class MultiwayMaskProvider : FloatDataProvider
    {
        MultiwayContinuousMaskProvider counts;
        bool matchAny;
        int layerCount;
        int width;

        public MultiwayMaskProvider(ClassifiedDataProvider[] data, MultiMapItem[] mapping, bool matchAny, int width)
        {
            counts = new MultiwayContinuousMaskProvider(data, mapping, width);
            this.matchAny = matchAny;
            layerCount = data.Length;
            this.width = width;
        }

        public override void GetRow(int row, float[] data)
        {
            counts.GetRow(row, data);
            for (int i = 0; i < width; i++)
            {
                float count = data[i];
                if (float.IsNaN(count) || count == -9998f || count == -9999f)
                    continue;
                data[i] = (matchAny ? count >= 1 : count == layerCount) ? 1f : 0f;
            }
        }
    }
}
