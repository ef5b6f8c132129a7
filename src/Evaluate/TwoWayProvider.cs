/*
 * Combines two classified rows cell by cell through a 2-D lookup table into a new class code. The
 * x class picks the table's first index and the y class its second. ClassCount reports the count
 * given to the constructor. xrow and yrow are reused buffers for the two axes' rows.
 */
namespace PRITAVIO.Evaluate
{
    public class TwoWayProvider : ClassifiedDataProvider
    {
        int width;
        int classCount;
        byte[] xrow;
        byte[] yrow;
        ClassifiedDataProvider xaxis;
        ClassifiedDataProvider yaxis;
        int[,] map;

        int xClassCount;
        int yClassCount;

        public TwoWayProvider(int classCount,
            ClassifiedDataProvider xaxis, ClassifiedDataProvider yaxis,
            int[,] map, int width, int height)
        {
            this.width = width;
           
            this.xrow = new byte[width];
            this.yrow = new byte[width];
            this.xaxis = xaxis;
            this.yaxis = yaxis;
            this.map = map;
            this.classCount = classCount;
            xClassCount = xaxis.ClassCount();
            yClassCount = yaxis.ClassCount();
        }

        public override int ClassCount()
        {
            return classCount;
        }

        public override void GetRow(int row, byte[] data)
        {
            xaxis.GetRow(row, xrow);
            yaxis.GetRow(row, yrow);
            for (int i = 0; i < width; i++)
            {
                byte xclass = xrow[i];
                byte yclass = yrow[i];
                // A pair is looked up only if both classes are 1..ClassCount and the indices fall
                // inside the table. The y index is flipped: with 5 y classes, class 5 uses column
                // 0 and class 1 uses column 4. Otherwise 255 on either axis wins over 254, and
                // everything else, including 0, becomes 0.
                if (xclass > 0 && xclass <= xClassCount 
                    && xclass - 1 <= map.GetUpperBound(0)
                    && yclass > 0 && yclass <= yClassCount 
                    && yClassCount - yclass <= map.GetUpperBound(1))
                {
                    data[i] = (byte)map[xclass - 1, yClassCount - yclass];
                }
                else if (xclass == 255
                    || yclass == 255)
                {
                    data[i] = 255;
                }
                else if (xclass == 254 
                    || yclass == 254)
                {
                    data[i] = 254;
                }
                else
                {
                    data[i] = 0;
                }
            }
        }
    }
}
