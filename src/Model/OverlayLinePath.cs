/*
 * A polyline of count vertices, stored as interleaved x,y pairs.
 */
namespace PRITAVIO.Model
{
    internal class OverlayLinePath
    {
        internal double[] points;

        internal int count;
    }
}
