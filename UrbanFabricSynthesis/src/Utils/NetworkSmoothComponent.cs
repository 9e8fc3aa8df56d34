/*
 * Snaps and merges the vertices of a network of line and polyline curves so that nearby points
 * coincide, then outputs the result as polylines. SolveInstance truncates every vertex and node to
 * four decimals so that equality tests can match them, and turns each curve into a list of points.
 * It calls findCloseFix until that reports nothing left, and each call pulls the single closest
 * vertex within the distance onto a fixed node. clean then strips repeated points. Unless nodes
 * are kept, findCloseMid, Interpolate and insertCheck repeatedly fuse the closest vertex pair into
 * its midpoint, and PolylineFromPoints builds the output.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Rhino.Geometry;
using SharedResources;
namespace Utils
{
    public class NetworkSmoothComponent : GH_Component
    {
        /// <summary>
        /// Metadata element for this component; each Register method reloads it before reading its
        /// inputs or outputs section, so those methods do not depend on the constructor having set
        /// it.
        /// </summary>
        public XElement meta;
        public static string c_id = "NetworkSmooth";

        /// <summary>
        /// Hooks the shared assembly resolver before reading the metadata, then copies name,
        /// nickname, description, category and subcategory from the element found under "Utilities"
        /// by c_id; a missing child element makes .Value throw a NullReferenceException.
        /// </summary>
        public NetworkSmoothComponent()
            : base("", "", "", "", "")
        {
            //**
            AppDomain.CurrentDomain.AssemblyResolve += SharedUtils.resolve;
            meta = SharedUtils.getXML("Utilities", c_id);
            Name = meta.Element("name").Value;
            NickName = meta.Element("nickname").Value;
            Description = meta.Element("description").Value
            + "\nv.1";
            Category = meta.Element("category").Value;
            SubCategory = meta.Element("subCategory").Value;
            //**
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Use the pManager object to register your input parameters.
            // You can often supply default values when creating parameters.
            // All parameters must have the correct access type. If you want 
            // to import lists or trees of values, modify the ParamAccess flag.

            //input
            meta = SharedUtils.getXML("Utilities", c_id);
            // Input order in the metadata fixes the indices read in SolveInstance: 0 curves, 1
            // fixed nodes, 2 snapping distance, 3 keep-nodes flag.
            var inputs = meta.Element("inputs").Elements("input").ToList();

            pManager.AddCurveParameter((string)inputs[0].Attribute("name"), (string)inputs[0].Attribute("nickname"), (string)inputs[0].Attribute("description"), GH_ParamAccess.list);
            pManager.AddPointParameter((string)inputs[1].Attribute("name"), (string)inputs[1].Attribute("nickname"), (string)inputs[1].Attribute("description"), GH_ParamAccess.list);
            pManager.AddNumberParameter((string)inputs[2].Attribute("name"), (string)inputs[2].Attribute("nickname"), (string)inputs[2].Attribute("description"), GH_ParamAccess.item);
            // Defaults to false, so unless set the merge pass runs, and a node can then be chosen
            // as the second point of a pair and moved.
            pManager.AddBooleanParameter((string)inputs[3].Attribute("name"), (string)inputs[3].Attribute("nickname"), (string)inputs[3].Attribute("description"), GH_ParamAccess.item, false);

            // Nodes are optional; with none, findCloseFix returns true on its first call and only
            // cleaning and merging happen.
            pManager[1].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // Use the pManager object to register your output parameters.
            // Output parameters do not have default values, but they too must have the correct access type.
            meta = SharedUtils.getXML("Utilities", c_id);
            var outputs = meta.Element("outputs").Elements("output").ToList();
            // A single list output, filled with Polyline values by SolveInstance.
            pManager.Register_GeometryParam((string)outputs[0].Attribute("name"), (string)outputs[0].Attribute("nickname"), (string)outputs[0].Attribute("description"), GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Curve> baseCurves = new List<Curve>();
            List<Polyline> basePolylines = new List<Polyline>();
            List<Curve> curvesToProcess = new List<Curve>();
            // A failed or empty curve read leaves baseCurves empty, and the component then outputs
            // an empty list.
            if (DA.GetDataList(0, curvesToProcess) && curvesToProcess != null)
            {
                foreach (Curve c in curvesToProcess)
                {
                    if (c != null)
                    {
                        // Exact runtime type test: subclasses such as NurbsCurve or PolyCurve fail
                        // it and are ignored even when they are straight.
                        if (c.GetType() == typeof(PolylineCurve) || c.GetType() == typeof(Curve) || c.GetType() == typeof(LineCurve))
                        {
                            baseCurves.Add(c);
                        }
                    }
                }
            }

            List<Point3d> nodes = new List<Point3d>();
            DA.GetDataList(1, nodes);

            double dist = 0;
            // If no distance arrives, dist stays 0; no distance is then below it, so both snapping
            // and merging do nothing.
            DA.GetData(2, ref dist);

            bool keepNodes = false;
            DA.GetData(3, ref keepNodes);

            // Nodes get the same truncation as the vertices below so that Equals and Contains
            // compare like with like; without it a vertex and a node differing in the fifth
            // decimal would never match.
            for (int i = 0; i < nodes.Count; i++)
            {
                nodes[i] = roundUp(nodes[i]);
            }

            foreach (Curve c in baseCurves)
            {
                Polyline p = new Polyline();
                // Curves that cannot be read as a polyline are dropped here.
                if (c.TryGetPolyline(out p))
                    basePolylines.Add(p);
            }

            List<List<Point3d>> m_points = new List<List<Point3d>>();
            List<Point3d> line;
            for (int j = 0; j < basePolylines.Count; j++)
            {
                line = new List<Point3d>();
                // A polyline with n segments has n+1 vertices, read by integer parameter k.
                for (int k = 0; k < basePolylines[j].SegmentCount + 1; k++)
                {
                    line.Add(roundUp(basePolylines[j].PointAt(k)));
                }
                m_points.Add(line);
            }

            bool converged;
            // Each call snaps at most one vertex and returns false when it does. A snapped vertex
            // equals a node and is excluded from later searches, so the candidates shrink until a
            // call returns true.
            do
            {
                converged = findCloseFix(ref m_points, nodes, dist);
            } while (!converged);
            // Drops polylines left with one point or none; i-- compensates for RemoveAt shifting
            // the later lists down one place.
            for (int i = 0; i < m_points.Count; i++)
            {
                m_points[i] = clean(m_points[i]);
                if (m_points[i].Count <= 1)
                {
                    m_points.RemoveAt(i);
                    i--;
                }
            }

            // Merge pass, run only when nodes are not kept.
            if (!keepNodes)
            {
                do
                {
                    converged = true;
                    //find the two closest points
                    int[,] coordinates = findCloseMid(m_points, dist, nodes);

                    Point3d newPoint = new Point3d();
                    // -1 in the first slot means no pair closer than dist was found, so converged
                    // stays true and the loop ends.
                    if (coordinates[0, 0] != -1)
                    {
                        Point3d p1 = m_points[coordinates[0, 0]][coordinates[0, 1]];
                        Point3d p2 = m_points[coordinates[1, 0]][coordinates[1, 1]];
                        //interpolate a point at the midpoint between the two points
                        newPoint = Interpolate(p1, p2);
                        //replace all the points with the interpolated point
                        //ensuring that points from the same line don't become sequential
                        for (int i = 0; i < m_points.Count; i++)
                        {
                            // Every occurrence of p1 or p2 in every polyline is replaced, so a
                            // vertex shared by several lines moves for all of them and stays
                            // shared.
                            for (int j = 0; j < m_points[i].Count; j++)
                            {
                                if (m_points[i][j].Equals(p1) || m_points[i][j].Equals(p2))
                                {
                                    // This test handles occurrences that are not nodes; the block
                                    // below handles occurrences equal to a node, so a node picked
                                    // as p2 is also replaced by the midpoint.
                                    if (!nodes.Contains(m_points[i][j]))
                                    {
                                        m_points[i].RemoveAt(j);
                                        // insertCheck can refuse the insert, leaving the vertex
                                        // just removed. converged is cleared only when something
                                        // was inserted, so a pass that inserts nothing ends the
                                        // loop even if other close pairs remain.
                                        if (insertCheck(m_points[i], newPoint, j))
                                        {
                                            m_points[i].Insert(j, newPoint);
                                            converged = false;
                                        }
                                    }
                                }
                                if (m_points[i][j].Equals(p1) || m_points[i][j].Equals(p2))
                                {
                                    if (nodes.Contains(m_points[i][j]))
                                    {
                                        m_points[i].RemoveAt(j);
                                        if (insertCheck(m_points[i], newPoint, j))
                                        {
                                            m_points[i].Insert(j, newPoint);
                                            converged = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                } while (!converged);
                // Second cleaning removes repeats created by the merges. Only empty lists are
                // dropped here; PolylineFromPoints later skips lists with a single point.
                for (int i = 0; i < m_points.Count; i++)
                {
                    m_points[i] = clean(m_points[i]);
                    if (m_points[i].Count == 0)
                    {
                        m_points.RemoveAt(i);
                        i--;
                    }
                }
            }
            //output the lines
            List<Polyline> newPolylines = PolylineFromPoints(m_points);
            DA.SetDataList(0, newPolylines);
        }

        /// <summary>
        /// Copies each point list into a new Polyline and skips lists with fewer than two points,
        /// which cannot form a segment.
        /// </summary>
        private List<Polyline> PolylineFromPoints(List<List<Point3d>> m_points)
        {
            List<Polyline> pl = new List<Polyline>();
            foreach (List<Point3d> l3 in m_points)
            {
                if (l3.Count >= 2)
                {
                    Polyline newpl = new Polyline();
                    foreach (Point3d p in l3)
                    {
                        newpl.Add(p.X, p.Y, p.Z);
                    }
                    pl.Add(newpl);
                }
            }
            return pl;
        }

        /// <summary>
        /// Compares every vertex with every vertex of all lists, its own list included, and returns
        /// {list, index} rows for the closest pair whose distance lies strictly between 0.0001 and
        /// dist. p1 must not be a node, but p2 may be. On a tie the first pair found wins because
        /// the test is strict. Cost is quadratic in the total vertex count.
        /// </summary>
        private int[,] findCloseMid(List<List<Point3d>> m_points, double dist, List<Point3d> m_pointSnapFixed)
        {
            int[,] indexOut = new int[2, 2];
            indexOut[0, 0] = -1;

            double minDist = 0;
            double distance = 0;

            for (int j = 0; j < m_points.Count; j++)
            {
                for (int k = 0; k < m_points[j].Count; k++)
                {
                    Point3d p1 = m_points[j][k];
                    for (int i = 0; i < m_points.Count; i++)
                    {
                        for (int l = 0; l < m_points[i].Count; l++)
                        {
                            Point3d p2 = m_points[i][l];
                            distance = p1.DistanceTo(p2);
                            if (!m_pointSnapFixed.Contains(p1))
                            {
                                if (!p1.Equals(p2))
                                {
                                    // The lower bound skips coincident copies of one point, such
                                    // as a shared junction or a closing vertex, so they are never
                                    // merged with themselves.
                                    if (distance < dist && distance > 0.0001)
                                    {
                                        if (indexOut[0, 0] == -1 || distance < minDist)
                                        {
                                            indexOut[0, 0] = j;
                                            indexOut[0, 1] = k;
                                            indexOut[1, 0] = i;
                                            indexOut[1, 1] = l;
                                            minDist = distance;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return indexOut;
        }

        /// <summary>
        /// Searches all node–vertex pairs for the closest vertex within dist of a node that is not
        /// already equal to any node. It replaces that vertex in place with the node and returns
        /// false, or returns true when no such pair exists. Example: with dist 1, node (0,0,0) and
        /// vertices (0.5,0,0) and (0.2,0,0), one call moves (0.2,0,0) and the next moves (0.5,0,0).
        /// </summary>
        private bool findCloseFix(ref List<List<Point3d>> m_points, List<Point3d> m_pointSnapFixed, double dist)
        {
            int[,] indexOut = new int[2, 2];
            indexOut[0, 0] = -1;

            double minDist = 0;
            double distance = 0;

            for (int j = 0; j < m_pointSnapFixed.Count; j++)
            {
                Point3d p1 = m_pointSnapFixed[j];
                for (int i = 0; i < m_points.Count; i++)
                {
                    for (int k = 0; k < m_points[i].Count; k++)
                    {
                        Point3d p2 = m_points[i][k];
                        distance = p1.DistanceTo(p2);
                        if (!m_pointSnapFixed.Contains(p2))
                        {
                            if (!p1.Equals(p2))
                            {
                                if (distance < dist)
                                {
                                    if (indexOut[0, 0] == -1 || distance < minDist)
                                    {
                                        indexOut[0, 0] = j;
                                        indexOut[1, 0] = i;
                                        indexOut[1, 1] = k;
                                        minDist = distance;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (indexOut[0, 0] != -1)
            {
                // Removing and inserting at the same index keeps the vertex order of the polyline.
                m_points[indexOut[1, 0]].RemoveAt(indexOut[1, 1]);
                m_points[indexOut[1, 0]].Insert(indexOut[1, 1], m_pointSnapFixed[indexOut[0, 0]]);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Midpoint of a and b, e.g. (0,0,0) and (2,4,6) give (1,2,3); the result is not passed
        /// through roundUp.
        /// </summary>
        private Point3d Interpolate(Point3d a, Point3d b)
        {

            double aX = a.X;
            double aY = a.Y;
            double aZ = a.Z;
            double bX = b.X;
            double bY = b.Y;
            double bZ = b.Z;
            double newX = (aX + bX) * 0.5;
            double newY = (aY + bY) * 0.5;
            double newZ = (aZ + bZ) * 0.5;
            return new Point3d(newX,newY,newZ);
        }

        /// <summary>
        /// Only the list's first vertex decides the result: the loop breaks at the first vertex
        /// that differs from p, and every branch is settled at i == 0. It returns false when the
        /// first vertex already equals p, except when the insert goes at the end, closing a loop,
        /// or at index 0 of a one-point list. Example: [M,B,C] with p = M gives false for index 2
        /// and true for index 3, producing [M,B,C,M].
        /// </summary>
        private bool insertCheck(List<Point3d> m_points, Point3d p, int index)
        {
            bool outBool = true;
            for (int i = 0; i < m_points.Count; i++)
            {
                if (!m_points[i].Equals(p))
                {
                    break;
                }
                if (m_points[i].Equals(p) && i == 0 && index == m_points.Count)
                {
                    break;
                }
                if (m_points[i].Equals(p) && index == 0 && i == m_points.Count - 1)
                {
                    break;
                }
                if (m_points[i].Equals(p))
                {
                    outBool = false;
                }
            }
            return outBool;
        }

        /// <summary>
        /// Keeps the first occurrence of each point and drops later repeats anywhere in the list,
        /// not just adjacent ones. The exception is a last point equal to the first when more than
        /// two points are already kept, which stays so that closed loops remain closed: [A,B,C,A]
        /// is unchanged while [A,B,A] becomes [A,B].
        /// </summary>
        private List<Point3d> clean(List<Point3d> m_points)
        {
            List<Point3d> outList = new List<Point3d>();
            for (int i = 0; i < m_points.Count; i++)
            {
                bool doAdd = true;
                for (int j = 0; j < outList.Count; j++)
                {
                    if (m_points[i].Equals(outList[j]))
                    {
                        if (i == m_points.Count - 1/*last index*/ &&
                            outList.Count > 2 && j == 0/*first index*/)
                        {
                            //we are looking at the end of a loop
                            //don't add a duplicate point
                        }
                        else
                        {
                            doAdd = false;
                            break;
                        }
                    }
                }
                if (doAdd)
                    outList.Add(m_points[i]);
            }
            //removing line that is only two points of the same location
            if (outList.Count == 2)
                if (outList[0].Equals(outList[1]))
                    outList.Clear();
            return outList;
        }

        /// <summary>
        /// Truncates each coordinate toward zero to four decimals: 1.23456 becomes 1.2345 and
        /// -1.23456 becomes -1.2345. The Equals and Contains tests rely on points being equal after
        /// this.
        /// </summary>
        private Point3d roundUp(Point3d p)
        {
            double a = 10000;
            double x = (Math.Truncate(p.X * a)) / a;
            double y = (Math.Truncate(p.Y * a)) / a;
            double z = (Math.Truncate(p.Z * a)) / a;
            return new Point3d(x, y, z);
        }


        /// <summary>
        /// Toolbar icon taken from the shared resources.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return SharedResources.Properties.Resources.NetworkSmooth2;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            // Fixed identifier Grasshopper uses to match saved definitions to this component.
            get { return new Guid("{e275e02c-9348-420e-a4f6-933843b697ac}"); }
        }
    }
}
