/*
 * Models a closed 2D polygon as a vertex array, an edge array built from it with
 * GeoAlgorithms2D.ConnectPoints, and a minimal bounding rectangle (MinBoundary). RotatedAngle is
 * derived once, at construction, from the longest side of that rectangle. Move and
 * RotateWithRefLine compute new vertex arrays and hand them to Update, which rebuilds edges and
 * boundary. MoveTo chains the two to place one of the polygon's edges onto a target line.
 * IntersectWith splits the edges with a slightly extended line, PolygonsFromLines and PolygonTopo
 * turn line sets back into an ordered pair of polygons, and RotatePolygonWithAngle and
 * RotatePolygonsBack rotate about the origin into a new instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalmeVan.Geometry;
using OpenTK;
using System.Windows.Forms;

namespace UrbanFabricSynthesis.SynthesisTreeEssentials
{
    public class Polygon
    {
        #region Fields
        public static readonly Polygon Empty;
        //the angle rotation tolerance(threshold)
        private readonly double angleRotationEps = 0.01;
        private double minWidth = 20;
        #endregion

        #region Properties/Accessors
        /// <summary>
        /// Assigning this setter does not refresh Edges or MinBoundary; only the vertex constructor
        /// and Update keep the three in step.
        /// </summary>
        public Vector2d[] Vertices { get; set; }

        /// <summary>
        /// MoveTo and IntersectWith walk these edges, not Vertices, so they see whatever the last
        /// constructor or Update built.
        /// </summary>
        public Line2D[] Edges { get; set; }

        /// <summary>
        /// DeterminePolyRotAngleRad takes its longest edge to derive RotatedAngle.
        /// </summary>
        public Poly2D MinBoundary { get; set; }

        //rotation angle in radian
        public double RotatedAngle { get; set; }

        public double MinWidth
        {
            get { return minWidth; }
            set { minWidth = value; }
        }
        #endregion

        #region Contructors and Destructors
        /// <summary>
        /// Leaves Vertices, Edges and MinBoundary null, so MoveTo, IntersectWith, getArea and the
        /// rotations fail until they are assigned.
        /// </summary>
        public Polygon()
        {
        }

        public Polygon(Vector2d[] vertices)
        {
            // The caller's array is stored by reference, so later writes to it show through
            // Vertices without updating Edges or MinBoundary.
            Vertices = vertices;
            Edges = GeoAlgorithms2D.ConnectPoints(true, Vertices);
            var points = new List<Vector2d>(vertices);
            var minBoundingRect = GeoAlgorithms2D.MinimalBoundingRectangle(points);
            MinBoundary = new Poly2D(minBoundingRect);
            if (MinBoundary == null)
            {
                RotatedAngle = 0;
            }
            else
            {
                // DeterminePolyRotAngleRad catches its own exceptions and sets 0, so a degenerate
                // boundary gives RotatedAngle 0 instead of failing construction.
                DeterminePolyRotAngleRad();
            }
        }

        /// <summary>
        /// Builds fresh vertex and edge arrays so a later Update on either polygon replaces only
        /// its own arrays; RotatedAngle is carried over, not recomputed.
        /// </summary>
        public Polygon(Polygon region)
        {
            Vertices = new Vector2d[region.Vertices.Length];
            for (int i = 0; i < region.Vertices.Length; i++)
            {
                Vertices[i] = new Vector2d(region.Vertices[i].X, region.Vertices[i].Y);
            }
            Edges = new Line2D[region.Edges.Length];
            for (int i = 0; i < region.Edges.Length; i++)
            {
                Edges[i] = region.Edges[i].Clone();
            }
            MinBoundary = new Poly2D(region.MinBoundary);
            RotatedAngle = region.RotatedAngle;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Start plus half the delta; for (0,0)–(4,2) this gives (2,1).
        /// </summary>
        private Vector2d getMidPoint(Line2D line)
        {
            var x = line.Start.X + (line.End.X - line.Start.X) / 2;
            var y = line.Start.Y + (line.End.Y - line.Start.Y) / 2;
            return new Vector2d(x, y);
        }

        /// <summary>
        /// Shifts every vertex by dest − src; dest (5,5) and src (2,1) give a shift of (3,4).
        /// RotatedAngle is left unchanged.
        /// </summary>
        void Move(Vector2d dest, Vector2d src)
        {
            var deltaX = dest.X - src.X;
            var deltaY = dest.Y - src.Y;

            Vector2d[] newVertices = new Vector2d[Vertices.Length];
            for (int i = 0; i < newVertices.Length; i++)
            {
                newVertices[i] = new Vector2d(Vertices[i].X + deltaX, Vertices[i].Y + deltaY);
            }
            Update(newVertices);
        }

        /// <summary>
        /// A null array fails at the Length check. RotatedAngle is not recomputed here, so it keeps
        /// the value from construction.
        /// </summary>
        void Update(Vector2d[] vertices)
        {
            if (vertices.Length == 0)
                throw new ArgumentException("Vertices are empty.", "vertices");

            Vertices = vertices;
            Edges = GeoAlgorithms2D.ConnectPoints(true, vertices);
            var points = new List<Vector2d>(vertices);
            var corners = GeoAlgorithms2D.MinimalBoundingRectangle(points);
            this.MinBoundary = new Poly2D(corners);
        }

        /// <summary>
        /// Rotates the whole polygon about the point where the two lines cross. If they do not
        /// intersect (for example, parallel lines), the polygon is left as it is.
        /// </summary>
        void RotateWithRefLine(Line2D refLine, Line2D line)
        {
            var intersection = refLine.getLine2DIntersection(line);
            if (intersection.Relation != Line2DRelation.Intersection)
            {
                return;
            }

            Vector2d vertstart = refLine.Start;
            // The endpoint of the target line nearer to refLine.Start is the one whose angle is
            // measured, with the crossing point as the vertex of the angle.
            Vector2d vertend = GeoAlgorithms2D.DistancePoints(vertstart, line.Start) < GeoAlgorithms2D.DistancePoints(vertstart, line.End) ? line.Start : line.End;
            Vector2d vertmid = intersection.Shared.Value;

            var rad = GeoAlgorithms2D.AngleBetween(vertstart, vertend, vertmid);
            Vector2d[] newVertices = new Vector2d[Vertices.Length];
            for (int i = 0; i < Vertices.Length; i++)
            {
                // Standard 2D rotation about vertmid: translate to the pivot, apply the rotation
                // matrix, translate back.
                var vert = Vertices[i] - vertmid;
                var vertX = vert.X * Math.Cos(rad) - vert.Y * Math.Sin(rad);
                var vertY = vert.X * Math.Sin(rad) + vert.Y * Math.Cos(rad);
                newVertices[i] = new Vector2d(vertX, vertY) + vertmid;
            }
            Update(newVertices);
        }

        /// <summary>
        /// Translates the polygon so the midpoint of its edge nearest the target line's midpoint
        /// lands on it, then rotates that edge toward the line.
        /// </summary>
        public void MoveTo(Line2D line)
        {
            var mid = getMidPoint(line);
            List<Vector2d> midlist = new List<Vector2d>();
            for (int i = 0; i < Edges.Length; i++)
            {
                midlist.Add(getMidPoint(Edges[i]));
            }
            var mindex = GeoAlgorithms2D.NearestPoint(midlist.ToArray(), mid);
            // Move runs first and rebuilds Edges, so Edges[mindex] in the next call is the
            // translated edge, whose midpoint now lies on the line and serves as the pivot.
            Move(mid, midlist[mindex]);
            RotateWithRefLine(Edges[mindex], line);
        }

        /// <summary>
        /// Splits every edge crossed by the line at the crossing point and returns the chord
        /// between the first two distinct crossings, which is also appended to sections.
        /// </summary>
        public Line2D IntersectWith(Line2D line, out Line2D[] sections)
        {
            var deltay = line.End.Y - line.Start.Y;
            var deltax = line.End.X - line.Start.X;
            var minterm = 0.001;
            // The sign follows the line's direction (x, or y for vertical lines), so both ends are
            // pushed outward and crossings exactly at the endpoints still register.
            var sign = deltax != 0 ? (line.Start.X < line.End.X ? 1 : -1) : (line.Start.Y < line.End.Y ? 1 : -1);
            var startX = line.Start.X - sign * minterm;
            var endX = line.End.X + sign * minterm;
            double startY, endY;
            Line2D extLine;

            if (deltax != 0)
            {
                // For non-vertical lines the 0.001 extension is along x, with y following the
                // slope; (0,0)–(10,5) becomes (−0.001,−0.0005)–(10.001,5.0005).
                startY = line.Start.Y - sign * deltay / deltax * minterm;
                endY = line.End.Y + sign * deltay / deltax * minterm;
                extLine = new Line2D(startX, startY, endX, endY);
            }
            else
            {
                extLine = new Line2D(line.Start.X, line.Start.Y - sign * minterm, line.End.X, line.End.Y + sign * minterm);
            }

            Line2DIntersection inter = new Line2DIntersection();
            List<Line2D> subsecs = new List<Line2D>();
            Vector2d vert = new Vector2d();
            List<Vector2d> verts = new List<Vector2d>();
            var eps = 0.001;
            // A zero-length line skips the loop, so sections comes back empty with Line2D.Empty.
            if (line.Length != 0)
            {
                for (int i = 0; i < Edges.Length; i++)
                {
                    inter = Edges[i].getLine2DIntersection(extLine);
                    if (inter.Exists)
                    {
                        //get intersect points and remove depulicated points
                        vert = inter.Shared.Value;

                        // True means the point is new. A crossing within eps of one already found,
                        // such as a shared vertex hit from both of its edges, leaves the second
                        // edge whole.
                        var repeat = true;
                        for (int j = 0; j < verts.Count; j++) 
                        {
                            if ( GeoAlgorithms2D.DistancePoints(verts[j], vert) < eps)
                            {
                                repeat = false;
                                break;
                            }
                        }
                        if (repeat)
                        {
                            verts.Add(vert);
                            // Zero-length pieces, produced when the crossing is an edge endpoint,
                            // are not added.
                            Line2D subsec = new Line2D(Edges[i].Start, vert);
                            if (subsec.Length != 0)
                            {
                                subsecs.Add(subsec.Clone());
                            }
                            subsec = new Line2D(vert, Edges[i].End);
                            if (subsec.Length != 0)
                            {
                                subsecs.Add(subsec.Clone());
                            }
                        }
                        else
                        {
                            subsecs.Add(Edges[i]);
                        }

                    }
                    else
                    {
                        subsecs.Add(Edges[i]);
                    }
                }
            }

            // Only the first two crossings in edge order form the chord; further crossings of a
            // concave polygon still split their edges but are not joined.
            if (verts.Count >= 2)
            {
                Line2D interSection = new Line2D(verts[0], verts[1]);
                if (interSection.Length != 0)
                {
                subsecs.Add(interSection);
                }

                sections = new Line2D[subsecs.Count];
                Array.Copy(subsecs.ToArray(), sections, subsecs.Count);
                return interSection;
            }

            sections = new Line2D[0];
            return Line2D.Empty;
        }

        /// <summary>
        /// Lets Subdivision build faces from the lines, then keeps only the first two faces,
        /// ordered by PolygonTopo.
        /// </summary>
        public Polygon[] PolygonsFromLines(Line2D[] lines)
        {
            Subdivision res= Subdivision.FromLines(lines, 0);
            var polyVertsList = res.ToPolygons();
            
            //order Polygons
            return PolygonTopo(polyVertsList);
        }

        /// <summary>
        /// Always returns two slots. With fewer than two inputs both stay null, and inputs past the
        /// second are ignored.
        /// </summary>
        public Polygon[] PolygonTopo(Vector2d[][] polygons)
        {
            Polygon[] polysOrdered = new Polygon[2] ;
            if (polygons.GetLength(0) >= 2)
            {
                Poly2D poly1 = new Poly2D(polygons[0]);
                Poly2D poly2 = new Poly2D(polygons[1]);
                // Pieces that lie further apart on x than on y are side by side and ordered by
                // Left; the others lie one above the other and are ordered by Top.
                bool sideBySide = Math.Abs(poly1.Left - poly2.Left) > Math.Abs(poly1.Top - poly2.Top);
                // Ties keep the input order. For example, Left values 0 and 10 with Tops 0 and 2
                // are side by side, and polygons[0] stays first.
                if (sideBySide && poly1.Left - poly2.Left <= 0)
                {
                    polysOrdered[0] = new Polygon(polygons[0]);
                    polysOrdered[1] = new Polygon(polygons[1]);
                }
                else if (sideBySide)
                {
                    polysOrdered[0] = new Polygon(polygons[1]);
                    polysOrdered[1] = new Polygon(polygons[0]);
                }
                else if (poly1.Top - poly2.Top <= 0)
                {
                    polysOrdered[0] = new Polygon(polygons[0]);
                    polysOrdered[1] = new Polygon(polygons[1]);
                }
                else
                {
                    polysOrdered[0] = new Polygon(polygons[1]);
                    polysOrdered[1] = new Polygon(polygons[0]);
                }
            }
            return polysOrdered;
        }
       
        /// <summary>
        /// determine rotation angle in radian by tranverse and get vertical longest side
        /// </summary>
        private void DeterminePolyRotAngleRad()
        {
            // If no boundary edge is longer than 0, maxIndex stays −1 and the indexing below
            // throws; the catch turns that, like any other failure, into RotatedAngle 0.
            try
            {
            double maxLen = 0;
            int maxIndex = -1;
            //get the longest side of the parcel
            for (int i = 0; i < MinBoundary.Edges.Count; i++)
            {
                if (MinBoundary.Edges[i].Length > maxLen)
                {
                    maxLen = MinBoundary.Edges[i].Length;
                    maxIndex = i;

                }
            }

            // The direction of an edge does not matter, so the angle is folded into [0, π] first.
            var angleRad = MinBoundary.Edges[maxIndex].Angle;
            //get angle to rotate
            if (angleRad > Math.PI)
                angleRad -= 2 * Math.PI;
            if (angleRad < 0)
                angleRad += Math.PI;
            // Turns the longest side to the nearest axis. Above 3π/4 it turns to π; between π/4
            // and 3π/4 it turns to π/2; below π/4 it turns to 0. For example, 2.0 gives π/2 − 2.0
            // ≈ −0.43, and 0.3 gives −0.3.
            if ((angleRad - Math.PI / 2) > angleRotationEps)
            {
                if ((angleRad - Math.PI / 4 * 3) > angleRotationEps)
                {
                    RotatedAngle = (Math.PI - angleRad);
                }
                else
                {
                    RotatedAngle = (Math.PI / 2 - angleRad);
                }

            }
            else
            {
                if ((Math.PI / 2 - angleRad) > angleRotationEps)
                {
                    if ((angleRad - Math.PI / 4) > angleRotationEps)
                    {
                        RotatedAngle = (Math.PI / 2 - angleRad);
                    }
                    else
                    {
                        RotatedAngle = (-angleRad);
                    }

                }
                else   //no need to rotate polygon
                {
                    // Within eps of π/2 on either side, the side already counts as vertical.
                    RotatedAngle = 0;
                }
            }
            }
            catch (Exception)
            {
            RotatedAngle = 0;
                
            }
        }

        /// <summary>
        /// rotate the polygon and rely on MinimalBoundingRectangle for boundary box 
        /// </summary>
        /// <remarks>remove lines when rotate polygon
        /// rotate the polygon by transfrom the vertices</remarks>
        /// <param name="angleRad">angle,rotated with regards to Cartesian oriented with respect to the horizontal axis</param>
        public Polygon RotatePolygonWithAngle(double angleRad)
        {
            Vector2d[] verticesRotated = new Vector2d[Vertices.Length];
            // Rotations no larger than the tolerance return this same instance, not a copy, so
            // changes to the result also change the source.
            if (Math.Abs(angleRad) > angleRotationEps)
            {
                for (int i = 0; i < verticesRotated.Length; i++)
                {
                    Vector2d vertice = Vertices[i];
                    // Rotates about the origin (0,0), not about the polygon itself; a positive
                    // angle turns the vertices counterclockwise in y-up coordinates.
                    var resX = vertice.X * Math.Cos(angleRad) - vertice.Y * Math.Sin(angleRad);
                    var resY = vertice.X * Math.Sin(angleRad) + vertice.Y * Math.Cos(angleRad);
                    verticesRotated[i] = new Vector2d(resX, resY);
                }
                //build polygon
                Polygon result = new Polygon(verticesRotated);
                var corners = GeoAlgorithms2D.MinimalBoundingRectangle(new List<Vector2d>(verticesRotated));
                if (corners != null && corners.Length != 0)
                {
                    result.MinBoundary = new Poly2D(corners);
                }
                else
                {
                    var rect = GeoAlgorithms2D.BoundingBoxAdjusted(Vertices);
                    result.MinBoundary = new Poly2D(rect.Points);
                }
                result.Edges = GeoAlgorithms2D.ConnectPoints(true, verticesRotated);
                // The result keeps the source's RotatedAngle, not one derived from its rotated
                // shape.
                result.RotatedAngle = this.RotatedAngle;
                return result;
            }
            return this;
        }

        /// <summary>
        /// rotate polygons back 
        /// </summary>
        /// <param name="angleRad">rotation angel in radian</param>
        /// <returns></returns>
        public Polygon RotatePolygonsBack(double angleRad)
        {    
                // Negates the angle, so rotating by a and then calling this with a brings the
                // vertices back up to rounding, since both turn about the origin.
                return RotatePolygonWithAngle(-angleRad);
        }
        public double getArea()
        {
            // Reads Vertices only, so the result reflects the latest Update or direct assignment.
            return GeoAlgorithms2D.PolygonArea(Vertices);
        }

        /// <summary>
        /// Keeps the first vertex, then each vertex at least tol from its predecessor in the input,
        /// not from the last vertex kept. With tol 1, the points (0,0), (0.5,0), (5,0) give (0,0),
        /// (5,0). The closing last-to-first pair is not checked.
        /// </summary>
        private Vector2d[] SimplifyPolygon(Vector2d[] polyVertices, double tol)
        {
            List<Vector2d> verts2d = new List<Vector2d>();
            if (polyVertices == null || polyVertices.Length == 0)
            {
                return null;
            }
            verts2d.Add(polyVertices[0]);
            for (int i = 0; i < polyVertices.Length - 1; i++)
            {
                if (GeoAlgorithms2D.DistancePoints(polyVertices[i], polyVertices[i + 1]) >= tol)
                {
                    verts2d.Add(polyVertices[i + 1]);
                }
            }
            return verts2d.ToArray();
        }
        #endregion
    }
}
