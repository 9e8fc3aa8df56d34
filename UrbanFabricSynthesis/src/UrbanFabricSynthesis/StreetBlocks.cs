/*
 * Turns straight street lines into block outlines. Line curves become 2D segments,
 * NetTopologySuite nodes and polygonizes them, and each face is inset by the street offset. Faces
 * whose inset fails, or whose area then falls below the minimum block size, are dropped. The
 * remaining blocks are sorted largest first and output as closed polylines. The minimum block size
 * is written to a static control parameter before filtering, so it is shared state that keeps its
 * value between solves.
 */
using System;
using System.Collections.Generic;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;
using OpenTK;
using SharedResources;

using ZalmeVan.Geometry;
using ZalmeVan.Optimization;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;

namespace UrbanFabricSynthesis { 
  /// <summary>
  /// Grasshopper component whose labels and parameter descriptions all come from the StreetBlocks
  /// entry of the shared XML metadata.
  /// </summary>
  public class StreetBlocks : GH_Component
  {
    public XElement meta;

    /// <summary>
    /// Initializes a new instance of the StreetBlocks class.
    /// </summary>
    public StreetBlocks()
        : base("", "", "", "", "")
    {

      AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(SharedResources.SharedUtils.resolve);

      //load the component metadata from the xml file
      meta = SharedUtils.getXML("UrbanSynthesis", "StreetBlocks");
      //set names/descriptions etc from the xml
      Name = meta.Element("name").Value;
      NickName = meta.Element("nickname").Value;
      Description = meta.Element("description").Value;
      Category = meta.Element("category").Value;
      SubCategory = meta.Element("subCategory").Value;
    }

 
    protected override System.Drawing.Bitmap Icon
    {
      get
      {
       
        return SharedResources.Properties.Resources.polygon_2;
      }
    }

   
    public override Guid ComponentGuid
    {
      get { return new Guid("{2c9dc8ae-8fc3-4d0e-9636-1ca45c56a366}"); }
    }

    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
      //load the component metadata from the xml file
      meta = SharedUtils.getXML("UrbanSynthesis", "StreetBlocks");

      //convert the inputs elements to objects we can work with
      List<XElement> inputs = meta.Element("inputs").Elements("input").ToList();

      //define the component's inputs by reading the XML file
      pManager.AddCurveParameter((string)inputs[0].Attribute("name"), (string)inputs[0].Attribute("nickname"), (string)inputs[0].Attribute("description"), GH_ParamAccess.list);
      pManager[0].Optional = true;

      // Input 1 is the inset distance (default 5) and input 2 is the minimum block area (default
      // 800). CreateBlocks reads both by index.
      pManager.AddNumberParameter((string)inputs[1].Attribute("name"), (string)inputs[1].Attribute("nickname"), (string)inputs[1].Attribute("description"), GH_ParamAccess.item, 5);
      pManager[1].Optional = true;

      pManager.AddIntegerParameter((string)inputs[2].Attribute("name"), (string)inputs[2].Attribute("nickname"), (string)inputs[2].Attribute("description"), GH_ParamAccess.item, 800);
      pManager[2].Optional = true;



    }

    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {

      //load the component metadata from the xml file
      meta = SharedUtils.getXML("UrbanSynthesis", "StreetBlocks");

      //convert the outputs elements to objects we can work with
      List<XElement> outputs = meta.Element("outputs").Elements("output").ToList();


      pManager.Register_CurveParam((string)outputs[0].Attribute("name"), (string)outputs[0].Attribute("nickname"), (string)outputs[0].Attribute("description"));
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        SolveBlocks(DA);
    }

    /// <summary>
    /// Converts input lines, builds blocks through CreateBlocks, orders them by descending area and
    /// sets them as output 0. Nothing is output when input 0 is empty.
    /// </summary>
    private void SolveBlocks(IGH_DataAccess DA)
    {
        List<ZalmeVan.Geometry.Line2D> _network = new List<ZalmeVan.Geometry.Line2D>();
        List<Rhino.Geometry.Curve> rOuts = new List<Rhino.Geometry.Curve>();
        if (DA.GetDataList(0, rOuts))
        {
            foreach (Rhino.Geometry.Curve obj in rOuts)
            {
                if (obj != null)
                {
                    // The exact type must be LineCurve, so polylines, arcs and subclasses are
                    // ignored.
                    if ((obj).GetType() == typeof(LineCurve))
                    {
                        var temp = ((LineCurve)obj).Line;


                        ZalmeVan.Geometry.Line2D l = new ZalmeVan.Geometry.Line2D(temp.FromX, temp.FromY, temp.ToX, temp.ToY);
                        _network.Add(l);
                    }
                }
            }


            // SOLVE

            List<Poly2D> polygons = CreateBlocks(DA,_network).OrderByDescending(o => o.Area).ToList();


            // SOLVE GH
            List<Line> outLines = new List<Line>();
            foreach (ZalmeVan.Geometry.Line2D ln in _network)
            {
                var tempLine = new Line(ln.Start.X, ln.Start.Y, 0, ln.End.X, ln.End.Y, 0);
                outLines.Add(tempLine);
            }



            List<Rhino.Geometry.PolylineCurve> polylines = new List<Rhino.Geometry.PolylineCurve>();

            foreach (Poly2D item in polygons)
            {
                List<Rhino.Geometry.Point3d> tempList = new List<Point3d>();

                // PointsFirstLoop supplies the vertices; the first point is appended again
                // afterwards so each output curve is closed.
                for (int i = 0; i < item.PointsFirstLoop.Length; i++)
                {
                    Vector2d tempPoint = item.PointsFirstLoop[i];
                    tempList.Add(new Point3d(tempPoint.X, tempPoint.Y, 0));

                }
                Vector2d p = item.PointsFirstLoop[0];
                tempList.Add(new Point3d(p.X, p.Y, 0));
                var pLine = new PolylineCurve(tempList);
                polylines.Add(pLine);
            }

            DA.SetDataList(0,polylines);

        }
    }


    /// <summary>
    /// Polygonizes the network, insets each face and returns only faces that inset successfully and
    /// still meet the minimum area.
    /// </summary>
    private List<Poly2D> CreateBlocks(IGH_DataAccess DA, List<ZalmeVan.Geometry.Line2D> network)
    {
        // Poylygonise the Network


        int ctrMinBlockSize = 800;

        // The static minimum block size is overwritten only when input 2 yields a value; otherwise
        // the existing setting is used.
        if (DA.GetData(2, ref ctrMinBlockSize))
        {
            ZalmeVan.Optimization.ControlParameters.MinBlockSize = ctrMinBlockSize;
        }

        double offset = -5;
        double specialOffset = 0;
        // The sign of the input is ignored and the offset is always negative, e.g. 3 or -3 both
        // give -3. Without a value, offset stays -5.
        if (DA.GetData(1, ref specialOffset))
        {
            specialOffset = Math.Abs(specialOffset);
            offset = -specialOffset;
        }

        //////////////////////////////////////////////////////////////////////////
        // CREATE KEY HOLE POLYGONS
        // Graph Preperation

        // BUILD NETWORK GRAPH

        

        
        NetTopologySuite.Geometries.GeometryFactory factory = new NetTopologySuite.Geometries.GeometryFactory();

        List<NetTopologySuite.Geometries.Geometry> edges = new List<NetTopologySuite.Geometries.Geometry>();

        var wktReader = new NetTopologySuite.IO.WKTReader(factory);

        foreach (ZalmeVan.Geometry.Line2D ln in network)
        {
            // Zero-length segments are skipped before polygonizing.
            if (ln.Start != ln.End)
            {
                var lnString = ZalmeVan.Geometry.GeometryConverter.ToLineString(ln);

                // Each segment goes through WKT text to become a NetTopologySuite geometry built
                // by the shared factory.
                edges.Add(wktReader.Read(lnString.ToString()));
            }
        }



        // Lines are merged into a graph first, and faces are then extracted from that graph.
        var candidateLines = ZalmeVan.Geometry.GeoAlgorithms2D.Add_lines_to_graph(edges);
        var polygons = ZalmeVan.Geometry.GeoAlgorithms2D.Polygonize(candidateLines);

        List<Poly2D> zalmevanPolygons = new List<Poly2D>();
        // Convert To ZalmeVan Forms
        foreach (NetTopologySuite.Geometries.Geometry poly in polygons)
        {
            Poly2D tempPoly = ZalmeVan.Geometry.GeometryConverter.ToPoly2D(((NetTopologySuite.Geometries.Polygon)poly).Coordinates);
            zalmevanPolygons.Add(tempPoly);
        }



        // OFFSET Polygons
        List<Poly2D> removablePolys = new List<Poly2D>();
        // Offset changes the polygon in place, so the area check measures the inset shape.
        foreach (var item in zalmevanPolygons)
        {
            // Inset geometry
            if (!item.Offset(offset))
            {
                removablePolys.Add(item);
            }
            if (item.Area < ZalmeVan.Optimization.ControlParameters.MinBlockSize)
            {
                // A polygon that fails both tests is listed twice; the second Remove finds nothing
                // and does nothing.
                removablePolys.Add(item);
            }
        }


        // remove polygons whose inset failed or that are too small
        foreach (var item in removablePolys)
        {
            // Removal happens in a separate loop because changing zalmevanPolygons inside its own
            // foreach would throw.
            zalmevanPolygons.Remove(item);
        }

        return zalmevanPolygons;

    }

  }
}
