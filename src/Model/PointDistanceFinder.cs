/*
 * Answers how far a position is from the nearest overlay point or segment, using a quadtree that
 * the queries themselves build lazily. The root is filled with AddPoint and AddLine. The first
 * RangeFromPoint call on a cell holding more than 10 items splits it into four children, and each
 * child takes the items in its padded domain. The query then descends into the child for the
 * position's quadrant. Bounds are stored as minX, minY, maxX, maxY.
 */
using System;
using System.Collections;



namespace PRITAVIO.Model
{
    internal class PointDistanceFinder
    {
        /// <summary>
        /// Orders the corners so that bounds[0] &lt;= bounds[2] and bounds[1] &lt;= bounds[3]; for
        /// example {10, 5, 0, 0} becomes {0, 0, 10, 5}. The caller's array is left unchanged.
        /// </summary>
        public PointDistanceFinder(double[] bounds)
        {
            this.bounds = new double[4];
            if (bounds[0] < bounds[2])
            {
                this.bounds[0] = bounds[0];
                this.bounds[2] = bounds[2];
            }
            else
            {
                this.bounds[2] = bounds[0];
                this.bounds[0] = bounds[2];
            }
            if (bounds[1] < bounds[3])
            {
                this.bounds[1] = bounds[1];
                this.bounds[3] = bounds[3];
                return;
            }
            this.bounds[3] = bounds[1];
            this.bounds[1] = bounds[3];
        }
        
        /// <summary>
        /// Used for child cells, whose bounds are already ordered; the array is kept as passed.
        /// </summary>
        public PointDistanceFinder(double[] bounds, int depth)
        {
            this.bounds = bounds;
            this.depth = depth;
        }
        
        public void AddPoint(OverlayPoint pt)
        {
            this.points.Add(pt);
        }
        
        public void AddLine(OverlayLine line)
        {
            this.lines.Add(line);
        }
        
        /// <summary>
        /// Accepts points up to 1.5 cell widths beyond each side, so for x bounds 0..10 it keeps
        /// anything from -15 to 25. Only points inside the half-open cell [min, max) on both axes
        /// raise countInZone, and that count decides whether a child cell is kept.
        /// </summary>
        public void AddPointIfInDomain(OverlayPoint pt)
        {
            bool insideX = false;
            bool insideY = false;
            if (pt.x < this.bounds[0] - 1.5 * (this.bounds[2] - this.bounds[0]))
            {
                return;
            }
            if (pt.x > this.bounds[2] + 1.5 * (this.bounds[2] - this.bounds[0]))
            {
                return;
            }
            if (pt.x >= this.bounds[0] && pt.x < this.bounds[2])
            {
                insideX = true;
            }
            if (pt.y < this.bounds[1] - 1.5 * (this.bounds[3] - this.bounds[1]))
            {
                return;
            }
            if (pt.y > this.bounds[3] + 1.5 * (this.bounds[3] - this.bounds[1]))
            {
                return;
            }
            if (pt.y >= this.bounds[1] && pt.y < this.bounds[3])
            {
                insideY = true;
            }
            this.points.Add(pt);
            if (insideX && insideY)
            {
                this.countInZone++;
            }
        }
        
        /// <summary>
        /// Drops a segment only when both ends lie beyond the same side of the padded range, on x
        /// or on y. A segment that spans the whole padded range is kept even though neither end is
        /// inside it. Value 1 marks an end below the padded minimum and value 2 one above the
        /// padded maximum.
        /// </summary>
        public void AddLineIfInDomain(OverlayLine l)
        {
            int startOutcode = 0;
            int endOutcode = 0;
            if (l.x < this.bounds[0] - 1.5 * (this.bounds[2] - this.bounds[0]))
            {
                startOutcode |= 1;
            }
            if (l.x2 < this.bounds[0] - 1.5 * (this.bounds[2] - this.bounds[0]))
            {
                endOutcode |= 1;
            }
            if (l.x > this.bounds[2] + 1.5 * (this.bounds[2] - this.bounds[0]))
            {
                startOutcode |= 2;
            }
            if (l.x2 > this.bounds[2] + 1.5 * (this.bounds[2] - this.bounds[0]))
            {
                endOutcode |= 2;
            }
            if ((endOutcode & startOutcode) != 0)
            {
                return;
            }
            startOutcode = 0;
            endOutcode = 0;
            if (l.y < this.bounds[1] - 1.5 * (this.bounds[3] - this.bounds[1]))
            {
                startOutcode |= 1;
            }
            if (l.y2 < this.bounds[1] - 1.5 * (this.bounds[3] - this.bounds[1]))
            {
                endOutcode |= 1;
            }
            if (l.y > this.bounds[3] + 1.5 * (this.bounds[3] - this.bounds[1]))
            {
                startOutcode |= 2;
            }
            if (l.y2 > this.bounds[3] + 1.5 * (this.bounds[3] - this.bounds[1]))
            {
                endOutcode |= 2;
            }
            if ((endOutcode & startOutcode) != 0)
            {
                return;
            }
            this.lines.Add(l);
            bool insideX = false;
            bool insideY = false;
            // countInZone rises when some endpoint's x and some endpoint's y fall inside the cell,
            // and these need not come from the same endpoint. A segment that crosses the cell with
            // both ends outside is kept but not counted.
            if (l.x >= this.bounds[0] && l.x < this.bounds[2] || (l.x2 >= this.bounds[0] && l.x2 < this.bounds[2]))
            {
                insideX = true;
            }
            if (l.y >= this.bounds[1] && l.y < this.bounds[3] || (l.y2 >= this.bounds[1] && l.y2 < this.bounds[3]))
            {
                insideY = true;
            }
            if (insideX && insideY)
            {
                this.countInZone++;
            }
        }

        /// <summary>
        /// Returns the distance to the nearest item held by the deepest non-empty cell on the path
        /// to (x, y). Cells hold only items from their padded domain, so items farther out than
        /// that margin are not considered.
        /// </summary>
        public double RangeFromPoint(double x, double y)
        {
            double midX = (this.bounds[0] + this.bounds[2]) / 2.0;
            double midY = (this.bounds[1] + this.bounds[3]) / 2.0;
            // Value 2 marks the upper half in y and value 1 the right half in x, matching the
            // child order lower-left, lower-right, upper-left, upper-right. For bounds 0,0,10,10
            // and the point (7, 2), the quadrant is 1.
            int quadrant = 0;
            // When the y extent does not increase, the upper-half test becomes y <= midY.
            if (this.bounds[1] < this.bounds[3])
            {
                if (y >= midY)
                {
                    quadrant += 2;
                }
            }
            else if (y <= midY)
            {
                quadrant += 2;
            }
            if (x >= midX)
            {
                quadrant++;
            }
            // A cell splits at most once, on the first query that finds more than 10 items in it,
            // and depth 20 caps the recursion. Children with nothing inside their own zone are set
            // to null, so queries that land in them use this cell's full lists instead.
            if (this.subquad == null && this.points.Count + this.lines.Count > 10 && this.depth < 20)
            {
                this.subquad = new PointDistanceFinder[4];
                this.subquad[0] = new PointDistanceFinder(new double[]{this.bounds[0], this.bounds[1], midX, midY}, this.depth + 1);
                this.subquad[1] = new PointDistanceFinder(new double[]{midX, this.bounds[1], this.bounds[2], midY}, this.depth + 1);
                this.subquad[2] = new PointDistanceFinder(new double[]{this.bounds[0], midY, midX, this.bounds[3]}, this.depth + 1);
                this.subquad[3] = new PointDistanceFinder(new double[]{midX, midY, this.bounds[2], this.bounds[3]}, this.depth + 1);
                // Each item is offered to all four children, so items near the midlines end up in
                // several of them.
                for (int i = 0; i < this.points.Count; i++)
                {
                    for (int j = 0; j < 4; j++)
                    {
                        this.subquad[j].AddPointIfInDomain((OverlayPoint)this.points[i]);
                    }
                }
                for (int i = 0; i < this.lines.Count; i++)
                {
                    for (int j = 0; j < 4; j++)
                    {
                        this.subquad[j].AddLineIfInDomain((OverlayLine)this.lines[i]);
                    }
                }
                for (int i = 0; i < 4; i++)
                {
                    if (this.subquad[i].countInZone == 0)
                    {
                        this.subquad[i] = null;
                    }
                }
            }
            if (this.subquad != null && this.subquad[quadrant] != null)
            {
                return this.subquad[quadrant].RangeFromPoint(x, y);
            }
            double nearestSq = 0.0;
            for (int i = 0; i < this.points.Count; i++)
            {
                OverlayPoint overlayPoint = (OverlayPoint)this.points[i];
                double distSq = (overlayPoint.x - x) * (overlayPoint.x - x) + (overlayPoint.y - y) * (overlayPoint.y - y);
                if (i == 0 || distSq < nearestSq)
                {
                    nearestSq = distSq;
                }
            }
            // When there are no points, the first segment seeds the minimum; otherwise nearestSq
            // already holds a point distance. If the cell is empty on both counts the result is 0.
            bool noPoints = this.points.Count == 0;
            for (int k = 0; k < this.lines.Count; k++)
            {
                OverlayLine overlayLine = (OverlayLine)this.lines[k];
                // along is the projection of (x, y) onto the segment as a fraction of its length,
                // with 0 at the start and 1 at (x2, y2). For segment (0,0)-(10,0) and the query
                // (4,3), along = 40/100 = 0.4, the foot is (4,0) and the distance is 3. The query
                // (-3,4) gives -0.3, so the distance is measured to the start point and is 5.
                double along = ((x - overlayLine.x) * (overlayLine.x2 - overlayLine.x) + (y - overlayLine.y) * (overlayLine.y2 - overlayLine.y)) / ((overlayLine.x2 - overlayLine.x) * (overlayLine.x2 - overlayLine.x) + (overlayLine.y2 - overlayLine.y) * (overlayLine.y2 - overlayLine.y));
                if (along >= 0.0 && along <= 1.0)
                {
                    double footX = overlayLine.x + along * (overlayLine.x2 - overlayLine.x);
                    double footY = overlayLine.y + along * (overlayLine.y2 - overlayLine.y);
                    double distSq = (footX - x) * (footX - x) + (footY - y) * (footY - y);
                    if (k == 0 && noPoints || distSq < nearestSq)
                    {
                        nearestSq = distSq;
                    }
                }
                else if (along < 0.0)
                {
                    double distSq = (overlayLine.x - x) * (overlayLine.x - x) + (overlayLine.y - y) * (overlayLine.y - y);
                    if (k == 0 && noPoints || distSq < nearestSq)
                    {
                        nearestSq = distSq;
                    }
                }
                else
                {
                    // This branch handles along > 1, and also a zero-length segment: there along
                    // is NaN and fails both earlier tests, so the distance is taken to (x2, y2).
                    double distSq = (overlayLine.x2 - x) * (overlayLine.x2 - x) + (overlayLine.y2 - y) * (overlayLine.y2 - y);
                    if (k == 0 && noPoints || distSq < nearestSq)
                    {
                        nearestSq = distSq;
                    }
                }
            }
            return Math.Sqrt(nearestSq);
        }


        private ArrayList points = new ArrayList();

        private ArrayList lines = new ArrayList();

        private double[] bounds;

        private PointDistanceFinder[] subquad;

        private int depth;

        private int countInZone;
    }
}
