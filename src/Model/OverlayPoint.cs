/*
 * A labelled overlay point whose comparison is reversed, so sorting puts the largest data value
 * first: data 5 compared with 3 returns -1.
 */
using System;

namespace PRITAVIO.Model
{
    internal class OverlayPoint : IComparable
    {
        public int CompareTo(object obj)
        {
            OverlayPoint overlayPoint = (OverlayPoint)obj;
            if (this.data < overlayPoint.data)
            {
                return 1;
            }
            if (this.data > overlayPoint.data)
            {
                return -1;
            }
            return 0;
        }
        
        internal double x;

        internal double y;

        internal double data;

        internal string name;
    }
}
