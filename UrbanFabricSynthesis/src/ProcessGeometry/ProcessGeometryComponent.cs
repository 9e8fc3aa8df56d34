/*
 * A Grasshopper component that turns street lines, plus optional obstacle lines, into a CBuilder
 * path graph. Its name, description and parameter labels all come from the "CityGraph" XML
 * metadata entry keyed by ComponentId. SolveInstance runs a fixed sequence on one builder: divide
 * paths by maximum length, optionally generate visibility paths, process the paths, optionally
 * split them at given points, then assign ids. It outputs the builder itself, both path sets as
 * Rhino lines, and the vector ids that line up with the non-vector lines.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Drawing;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.GUI;
using Rhino.Geometry;
using CityGraphLibrary2;
using SharedResources;

namespace ProcessGeometry
{
  public class ProcessGeometryComponent : GH_Component
  {
    /// <summary>
    /// Key into the "CityGraph" metadata; if it changes, every lookup below stops matching an
    /// entry.
    /// </summary>
    public static String ComponentId = "1. ProcessGeometry";

    public XElement MetaTable;
    public ProcessGeometryComponent()
        : base("", "", "", "", "")
    {
      // The base call passes empty strings, so the real labels are set here; a missing element
      // makes Element return null and .Value throw.
      MetaTable = SharedUtils.getXML("CityGraph", ComponentId);
      this.Name = MetaTable.Element("name").Value;
      this.NickName = MetaTable.Element("nickname").Value;
      this.Description = MetaTable.Element("description").Value + "\nv." + CUtils.Version;
      this.Category = MetaTable.Element("category").Value;
      this.SubCategory = MetaTable.Element("subCategory").Value;
    }

    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
      // Reloads the table instead of using the constructor's assignment, so this method does not
      // depend on the constructor having run.
      MetaTable = SharedUtils.getXML("CityGraph", ComponentId);
      // Inputs are read by position, so the XML order must match the eight parameters below; fewer
      // than eight entries throws.
      var inputs = MetaTable.Element("inputs").Elements("input").ToList();

      pManager.AddLineParameter(
              name: (string)inputs[0].Attribute("name"),
              nickname: (string)inputs[0].Attribute("nickname"),
              description: (string)inputs[0].Attribute("description"),
              GH_ParamAccess.list);
      pManager.AddNumberParameter(
              name: (string)inputs[1].Attribute("name"),
              nickname: (string)inputs[1].Attribute("nickname"),
              description: (string)inputs[1].Attribute("description"),
              GH_ParamAccess.item, 10000);
      pManager.AddLineParameter(
              name: (string)inputs[2].Attribute("name"),
              nickname: (string)inputs[2].Attribute("nickname"),
              description: (string)inputs[2].Attribute("description"),
              GH_ParamAccess.list);
      pManager.AddBooleanParameter(
              name: (string)inputs[3].Attribute("name"),
              nickname: (string)inputs[3].Attribute("nickname"),
              description: (string)inputs[3].Attribute("description"),
              GH_ParamAccess.item, false);
      pManager.AddNumberParameter(
              name: (string)inputs[4].Attribute("name"),
              nickname: (string)inputs[4].Attribute("nickname"),
              description: (string)inputs[4].Attribute("description"),
              GH_ParamAccess.item, 0.1);
      pManager.AddNumberParameter(
              name: (string)inputs[5].Attribute("name"),
              nickname: (string)inputs[5].Attribute("nickname"),
              description: (string)inputs[5].Attribute("description"),
              GH_ParamAccess.item, 100);
      pManager.AddPointParameter(
              name: (string)inputs[6].Attribute("name"), 
              nickname: (string)inputs[6].Attribute("nickname"), 
              description: (string)inputs[6].Attribute("description"), 
              GH_ParamAccess.list);
      pManager.AddBooleanParameter(
              name: (string)inputs[7].Attribute("name"), 
              nickname: (string)inputs[7].Attribute("nickname"), 
              description: (string)inputs[7].Attribute("description"), 
              GH_ParamAccess.item, false);
      // Only input 0, the street lines, is required.
      pManager[1].Optional = true;
      pManager[2].Optional = true;
      pManager[3].Optional = true;
      pManager[4].Optional = true;
      pManager[5].Optional = true;
      pManager[6].Optional = true;
      pManager[7].Optional = true;
    }

    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
      MetaTable = SharedUtils.getXML("CityGraph", ComponentId);
      // Output order is builder, non-vector lines, vector lines, then ids; SolveInstance writes to
      // these indices.
      var outputs = MetaTable.Element("outputs").Elements("output").ToList();

      pManager.AddGenericParameter(
           name: (string)outputs[0].Attribute("name"),
           nickname: (string)outputs[0].Attribute("nickname"),
           description: (string)outputs[0].Attribute("description"),
        GH_ParamAccess.item);
      pManager.AddLineParameter(
           name: (string)outputs[1].Attribute("name"),
           nickname: (string)outputs[1].Attribute("nickname"),
           description: (string)outputs[1].Attribute("description"),
        GH_ParamAccess.list);
      pManager.AddLineParameter(
           name: (string)outputs[2].Attribute("name"),
           nickname: (string)outputs[2].Attribute("nickname"),
           description: (string)outputs[2].Attribute("description"),
        GH_ParamAccess.list);
      pManager.AddTextParameter(
           name: (string)outputs[3].Attribute("name"),
           nickname: (string)outputs[3].Attribute("nickname"),
           description: (string)outputs[3].Attribute("description"),
        GH_ParamAccess.list);

    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      List<Line> streets = new List<Line>();
      List<Line> obstacles = new List<Line>();
      double max = 10000;
      double step = 0.1;
      bool generatePoints = false;

      // With no street lines the solve ends early and sets no outputs.
      if (!DA.GetDataList(0, streets))
        return;
      if (!DA.GetData(1, ref max))
        return;
      // Obstacles and the point flag are optional, so failures here keep the empty list and false.
      DA.GetDataList(2, obstacles);
      DA.GetData(3, ref generatePoints);

      CBuilder builder = new CBuilder(streets, obstacles);

      // Step is read either way but only used when generatePoints is true.
      DA.GetData(4, ref step);
      // FilterRadius is a field passed by ref, so a failed read leaves the builder's own value in
      // place.
      DA.GetData(5, ref builder.Parameters.FilterRadius);
      builder.DividePathsByLength(max);
      if (generatePoints)
        builder.GenerateVisibilityPaths(step);
      // Processing runs after division and optional point generation, so it sees every segment
      // they create.
      builder.ProcessSimpleAllPaths();

      // devide
      var devideList = new List<Point3d>();
      DA.GetDataList(6, devideList);
      // UseGenerated is set after processing but before DivideByPoint and InitStartFinishLines.
      DA.GetData(7, ref builder.Parameters.UseGenerated);
      // Points whose split returns null are skipped, which keeps ptsfrom and ptsto paired by
      // index; for example, three points with one null split give two pairs.
      if (devideList.Count > 0)
      {
        var ptsfrom = new List<CPoint>();
        var ptsto = new List<CPoint>();
        foreach (var pt in devideList)
        {
          var ptdev = new CPoint(pt.X, pt.Y, pt.Z);
          CPoint splitted;
          builder.DivideByPoint(ptdev, out splitted);
          if (splitted != null)
          {
            ptsfrom.Add(ptdev);
            ptsto.Add(splitted);
          }
        }
        builder.InitStartFinishLines(ptsfrom, ptsto);
        // Full is chosen only when a split point was supplied; otherwise the type is Segments.
        builder.Type = CUtils.BUILDER_TYPE.Full;
      }
      else
      {
        builder.Type = CUtils.BUILDER_TYPE.Segments;
      }

      // Ids are assigned last, so segments created by splitting get ids too.
      builder.AssignIds();

      DA.SetData(0, builder);
      // CPoint endpoints are copied into Rhino Lines by coordinate.
      DA.SetDataList(1, builder.PathsNonVector.Select(a => new Line(a.From.X, a.From.Y, a.From.Z, a.To.X, a.To.Y, a.To.Z)).ToList());
      DA.SetDataList(2, builder.PathsVector.Select(a => new Line(a.From.X, a.From.Y, a.From.Z, a.To.X, a.To.Y, a.To.Z)).ToList());
      // Built from the same PathsNonVector sequence as output 1, so the ids match those lines by
      // index.
      DA.SetDataList(3, builder.PathsNonVector.Select(a => a.VectorId).ToList());
    }

    protected override System.Drawing.Bitmap Icon
    {
      get
      {
        return SharedResources.Properties.Resources.GH_2_geom_proc;
      }
    }

    public override Guid ComponentGuid
    {
      // Constant component Guid, so documents that use this component still find it.
      get { return new Guid("7220997b-6f15-4ded-9b81-4262b0e2c4ee"); }
    }
  }
}
