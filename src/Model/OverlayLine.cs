/*
 * A single segment from (x, y) to (x2, y2).
 */
namespace PRITAVIO.Model
{
    internal class OverlayLine
    {
        internal double x;
        internal double y;
        internal double x2;
        internal double y2;
    }
}
