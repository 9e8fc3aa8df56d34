/*
 * Grasshopper component that shifts each edge of closed room outlines sideways by its own depth
 * and rebuilds each outline from the shifted edges. SolveInstance reads the outlines and a depth
 * tree, breaks each outline into segments with CurveSegments, and reduces each segment, shifted or
 * not, to a straight line. It then joins consecutive lines at their infinite-line intersections,
 * using DotProduct to choose between one corner point and a pair of end points. Each rebuilt
 * polyline is cut at its self-intersections and broken into segments by SplitAndExplode for the
 * second output.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Tektosyne.Geometry;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using System.Xml.Linq;


namespace Utils
{
    public class CustomOffset : GH_Component
    {
        /// <summary>
        /// Key under which this component's name, description and parameter labels are looked up in
        /// the shared metadata XML.
        /// </summary>
        public static string c_id = "CustomOffset";

        /// <summary>
        /// Metadata element for this component; each registration method loads it again and
        /// overwrites this field.
        /// </summary>
        public XElement meta;

        /// <summary>
        /// The base strings are empty placeholders that the body replaces from metadata, and the
        /// resolve handler is attached before the metadata lookup runs.
        /// </summary>
        public CustomOffset() : base("","","","","")
        {
            // register assembly resolve
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(SharedResources.SharedUtils.resolve);

            // component metadata
            meta = SharedResources.SharedUtils.getXML("Utilities", c_id);
            Name = meta.Element("name").Value;
            NickName = meta.Element("nickname").Value;
            // The description becomes the metadata text followed by a new line and "v.1".
            Description = meta.Element("description").Value+"\nv."+1;
            Category =  meta.Element("category").Value;
            SubCategory = meta.Element("subCategory").Value;
        }

        public override GH_Exposure Exposure
        {
            get
            {
                // Places the component in the primary section of its subcategory.
                return GH_Exposure.primary;
            }
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Metadata is loaded again here instead of being read from the field, so registration
            // does not depend on the constructor body having set it; M[0] and M[1] must exist or
            // the indexing throws.
            meta = SharedResources.SharedUtils.getXML("Utilities", c_id);
            List<XElement> M = meta.Element("inputs").Elements("input").ToList();

            pManager.Register_GeometryParam((string)M[0].Attribute("name"), (string)M[0].Attribute("nickname"), (string)M[0].Attribute("description"), GH_ParamAccess.list);
            // Depths come as a tree: the branch at position i in path order holds one depth per
            // edge of outline i.
            pManager.Register_DoubleParam((string)M[1].Attribute("name"), (string)M[1].Attribute("nickname"), (string)M[1].Attribute("description"), GH_ParamAccess.tree);

            // Only the depth input may be left unconnected.
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            meta = SharedResources.SharedUtils.getXML("Utilities", c_id);
            List<XElement> M = meta.Element("outputs").Elements("output").ToList();

            pManager.AddCurveParameter((string)M[0].Attribute("name"), (string)M[0].Attribute("nickname"), (string)M[0].Attribute("description"), GH_ParamAccess.list);
            // The second output carries the pieces from SplitAndExplode and takes a literal label
            // instead of metadata.
            pManager.AddCurveParameter("test", "test", "test", GH_ParamAccess.tree);

        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Curve> Planar = new List<Curve>();
            DA.GetDataList(0, Planar);
            DA.Util_RemoveNullRefs(Planar);


            List<Curve> Rooms = new List<Curve>();
            List<Polyline> OffsetRooms = new List<Polyline>();

            GH_Structure<GH_Number> RoomDepths = new GH_Structure<GH_Number>();

            List<List<double>> DepthLOL = new List<List<double>>();


            // Both the outline list and the depth tree must be read successfully; otherwise
            // neither output is written.
            if (DA.GetDataList(0, Rooms) && DA.GetDataTree(1, out RoomDepths))
            {
                for (int i = 0; i < RoomDepths.PathCount; i++)
                {
                    // Branches are taken by their position in Paths, not by path value, so the
                    // depths for outline r come from the r-th branch whatever its path is.
                    var branch = RoomDepths.get_Branch(RoomDepths.Paths[i]);
                    List<double> subList = new List<double>();

                    foreach (GH_Number v in branch)
                    {
                        double vi = 0;

                        // Values that fail to cast to double are skipped, which shifts later
                        // depths onto earlier edges of the same outline.
                        if (v.CastTo(out vi))
                        {
                            subList.Add(vi);
                        }
                    }

                    DepthLOL.Add(subList);
                }

                for (int r = 0; r < Rooms.Count; r++)
                {
                    // room curve
                    Curve R = Rooms[r];

                    // break down into segment curves
                    List<Curve> Segments = new List<Curve>();

                    // Each outline is flattened to straight segments; edges without an entry in
                    // DepthLOL[r] are kept in place.
                    CurveSegments(Segments, R, true);

                    // offset segments
                    List<Line> Lines = new List<Line>();

                    for (int s = 0; s < Segments.Count(); s++) // for each segment in a room's polyline
                    {
                        // Missing entries count as zero: with 4 edges and a branch of {2, 3},
                        // edges 0 and 1 move by 2 and 3 while edges 2 and 3 stay in place; an
                        // outline with no branch keeps every edge.
                        double depth = (r < DepthLOL.Count && s < DepthLOL[r].Count) ? DepthLOL[r][s] : 0;
                        if (depth != 0)
                        {
                            // The three points give a plane with origin (1,0,0) whose normal works
                            // out to +Z, so the offset happens parallel to world XY. The distance
                            // is negated, so a positive depth moves the edge to the side opposite
                            // a positive Rhino offset. Only the end points of the first result
                            // curve are kept, which reduces it to a straight line.
                            Curve[] cs = Segments[s].Offset(new Rhino.Geometry.Plane(new Point3d(1, 0, 0), new Point3d(0, 1, 0), new Point3d(0, 0, 0)), depth * -1, 0.01, CurveOffsetCornerStyle.Sharp);

                            Lines.Add(new Line(cs[0].PointAtStart, cs[0].PointAtEnd));
                        }
                        else
                        {
                            // Zero depth keeps the chord between the segment's end points, so an
                            // arc segment also becomes a straight line here.
                            Lines.Add(new Line(Segments[s].PointAtStart, Segments[s].PointAtEnd));
                        }

                        

                    }

                    // intersect lines
                    Polyline Offset_Room = new Polyline();

                    // Each pass joins line l with line l+1; the wrap-around join of the last line
                    // with the first is handled after the loop.
                    for (int l = 0; l < Lines.Count-1; l++)
                    {
                        Line A = Lines[l];
                        Line B = Lines[l + 1];
                        double a;
                        double b;

                        // Passing false for finite segments treats both lines as infinite, so a
                        // and b are normalized parameters that may fall outside 0..1.
                        Intersection.LineLine(A, B, out a, out b, 1.0, false);
                        
                        Line Vec = new Line(A.PointAt(a), B.To);

                        // A single corner is used when the intersection lies beyond A's start and
                        // the vector from it to B's end points the same way as B. For example, A
                        // from (0,1) to (10,1) and B from (9,0) to (9,10) meet at (9,1) with a =
                        // 0.9; the vector from (9,1) to (9,10) runs along B, so (9,1) is added.
                        // Otherwise A's end and B's start are both kept, leaving a step between
                        // them.
                        if (DotProduct(Vec, B) > 0 && a > 0)
                        {
                            Offset_Room.Add(A.PointAt(a));
                        }
                        else
                        {
                            Offset_Room.Add(A.To);
                            Offset_Room.Add(B.From);
                        }
                       
                        
                    }

                    // The same corner test for the closing join of the last and first lines, so
                    // this corner, which precedes the first point in ring order, ends the list;
                    // Lines needs at least one entry here.
                    Line lastA = Lines[Lines.Count - 1];
                    Line lastB = Lines[0];
                    double la;
                    double lb;

                    Intersection.LineLine(lastA, lastB, out la, out lb, 1.0, false);

                    Line lastVec = new Line(lastA.PointAt(la), lastB.To);

                    if (DotProduct(lastVec, lastB) > 0 && la > 0)
                    {
                        Offset_Room.Add(lastA.PointAt(la));
                    }
                    else
                    {
                        Offset_Room.Add(lastA.To);
                        Offset_Room.Add(lastB.From);
                    }

                    // With n lines the ring has at least n points, and repeating the first point
                    // closes it.
                    Offset_Room.Add(Offset_Room.PointAt(0));

                    OffsetRooms.Add(Offset_Room);
                }

                {

                    List<List<Curve>> Spaces = new List<List<Curve>>();
                    DataTree<Curve> Ordered_Curves = new DataTree<Curve>();

                    foreach (Polyline r in OffsetRooms)
                    {
                        // Each offset polyline is cut where it crosses itself and then broken into
                        // segments; the pieces go into the tree without an explicit path.
                        List<Curve> Pieces = SplitAndExplode(r.ToNurbsCurve());
                        Spaces.Add(Pieces);

                        Ordered_Curves.AddRange(Pieces);
                    }

                    // Output 0 receives the rebuilt polylines and output 1 the pieces.
                    DA.SetDataList(0, OffsetRooms);
                    DA.SetDataTree(1, Ordered_Curves);
                }
            }

        }

        /// <summary>
        /// Checks whether the two lines are not nearly parallel
        /// </summary>
        /// <param name="l">First line</param>
        /// <param name="k">Second Line</param>
        /// <returns>False if the direction angles of the lines differ by about 0 or about pi radians, otherwise true</returns>
        public bool Angle(Line l, Line k)
        {
            double x1 = l.FromX;
            double x2 = l.ToX;
            double x3 = k.FromX;
            double x4 = k.ToX;
            double y1 = l.FromY;
            double y2 = l.ToY;
            double y3 = k.FromY;
            double y4 = k.ToY;

            // Difference of the two Atan2 direction angles; it lies between -2π and 2π and is not
            // normalized.
            double n = Math.Atan2(y2 - y1, x2 - x1) - Math.Atan2(y4 - y3, x4 - x3);

            // Truncates toward zero at two decimals: a difference of -3.1416 becomes -314.16, then
            // -314, then -3.14, which the exact -3.14 test below catches.
            n *= 100;
            n = (int)n;
            n /= 100;

            // As a worked case, 3.10 falls in the near-parallel band, while -3.10 falls in none of
            // the three tests.
            if ((n > -0.1 && n < 0.1) || (n > 3.03 && n < 3.20) || (n == -3.14))
            {
                return false;
            }

            return true;
        }

        public double AngleRad(Line l, Line k)
        {
            double x1 = l.FromX;
            double x2 = l.ToX;
            double x3 = k.FromX;
            double x4 = k.ToX;
            double y1 = l.FromY;
            double y2 = l.ToY;
            double y3 = k.FromY;
            double y4 = k.ToY;

            // Returns the same unnormalized difference that Angle tests; directions of 170° and
            // -170° give about 5.93 rather than -0.35.
            return Math.Atan2(y2 - y1, x2 - x1) - Math.Atan2(y4 - y3, x4 - x3);
        }

        /// <summary>
        /// Both directions are unitized, so the result is the cosine of the angle between the
        /// lines: 1 when they run the same way, -1 when they run opposite, 0 when perpendicular.
        /// SolveInstance uses only its sign.
        /// </summary>
        public double DotProduct(Line l, Line k)
        {
            double x1 = l.FromX;
            double x2 = l.ToX;
            double x3 = k.FromX;
            double x4 = k.ToX;
            double y1 = l.FromY;
            double y2 = l.ToY;
            double y3 = k.FromY;
            double y4 = k.ToY;
            double z1 = l.FromZ;
            double z2 = l.ToZ;
            double z3 = k.FromZ;
            double z4 = k.ToZ;

            Vector3d z = new Vector3d((x2 - x1), (y2 - y1), (z2 - z1));
            Vector3d _z = new Vector3d((x4 - x3), (y4 - y3), (z4 - z3));

            _z.Unitize();
            z.Unitize();

            return (z.X * _z.X) + (z.Y * _z.Y) + (_z.Z * z.Z);
        }

        /// <summary>
        /// Appends the pieces of crv to L in curve order and never clears L. With recursive set,
        /// polycurves are un-nested first and polylines are split into one LineCurve per pair of
        /// neighbouring points, so 5 points give 4 lines; without it, polylines are added whole.
        /// </summary>
        protected void CurveSegments(List<Curve> L, Curve crv, bool recursive)
        {
            var polyCurve = crv as PolyCurve;

            if (null != polyCurve)
            {
                if (recursive)
                {
                    // Un-nesting first makes Explode return leaf curves rather than nested
                    // polycurves.
                    polyCurve.RemoveNesting();
                }
                var crvs = polyCurve.Explode();
                List<Curve> flat = new List<Curve>(crvs);
                foreach (var c in crvs)
                {
                    L.Add(c.DuplicateShallow() as Curve);
                }


                return;
            }

            var polyLineCurve = crv as PolylineCurve;
            if (null != polyLineCurve)
            {
                if (recursive)
                {
                    for (int i = 0; i < polyLineCurve.PointCount - 1; i++)
                        L.Add(new LineCurve(polyLineCurve.Point(i), polyLineCurve.Point(i + 1)));

                    return;
                }
                else
                {
                    L.Add(polyLineCurve.DuplicateCurve());

                    return;
                }
            }

            Polyline pl;
            // Catches curves that form a polyline without being a PolylineCurve, such as degree-1
            // NURBS curves.
            if (crv.TryGetPolyline(out pl))
            {
                if (recursive)
                {
                    for (int i = 0; i < pl.Count - 1; i++)
                        L.Add(new LineCurve(pl[i], pl[i + 1]));

                    return;
                }
                else
                {
                    L.Add(new PolylineCurve(pl));

                    return;
                }
            }

            var line = crv as LineCurve;
            if (null != line)
            {
                L.Add(line.DuplicateCurve());
                return;
            }

            var arc = crv as ArcCurve;
            if (null != arc)
            {
                L.Add(arc.DuplicateCurve());
                return;
            }

            // fall back to exploding via nurbs representation 
            var nurb = crv.ToNurbsCurve();
            double t0 = nurb.Domain.Min;
            double t1 = nurb.Domain.Max;
            int count = L.Count;
            double tn;

            // Walks the C1 breaks: each break tn ends the span t0..tn, which is trimmed from a
            // copy and kept if valid; spans shorter than 1e-10 are skipped.
            while (nurb.GetNextDiscontinuity(Continuity.C1_locus_continuous, t0, t1, out tn))
            {
                Interval subDomain = new Interval(t0, tn);
                if (subDomain.Length < 1e-10)
                {
                    t0 = tn;
                    continue;
                }

                Curve segment = nurb.DuplicateCurve().Trim(subDomain);
                if (segment.IsValid)
                {
                    L.Add(segment);
                }
                t0 = tn;
            }

            // If no span was added, the whole NURBS curve is added, so this path always
            // contributes at least one curve.
            if (L.Count == count)   // fall back
            {
                L.Add(nurb);
            }

            return;
        }

        public List<Curve> SplitAndExplode(Curve p)
        {
            // Uses zero tolerance; both parameters of each event are collected, so a single
            // crossing yields two split points on the same curve.
            CurveIntersections selfX = Intersection.CurveSelf(p, 0.0);
            List<double> splitParams = new List<double>();

            foreach (IntersectionEvent x in selfX)
            {
                splitParams.Add(x.ParameterA);
                splitParams.Add(x.ParameterB);
            }

            splitParams.Sort();

            List<Curve> splitCurves = p.Split(splitParams).ToList();

            List<Curve> finalCurves = new List<Curve>();

            foreach (Curve seg in splitCurves)
            {
                List<Curve> segments1 = new List<Curve>();
                // Each split piece is broken further into segments, so the output is ordered by
                // piece and then by segment within it.
                CurveSegments(segments1, seg, true);
                finalCurves.AddRange(segments1);
            }

            return finalCurves;
        }


        /// <summary>
        /// Creates a collection of polygons based on a collection of unique curve segments
        /// </summary>
        /// <param name="segments">Collection of unique curve segments.</param>
        /// <returns>Collection of polylines (polygons) created from the input segments.</returns>
        public List<PolylineCurve> Polygons(List<Curve> segments, List<double> syncValues, bool sync)
        {
            List<Line> Lines = new List<Line>();
            List<LineD> L = new List<LineD>();

            Dictionary<PointD, LineD> Mdp = new Dictionary<PointD, LineD>();
            Dictionary<LineD, double> Mdv = new Dictionary<LineD, double>();
            Dictionary<LineD, double> Mdv1 = new Dictionary<LineD, double>();

            List<Point3d> Midpoints = new List<Point3d>();

            foreach (Curve C in segments)
            {
                // Only valid LineCurve entries are used and other curve types are dropped, so
                // syncValues[c] must match the c-th LineCurve, not the c-th input segment.
                if (C.IsValid && null != C && C.GetType() == typeof(LineCurve))
                {
                    // get the line
                    var addL = ((LineCurve)C).Line;

                    // create midpoint
                    Point3d midpt = (addL.From + addL.To) * (0.5);
                    Midpoints.Add(midpt);
                }
            }

            foreach (Curve C in segments)
            {
                if (C.IsValid && null != C && C.GetType() == typeof(LineCurve))
                {
                    // get the line
                    var addL = ((LineCurve)C).Line;
                    Lines.Add(addL);

                    // create tek line segment
                    LineD tekline = new LineD(addL.FromX, addL.FromY, addL.ToX, addL.ToY);
                    L.Add(tekline);

                }


            }

            Subdivision sub = new Subdivision();

            // Builds a planar subdivision from the 2D lines with zero epsilon, so end points join
            // only when their coordinates are exactly equal, and reads each face back as a vertex
            // array.
            Subdivision polyToPoly = Subdivision.FromLines(L.ToArray(), 0.0);
            PointD[][] polylinesT = polyToPoly.ToPolygons();
            List<Polyline> polylines = new List<Polyline>();

            // convert each polyline into a Polyline and add to list
            List<double> sync3 = new List<double>();
            DataTree<double> Mints = new DataTree<double>();

            List<PolylineCurve> PolyList = new List<PolylineCurve>();
            for (int i = 0; i < polylinesT.Length; i++)
            {
                GH_Path path = new GH_Path(i);
                Polyline polyline = new Polyline();
                for (int j = 0; j < polylinesT[i].Length; j++)
                {
                    // Faces come back at z = 0.
                    Point3d point = new Point3d(polylinesT[i][j].X, polylinesT[i][j].Y, 0);
                    polyline.Add(point);
                }
                polyline.Add(polyline.PointAt(0));

                if (sync)
                {
                    for (int v = 0; v < polyline.Count; v++)
                    {
                        for (int c = 0; c < Lines.Count; c++)
                        {
                            Line L1 = Lines[c];
                            // Matching uses exact equality of segment midpoints, so a face edge
                            // matches an input line in either direction, but not when the
                            // coordinates differ even slightly.
                            if (polyline.SegmentAt(v).PointAt(0.5) == L1.PointAt(0.5))
                            {
                                sync3.Add(syncValues[c]);
                                Mints.Add(syncValues[c], path);

                            }
                        }
                    }
                }
                polylines.Add(polyline);



                PolylineCurve PL = new PolylineCurve(polyline);
                PolyList.Add(PL);
            }

            return PolyList;
        }

        protected override System.Drawing.Bitmap Internal_Icon_24x24
        {
            get
            {
                return SharedResources.Properties.Resources.COf;
            }
        }

        // custom guid!
        public override Guid ComponentGuid
        {
            get
            {
                // Fixed identifier that Grasshopper uses to recognise this component in saved
                // definitions; changing it stops existing files from resolving it.
                return new Guid("{447ec0de-60c0-4761-a205-a44d505713e6}");
            }
        }

    }
    
}
