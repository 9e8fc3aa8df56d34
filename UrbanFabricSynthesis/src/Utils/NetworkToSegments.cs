/*
 * Breaks a network of curves into single straight segments, optionally splits them where they
 * cross, and outputs the lines without duplicates. SolveInstance passes the input curves to
 * CurveSegments, which explodes poly-curves and polylines and, when asked, approximates curved
 * pieces through CurveToLinesegments. The first segment of each resulting polyline becomes a Line.
 * cullDuplicate merges lines whose truncated midpoints match, and ConvertToSegment can cut every
 * line at its intersections with the others before a second cull.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using Grasshopper.Kernel;

using Rhino.Geometry;

using SharedResources;


namespace Utils
{
    public class NetworkToSegments : GH_Component
    {
        /// <summary>
        /// Metadata element for this component, reloaded by each Register method before its section
        /// is read.
        /// </summary>
        public XElement meta;
        public static string c_id = "NetworkToSegments";

        public NetworkToSegments()
            : base("", "", "", "", "")

        {
            //**
            AppDomain.CurrentDomain.AssemblyResolve += SharedUtils.resolve;
            meta = SharedUtils.getXML("Utilities", c_id);
            Name = meta.Element("name").Value;
            NickName = meta.Element("nickname").Value;
            Description = meta.Element("description").Value;
            Category = meta.Element("category").Value;
            SubCategory = meta.Element("subCategory").Value;
            //**
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{70705170-2891-4F53-AC0A-82353669AD89}"); }
        }

        /// <summary>
        /// Places the component in the primary group of its toolbar panel.
        /// </summary>
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }

        protected override System.Drawing.Bitmap Internal_Icon_24x24
        {
            get
            {
                return SharedResources.Properties.Resources.NetworkToSegments;
            }
        }

        /// <summary>
        /// Approximates curveToConvert by a polyline whose successive segments turn by at most
        /// angle, in radians, with the other limits passed as zero and the start point kept. It
        /// appends one LineCurve per consecutive vertex pair to Ln; a null result appends nothing.
        /// </summary>
        protected void CurveToLinesegments(Curve curveToConvert, List<Curve> Ln, double angle)
        {
            Rhino.Geometry.PolylineCurve polyline = curveToConvert.ToPolyline(0, 0, angle, 0, 0, 0, 0, 0, true);
            if (polyline != null)
            {
                for (int i = 0; i < polyline.PointCount - 1; i++)
                {
                    Ln.Add(new Rhino.Geometry.LineCurve(polyline.Point(i), polyline.Point(i + 1)));
                }
            }
        }

        /// <summary>
        /// Appends to L the pieces of each curve in geo and skips null entries. recursive decides
        /// whether polylines and nested poly-curves are split down to single lines; convertCurve
        /// decides whether pieces are replaced by line approximations at angle convA. The tests run
        /// in order, so a curve that reports itself as a polyline is taken by the TryGetPolyline
        /// branch before the LineCurve and ArcCurve tests.
        /// </summary>
        protected void CurveSegments(List<Curve> L, List<Curve> geo, bool recursive, bool convertCurve, double convA)
        {
            foreach (var element in geo)
            {
                if (element == null)
                {
                    continue;
                }

                if (element is PolyCurve polyCurve)
                {
                    if (recursive)
                    {
                        // Flattens nested poly-curves in the input object itself, so Explode
                        // yields leaf segments rather than inner poly-curves.
                        polyCurve.RemoveNesting();
                    }

                    Curve[] segments = polyCurve.Explode();
                    if (segments != null && segments.Length > 0)
                    {
                        foreach (var segment in segments)
                        {
                            if (convertCurve)
                            {
                                CurveToLinesegments(segment, L, convA);
                            }
                            else
                            {
                                L.Add(segment.DuplicateShallow() as Curve);
                            }
                        }
                    }
                    continue;
                }
                else if (element is PolylineCurve polyLine)
                {
                    if (recursive)
                    {
                        // Each consecutive vertex pair becomes one LineCurve: n points give n-1
                        // lines.
                        for (int i = 0; i < polyLine.PointCount - 1; i++)
                        {
                            L.Add(new Rhino.Geometry.LineCurve(polyLine.Point(i), polyLine.Point(i + 1)));
                        }
                    }
                    else
                        L.Add(polyLine.DuplicateCurve());
                }
                else if (element.TryGetPolyline(out var polyline))
                {
                    if (recursive)
                    {
                        for (int i = 0; i < polyline.Count - 1; i++)
                        {
                            if (convertCurve)
                                CurveToLinesegments(new Rhino.Geometry.LineCurve(polyline[i], polyline[i + 1]), L, convA);
                            else
                                L.Add(new Rhino.Geometry.LineCurve(polyline[i], polyline[i + 1]));
                        }
                    }
                    else
                        L.Add(new Rhino.Geometry.PolylineCurve(polyline));
                    continue;
                }
                else if (element is LineCurve lineCurve)
                {
                    if (convertCurve)
                        CurveToLinesegments(lineCurve, L, convA);
                    else
                        L.Add(lineCurve.DuplicateCurve());
                    continue;
                }
                else if (element is ArcCurve arcCurve)
                {
                    if (convertCurve)
                        CurveToLinesegments(arcCurve, L, convA);
                    else
                        L.Add(arcCurve.DuplicateCurve());
                    continue;
                }
                else
                {
                    // Any other curve type is handled in NURBS form; with convertCurve false
                    // nothing is appended for it.
                    NurbsCurve curve = element.ToNurbsCurve();
                    if (curve != null)
                    {
                        if (convertCurve)
                        {
                            double startParam = curve.Domain.Min;
                            double endParam = curve.Domain.Max;
                            int startLength = L.Count();

                            // walk the curve and add all linesegments at once
                            while (curve.GetNextDiscontinuity(Continuity.C1_locus_continuous, startParam, endParam, out double nextDiscontinuity))
                            {
                                Interval tmp = new Interval(startParam, nextDiscontinuity);
                                // Spans shorter than 1e-10 in parameter are skipped, but the start
                                // still advances to the discontinuity so the walk moves on.
                                if (tmp.Length < 1e-10)
                                {
                                    startParam = nextDiscontinuity;
                                    continue;
                                }

                                Curve mySeg = curve.DuplicateCurve().Trim(tmp);

                                if (mySeg.IsValid)
                                {
                                    if (convertCurve)
                                        CurveToLinesegments(mySeg, L, convA);
                                    else
                                        L.Add(mySeg);
                                }

                                startParam = nextDiscontinuity;
                            }
                            // If the walk added nothing, the whole curve is converted in one go.
                            if (L.Count() == startLength)
                            {
                                if (convertCurve)
                                    CurveToLinesegments(curve, L, convA);
                                else
                                    L.Add(curve);
                            }
                        }
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Splits each line at every point where it meets another line and returns the pieces with
        /// coordinates snapped to 0.001. Every pair of lines is intersected, so cost is quadratic
        /// in the line count.
        /// </summary>
        public List<Rhino.Geometry.Line> ConvertToSegment(List<Rhino.Geometry.Line> lineList)
        {
            var lineList2 = new List<Rhino.Geometry.Line>();
            foreach (Rhino.Geometry.Line l in lineList)
            {
                l.Extend(0.001, 0.001);
                lineList2.Add(l);
            }
            lineList = lineList2;

            List<List<Point3d>> pointMatches = new List<List<Point3d>>();

            for (int i = 0; i < lineList.Count; i++)
            {
                List<Point3d> pointMatchesT = new List<Point3d>();
                List<Point3d> pointMatchesOut = new List<Point3d>();
                pointMatchesT.Add(lineList[i].From);
                pointMatchesT.Add(lineList[i].To);
                for (int j = 0; j < lineList.Count; j++)
                {
                    if (i != j)
                    {
                        double parameter01, parameter02;
                        // Finite-segment intersection with tolerance 0.0001. The hit is evaluated
                        // on line i itself, and exact duplicates of points already collected are
                        // skipped.
                        if (Rhino.Geometry.Intersect.Intersection.LineLine(lineList[i], lineList[j], out parameter01, out parameter02, 0.0001, true))
                        {
                            if (!pointMatchesT.Contains(lineList[i].PointAt(parameter01)))
                                pointMatchesT.Add(lineList[i].PointAt(parameter01));
                        }
                    }
                }
                // Greedy nearest-neighbour ordering from From: each step takes the remaining point
                // closest to the last one added. All points lie on line i and the walk starts at
                // one end, so this sorts them along the line. Example: From (0,0,0), To (10,0,0)
                // and hits at x=7 and x=3 give From, 3, 7, To, hence pieces 0–3, 3–7 and 7–10.
                int length = pointMatchesT.Count - 1;
                pointMatchesOut.Add(pointMatchesT[0]);
                pointMatchesT.RemoveAt(0);
                for (int k = 0; k < length; k++)
                {
                    double minVal = 99999999;
                    int minIndex = 0;
                    for (int l = 0; l < pointMatchesT.Count; l++)
                    {
                        double dist = pointMatchesOut[k].DistanceTo(pointMatchesT[l]);
                        if (minVal > dist)
                        {
                            minVal = dist;
                            minIndex = l;
                        }
                    }
                    pointMatchesOut.Add(pointMatchesT[minIndex]);
                    pointMatchesT.RemoveAt(minIndex);
                }
                pointMatches.Add(pointMatchesOut);
            }

            List<Rhino.Geometry.Line> shortList3 = new List<Rhino.Geometry.Line>();
            foreach (List<Point3d> p in pointMatches)
            {
                for (int i = 0; i < p.Count - 1; i++)
                {
                    Rhino.Geometry.Line l = new Rhino.Geometry.Line(p[i], p[i + 1]);
                    // Drops pieces of length 0.002 or less, such as those between an endpoint and
                    // an intersection lying on it.
                    if (l.Length > 0.002)
                    {
                        shortList3.Add(new Rhino.Geometry.Line(p[i], p[i + 1]));
                    }
                }
            }

            List<Rhino.Geometry.Line> outL = new List<Rhino.Geometry.Line>();
            foreach (Rhino.Geometry.Line l in shortList3)
            {
                // Snaps endpoints to 0.001 by truncating toward zero after a 0.000001 nudge, so
                // values just under a grid step land on it: 2.3449999 gives 2.345, and -1.2345
                // gives -1.234. Pieces cut at the same points from overlapping lines then end up
                // with identical coordinates.
                float x1 = (int)((l.FromX + 0.000001) * 1000);
                float y1 = (int)((l.FromY + 0.000001) * 1000);
                float z1 = (int)((l.FromZ + 0.000001) * 1000);

                float x2 = (int)((l.ToX + 0.000001) * 1000);
                float y2 = (int)((l.ToY + 0.000001) * 1000);
                float z2 = (int)((l.ToZ + 0.000001) * 1000);
                outL.Add(new Rhino.Geometry.Line(x1 / 1000, y1 / 1000, z1 / 1000, x2 / 1000, y2 / 1000, z2 / 1000));
            }

            return outL;
        }

        /// <summary>
        /// Keeps the first line for each midpoint key and drops the rest. Lines are compared only
        /// by midpoint, so any two whose midpoints fall in the same cell count as one regardless of
        /// direction or length; a line and its reverse always collapse.
        /// </summary>
        public List<Rhino.Geometry.Line> cullDuplicate(List<Rhino.Geometry.Line> lineListInput)
        {
            List<Point3d> pointList = new List<Point3d>();
            foreach (Rhino.Geometry.Line l in lineListInput)
            {
                Point3d center = (l.From + l.To) * 0.5;
                double tmpX = center.X * 10000;
                double tmpY = center.Y * 10000;
                double tmpZ = center.Z * 10000;
                // The key is the midpoint scaled by 10000 and truncated toward zero per
                // coordinate, e.g. (1.23456, 2.5, 0) becomes (12345, 25000, 0).
                Point3d point = new Point3d((int)tmpX, (int)tmpY, (int)tmpZ);
                pointList.Add(point);
            }

            Dictionary<Point3d, Rhino.Geometry.Line> dic = new Dictionary<Point3d, Rhino.Geometry.Line>();
            for (int i = 0; i < pointList.Count; i++)
            {
                if (!dic.ContainsKey(pointList[i]))
                {
                    dic.Add(pointList[i], lineListInput[i]);
                }
            }
            return dic.Values.ToList<Rhino.Geometry.Line>();
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            //input
            meta = SharedUtils.getXML("Utilities", c_id);
            var inputs = meta.Element("inputs").Elements("input").ToList();
            // Input order fixes the SolveInstance indices: 0 curves, 1 flag passed to
            // CurveSegments as convertCurve (default true), 2 number passed as the ToPolyline
            // angle (default 0.2), 3 flag enabling intersection splitting (default true).
            pManager.Register_CurveParam((string)inputs[0].Attribute("name"), (string)inputs[0].Attribute("nickname"), (string)inputs[0].Attribute("description"), GH_ParamAccess.list);
            pManager.Register_BooleanParam((string)inputs[1].Attribute("name"), (string)inputs[1].Attribute("nickname"), (string)inputs[1].Attribute("description"), true);
            pManager.Register_DoubleParam((string)inputs[2].Attribute("name"), (string)inputs[2].Attribute("nickname"), (string)inputs[2].Attribute("description"), 0.2);
            pManager.Register_BooleanParam((string)inputs[3].Attribute("name"), (string)inputs[3].Attribute("nickname"), (string)inputs[3].Attribute("description"), true);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            meta = SharedUtils.getXML("Utilities", c_id);
            var outputs = meta.Element("outputs").Elements("output").ToList();
            // A single list output carrying Line values.
            pManager.Register_GeometryParam((string)outputs[0].Attribute("name"), (string)outputs[0].Attribute("nickname"), (string)outputs[0].Attribute("description"), GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Clears messages from the previous solution and hides this component's preview
            // geometry.
            ClearRuntimeMessages();

            Hidden = true;

            double length = 0;
            DA.GetData(2, ref length);

            List<Curve> geo = new List<Curve>();
            bool convex = false;
            List<Curve> curves = new List<Curve>();

            // Both the curves and the convert flag must be read; otherwise curves stays empty and
            // an empty list is output.
            if (DA.GetDataList(0, geo) && DA.GetData(1, ref convex))
            {
                DA.Util_RemoveNullRefs(geo);

                // recursive is always true here, so polylines and poly-curves are split into
                // single pieces before the polyline test below.
                CurveSegments(curves, geo, true, convex, length);
            }
            geo = curves;

            List<Rhino.Geometry.Line> outputput = new List<Rhino.Geometry.Line>();

            List<Rhino.Geometry.Line> lines = new List<Rhino.Geometry.Line>();

            foreach (Curve c in geo)
            {
                if (!c.TryGetPolyline(out var polyline))
                    continue;
                // Only the first segment of each polyline is kept; curves that are not polylines,
                // such as arcs left unconverted, are skipped.
                lines.Add(polyline.GetSegments()[0]);
            }

            // The first cull shrinks the list before the pairwise intersections in
            // ConvertToSegment, whose cost grows with the square of the line count.
            outputput = cullDuplicate(lines);

            bool c2 = false;
            DA.GetData(3, ref c2);

            if (c2)
                outputput = ConvertToSegment(outputput);

            // Cull again to remove Duplicates
            outputput = cullDuplicate(outputput);

            DA.SetDataList(0, outputput);
        }
    }
}
