using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Imaging.CustomAnnotations
{
#pragma warning disable IDE0130 // Namespace does not match folder structure
    public static class MergeOverlappingRect
#pragma warning restore IDE0130 // Namespace does not match folder structure
    {
        public const float Epsilon = 1e-06f;
        /// <summary>
        /// Records on which side of an edge the rectangle's interior lies. Lesser is used for top
        /// and right edges; Greater is used for bottom and left edges.
        /// </summary>
        enum FillDirection
        {
            Lesser,
            Greater,
        }
        struct Interval
        {
            internal float Position; // The sweep-line Y for fictional vertical intervals, or YStart==YStop for horizontal intervals.
            internal float Start; // The smaller range endpoint on the other axis: X for horizontals and Y for verticals.
            internal float End; // The larger range endpoint on the other axis: X for horizontals and Y for verticals.
            internal FillDirection FillDirection; // For polygon side comparisions. Lesser if the other unpainted region is lower, else Greater.
        }
        private class FloatComparer : IComparer<float>
        {
            public int Compare(float x, float y) => LenientCompareFloat(x, y);
        }

        private class PointComparer : IComparer<PointF>
        {
            public int Compare(PointF point0, PointF point1) => LenientComparePoint(point0, point1);
        }
        /// <summary>
        /// Orders intervals by Start and then by End. Position is ignored, so two intervals on
        /// different lines with the same range compare as equal and a SortedSet keeps only one of
        /// them.
        /// </summary>
        private class IntervalStartComparer : IComparer<Interval>
        {
            public int Compare(Interval interval0, Interval interval1)
            {
                int compare = LenientCompareFloat(interval0.Start, interval1.Start);
                if (compare == 0)
                    compare = LenientCompareFloat(interval0.End, interval1.End);
                return compare;
            }
        }

        #region Merging Rectangles
        /// <remarks>A list of rectangles may not have any overlapping line, so we don't need to worry about rectangles contained in other rectangles.</remarks>
        public static IList<PointF> MergeRectangles(IList<RectangleF> rectangles)
        {
            (List<Interval> horizontalIntervals, List<Interval> verticalIntervals) = GetRectangleEdges(rectangles);
            VerticallyOrderedHorizontals verticallyOrderedHorizontals = new VerticallyOrderedHorizontals();
            foreach (Interval vertEdge in horizontalIntervals)
                verticallyOrderedHorizontals.Add(vertEdge);

            VerticallyOrderedVerticals verticallyOrderedVerticals = new VerticallyOrderedVerticals();
            foreach (Interval horizEdge in verticalIntervals)
                verticallyOrderedVerticals.Add(horizEdge);

            // Vertical edges go into the Position-keyed index. This lets the same side-tracing
            // routine sweep across X, with the axes swapped.
            VerticallyOrderedHorizontals laterallyOrderedVerticals = new VerticallyOrderedHorizontals();
            foreach (Interval horizEdge in verticalIntervals)
                laterallyOrderedVerticals.Add(horizEdge);

            VerticallyOrderedVerticals laterallyOrderedHorizontals = new VerticallyOrderedVerticals();
            foreach (Interval vertEdge in horizontalIntervals)
                laterallyOrderedHorizontals.Add(vertEdge);
            return TracePolygon(verticallyOrderedHorizontals, verticallyOrderedVerticals, laterallyOrderedVerticals, laterallyOrderedHorizontals);
        }
        /// <summary>
        /// Groups intervals by Position, in ascending tolerant order. Each group tracks the
        /// interval with the smallest Start and the one with the largest End. These give the outer
        /// extent of the edges on that line.
        /// </summary>
        private class VerticallyOrderedHorizontals
        {
            internal class IntervalSet
            {
                internal float Position = float.NaN;
                internal Interval Min;
                internal Interval Max;
                internal readonly SortedSet<Interval> Intervals = new SortedSet<Interval>(new IntervalStartComparer());
            }

            /// <summary>
            /// A later interval with an equal Start and End replaces nothing, because the SortedSet
            /// below rejects it as a duplicate under IntervalStartComparer.
            /// </summary>
            internal void Add(Interval interval)
            {
                if (verticallySorted.TryGetValue(interval.Position, out var intervalSet))
                {
                    if (intervalSet.Min.Start > interval.Start)
                        intervalSet.Min = interval;
                    if (intervalSet.Max.End < interval.End)
                        intervalSet.Max = interval;
                }
                else
                {
                    intervalSet = new IntervalSet
                    {
                        Position = interval.Position,
                        Min = interval,
                        Max = interval,
                    };
                    verticallySorted.Add(interval.Position, intervalSet);
                }
                intervalSet.Intervals.Add(interval);
            }

            internal int Count => verticallySorted.Count;

            internal IEnumerable<IntervalSet> GetEdgeSets()
            {
                foreach (var intervalSet in verticallySorted.Values)
                    yield return intervalSet;
            }

            readonly SortedDictionary<float, IntervalSet> verticallySorted = new SortedDictionary<float, IntervalSet>(new FloatComparer());
        }
        /// <summary>
        /// Groups intervals by Start, not by Position. FindByStart then returns every edge that
        /// begins at a given sweep coordinate.
        /// </summary>
        private class VerticallyOrderedVerticals
        {
            internal class IntervalSet
            {
                internal float MinStart;
                internal float MaxEnd;
                internal readonly List<Interval> Intervals = new List<Interval>();
            }
            /// <summary>
            /// When the group already exists, only MaxEnd can grow, since the key is already the
            /// Start. Every interval is kept in the list, duplicates included.
            /// </summary>
            internal void Add(Interval interval)
            {
                if (verticallySorted.TryGetValue(interval.Start, out var intervalSet))
                {
                    intervalSet.MinStart = Math.Min(intervalSet.MinStart, interval.Start);
                    intervalSet.MaxEnd = Math.Max(intervalSet.MaxEnd, interval.End);
                }
                else
                {
                    intervalSet = new IntervalSet
                    {
                        MinStart = interval.Start,
                        MaxEnd = interval.End,
                    };
                    verticallySorted.Add(interval.Start, intervalSet);
                }
                intervalSet.Intervals.Add(interval);
            }
            /// <summary>
            /// Returns null when no interval starts at the given coordinate within Epsilon.
            /// </summary>
            internal IntervalSet FindByStart(float start)
            {
                return verticallySorted.TryGetValue(start, out var intervalSet) ? intervalSet : null;
            }
            internal int Count => verticallySorted.Count;

            internal IEnumerable<IntervalSet> GetEdgeSets()
            {
                foreach (var intervalSet in verticallySorted.Values)
                    yield return intervalSet;
            }

            readonly SortedDictionary<float, IntervalSet> verticallySorted = new SortedDictionary<float, IntervalSet>(new FloatComparer());
        }

        /// <summary>
        /// Collects all four edges of every rectangle. An empty input list gives empty edge lists.
        /// </summary>
        private static (List<Interval> horzIntervals, List<Interval> vertIntervals) GetRectangleEdges(IList<RectangleF> rectangles)
        {
            int capacity = rectangles.Count * 2;
            List<Interval> horzIntervals = new List<Interval>(capacity); // Flatt edges, along the horizontal axis (sharing the vertical Y-cooridnate.
            List<Interval> vertIntervals = new List<Interval>(capacity); // Flatt edges, along the vertical axis (sharing the horizontal X-cooridnate.
            foreach (RectangleF rect0 in rectangles)
            {
                (var horizInterval, var vertInterval) = GetRectangleEdges(rect0);
                foreach (var interval in horizInterval)
                    horzIntervals.Add(interval);
                foreach (var interval in vertInterval)
                    vertIntervals.Add(interval);
            }
            horzIntervals.Sort(new IntervalStartComparer());
            vertIntervals.Sort(new IntervalStartComparer());

            return (horzIntervals, vertIntervals);
        }

        /// <summary>
        /// Edges are built from Left/Top/Right/Bottom, so a rectangle with negative width or height
        /// still yields Start &lt;= End after the reorder in the converters.
        /// </summary>
        static (Interval[] horizInterval, Interval[] vertInterval) GetRectangleEdges(RectangleF rect0)
        {
            PointF topLeft = new PointF(rect0.Left, rect0.Top);
            PointF bottomLeft = new PointF(rect0.Left, rect0.Bottom);
            PointF topRight = new PointF(rect0.Right, rect0.Top);
            PointF bottomRight = new PointF(rect0.Right, rect0.Bottom);
            var horizInterval = new Interval[2] { ConvertToHorizontalInterval(topLeft, topRight, FillDirection.Lesser), ConvertToHorizontalInterval(bottomLeft, bottomRight, FillDirection.Greater) };
            var vertInterval = new Interval[2] { ConvertToVerticalInterval(topLeft, bottomLeft, FillDirection.Greater), ConvertToVerticalInterval(topRight, bottomRight, FillDirection.Lesser) };
            return (horizInterval, vertInterval);
        }

        /// <summary>
        /// Throws if the two vertices differ in Y by Epsilon or more. Start is always the smaller
        /// X.
        /// </summary>
        static Interval ConvertToHorizontalInterval(PointF vertex0, PointF vertex1, FillDirection fillDirection)
        {
            if (LenientCompareFloat(vertex0.Y, vertex1.Y) != 0)
                throw new ArgumentOutOfRangeException();
            PointF startVertex = vertex0.X <= vertex1.X ? vertex0 : vertex1;
            PointF endVertex = vertex0.X <= vertex1.X ? vertex1 : vertex0;
            return new Interval { Start = startVertex.X, End = endVertex.X, Position = vertex0.Y, FillDirection = fillDirection, };
        }

        /// <summary>
        /// Throws if the two vertices differ in X by Epsilon or more. Start is always the smaller
        /// Y.
        /// </summary>
        static Interval ConvertToVerticalInterval(PointF vertex0, PointF vertex1, FillDirection fillDirection)
        {
            if (LenientCompareFloat(vertex0.X, vertex1.X) != 0)
                throw new ArgumentOutOfRangeException();
            PointF startVertex = vertex0.Y <= vertex1.Y ? vertex0 : vertex1;
            PointF endVertex = vertex0.Y <= vertex1.Y ? vertex1 : vertex0;
            return new Interval { Start = startVertex.Y, End = endVertex.Y, Position = vertex0.X, FillDirection = fillDirection, };
        }

        /// <summary>
        /// Mark points not on rectangle start vertex, so that we will not see rectangles of 0 width/height.
        /// </summary>
        const float SeekingX = float.NaN;

        /// <summary>
        /// The first pass sweeps along X and produces the left and right outlines in swapped
        /// coordinates. These are swapped back to (x, y) and kept only as reference edges. The
        /// second pass sweeps along Y and produces the actual vertex list.
        /// </summary>
        static List<PointF> TracePolygon(VerticallyOrderedHorizontals verticallyOrderedHorizontals, VerticallyOrderedVerticals verticallyOrderedVerticals, VerticallyOrderedHorizontals laterallyOrderedVerticals, VerticallyOrderedVerticals laterallyOrderedHorizontals)
        {
            // Approach: For each sweep line from leftMost to rightMost, find the relevant top-most edge that intersects the sweep line.
            (List<PointF> leftEdges, List<PointF> rightEdges) = HelpTracePolygonSide(laterallyOrderedVerticals, laterallyOrderedHorizontals);
            // The reversal makes the first-pass left outline run in the opposite direction from
            // the right one, matching how the second-pass bottom outline is reversed below.
            leftEdges.Reverse();
            var topEdges = leftEdges.Select(pt => new PointF(pt.Y, pt.X)).ToList();
            var bottomEdges = rightEdges.Select(pt => new PointF(pt.Y, pt.X)).ToList();

            (List<PointF> topEdges0, List<PointF> bottomEdges0) = HelpTracePolygonSide(verticallyOrderedHorizontals, verticallyOrderedVerticals);
            // The top outline runs forward and the bottom runs backward, so concatenating them
            // gives one closed ring: down one side and back up the other.
            bottomEdges0.Reverse();

            var vert = new List<PointF>(topEdges0.Concat(bottomEdges0));
            return FixTopAndBottom(vert, topEdges, bottomEdges);
        }

        /// <summary>
        /// Sweeps the lines of the Position-keyed index in ascending order. For each line it adds
        /// the leftmost and rightmost extent to the two outline lists, widened by any vertical
        /// edges still spanning the line.
        /// </summary>
        static (List<PointF> leftEdges, List<PointF> rightEdges) HelpTracePolygonSide(VerticallyOrderedHorizontals verticallyOrderedHorizontals, VerticallyOrderedVerticals verticalEdgeStarts)
        {
            // Approach: For each sweep line from leftMost to rightMost, find the relevant top-most edge that intersects the sweep line.
            int hypotheticalCapacity = verticallyOrderedHorizontals.Count * 2;
            var leftEdges = new List<PointF>(hypotheticalCapacity);
            var rightEdges = new List<PointF>(hypotheticalCapacity);

            // The sweep-line will gradually intersect taller intervals, each with its own start (X) and range (Y). Track these.
            var currentSweepInterval = new SortedDictionary<float, Interval>();
            // These hold the previous line's extreme intervals. They are only consulted when no
            // vertical edge spans the gap between two consecutive lines.
            Interval lastMinY = default, lastMaxY = default; // Retain the previous but different one for use in seeking desperate X.
            float firstLeft = float.NaN, firstRight = float.NaN, firstY = float.NaN;
            bool isFirst = true;
            int sweepCounter = 0;
            foreach (var onSweepLine in verticallyOrderedHorizontals.GetEdgeSets())
            {
                ++sweepCounter;
                float currentSweepLineY = onSweepLine.Position;
                var minY = onSweepLine.Min;
                var maxY = onSweepLine.Max;
                float left = minY.Start;
                float right = maxY.End;
                if (!isFirst)
                {
                    // Remove intervals that are shorter than the sweepX.
                    foreach (float intervalKey in currentSweepInterval.Select(kvp => new { intervalKey = kvp.Key, endY = kvp.Value.End }).Where(a => a.endY < currentSweepLineY - Epsilon).Select(a => a.intervalKey).ToList())
                        currentSweepInterval.Remove(intervalKey);

                    // By definition, each current interval is taller than the X of the sweep line (not ending!). Which one has the lowest start X (Y coord): left-most = into the left edge.
                    if (currentSweepInterval.Count > 0)
                    {
                        // The sweep dictionary is keyed by Position, so First and Last are the
                        // leftmost and rightmost spanning verticals.
                        KeyValuePair<float, Interval> firstLeftInterval = currentSweepInterval.First(); // Has lowest start X, because next corner requires its parallel one "higher" in the X-coordinate.
                        KeyValuePair<float, Interval> lastInterval = currentSweepInterval.Last();
                        left = Math.Min(left, firstLeftInterval.Value.Position);
                        right = Math.Max(right, lastInterval.Value.Position);
                    }
                }
                if (!isFirst)
                {
                    bool isDesperate = false;
                    // No vertical spans the gap. If the new line's range does not overlap the
                    // previous one on one side, the step is placed a quarter of the way into the
                    // gap instead of at a line. For example, with firstY = 10 and the current line
                    // at 30, the step falls at 15 or 25.
                    if (currentSweepInterval.Count == 0)
                    {
                        // If the desperate strategy is cancelled either of these has to fail. But if they both fail, the intervals do connect and nothing has been removed from currentSweepInterval.
                        bool wasRightAShortBridge = maxY.End < lastMinY.Start;
                        bool wasLeftAShortBridge = lastMaxY.End < minY.Start;
                        // If one does not fail we need to bridge the gap between.
                        if (wasRightAShortBridge || wasLeftAShortBridge)
                        {
                            // This is a quick way to find the midpoint, used as the sweep line to trace the edge of the short connection.
                            float verticalArea = currentSweepLineY - firstY;
                            // Mark the first sweep line on either side of the short connection, which we have not traced yet.
                            float sweepLineToTraceFirstLeft = wasRightAShortBridge ? firstY + 0.25f * verticalArea : currentSweepLineY - 0.25f * verticalArea;
                            float sweepLineToTraceFirstRight = wasLeftAShortBridge ? firstY + 0.25f * verticalArea : currentSweepLineY - 0.25f * verticalArea;
                            AddEndPoint("left", leftEdges, firstLeft, sweepLineToTraceFirstLeft);
                            AddEndPoint("left", leftEdges, left, sweepLineToTraceFirstLeft);
                            AddEndPoint("right", rightEdges, firstRight, sweepLineToTraceFirstRight);
                            AddEndPoint("right", rightEdges, right, sweepLineToTraceFirstRight);
                            isDesperate = true;
                        }
                    }
                    // Now trace the edge as polygon, with the X-values the leftmost and rightmost.
                    if (!isDesperate)
                    {
                        // For an ordinary step, the corner goes on the later line when the outline
                        // moves outward, and on the earlier line when it moves inward. Either way
                        // the outline keeps the wider of the two ranges between them.
                        if (left < firstLeft)
                            AddEndPoint("left", leftEdges, firstLeft, currentSweepLineY);
                        else
                            AddEndPoint("left", leftEdges, left, firstY);
                        if (firstRight < right)
                            AddEndPoint("right", rightEdges, firstRight, currentSweepLineY);
                        else
                            AddEndPoint("right", rightEdges, right, firstY);
                    }
                }
                AddEndPoint("left", leftEdges, left, currentSweepLineY);
                AddEndPoint("right", rightEdges, right, currentSweepLineY);

                lastMinY = minY;
                lastMaxY = maxY;

                firstLeft = left;
                firstRight = right;
                firstY = currentSweepLineY;

                // At least four points are needed, because FillCavity looks at the last four
                // vertices.
                if (leftEdges.Count >= 4)
                    FillCavity(leftEdges, (float x, float y) => x < y);
                if (rightEdges.Count >= 4)
                    FillCavity(rightEdges, (float x, float y) => y < x);

                // Adjust the map of finite horizontal lines, which are truncated to the far end of pairs of intervals (a single to-left/to-right truncation). 
                // After processing a Y coordinate, lines with an end on it should no longer be current.
                var verticalMapAndIntervals = verticalEdgeStarts.FindByStart(currentSweepLineY);
                if (verticalMapAndIntervals != null)
                {
                    foreach (var potentiallyNewInterval in verticalMapAndIntervals.Intervals) // A given Y-sweep-line can only have two on-edge mitre-bend end-points.
                    {
                        // Zero-length verticals, ending within Epsilon of this line, are never
                        // added.
                        if (onSweepLine.Position + Epsilon < potentiallyNewInterval.End)
                        {
                            // Only one vertical is kept per Position; the one that reaches
                            // furthest wins.
                            if (currentSweepInterval.TryGetValue(potentiallyNewInterval.Position, out var existing))
                            {
                                if (existing.End < potentiallyNewInterval.End) // Ignores intersecting corners (by comparing on the axis of the sweep line).
                                    currentSweepInterval[potentiallyNewInterval.Position] = potentiallyNewInterval; // Compared to longest coincident legs (which would need resorting; no data at hand).
                            }
                            else
                                currentSweepInterval.Add(potentiallyNewInterval.Position, potentiallyNewInterval);
                        }
                    }
                }

                isFirst = false;
            }
            return (leftEdges, rightEdges);
        }
        /// <summary>
        /// Skips a point within Epsilon of the last one. If the new point continues the last leg
        /// along the same X or the same Y, it moves the last point instead of adding one. This
        /// keeps every stored pair of points a distinct leg. The label is not used.
        /// </summary>
        static void AddEndPoint(string label, List<PointF> points, float x, float y)
        {
            if (points.Count == 0)
                points.Add(new PointF { X = x, Y = y, });
            else
            {
                PointF last = points[points.Count - 1];
                float dX = x - last.X;
                float dY = y - last.Y;
                if (Math.Abs(dX) > Epsilon || Math.Abs(dY) > Epsilon)
                {
                    // An invariant is that each pair of points is a new leg of the polygon.
                    bool hasPointsEarlier = false;
                    if (points.Count >= 2)
                    {
                        PointF earlier = points[points.Count - 2];
                        float dXEarlier = last.X - earlier.X;
                        float dYEarlier = last.Y - earlier.Y;
                        if (Math.Abs(dX) < Epsilon && Math.Abs(dXEarlier) < Epsilon)
                            hasPointsEarlier = true;
                        if (Math.Abs(dY) < Epsilon && Math.Abs(dYEarlier) < Epsilon)
                            hasPointsEarlier = true;
                    }
                    if (hasPointsEarlier) // If this matches the last leg, we can just change the last leg.
                    {
                        points[points.Count - 1] = new PointF { X = x, Y = y, };
                    }
                    else
                        points.Add(new PointF { X = x, Y = y, });
                }
            }
        }

        /// <summary>
        /// Looks at the last four points (then one step further back) for an inward notch between
        /// two outward legs. If both legs are longer than the notch depth, the notch is cut away by
        /// moving one point and removing two. The loop makes at most 10 attempts over the last two
        /// positions.
        /// </summary>
        static void FillCavity(List<PointF> points, Func<float, float, bool> isGoingOutward)
        {
            // Each points[fromEnd..fromEnd+1] is a horizontal line of the traced polygon. In the following edge shapes we know these:
            // points[i-2].Y==points[i-1].Y and points[i+1].Y==points[i+2].Y, where fill goes outward (lower Y) to outerY.
            // In our current application, points[i-1,i+1] are the current cavity being filled, within a larger polygon.
            // We call fine X-edge detail a "cavity", even though the union of contained pixels might actually be a wedge (mitre-bend) because the larger shape might be concave.
            for (int i = 0, fromEnd = 0; i < 10 && fromEnd < 2 && points.Count - 4 - fromEnd > 0; i++)
            {
                bool found = false;
                PointF backPlus2 = points[points.Count - 1 - fromEnd];
                PointF backPlus1 = points[points.Count - 2 - fromEnd];
                if (isGoingOutward(backPlus2.X, backPlus1.X))
                {
                    PointF backMinus1 = points[points.Count - 3 - fromEnd];
                    PointF backMinus2 = points[points.Count - 4 - fromEnd];
                    if (!isGoingOutward(backMinus1.X, backMinus2.X))
                    {
                        // outerY is the notch depth. For example, legs 5 and 6 units long around a
                        // notch 2 deep get filled, while a notch 7 deep is kept.
                        var outerY = Math.Abs(backPlus1.Y - backMinus1.Y);
                        // Do not fill unless it can fill the total union.
                        if (Math.Min(Math.Abs(backPlus1.X - backPlus2.X), Math.Abs(backMinus2.X - backMinus1.X)) > outerY)
                        {
                            var corrected = new PointF { X = backMinus2.X, Y = backPlus2.Y, };
                            points[points.Count - 4 - fromEnd] = corrected;
                            points.RemoveAt(points.Count - 2 - fromEnd);
                            points.RemoveAt(points.Count - 2 - fromEnd);
                            found = true;
                        }
                    }
                }
                if (!found)
                    ++fromEnd;
            }

        }

        /// <summary>
        /// Searching for unmatched segment end-points ignores the polygon's sequential details, because they can be fixed by the polygon end-to-start.
        /// </summary>
        static List<PointF> FixTopAndBottom(List<PointF> points, List<PointF> topEdges, List<PointF> bottomEdges)
        {
            var topEdgeMap = new SortedDictionary<PointF, (PointF nextOnSegment, PointF prevOnSegment)>(new PointComparer()); // Line segment match locator, comparing X's: top or bottom edge ends have X-mismatch.
            var bottomEdgeMap = new SortedDictionary<PointF, (PointF nextOnSegment, PointF prevOnSegment)>(new PointComparer());
            for (int i = 0; i < topEdges.Count; ++i)
            {
                PointF pt = topEdges[i];
                // NaN marks the chain ends. The walk in FindLacuna stops when it reaches one,
                // because a NaN X fails the loop test.
                PointF ptPrev = i >= 1 ? topEdges[i - 1] : new PointF(SeekingX, SeekingX);
                PointF ptNext = i < topEdges.Count - 1 ? topEdges[i + 1] : new PointF(SeekingX, SeekingX); // Terminated, so not cyclical.
                topEdgeMap[pt] = (ptNext, ptPrev);
            }
            for (int i = 0; i < bottomEdges.Count; ++i)
            {
                PointF pt = bottomEdges[i];
                PointF ptPrev = i >= 1 ? bottomEdges[i - 1] : new PointF(SeekingX, SeekingX);
                PointF ptNext = i < bottomEdges.Count - 1 ? bottomEdges[i + 1] : new PointF(SeekingX, SeekingX); // Terminated, so not cyclical.
                bottomEdgeMap[pt] = (ptNext, ptPrev);
            }
            var newPoints = new List<PointF>(points.Capacity); // The result is still missing the first point.
            // The first point is added up front, and every iteration adds only point1. The last
            // iteration wraps to points[0], so the result ends with the first point repeated.
            newPoints.Add(points[0]);
            for (int i = 0; i < points.Count; ++i)
            {
                var point0 = points[i];
                var point1 = i < points.Count - 1 ? points[i + 1] : points[i + 1 - points.Count]; // Make it cyclic.
                bool isCrossLeg = Math.Abs(point0.Y - point1.Y) < Epsilon;
                if (isCrossLeg)
                {
                    // Any cross leg on the top will be explored in the opposite direction relative to the polygon segments list. Similarly for the bottom. These are inverses.
                    CheckAndCorrectHorizontalEdge(newPoints, topEdgeMap, point0, point1);
                    CheckAndCorrectHorizontalEdge(newPoints, bottomEdgeMap, point0, point1);
                }
                newPoints.Add(point1);
            }
            return newPoints;
        }

        private static void CheckAndCorrectHorizontalEdge(List<PointF> newPoints, SortedDictionary<PointF, (PointF nextOnSegment, PointF prevOnSegment)> edgeMap, PointF point0, PointF point1)
        {
            // The segment might have a lacuna on the top or bottom (uncommonly both) because of failing to align. Its start might line up with the segment end of its partner (orientation diff).
            void FindLacuna(PointF startPt, PointF stopPt, Func<(PointF Next, PointF Prev), PointF> getNextFunc)
            {
                bool fixed_ = false;
                List<PointF> deleteLater = null;
                PointF pt = startPt;
                for (int safety = 0; !float.IsNaN(pt.X) && safety < 1000; ++safety)
                {
                    PointF next;
                    if (!edgeMap.TryGetValue(pt, out (PointF Next, PointF Prev) neighbours))
                        break;
                    if (deleteLater == null)
                        deleteLater = new List<PointF>();
                    deleteLater.Add(pt); // Assumes alignment is encoded in point's X-value: if so, the duplicate of the point should be removed.
                    next = getNextFunc(neighbours);
                    if (Math.Abs(pt.Y - stopPt.Y) < Epsilon && Math.Abs(pt.Y - next.Y) < Epsilon) // On the horizontal top/bottom with the target returned by getNextFunc.
                    {
                        // If we have overlap, always deleter all the straight-line-points in the path, and modify the last one to be shortened or lengthened.
                        if (pt.X < stopPt.X && stopPt.X <= next.X || next.X <= stopPt.X && stopPt.X < pt.X)
                        {
                            fixed_ = true;
                            break;
                        }
                    }
                    pt = next;
                }
                if (fixed_)
                {
                    // Points are inserted only when more than two were walked. They are inserted
                    // skipping the first, which is point0 itself and is already in the output.
                    if (deleteLater.Count > 2)
                    {
                        for (int i = 1; i < deleteLater.Count; ++i)
                        {
                            var point = deleteLater[i]; // The first form linked list is preserved.
                            newPoints.Add(point);
                        }
                    }
                    foreach (var point in deleteLater)
                        edgeMap.Remove(point);
                }
            }
            FindLacuna(point0, point1, seg0 => seg0.Next);
            FindLacuna(point0, point1, seg0 => seg0.Prev);
        }
        #endregion // Merging Rectangles

        #region Shaving Off Maximum Rectangle

        /// <summary>
        /// Splits a closed rectilinear polygon into horizontal and vertical intervals, with each
        /// vertex paired to its predecessor. Legs that are neither horizontal nor vertical are
        /// dropped, and FillDirection is left at its default.
        /// </summary>
        static (List<Interval> horzIntervals, List<Interval> vertIntervals) GetPolygonEdges(List<PointF> polygon, bool mirrorReflectY)
        {
            int capacity = polygon.Count;
            List<Interval> horzIntervals = new List<Interval>(capacity); // Flatt edges, along the horizontal axis, due to sharing the vertical Y-coordinate.
            List<Interval> vertIntervals = new List<Interval>(capacity); // Flatt edges, along the vertical axis, due to sharing the horizontal X-coordinate.
            // The input argument List<PointF> polygon may or may not have the first == last.
            var first = polygon[0];
            var last = polygon[polygon.Count - 1];
            var useArg = Math.Abs(first.X - last.X) < Epsilon && Math.Abs(first.Y - last.Y) < Epsilon ? polygon.GetRange(0, polygon.Count - 1) : polygon;
            // Negating Y reverses the order of the sweep. Find turns the result back using the
            // MirrorReflectY flag.
            if (mirrorReflectY)
                useArg = useArg.Select(pt => new PointF(pt.X, -1f * pt.Y)).ToList();
            var previousVertex = useArg[useArg.Count - 1];
            foreach (var vertex in useArg)
            {
                if (Math.Abs(vertex.X - previousVertex.X) < Epsilon)
                {
                    float startY = vertex.Y > previousVertex.Y ? previousVertex.Y : vertex.Y;
                    float endY = vertex.Y > previousVertex.Y ? vertex.Y : previousVertex.Y;
                    Interval newInterval = new Interval() { Start = startY, End = endY, Position = vertex.X, };
                    vertIntervals.Add(newInterval);
                }
                else if (Math.Abs(vertex.Y - previousVertex.Y) < Epsilon)
                {
                    float startX = vertex.X < previousVertex.X ? vertex.X : previousVertex.X;
                    float endX = vertex.X < previousVertex.X ? previousVertex.X : vertex.X;
                    Interval newInterval = new Interval() { Start = startX, End = endX, Position = vertex.Y, };
                    horzIntervals.Add(newInterval);
                }
                previousVertex = vertex;
            }
            return (horzIntervals, vertIntervals);
        }

        /// <summary>
        /// Builds the sweep indexes once, so Find can be called repeatedly with different minimum
        /// sizes.
        /// </summary>
        public static IBestFitter CreateFitter(List<PointF> polygon)
        {
            bool mirrorReflectY = true;
            (List<Interval> horzIntervals, List<Interval> vertIntervals) = GetPolygonEdges(polygon, mirrorReflectY);
            VerticallyOrderedHorizontals verticallyOrderedHorizontals = new VerticallyOrderedHorizontals();
            foreach (Interval horzEdge in horzIntervals)
                verticallyOrderedHorizontals.Add(horzEdge);

            VerticallyOrderedVerticals verticallyOrderedVerticals = new VerticallyOrderedVerticals();
            foreach (Interval vertEdge in vertIntervals)
                verticallyOrderedVerticals.Add(vertEdge);

            return new BestFitter
            {
                VerticallyOrderedHorizontals = verticallyOrderedHorizontals,
                VerticallyOrderedVerticals = verticallyOrderedVerticals,
                MirrorReflectY = mirrorReflectY,
            };
        }
        #endregion // Shaving Off Maximum Rectangle
        public interface IBestFitter
        {
            RectangleF Find(float minimumWidth, float minimumHeight);
        }

        /// <summary>
        /// Returns 0 when the difference is under Epsilon; otherwise the sign of x0 - x1. All
        /// sorted keys and interval orderings in this class go through this tolerance.
        /// </summary>
        static int LenientCompareFloat(float x0, float x1)
        {
            float diff = x0 - x1;
            if (Math.Abs(diff) < Epsilon)
                return 0;
            return diff < 0 ? -1 : 1;
        }
        /// <summary>
        /// Orders points by X first, then by Y, both with the Epsilon tolerance. FixTopAndBottom
        /// relies on this for its point-keyed maps.
        /// </summary>
        static int LenientComparePoint(PointF point0, PointF point1)
        {
            int compare = LenientCompareFloat(point0.X, point1.X);
            if (compare == 0)
                compare = LenientCompareFloat(point0.Y, point1.Y);
            return compare;
        }

        class IntervalPositionThenStartComparer : IComparer<Interval>
        {
            public int Compare(Interval interval0, Interval interval1)
            {
                int compare = LenientCompareFloat(interval0.Position, interval1.Position);
                if (compare == 0)
                    compare = LenientCompareFloat(interval0.Start, interval1.Start);
                if (compare == 0)
                    compare = LenientCompareFloat(interval0.End, interval1.End);
                return compare;
            }
        }
        class BestFitter : IBestFitter
        {
            internal VerticallyOrderedHorizontals VerticallyOrderedHorizontals { get; set; }
            internal VerticallyOrderedVerticals VerticallyOrderedVerticals { get; set; }
            internal bool MirrorReflectY { get; set; }

            /// <summary>
            /// Sweeps the horizontal lines in ascending (mirrored) Y. On each line, active
            /// verticals are taken in Position order and paired off, so that consecutive pairs
            /// bound the inside spans. Each span wider than minimumWidth is then narrowed by later
            /// horizontals and checked for enough clear height. The first line with a fitting
            /// candidate decides the result; RectangleF.Empty means nothing fit.
            /// </summary>
            public RectangleF Find(float minimumWidth, float minimumHeight)
            {
                // Unlike the side trace, this keeps every active vertical, including several at
                // one Position with different ranges.
                var currentSweepInterval = new SortedSet<Interval>(new IntervalPositionThenStartComparer());
                bool isFirst = true;
                RectangleF rectBestFit = RectangleF.Empty;
                foreach (var onSweepLine in this.VerticallyOrderedHorizontals.GetEdgeSets())
                {
                    float currentSweepLineY = onSweepLine.Position;
                    if (!isFirst)
                    {
                        // Remove defunct vertical edges, the ones that are have its endpoint shorter than the sweepLineY.
                        foreach (var interval in currentSweepInterval.Select(vert => new { vertEdge0 = vert, endY = vert.End }).Where(a => a.endY < currentSweepLineY - Epsilon).Select(a => a.vertEdge0).ToList())
                            currentSweepInterval.Remove(interval); // The piece we want to remove has the same .Value as .Key.
                    }
                    isFirst = false;
                    VerticallyOrderedVerticals.IntervalSet verticalMapAndIntervals = this.VerticallyOrderedVerticals.FindByStart(currentSweepLineY);
                    if (verticalMapAndIntervals != null)
                    {
                        foreach (var potentiallyNewInterval in verticalMapAndIntervals.Intervals) // A given Y-sweep-line can only have two on-edge mitre-bend end-points.
                        {
                            // Zero-length verticals, ending within Epsilon of this line, are never
                            // added.
                            if (currentSweepLineY + Epsilon < potentiallyNewInterval.End) // A set of verticals avoids mistakenly pointing to the same new "piece" when it does not exist.
                                currentSweepInterval.Add(potentiallyNewInterval);
                        }
                    }
                    var currentSweepInterval0 = new SortedSet<Interval>(new IntervalStartComparer()); // We need to secondary sort by START, because the width in sweepX must match.
                    // Starting one unit past the line means a vertical must reach at least that
                    // far below it to take part in pairing.
                    float rectTopY = currentSweepLineY + 1; // This makes an update to isFirst within the loop unnecessary.
                    float edgeStartX = float.NaN;
                    bool canHazWhaleBone = false;
                    foreach (Interval piece in currentSweepInterval) // The pieces are pre-sorted by the first intersection on the sweepLine.
                    {
                        if (piece.End < rectTopY)
                            continue;
                        // The verticals alternate between opening and closing a span. An odd one
                        // left over at the end opens a span that is never closed.
                        if (canHazWhaleBone) // Flip-flopping switch.
                        {
                            float horzEndX = piece.Position;
                            if (horzEndX - edgeStartX > minimumWidth)
                            {
                                Interval addedPiece = new Interval() { Start = edgeStartX, End = horzEndX, Position = rectTopY, };
                                currentSweepInterval0.Add(addedPiece);
                            }
                            canHazWhaleBone = false;
                        }
                        else
                        {
                            canHazWhaleBone = true;
                            edgeStartX = piece.Position;
                        }
                    }

                    if (currentSweepInterval0.Count > 0)
                    {
                        var kandidaatVertiEdges = new List<VerticallyOrderedHorizontals.IntervalSet>();
                        foreach (var vertEdgeSet in this.VerticallyOrderedHorizontals.GetEdgeSets())
                        {
                            // Only lines strictly past rectTopY can bound a candidate from below.
                            if (vertEdgeSet.Position <= rectTopY)
                                continue;
                            kandidaatVertiEdges.Add(vertEdgeSet);
                        }
                        var kandidaatHorzEdges = new List<VerticallyOrderedVerticals.IntervalSet>();
                        foreach (var horzEdgeSet in this.VerticallyOrderedVerticals.GetEdgeSets())
                        {
                            if (horzEdgeSet.MinStart <= rectTopY)
                                continue;
                            kandidaatHorzEdges.Add(horzEdgeSet);
                        }
                        var fitResultCandidates = new List<(Interval outerRect, float targetY)>();
                        foreach (Interval horzEdgeToCandidateSweepForWidth in currentSweepInterval0) // We are rotated: Horizontal candidate top-bottom edge pairs = vertical intervals.
                        {
                            float horzStartX = horzEdgeToCandidateSweepForWidth.Start;
                            float horzStopX = horzEdgeToCandidateSweepForWidth.End;
                            // Reduce to the maximum width for this candidate top and bottom.
                            foreach (var outerHorzEdgeSet in kandidaatVertiEdges)
                            {
                                // The index is in ascending order, so once a line is at least
                                // minimumHeight past the sweep line, no later line can narrow the
                                // span within the needed height.
                                if (outerHorzEdgeSet.Position >= currentSweepLineY + minimumHeight - Epsilon)
                                    break; // Candidates with a later Y-sweep can only move them horzStartX and horzStopX inwards, never outwards, so if no width space we can stop here.
                                foreach (Interval outerHorzEdge in outerHorzEdgeSet.Intervals) // Sorted by start x (the reverse of the mirrored coordinates (into in reversed order)).
                                {
                                    // Any intersection with the candidate for vertical lines will reduce the maximum width on that axis.
                                    if (outerHorzEdge.Start >= horzEdgeToCandidateSweepForWidth.Start)
                                        horzStopX = Math.Min(horzStopX, outerHorzEdge.Start);
                                    if (outerHorzEdge.End <= horzEdgeToCandidateSweepForWidth.End)
                                        horzStartX = Math.Max(horzStartX, outerHorzEdge.End);
                                }
                            }
                            if (horzStopX - horzStartX < minimumWidth - Epsilon)
                                continue; // Not enough width, so skip from the rest of this iteration: For example, the other kandidaat horz* vert* edges might be connected there.

                            // Now look for intersections with our new candidate for the lower edge.
                            float outerLowerY = float.NaN;
                            // Unfortunately the loop must search for all crossings, since we allow wedges and therefore can have a crossing detached from the current m-b end-points.
                            foreach (var outerHorzEdges in kandidaatVertiEdges)
                            {
                                foreach (Interval outerHorzEdge in outerHorzEdges.Intervals)
                                {
                                    // Any horizontal overlapping the span, including one touching
                                    // it at an end, can cap the height.
                                    if (outerHorzEdge.End < horzStartX || horzStopX < outerHorzEdge.Start)
                                        continue;
                                    outerLowerY = float.IsNaN(outerLowerY) ? outerHorzEdge.Position : Math.Min(outerLowerY, outerHorzEdge.Position);
                                }
                            }
                            foreach (var outerVertEdges in kandidaatHorzEdges)
                            {
                                foreach (Interval outerVertEdge in outerVertEdges.Intervals)
                                {
                                    // Only verticals strictly inside the span cap the height; ones
                                    // at its ends do not.
                                    if (outerVertEdge.Position <= horzStartX || horzStopX <= outerVertEdge.Position)
                                        continue;
                                    outerLowerY = float.IsNaN(outerLowerY) ? outerVertEdge.Start : Math.Min(outerLowerY, outerVertEdge.Start);
                                }
                            }
                            // A candidate with no bounding edge below it has a NaN depth and is
                            // rejected.
                            if (outerLowerY < currentSweepLineY + minimumHeight || float.IsNaN(outerLowerY))
                                continue; // Clearly, if a crossing is ever shorter than would fit our resulting rectangle, the rectangle is discontinuous.
                            Interval outerRect0 = new Interval() { Start = horzStartX, End = horzStopX, Position = horzEdgeToCandidateSweepForWidth.Position, };
                            fitResultCandidates.Add((outerRect0, outerLowerY));
                        }
                        if (fitResultCandidates.Count > 0)
                        {
                            // The first candidate in Start order is taken. It is not compared by
                            // area against the others.
                            var (outerRect, lowerY) = fitResultCandidates.FirstOrDefault();
                            float width = outerRect.Start;
                            float height = outerRect.End - outerRect.Start;
                            float bottom = Math.Abs(currentSweepLineY - lowerY);
                            // With mirroring, the mirrored line is negated and the height
                            // subtracted. For example, sweep line -40 with depth 15 gives top 25
                            // in the caller's coordinates.
                            float top = MirrorReflectY ? -1f * currentSweepLineY - bottom : currentSweepLineY; // Bring back that Y-coordinate mirror effect from earlier!
                            // The arguments are X = span start, Y = top, width = span length,
                            // height = depth, despite the local variable names.
                            rectBestFit = new RectangleF(width, top, height, bottom);
                            break;
                        }
                    }
                }
                return rectBestFit;
            }
        }
    }
}
