/*
 * Joins lines into polylines by chaining lines whose endpoints coincide exactly, and breaks a
 * chain wherever more than one other line meets a point. SolveInstance takes the first unused line
 * and hands it to nextPoly. nextPoly extends that line from its To end and then from its From end,
 * calling nextSegment repeatedly until it reaches a dead end, a junction or a closed loop.
 * nextSegment removes from the shared working list each line it follows, so a chained line is not
 * picked up again. After each chain, a straight line joining the chain's two ends is kept in
 * abstractLines, and later searches treat that line as an ordinary neighbour.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;

using System.Xml.Linq;
using System.Linq;
using SharedResources;

namespace Utils
{
    public class NetworkToPolylines : GH_Component
    {
        /// <summary>
        /// Loaded from the Utilities XML in the constructor and again in each Register method; the
        /// metadata entries for inputs and outputs are read by position.
        /// </summary>
        public XElement meta;
        public static string c_id = "NetworkToPolylines";

        public NetworkToPolylines()
          : base("", "", "", "", "")
        {
            // Registers SharedUtils.resolve for assemblies the runtime cannot find, before any
            // metadata is read.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(SharedUtils.resolve);

            meta = SharedUtils.getXML("Utilities", c_id);


            Name = meta.Element("name").Value;
            NickName = meta.Element("nickname").Value;
            Description = meta.Element("description").Value + "\nv.1";
            Category = meta.Element("category").Value;
            SubCategory = meta.Element("subCategory").Value;
        }




        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            meta = SharedUtils.getXML("Utilities", "NetworkToPolylines");

            var compInputs = meta.Element("inputs").Elements("input").ToList();


            pManager.AddLineParameter((string)compInputs[0].Attribute("name"), (string)compInputs[0].Attribute("nickname"), (string)compInputs[0].Attribute("description"), GH_ParamAccess.list);

            // With nothing connected, SolveInstance gets an empty list and outputs no polylines.
            pManager[0].Optional = true;


        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            meta = SharedUtils.getXML("Utilities", "NetworkToPolylines");

            var compOutputs = meta.Element("outputs").Elements("output").ToList();


            pManager.AddCurveParameter((string)compOutputs[0].Attribute("name"), (string)compOutputs[0].Attribute("nickname"), (string)compOutputs[0].Attribute("description"), GH_ParamAccess.list);

        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Rhino.Geometry.Line> lines = new List<Rhino.Geometry.Line>();
            DA.GetDataList(0, lines);
            List<Line> linesCopy = new List<Line>();
            // GetRange below builds a new list on each pass, so after the first pass linesCopy no
            // longer shares storage with lines.
            linesCopy = lines;

            List<Polyline> poly = new List<Polyline>();
            List<Line> abstractLines = new List<Line>();


            int c = 0;
            // Each pass uses the first remaining line as a seed, and nextPoly removes the lines it
            // chains onto from linesCopy.
            while (linesCopy.Count != 0)
            {
                Rhino.Geometry.Line ln = linesCopy[0];
                linesCopy = linesCopy.GetRange(1, linesCopy.Count - 1);


                Polyline polyLine = new Polyline();
                polyLine = nextPoly(ln, ref linesCopy, ref abstractLines);
                poly.Add(polyLine);
                c += 1;

            }
            DA.SetDataList(0, poly);
        }
        /// <summary>
        /// Builds one chain in pList starting from l, which has already been taken out of lnList,
        /// then stores the chain's end-to-end line in abstractLines for later calls.
        /// </summary>
        public Polyline nextPoly(Rhino.Geometry.Line l, ref List<Rhino.Geometry.Line> lnList, ref List<Rhino.Geometry.Line> abstractLines)
        {
            List<Point3d> pList = new List<Point3d>();

            Polyline polyLine = new Polyline();
            Point3d p = l.To;
            int x = 0;
            pList.Add(l.From);
            pList.Add(p);


            // Codes from nextSegment: 0 means one continuation to a new point, 3 means one
            // continuation back to a point already in the chain, 1 means a junction and 2 means no
            // continuation.
            while (x == 0)
            {
                x = nextSegment(p, ref lnList, out Point3d pOut, abstractLines, pList);
                // On 3 the repeated point is appended. For the square P1-P2, P2-P3, P3-P4, P4-P1
                // seeded with P1-P2, pList becomes P1, P2, P3, P4, P1, which is a closed polyline.
                if (x == 0 || x == 3)
                {
                    pList.Add(pOut);
                    p = pOut;
                }

            }


            // A closed loop needs no backward walk from the seed's From end.
            if (x != 3)
            {
                x = 0;
                p = l.From;
                while (x == 0)
                {
                    x = nextSegment(p, ref lnList, out Point3d pOut, abstractLines, pList);
                    if (x == 0 || x == 3)
                    {
                        // Points found going backward are inserted at the front, so pList stays
                        // ordered from one end of the chain to the other.
                        pList.Insert(0, pOut);
                        p = pOut;
                    }

                }
            }




            foreach (Point3d pt in pList)
            {
                polyLine.Add(pt.X, pt.Y, pt.Z);
            }



            // The stored end-to-end line keeps consumed chains visible at junctions. With A-J, J-B
            // and J-C, the first chain stops at J as [A, J] and stores A-J. When seeded with J-B,
            // the walk from J then sees J-C plus A-J, returns 1, and does not run on into J-C.
            Rhino.Geometry.Line lnew = new Rhino.Geometry.Line(pList[0], pList[pList.Count - 1]);
            abstractLines.Add(lnew);

            return polyLine;
        }
        /// <summary>
        /// Scans lnList, then abstractLines, for a line with an endpoint exactly equal to p
        /// (distance 0, no tolerance), and takes the opposite endpoint as pOut. The first match
        /// gives 0, or 3 if pOut is already in pList. A second match gives 1 and stops the scan. No
        /// match leaves 2, with pOut at the origin.
        /// </summary>
        public int nextSegment(Point3d p, ref List<Rhino.Geometry.Line> lnList, out Point3d pOut, List<Rhino.Geometry.Line> abstractLines, List<Point3d> pList)
        {
            int b = 2;
            pOut = new Point3d(0, 0, 0);
            int e = 0;
            var tempLns = new List<Rhino.Geometry.Line>();
            tempLns.AddRange(lnList);
            tempLns.AddRange(abstractLines);
            for (int i = 0; i < tempLns.Count; i++)
            {
                if (p.DistanceTo(tempLns[i].To) == 0)
                {
                    if (b == 2)
                    {

                        if (!pList.Contains(tempLns[i].From))
                        {
                            e = i;
                            pOut = tempLns[i].From;
                            b = 0;
                        }
                        else
                        {
                            e = i;
                            pOut = tempLns[i].From;
                            b = 3;

                        }
                    }
                    else
                    {
                        b = 1;
                        break;
                    }
                }
                if (p.DistanceTo(tempLns[i].From) == 0)
                {
                    if (b == 2)
                    {

                        if (!pList.Contains(tempLns[i].To))
                        {
                            e = i;
                            pOut = tempLns[i].To;
                            b = 0;
                        }
                        else
                        {
                            e = i;
                            pOut = tempLns[i].To;
                            b = 3;

                        }
                    }
                    else
                    {
                        b = 1;
                        break;
                    }
                }


            }
            // e indexes tempLns, which begins with a copy of lnList, so a match from lnList has
            // the same index in lnList.
            if (b == 0 || b == 3)
            {
                lnList.RemoveAt(e);
            }
            return b;
        }




        protected override System.Drawing.Bitmap Icon { get => SharedResources.Properties.Resources.NetworkToPolylines; }

        public override Guid ComponentGuid
        {
            get { return new Guid("bcbd7baf-620d-4c0e-bb74-864685592e96"); }
        }

    }




}
