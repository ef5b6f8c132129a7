namespace PRITAVIO.Evaluate
{
    /// <summary>
    /// Counts, cell by cell, the layers whose class lies in their MultiMapItem range: MinValue up
    /// to but not including MaxValue, the ticks either side of the classes on the multi-way chart.
    /// A cell where no layer has a class (1..253) is nodata: -9999 if any layer gave 255, else
    /// -9998 if any gave 254, else NaN. A null layer has no class anywhere.
    /// </summary>
    public class MultiwayContinuousMaskProvider : FloatDataProvider
    {
        ClassifiedDataProvider[] data;
        MultiMapItem[] mapping;
        int width;
        byte[][] rows;

        public MultiwayContinuousMaskProvider(ClassifiedDataProvider[] data, MultiMapItem[] mapping, int width)
        {
            this.data = data;
            this.mapping = mapping;
            this.width = width;
            rows = new byte[data.Length][];
            for (int k = 0; k < data.Length; k++)
                rows[k] = new byte[width];
        }

        public override void GetRow(int row, float[] values)
        {
            for (int k = 0; k < data.Length; k++)
            {
                if (data[k] != null)
                    data[k].GetRow(row, rows[k]);
            }
            for (int i = 0; i < width; i++)
            {
                int count = 0;
                bool hasClass = false;
                float nodata = float.NaN;
                for (int k = 0; k < data.Length; k++)
                {
                    byte cls = rows[k][i];
                    if (cls == 255)
                        nodata = -9999f;
                    else if (cls == 254)
                    {
                        if (nodata != -9999f)
                            nodata = -9998f;
                    }
                    else if (cls != 0)
                    {
                        hasClass = true;
                        if (cls >= mapping[k].MinValue && cls < mapping[k].MaxValue)
                            count++;
                    }
                }
                values[i] = hasClass ? count : nodata;
            }
        }
    }
}
