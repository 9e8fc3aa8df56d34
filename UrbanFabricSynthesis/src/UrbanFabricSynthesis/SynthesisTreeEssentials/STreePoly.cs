/*
 * Wraps a closed polygon as a vertex array, an edge array built from it and an axis-aligned box,
 * and cuts, reorders, moves and clips such polygons. The cutting methods walk Edges by matching
 * one edge's End to the next edge's Start, find where a line crosses the boundary, and return the
 * chord with either the pieces for a planar subdivision or the vertex ring of one side.
 * CalculateSplitPolygons turns those pieces into new polygons through Subdivision and orders the
 * first two by their side of the shared cut. Move and Rotate build new vertex arrays and pass them
 * to Update, which keeps Vertices, Edges and Bounds in step. Static helpers clip through Clipper
 * on truncated integer coordinates, compute a centroid and convert between arrays and polygons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalmeVan.Geometry;
using OpenTK;
using ClipperLib;

namespace UrbanFabricSynthesis.SynthesisTreeEssentials
{
    /// <summary>
    /// The neighbour searches in the methods below compare one edge's End with another's Start, so
    /// they depend on consecutive edges in Edges being chained that way.
    /// </summary>
    class STreePoly
    {
        /// <summary>
        /// One shared instance with no vertices: the constructor skips its bounds block, so Bounds,
        /// minBounds and rotatedAngle keep default values. Because the setters are public,
        /// assigning to its properties changes it for every user. ClipPolygons returns it when the
        /// difference step yields no path.
        /// </summary>
        public static readonly STreePoly Empty = new STreePoly(new Vector2d[0]);
        /// <summary>
        /// Holds the array it was given, not a copy. Setting this property directly does not
        /// rebuild Edges or Bounds; only the constructor and Update do that.
        /// </summary>
        public Vector2d[] Vertices { get; set; }
        public Line2D[] Edges { get; set; }
        /// <summary>
        /// Axis-aligned box; both IntersectsWith overloads that fill _sections test it against the
        /// line before testing any edge.
        /// </summary>
        public Rect2D Bounds { get; set; }
        /// <summary>
        /// Minimal bounding rectangle, computed once in the constructor; Update does not recompute
        /// it, so after Move or Rotate it still describes the shape as it was built.
        /// </summary>
        public Poly2D minBounds { get; private set; }
        /// <summary>
        /// Set to 0 in the constructor for non-empty input; no method of this class changes it
        /// afterwards, Rotate included.
        /// </summary>
        public double rotatedAngle { get; set; }
        public int BlockEdgeID { get; set; }

        /// <summary>
        /// Edges is built even for an empty array, but the box, the minimal rectangle and
        /// rotatedAngle are set only when there is at least one vertex.
        /// </summary>
        public STreePoly(Vector2d[] _vertices)
        {
            Vertices = _vertices;
            Edges = GeoAlgorithms2D.ConnectPoints(true, _vertices); 
            if (_vertices.Length != 0)
            {
                Bounds = GeoAlgorithms2D.BoundingBoxAdjusted(Vertices);
                // MinimalBoundingRectangle takes a List, so the vertices are copied into a new one
                // for it.
                Vector2d[] boundingBox = GeoAlgorithms2D.MinimalBoundingRectangle(new List<Vector2d>(Vertices));
                minBounds = new Poly2D(boundingBox);
                rotatedAngle = 0;
            }
        }

        /// <summary>
        /// Math.Abs makes the area non-negative whatever sign PolygonArea returns, so vertex order
        /// does not change the result.
        /// </summary>
        public double GetArea()
        {
            return Math.Abs(GeoAlgorithms2D.PolygonArea(Vertices));
        }

        /// <summary>
        /// Returns the segment between the first two edges, in Edges order, that the extended line
        /// meets. When fewer than two are met it returns a zero-length line at the origin rather
        /// than Line2D.Empty.
        /// </summary>
        public Line2D IntersectsWith(Line2D _line)
        {
            Vector2d[] _intersections = new Vector2d[2];
            int index = 0;
            ZalmeVan.Geometry.Line2DIntersection intersection = new Line2DIntersection();
            // Each end is pushed outward by 50 times its direction vector, the start along
            // DirectionVectorEndStart and the end along DirectionVectorStartEnd, so a line that
            // stops short of the boundary still reaches it. With unit direction vectors,
            // (0,0)–(10,0) becomes (-50,0)–(60,0).
            double offset = 50;
            Vector2d sp = _line.DirectionVectorEndStart;
            Vector2d ep = _line.DirectionVectorStartEnd;
            Vector2d _sp = new Vector2d(_line.Start.X + sp.X * offset, _line.Start.Y + sp.Y * offset);
            Vector2d _ep = new Vector2d(_line.End.X + ep.X * offset, _line.End.Y + ep.Y * offset);
            _line = new Line2D(_sp, _ep);

            // The loop returns at the second crossing, so edges after it are never tested.
            for (int i = 0; i < Edges.Length; i++)
            {
                try
                {
                    intersection = Edges[i].getLine2DIntersection(_line);
                }
                catch { Console.WriteLine("Error in method IntersectsWith Polygon. Intersection could not be calculated."); }
                if (intersection.Exists)
                {
                    Vector2d p = (Vector2d)intersection.Shared;
                    _intersections[index] = p;
                    index++;
                }

                if (index == 2)
                {
                    return new Line2D(_intersections[0], _intersections[1]);
                }
            }
            return new Line2D(0, 0, 0, 0);
        }

        /// <summary>
        /// Bounds a piece of the polygon next to _edge with two lines that cross it: it records
        /// where those lines meet the boundary, walks neighbouring edges backward and forward from
        /// _edge to collect the vertices between them, returns that vertex ring through _polygon
        /// and returns the segment between the first two recorded crossings.
        /// </summary>
        public Line2D PerpendicularIntersection(Line2D _perpendicular,Line2D _perpParallel,Line2D _edge, out Vector2d[] _polygon)
        {
            Vector2d[] intersections = new Vector2d[2];
            int index = 0;
            ZalmeVan.Geometry.Line2DIntersection intersection = new Line2DIntersection();
            ZalmeVan.Geometry.Line2D preEdge = new Line2D();
            ZalmeVan.Geometry.Line2D postEdge = new Line2D();
            List<Line2D> removedPreEdges = new List<Line2D>();
            List<Line2D> removedPostEdges = new List<Line2D>();
            List<Vector2d> polygonVectors = new List<Vector2d>();

            // Both casts assume the line meets _edge, since casting a nullable Shared that has no
            // value throws InvalidOperationException.
            Vector2d edgeMid = (Vector2d)_edge.getLine2DIntersection(_perpendicular).Shared;
            double distToPerpA = GeoAlgorithms2D.DistancePoints(edgeMid, _edge.End);
            edgeMid = (Vector2d)_edge.getLine2DIntersection(_perpParallel).Shared;
            double distToPerpB = GeoAlgorithms2D.DistancePoints(edgeMid, _edge.End);
            // After this swap _perpendicular is the line whose crossing lies nearer _edge.End, and
            // ties keep the given order. With crossings 2 and 7 units from End, the line at 2
            // becomes _perpendicular and the one at 7 becomes _perpParallel.
            if (distToPerpA > distToPerpB)
            {
                Line2D tempPerp = _perpendicular;
                _perpendicular = _perpParallel;
                _perpParallel = tempPerp;
            }
            intersection = _edge.getLine2DIntersection(_perpendicular);

            // The ring starts at the point where _perpendicular meets _edge.
            Vector2d _pivot = (Vector2d)intersection.Shared;
            polygonVectors.Add(_pivot);

            //calculate prevEdge and postEdge
            for (int i = 0; i < Edges.Length; i++)
            {
                // preEdge ends at _edge.Start and postEdge starts at _edge.End; when no edge
                // matches, each keeps the default Line2D created above.
                if (Edges[i].End == _edge.Start)
                {
                    preEdge = Edges[i];
                }
                else if (Edges[i].Start == _edge.End)
                {
                    postEdge = Edges[i];
                }
            }

            intersection = _edge.getLine2DIntersection(_perpParallel);
            // NE, MidMid and NW are the locations the backward walks accept. When _perpParallel
            // meets _edge at any other location, _edge.Start and the vertices behind it are
            // collected until an edge with an accepted crossing is reached.
            if (intersection.First != Line2DLocation.NE && intersection.First != Line2DLocation.MidMid && intersection.First != Line2DLocation.NW)
            {

                polygonVectors.Add(_edge.Start);
                if (preEdge != null)
                {
                    while (preEdge.getLine2DIntersection(_perpParallel).First != Line2DLocation.NE && preEdge.getLine2DIntersection(_perpParallel).First != Line2DLocation.MidMid && preEdge.getLine2DIntersection(_perpParallel).First != Line2DLocation.NW)
                    {
                        // Reaching the first removed edge again means the walk went round the
                        // whole ring without an accepted crossing, so the method returns an empty
                        // polygon and Line2D.Empty.
                        if (removedPreEdges.Count != 0 && removedPreEdges[0] == preEdge)
                        {
                            _polygon = new Vector2d[0];
                            return Line2D.Empty;
                        }
                        // Each passed edge is remembered, its Start joins the ring, and its
                        // predecessor is found by matching an End to that edge's Start.
                        removedPreEdges.Add(preEdge);
                        for (int i = 0; i < Edges.Length; i++)
                        {
                            if (Edges[i].End == removedPreEdges[removedPreEdges.Count - 1].Start)
                            {
                                polygonVectors.Add(preEdge.Start);
                                preEdge = Edges[i];
                                break;
                            }
                        }
                    }

                    intersection = preEdge.getLine2DIntersection(_perpParallel);
                    if (intersection.Shared.HasValue)
                    {
                        _pivot = (Vector2d)intersection.Shared;
                        // This crossing fills the first slot of the returned chord.
                        intersections[index] = _pivot;
                        index++;
                        polygonVectors.Add(_pivot);
                    }
                    else
                    {
                        Console.WriteLine("no intersection with preEdge");
                    }
                }
                // Steps one edge further back, past the edge just crossed, so the walk below looks
                // for a second crossing of _perpParallel instead of finding the same one again.
                for (int i = 0; i < Edges.Length; i++)
                {
                    if (Edges[i].End == preEdge.Start)
                    {
                        preEdge = Edges[i];
                    }
                }
            }
            else
            {
                // _perpParallel meets _edge at an accepted location, so that crossing joins the
                // ring right after the _perpendicular one, and the walk below starts from the edge
                // before _edge.
                _pivot = (Vector2d)intersection.Shared;
                polygonVectors.Add(_pivot);
            }

            if (preEdge != null)
            {
                removedPreEdges.Clear();
                // Unlike the first walk, this one adds no passed vertices to the ring;
                // removedPreEdges only serves to find the next predecessor here.
                while (preEdge.getLine2DIntersection(_perpParallel).First != Line2DLocation.NE && preEdge.getLine2DIntersection(_perpParallel).First != Line2DLocation.MidMid && preEdge.getLine2DIntersection(_perpParallel).First != Line2DLocation.NW)
                {

                    removedPreEdges.Add(preEdge);
                    for (int i = 0; i < Edges.Length; i++)
                    {
                        if (Edges[i].End == removedPreEdges[removedPreEdges.Count - 1].Start)
                        {
                            preEdge = Edges[i];
                            break;
                        }
                    }
                }

                intersection = preEdge.getLine2DIntersection(_perpParallel);
                if (intersection.Shared.HasValue)
                {
                    _pivot = (Vector2d)intersection.Shared;
                    // The crossing takes the next free slot, so after the first branch the chord
                    // joins the two _perpParallel crossings, and after the other branch it joins
                    // this crossing and the postEdge one.
                    intersections[index] = _pivot;
                    index++;
                    polygonVectors.Add(_pivot);
                }
                else
                {
                    Console.WriteLine("no intersection");
                }
            }
            
            if (postEdge != null)
            {
                removedPostEdges.Clear();
                // The forward walk follows _perpendicular and accepts MidTop and MidBottom as well
                // as NE, NW and MidMid. The first postEdge is stored before the loop so the next
                // edge can be found from its End.
                removedPostEdges.Add(postEdge);
                intersection = postEdge.getLine2DIntersection(_perpendicular);
                while (intersection.First != Line2DLocation.NE && intersection.First != Line2DLocation.NW && intersection.First != Line2DLocation.MidMid && intersection.First != Line2DLocation.MidTop && intersection.First != Line2DLocation.MidBottom)
                {
                    for (int i = 0; i < Edges.Length; i++)
                    {
                        if (Edges[i].Start == removedPostEdges[removedPostEdges.Count - 1].End)
                        {
                            postEdge = Edges[i];
                            removedPostEdges.Add(postEdge);
                            break;
                        }
                    }
                    intersection = postEdge.getLine2DIntersection(_perpendicular);
                }
 
                if (intersection.Shared.HasValue)
                {
                    _pivot = (Vector2d)intersection.Shared;
                    // When both slots already hold _perpParallel crossings, this point is kept out
                    // of the two-slot array but still joins the ring.
                    if (index < intersections.Length)
                    {
                        intersections[index] = _pivot;
                        index++;
                    }
                    polygonVectors.Add(_pivot);
                }
                else
                {
                    Console.WriteLine("no intersection");
                }
            }

            // When the two walks stopped on different edges, the ring is closed by walking
            // backward from preEdge until postEdge and appending the Start of each edge passed,
            // skipping zero-length edges.
            if (preEdge != postEdge)
            {
                removedPreEdges.Clear();
                Line2D _line = preEdge;
                while(_line != postEdge)
                {
                    removedPreEdges.Add(_line);
                    for (int i = 0; i < Edges.Length; i++)
                    {
                        if (Edges[i].End == removedPreEdges[removedPreEdges.Count - 1].Start)
                        {
                            _line = Edges[i];
                            break;
                        }
                    }
                }

                for (int i = 0; i < removedPreEdges.Count; i++)
                {
                    if (removedPreEdges[i].Length != 0)
                    {
                        polygonVectors.Add(removedPreEdges[i].Start);
                    }
                }             
            }

            _polygon = polygonVectors.ToArray();
            // An unfilled slot keeps the default Vector2d (0,0), so with fewer than two crossings
            // one end of the chord lies at the origin.
            return new Line2D(intersections[0], intersections[1]);
        }

        /// <summary>
        /// Cuts off the part of the polygon between _parallelEdge and _line. The ring runs through
        /// _parallelEdge's two ends, the vertices passed after its End, the two crossings of _line,
        /// and the vertices passed before its Start in reverse; the segment between the crossings
        /// is returned.
        /// </summary>
        public Line2D ParallelIntersection(Line2D _line, Line2D _parallelEdge, out Vector2d[] _polygon)
        {
            Vector2d[] _intersections = new Vector2d[2];
            int index = 0;
            ZalmeVan.Geometry.Line2DIntersection intersection = new Line2DIntersection();
            ZalmeVan.Geometry.Line2D preEdge = new Line2D();
            ZalmeVan.Geometry.Line2D postEdge = new Line2D();
            List<Line2D> removedPreEdges = new List<Line2D>();
            List<Line2D> removedPostEdges = new List<Line2D>();
            List<Vector2d> polygonVectors = new List<Vector2d>();

            // preEdge ends at _parallelEdge.Start and postEdge starts at _parallelEdge.End; the
            // two walks below start from these.
            for (int i = 0; i < Edges.Length; i++)
            {
                if (Edges[i].End == _parallelEdge.Start)
                {
                    preEdge = Edges[i];
                }
                else if (Edges[i].Start == _parallelEdge.End)
                {
                    postEdge = Edges[i];
                }
            }

            polygonVectors.Add(_parallelEdge.Start);
            polygonVectors.Add(_parallelEdge.End);

            if (preEdge != null)
            {
                // Walks backward until an edge crosses _line at NE, MidMid or NW. If the walk
                // comes back to the first edge it removed, the ring has no such crossing and the
                // method returns an empty polygon and Line2D.Empty.
                while (preEdge.getLine2DIntersection(_line).First != Line2DLocation.NE && preEdge.getLine2DIntersection(_line).First != Line2DLocation.MidMid && preEdge.getLine2DIntersection(_line).First != Line2DLocation.NW)
                {
                    double angle = GeoAlgorithms2D.AngleBetweenR(preEdge.Vector, _parallelEdge.Vector);

                    if (removedPreEdges.Count != 0 && removedPreEdges[0] == preEdge)
                    {
                        _polygon = new Vector2d[0];
                        return Line2D.Empty;
                    }
                    
                    removedPreEdges.Add(preEdge);
                    for (int i = 0; i < Edges.Length; i++)
                    {
                        if (Edges[i].End == removedPreEdges[removedPreEdges.Count - 1].Start)
                        {
                            preEdge = Edges[i];
                            break;
                        }
                    }
                }

                intersection = preEdge.getLine2DIntersection(_line);
                if (intersection.Shared.HasValue)
                {
                    Vector2d _pivot = (Vector2d)intersection.Shared;
                    // Crossings are stored in walk order, backward one first; if a walk ends
                    // without a crossing, only the other is stored and the unused slot stays
                    // (0,0).
                    _intersections[index] = _pivot;
                    index++;
                }
                else
                {
                    Console.WriteLine("no intersection");
                }
            }

            if (postEdge != null)
            {
                // Mirrors the backward walk, finding each next edge by matching its Start to the
                // last removed edge's End.
                while (postEdge.getLine2DIntersection(_line).First != Line2DLocation.NE && postEdge.getLine2DIntersection(_line).First != Line2DLocation.MidMid && postEdge.getLine2DIntersection(_line).First != Line2DLocation.NW)
                {
                    if (removedPostEdges.Count != 0 && removedPostEdges[0] == postEdge)
                    {
                        _polygon = new Vector2d[0];
                        return Line2D.Empty;
                    }

                    removedPostEdges.Add(postEdge);
                    for (int i = 0; i < Edges.Length; i++)
                    {
                        if (Edges[i].Start == removedPostEdges[removedPostEdges.Count - 1].End)
                        {
                            postEdge = Edges[i];
                            break;
                        }
                    }
                }

                intersection = postEdge.getLine2DIntersection(_line);
                if (intersection.Shared.HasValue)
                {
                    Vector2d _pivot = (Vector2d)intersection.Shared;
                    _intersections[index] = _pivot;
                    index++;
                }
                else
                {
                    Console.WriteLine("no intersection");
                }
            }

            // Vertices passed by the forward walk follow _parallelEdge.End in walk order;
            // zero-length edges add nothing.
            for (int i = 0; i < removedPostEdges.Count; i++)
            {
                if (removedPostEdges[i].Length != 0)
                {
                    polygonVectors.Add(removedPostEdges[i].End);
                }
            }

            List<Vector2d> intersectionOrderMatch = new List<Vector2d>() { _intersections[0], _intersections[1] };

            // The crossing nearer the last ring point is appended first so the ring does not jump
            // across. With the ring ending at (10,0) and crossings at (10,5) and (0,5), (10,5)
            // comes before (0,5).
            Vector2d _p14 = polygonVectors[polygonVectors.Count -1];
            double dA = GeoAlgorithms2D.DistancePoints(intersectionOrderMatch[0], _p14);
            double dB = GeoAlgorithms2D.DistancePoints(intersectionOrderMatch[1], _p14);

            double d1A1 = GeoAlgorithms2D.DistancePoints(intersectionOrderMatch[0], polygonVectors[0]);
            double d1A2 = GeoAlgorithms2D.DistancePoints(intersectionOrderMatch[1], polygonVectors[0]);
            if (dA < dB)
            {
                polygonVectors.Add(intersectionOrderMatch[0]);
                intersectionOrderMatch.Remove(intersectionOrderMatch[0]);
            }
            else
            {
                polygonVectors.Add(intersectionOrderMatch[1]);
                intersectionOrderMatch.Remove(intersectionOrderMatch[1]);
            }
            polygonVectors.Add(intersectionOrderMatch[0]);

            // Backward-walk vertices are added farthest first, so the ring runs back toward
            // _parallelEdge.Start and closes on it.
            for (int i = removedPreEdges.Count - 1; i >= 0; i--)
            {
                if (removedPreEdges[i].Length != 0)
                {
                    polygonVectors.Add(removedPreEdges[i].Start);
                }
            }

            // The ring holds at least four points here, the two edge ends and the two crossings.
            // If segment 1–2 crosses segment 3–0, points 2 and 3 are swapped: for a quadrilateral
            // [S, E, c1, c2] whose sides E–c1 and c2–S cross, this gives [S, E, c2, c1].
            Line2D _line12 = new Line2D(polygonVectors[1], polygonVectors[2]);
            Line2D _line34 = new Line2D(polygonVectors[3], polygonVectors[0]);

            if (_line12.Intersect(_line34))
            {
                Vector2d _temp = polygonVectors[2];
                polygonVectors[2] = polygonVectors[3];
                polygonVectors[3] = _temp;
            }
            _polygon = polygonVectors.ToArray();

            return new Line2D(_intersections[0], _intersections[1]);
        }

        /// <summary>
        /// Returns the chord between the first two distinct crossings of _line with the boundary;
        /// _sections then holds every edge, with crossed edges split at the crossing, plus the
        /// chord, as input for a planar subdivision. With fewer than two crossings, a zero-length
        /// line or a box that misses the line, _sections is empty and Line2D.Empty is returned.
        /// </summary>
        public Line2D IntersectsWith(Line2D _line, out Line2D[] _sections)
        {
            List<Vector2d> _intersections = new List<Vector2d>();
            // The line is lengthened by 0.001 in x at each end, with y moved along the slope (in y
            // alone for vertical lines), so an end lying exactly on an edge still counts as a
            // crossing. For (0,0)–(10,5) the slope is 0.5 and the test line becomes
            // (-0.001,-0.0005)–(10.001,5.0005).
            double offset = 0.001;
            double dy = _line.End.Y - _line.Start.Y;
            double dx = _line.End.X - _line.Start.X;
            // +1 when x grows from Start to End and -1 otherwise, so each end moves outward
            // whichever way the line points.
            double multipler = _line.Start.X < _line.End.X ? +1 : -1;

            double _startX = _line.Start.X - multipler * offset;
            double _endX = _line.End.X + multipler * offset;
            Line2D _offsetLine;

            if (dy != 0 && dx != 0)
            {
                double _startY = _line.Start.Y - multipler * ((_line.End.Y - _line.Start.Y) / (_line.End.X - _line.Start.X)) * offset;
                double _endY = _line.End.Y + multipler * ((_line.End.Y - _line.Start.Y) / (_line.End.X - _line.Start.X)) * offset;

                _offsetLine = new Line2D(_startX, _startY, _endX, _endY);
            }
            else if(dy == 0)
            {
                // Horizontal line: x is extended and y kept as it is.
                _offsetLine = new Line2D(_startX, _line.Start.Y, _endX, _line.End.Y);
            }
            else
            {
                // Vertical line: only y is extended, outward in whichever direction the line runs.
                if (_line.End.Y - _line.Start.Y > 0)
                {
                    _offsetLine = new Line2D(_line.Start.X, _line.Start.Y - offset, _line.End.X, _line.End.Y + offset);
                }
                else
                {
                    _offsetLine = new Line2D(_line.Start.X, _line.Start.Y + offset, _line.End.X, _line.End.Y - offset);
                }
            }

            ZalmeVan.Geometry.Line2DIntersection intersection = new Line2DIntersection();
            List<Line2D> _outEdges = new List<Line2D>();
            if (_line.Length != 0 && Bounds.IntersectsWith(_offsetLine))
            {
                for (int i = 0; i < Edges.Length; i++)
                {
                	intersection = Edges[i].getLine2DIntersection(_offsetLine);
                    // Once two crossings are stored, the Count guard sends every remaining edge,
                    // crossed or not, to the sections whole.
                    if (intersection.Exists && _intersections.Count < 2)
                    {
                        Vector2d _temp = (Vector2d)intersection.Shared;
                        bool _flag = true;
                        for (int j = 0; j < _intersections.Count; j++)
                        {
                            // Crossings within 0.001 on both axes count as one. A cut through a
                            // vertex hits both edges that meet there but is recorded once, and the
                            // second edge is kept whole.
                            if (Math.Abs(_intersections[j].X - _temp.X) < 0.001 && Math.Abs(_intersections[j].Y - _temp.Y) < 0.001)
                            {
                                _flag = false;
                                break;
                            }
                        }
                        if (_flag)
                        {
                            _intersections.Add(_temp);

                            // A crossed edge becomes Start→crossing and crossing→End, and a piece
                            // is dropped when it has zero length, as when the crossing is the
                            // edge's own end point.
                            if (new Line2D(Edges[i].Start, _temp).Length != 0)
                            {
                                _outEdges.Add(new Line2D(Edges[i].Start, _temp));
                            }

                            if (new Line2D(_temp, Edges[i].End).Length != 0)
                            {
                                _outEdges.Add(new Line2D(_temp, Edges[i].End));
                            }
                        }
                        else
                        {
                            _outEdges.Add(Edges[i]);
                        }
                    }
                    else
                    {
                        //Add these edges for subdivision
                        _outEdges.Add(Edges[i]);
                    }
                }
                // The guard above keeps the list at two at most, so this means exactly two.
                if (_intersections.Count >= 2)
                {
                    // The chord runs in the order the crossed edges appear in Edges, not in the
                    // direction of _line.
                    Line2D _pivot = new Line2D(_intersections[0], _intersections[1]);
                    if (_pivot.Length != 0)
                    {
                        _outEdges.Add(_pivot);
                    }

                    _sections = new Line2D[_outEdges.Count];
                    for (int i = 0; i < _sections.Length; i++)
                    {
                        _sections[i] = _outEdges[i];
                    }
                    return _pivot;
                }
                else
                {
                    _sections = new Line2D[0];
                    return Line2D.Empty;
                }
            }
            _sections = new Line2D[0];
            return Line2D.Empty;
        }
        
        /// <summary>
        /// Works like the overload above, except that edges shorter than minEdgeLength are skipped
        /// completely: they are neither tested for a crossing nor copied into _sections, so the
        /// returned sections leave gaps where those edges were.
        /// </summary>
        public Line2D IntersectsWith(Line2D _line, double minEdgeLength, out Line2D[] _sections)
        {
            List<Vector2d> _intersections = new List<Vector2d>();
            double offset = 0.001;
            double dy = _line.End.Y - _line.Start.Y;
            double dx = _line.End.X - _line.Start.X;
            double multipler = _line.Start.X < _line.End.X ? +1 : -1;

            double _startX = _line.Start.X - multipler * offset;
            double _endX = _line.End.X + multipler * offset;
            Line2D _offsetLine;

            if (dy != 0 && dx != 0)
            {
                double _startY = _line.Start.Y - multipler * ((_line.End.Y - _line.Start.Y) / (_line.End.X - _line.Start.X)) * offset;
                double _endY = _line.End.Y + multipler * ((_line.End.Y - _line.Start.Y) / (_line.End.X - _line.Start.X)) * offset;

                _offsetLine = new Line2D(_startX, _startY, _endX, _endY);
            }
            else if (dy == 0)
            {
                _offsetLine = new Line2D(_startX, _line.Start.Y, _endX, _line.End.Y);
            }
            else
            {
                if (_line.End.Y - _line.Start.Y > 0)
                {
                    _offsetLine = new Line2D(_line.Start.X, _line.Start.Y - offset, _line.End.X, _line.End.Y + offset);
                }
                else
                {
                    _offsetLine = new Line2D(_line.Start.X, _line.Start.Y + offset, _line.End.X, _line.End.Y - offset);
                }
            }

            ZalmeVan.Geometry.Line2DIntersection intersection = new Line2DIntersection();
            List<Line2D> _outEdges = new List<Line2D>();
            if (_line.Length != 0 && Bounds.IntersectsWith(_offsetLine))
            {
                for (int i = 0; i < Edges.Length; i++)
                {
                    if (Edges[i].Length < minEdgeLength) continue;
                    intersection = Edges[i].getLine2DIntersection(_offsetLine);
                    if (intersection.Exists && _intersections.Count < 2)
                    {
                        Vector2d _temp = (Vector2d)intersection.Shared;
                        bool _flag = true;
                        for (int j = 0; j < _intersections.Count; j++)
                        {
                            if (Math.Abs(_intersections[j].X - _temp.X) < 0.001 && Math.Abs(_intersections[j].Y - _temp.Y) < 0.001)
                            {
                                _flag = false;
                                break;
                            }
                        }
                        if (_flag)
                        {
                            _intersections.Add(_temp);

                            if (new Line2D(Edges[i].Start, _temp).Length != 0)
                            {
                                _outEdges.Add(new Line2D(Edges[i].Start, _temp));
                            }

                            if (new Line2D(_temp, Edges[i].End).Length != 0)
                            {
                                _outEdges.Add(new Line2D(_temp, Edges[i].End));
                            }
                        }
                        else
                        {
                            _outEdges.Add(Edges[i]);
                        }
                    }
                    else
                    {
                        //Add these edges for subdivision
                        _outEdges.Add(Edges[i]);
                    }
                }
                if (_intersections.Count >= 2)
                {
                    Line2D _pivot = new Line2D(_intersections[0], _intersections[1]);
                    if (_pivot.Length != 0)
                    {
                        _outEdges.Add(_pivot);
                    }

                    _sections = new Line2D[_outEdges.Count];
                    for (int i = 0; i < _sections.Length; i++)
                    {
                        _sections[i] = _outEdges[i];
                    }
                    return _pivot;
                }
                else
                {
                    _sections = new Line2D[0];
                    return Line2D.Empty;
                }
            }
            _sections = new Line2D[0];
            return Line2D.Empty;
        }

        /// <summary>
        /// Builds a planar subdivision from segments such as the _sections that IntersectsWith
        /// produces and wraps its polygons as STreePoly. RectifyPolygonSuccession orders the pieces
        /// by their side of the shared cut; if it throws, the polygons are wrapped in the order
        /// Subdivision produced them.
        /// </summary>
        public STreePoly[] CalculateSplitPolygons(Line2D[] _lines)
        {
            ZalmeVan.Geometry.Subdivision _subdivision = ZalmeVan.Geometry.Subdivision.FromLines(_lines, 0);
            var _polygonsDouble = _subdivision.ToPolygons();
            // Sized for every polygon so the fallback below can fill it.
            var _polygonsArray = new STreePoly[_polygonsDouble.GetLength(0)];
            try
            {
                _polygonsArray = RectifyPolygonSuccession(_polygonsDouble);
            }
            catch
            {
                // The fallback keeps every polygon Subdivision returned, whereas the rectified
                // result holds two at most.
                for (int i = 0; i < _polygonsDouble.GetLength(0); i++)
                {
                    _polygonsArray[i] = new STreePoly(_polygonsDouble[i]);
                }
            }
            for (int i = 0; i < _polygonsArray.Length; i++)
            {
                _polygonsDouble[i] = new Vector2d[_polygonsArray[i].Vertices.Length];
                for (int j = 0; j < _polygonsArray[i].Vertices.Length; j++)
                {
                    _polygonsDouble[i][j] = _polygonsArray[i].Vertices[j];
                }
            }
            return _polygonsArray;
        }

        /// <summary>
        /// Finds two distinct vertices shared by consecutive polygons, which span the cut between
        /// them, and returns the first two polygons ordered by which side of that cut polygon 0
        /// lies on. The result array has two slots, so further pieces from the subdivision are not
        /// returned; the last branch wraps a lone polygon.
        /// </summary>
        private STreePoly[] RectifyPolygonSuccession(Vector2d[][] _polygons)
        {
            Vector2d[] _intersections = new Vector2d[2];
            STreePoly[] _rectPolygons = new STreePoly[2];
            int counter = 0;
            bool _flag = false;

            for (int i = 0; i < _polygons.GetLength(0) - 1; i++)
            {
                for (int j = 0; j < _polygons[i].Length; j++)
                {
                    for (int k = 0; k < _polygons[i + 1].Length; k++)
                    {
                        // A match fills the next slot, and a match equal to the previous one is
                        // discarded by stepping counter back, so the search ends only on two
                        // different shared points: matches A, A, B store A and then B.
                        if (_polygons[i][j] == _polygons[i + 1][k])
                        {
                            _intersections[counter] = _polygons[i][j];
                            counter++;
                        }
                        if (counter > 1 && _intersections[counter - 1] != _intersections[counter - 2])
                        {
                            _flag = true;
                            break;
                        }
                        else if (counter > 1 && _intersections[counter - 1] == _intersections[counter - 2])
                        {
                            counter--;
                        }
                    }
                    if (_flag)
                    {
                        break;
                    }
                }

                if (_flag == true)
                {
                    break;
                }
            }

            Line2D _line = new Line2D(_intersections[0], _intersections[1]);
            int index = 0;
            // Skips polygon 0's vertices that Locate reports as NW or MidMid against the cut, so
            // the side test below uses the first vertex with another location.
            while(_line.Locate(_polygons[0][index]) == Line2DLocation.NW || _line.Locate(_polygons[0][index]) == Line2DLocation.MidMid)
            {
                index++;
            }

            // The cut's Angle is compared with the open range -3π/4 to π/4 (-135° to 45°). Inside
            // it, the test is whether the sample vertex is East of the cut, outside it whether it
            // is North, and a positive test puts polygon 1 first, so the order depends on the side
            // rather than on the subdivision's output order.
            double _rotationHorizontal1 = -3 * Math.PI / 4;
            double _rotationHorizontal2 = Math.PI / 4;

            if (_polygons.GetLength(0) > 1)
            {
                if (_line.Angle > _rotationHorizontal1 && _line.Angle < _rotationHorizontal2)
                {
                    if (_line.Locate(_polygons[0][index]) == Line2DLocation.East)
                    {
                        _rectPolygons[0] = new STreePoly(_polygons[1]);
                        _rectPolygons[1] = new STreePoly(_polygons[0]);
                    }
                    else
                    {
                        _rectPolygons[0] = new STreePoly(_polygons[0]);
                        _rectPolygons[1] = new STreePoly(_polygons[1]);
                    }
                }
                else
                {
                    if(_line.Locate(_polygons[0][index]) == Line2DLocation.North)
                    {
                        _rectPolygons[0] = new STreePoly(_polygons[1]);
                        _rectPolygons[1] = new STreePoly(_polygons[0]);
                    }
                    else
                    {
                        _rectPolygons[0] = new STreePoly(_polygons[0]);
                        _rectPolygons[1] = new STreePoly(_polygons[1]);
                    }
                }
            }
            else if (_polygons.GetLength(0) == 1)
            {
                _rectPolygons = new STreePoly[] { new STreePoly(_polygons[0]) };
            }
            
            return _rectPolygons;
        }

        /// <summary>
        /// Places the polygon on _line. The edge whose midpoint is nearest the line's midpoint is
        /// translated onto that midpoint, e.g. line midpoint (5,5) and edge midpoint (2,1) shift
        /// every vertex by (3,4); the polygon is then turned about the point where that edge meets
        /// _line. Move must run first because Rotate reads Edges[_index] after Update has rebuilt
        /// it at the new position.
        /// </summary>
        public void MoveTo(Line2D _line)
        {
            Vector2d _mid = CalculateMidPoint(_line);

            List<Vector2d> _edgeMids = new List<Vector2d>();
            for (int i = 0; i < Edges.Length; i++)
            {
                _edgeMids.Add(CalculateMidPoint(Edges[i]));
            }

            int _index = GeoAlgorithms2D.NearestPoint(_edgeMids.ToArray(), _mid);
            //Move
            Move(_mid, _edgeMids[_index]);
            //Rotate

            

            Rotate(Edges[_index], _line);
        }

        /// <summary>
        /// Turns every vertex about the point where _reference meets _line, by the angle
        /// AngleBetween gives for _reference.Start, the end of _line nearest it and that point.
        /// When the two lines do not have the Intersection relation, the polygon is left unchanged.
        /// </summary>
        public void Rotate(Line2D _reference, Line2D _line)
        {
            Line2DIntersection _intersection = _reference.getLine2DIntersection(_line);
            if (_intersection.Relation != Line2DRelation.Intersection)
            {
                return;
            }
            
            Vector2d _origin = _reference.Start;
            Vector2d _refProj = (GeoAlgorithms2D.DistancePoints(_origin, _line.Start) < GeoAlgorithms2D.DistancePoints(_origin, _line.End)) ? _line.Start : _line.End;
            Vector2d _interProj = (Vector2d)_intersection.Shared;
            double theta = GeoAlgorithms2D.AngleBetween(_origin, _refProj, _interProj);

            Vector2d[] _rotations = new Vector2d[Vertices.Length];
            for (int i = 0; i < Vertices.Length; i++)
            {
                // Translate to the pivot, apply the standard rotation matrix (counter-clockwise
                // for positive theta in a y-up frame), translate back. With theta = π/2 a vertex
                // at pivot + (1,0) moves to pivot + (0,1).
                Vector2d _rotated = Vertices[i] - _interProj;               
                double _x1 = _rotated.X * Math.Cos(theta) - _rotated.Y * Math.Sin(theta);
                double _y1 = _rotated.X * Math.Sin(theta) + _rotated.Y * Math.Cos(theta);
                _rotations[i] = new Vector2d(_x1, _y1) + _interProj;
            }
            Update(_rotations);
        }

        /// <summary>
        /// Keeps Edges and Bounds in step with a new vertex array. minBounds and rotatedAngle are
        /// left as they were, and for an empty array Bounds keeps its old value.
        /// </summary>
        private void Update(Vector2d[] _vertices)
        {
            Vertices = _vertices;
            Edges = GeoAlgorithms2D.ConnectPoints(true, _vertices);
            if (_vertices.Length != 0)
            {
                Bounds = GeoAlgorithms2D.BoundingBoxAdjusted(Vertices);
            }
        }

        /// <summary>
        /// Shifts every vertex by _destination minus _reference, so the point _reference lands on
        /// _destination; a new array is built and the old one is left unmodified.
        /// </summary>
        public void Move(Vector2d _destination, Vector2d _reference)
        {
            double _offsetX = _destination.X - _reference.X;
            double _offsetY = _destination.Y - _reference.Y;
            Vector2d[] _vertices = new Vector2d[Vertices.Length];

            for (int i = 0; i < _vertices.Length; i++)
            {
                _vertices[i] = new Vector2d(Vertices[i].X + _offsetX, Vertices[i].Y + _offsetY);
            }

            Update(_vertices);
        }

        /// <summary>
        /// Start plus half the difference: (2,4)–(6,0) gives (4,2).
        /// </summary>
        private Vector2d CalculateMidPoint(Line2D _line)
        {
            double _mX = _line.Start.X + (_line.End.X - _line.Start.X) / 2;
            double _mY = _line.Start.Y + (_line.End.Y - _line.Start.Y) / 2;
            return new Vector2d(_mX, _mY);
        }


        /// <summary>
        /// Segment intersection in parametric form. _den is the cross product of the two directions
        /// and is zero for parallel or collinear segments; _r and _s are the crossing's positions
        /// along each segment, and it lies on both only when both are in [0,1]. Every miss returns
        /// (0,0), so a real crossing at the origin looks the same as no crossing.
        /// </summary>
        public static Vector2d FindLine2DIntersection(Line2D _line1, Line2D _line2)
        {
            double _den = (_line1.End.X - _line1.Start.X) * (_line2.End.Y - _line2.Start.Y) - (_line1.End.Y - _line1.Start.Y) * (_line2.End.X - _line2.Start.X);

            if (_den == 0)
            {
                return new Vector2d();
            }

            // For (0,0)–(2,2) and (0,2)–(2,0): _den = 2·(-2) - 2·2 = -8, _r = -4 / -8 = 0.5 and _s
            // = 0.5, giving (1,1).
            double _r = ((_line1.Start.Y - _line2.Start.Y) * (_line2.End.X - _line2.Start.X) - (_line1.Start.X - _line2.Start.X) * (_line2.End.Y - _line2.Start.Y)) / _den;
            double _s = ((_line1.Start.Y - _line2.Start.Y) * (_line1.End.X - _line1.Start.X) - (_line1.Start.X - _line2.Start.X) * (_line1.End.Y - _line1.Start.Y)) / _den;
            
            if (_r < 0 || _r > 1 || _s < 0 || _s > 1)
            {
                return new Vector2d();
            }

            double dY = _line1.Start.Y + _r * (_line1.End.Y - _line1.Start.Y);
            double dX = _line1.Start.X + _r * (_line1.End.X - _line1.Start.X);
            return new Vector2d(dX, dY);
        }

        /// <summary>
        /// Returns the first path of _clip minus the first path of (_subject XOR _clip). When the
        /// XOR is a single path the result is the overlap of the two polygons, since removing the
        /// symmetric difference from _clip leaves their intersection. Coordinates are truncated to
        /// integers first, and the console output only reports whether the XOR found anything.
        /// </summary>
        public static STreePoly ClipPolygons(STreePoly _clip, STreePoly _subject)
        {
            List<List<IntPoint>> _paths = new List<List<IntPoint>>();
            List<List<IntPoint>> _solution = new List<List<IntPoint>>();
            List<List<IntPoint>> _clipToSolution = new List<List<IntPoint>>();
            List<IntPoint> _clipPathArray = new List<IntPoint>();
            List<IntPoint> _subjectPathArray = new List<IntPoint>();

            ClipperLib.Clipper _clipper = new ClipperLib.Clipper();
            _subjectPathArray = _subject.FromPolygonToListIntPoint();
            _paths.Add(_subjectPathArray);
            _clipper.AddPaths(_paths, PolyType.ptSubject, true);

            _clipPathArray = _clip.FromPolygonToListIntPoint();
            // _paths is emptied first, so the clip set receives only the clip path.
            _paths.Clear();
            _paths.Add(_clipPathArray);
            _clipper.AddPaths(_paths, PolyType.ptClip, true);

            // pftPositive fills only regions with positive winding, so the vertex order of both
            // polygons decides which areas take part.
            _clipper.Execute(ClipType.ctXor, _solution, PolyFillType.pftPositive, PolyFillType.pftPositive);

            if (_solution.Count == 0)
            {
                Console.WriteLine("no intersection");
            }
            else
            {
                Console.WriteLine("intersection");
            }
            // Clear removes both earlier paths, so the difference uses only the clip polygon and
            // the XOR result.
            _clipper.Clear();
            _paths.Clear();
            _paths.Add(_clipPathArray);
            _clipper.AddPaths(_paths, PolyType.ptSubject, true);
            _paths.Clear();
            // _solution[0] is only used when the XOR step returned at least one path.
            if (_solution.Count > 0)
            {
                _paths.Add(_solution[0]);
            }
            _clipper.AddPaths(_paths, PolyType.ptClip, true);

            // This Execute overload applies even-odd filling to both polygon sets.
            _clipper.Execute(ClipType.ctDifference, _clipToSolution);

            STreePoly _output;
            // Only the first resulting path is kept; any further paths are dropped.
            if (_clipToSolution.Count > 0)
            {
                _output = FromListIntPointToPolygon(_clipToSolution[0]);
            }
            else
            {
                _output = Empty;
            }

            return _output;
        }

        /// <summary>
        /// Converts Clipper's long coordinates back to doubles without scaling.
        /// </summary>
        private static STreePoly FromListIntPointToPolygon(List<IntPoint> _intPTList)
        {
            Vector2d[] _vertices = new Vector2d[_intPTList.Count];
            for (int i = 0; i < _intPTList.Count; i++)
            {
                _vertices[i] = new Vector2d(_intPTList[i].X, _intPTList[i].Y);
            }
            return new STreePoly(_vertices);
        }

        /// <summary>
        /// The cast to long truncates toward zero, so 12.9 becomes 12 and -0.5 becomes 0;
        /// ClipPolygons therefore works on a grid of whole units.
        /// </summary>
        private List<IntPoint> FromPolygonToListIntPoint()
        {
            List<IntPoint> _output = new List<IntPoint>();
            for (int i = 0; i < Vertices.Length; i++)
            {
                _output.Add(new IntPoint((long)Vertices[i].X, (long)Vertices[i].Y));
            }
            return _output;
        }

        /// <summary>
        /// Shoelace centroid: each edge's cross term a = x1·y2 − x2·y1 adds to twice the signed
        /// area and weights the sum of its end points. Dividing by 6A cancels the sign, so either
        /// vertex order gives the same point. An empty array throws at the closing step, and zero
        /// area divides by zero, giving NaN or infinity.
        /// </summary>
        public static Vector2d GetCentroidAsVector2d(Vector2d[] _vertices)
        {
            double A = 0;
            double x1 = 0,
                   y1 = 0,
                   x2 = 0,
                   y2 = 0,
                   a = 0,
                   Cx = 0,
                   Cy = 0;
            int i = 0;

            for (i = 0; i < _vertices.Length - 1; i++)
            {
                x1 = _vertices[i].X;
                y1 = _vertices[i].Y;
                x2 = _vertices[i + 1].X;
                y2 = _vertices[i + 1].Y;

                a = x1 * y2 - x2 * y1;
                A += a;
                Cx += (x1 + x2) * a;
                Cy += (y1 + y2) * a;
            }
            // After the loop i is the last index, so this adds the closing edge back to vertex 0;
            // a first vertex repeated at the end only adds a zero term.
            x1 = _vertices[i].X;
            y1 = _vertices[i].Y;
            x2 = _vertices[0].X;
            y2 = _vertices[0].Y;

            a = x1 * y2 - x2 * y1;
            A += a;
            Cx += (x1 + x2) * a;
            Cy += (y1 + y2) * a;

            // For the square (0,0),(2,0),(2,2),(0,2) the terms are 0, 4, 4 and 0, so A = 4, Cx =
            // 24 / 24 = 1 and Cy = 1.
            A *= 0.5;
            Cx /= 6 * A;
            Cy /= 6 * A;

            return new Vector2d(Cx, Cy);
        }

        /// <summary>
        /// The list holds the polygons' own Vertices arrays, not copies, so writing into them
        /// changes the polygons.
        /// </summary>
        public static List<Vector2d[]> ToListVector2dArray(STreePoly[] _polygons)
        {
            List<Vector2d[]> _output = new List<Vector2d[]>();

            for (int i = 0; i < _polygons.Length; i++)
            {
                Vector2d[] _vertices = _polygons[i].Vertices;
                _output.Add(_vertices);
            }

            return _output;
        }
        /// <summary>
        /// Each STreePoly keeps the inner array it was given, so the input arrays and the new
        /// polygons share storage.
        /// </summary>
        public static STreePoly[] ToPolygonArrayFromVector2dArray(Vector2d[][] _polygons)
        {
            STreePoly[] _output = new STreePoly[_polygons.GetLength(0)];

            for (int i = 0; i < _polygons.GetLength(0); i++)
            {
                Vector2d[] _vertices = _polygons[i];
                _output[i] = new STreePoly(_vertices);
            }

            return _output;
        }
    }
}
