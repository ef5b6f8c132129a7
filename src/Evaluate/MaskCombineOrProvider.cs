/*
 * Unions masks row by row. The output starts at 0, and each input sets 1 wherever it reads
 * non-zero. Inputs share one scratch row and are read on demand for each requested row.
 */
using System.Collections;

namespace PRITAVIO.Evaluate
{
    /// <summary>
    /// 1 where any mask (a ClassifiedDataProvider in the list) is non-zero, otherwise 0.
    /// </summary>
    public class MaskCombineOrProvider : ClassifiedDataProvider
    {
        ArrayList inputs;
        int width;
        byte[] xrow;

        public MaskCombineOrProvider(ArrayList inputs, int width, int height)
        {
            this.inputs = inputs;
            this.width = width;
            xrow = new byte[width];
        }

        public override int ClassCount()
        {
            return 1;
        }

        public override void GetRow(int row, byte[] data)
        {
            // With an empty input list, every cell stays 0.
            for (int i = 0; i < width; i++)
                data[i] = 0;
            foreach (ClassifiedDataProvider input in inputs)
            {
                input.GetRow(row, xrow);
                for (int i = 0; i < width; i++)
                {
                    if (xrow[i] != 0)
                        data[i] = 1;
                }
            }
        }
    }
}
