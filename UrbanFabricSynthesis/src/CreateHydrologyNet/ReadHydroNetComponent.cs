using Grasshopper.Kernel;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SharedResources;
using Rhino.Geometry;
using System.Runtime.InteropServices;
using Epanet;

namespace CreateHydrologyNet
{
    /// <summary>
    /// Reads a network file and builds geometry for it without running a simulation: link lines and
    /// node points plus breps for pipes, pumps, tanks and reservoirs.
    /// </summary>
    public class ReadHydroNetComponent : GH_Component
	{
		// Member Variables
		public XElement meta;


		/// <summary>
		/// Initializes a new instance of the ReadHydroNetComponent class.
		/// </summary>
		public ReadHydroNetComponent()
			: base("", "", "", "", "")
		{
			meta = SharedUtils.getXML("HydrologyAnalysis", c_id);
			this.Name = meta.Element("name").Value;
			this.NickName = meta.Element("nickname").Value;
			this.Description = meta.Element("description").Value + "\nv.1";
			this.Category = meta.Element("category").Value;
			this.SubCategory = meta.Element("subCategory").Value;
		}

		/// <summary>
		/// Registers all the input parameters for this component.
		/// </summary>
		protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
		{
			// Retrieve XML
			meta = SharedUtils.getXML("HydrologyAnalysis", c_id);

			// Convert XML to List
			List<XElement> children = meta.Element("inputs").Elements("input").ToList();

			pManager.AddTextParameter(
				((string)children[0].Attribute("name")),
				((string)children[0].Attribute("nickname")),
				((string)children[0].Attribute("description")),
				GH_ParamAccess.item);
		}

		/// <summary>
		/// Registers all the output parameters for this component.
		/// </summary>
		protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
		{
			// Retrieve XML
			meta = SharedUtils.getXML("HydrologyAnalysis", c_id);

			// Convert XML to List
			List<XElement> children = meta.Element("outputs").Elements("output").ToList();

			pManager.AddLineParameter(
				((string)children[0].Attribute("name")),
				((string)children[0].Attribute("nickname")),
				((string)children[0].Attribute("description")),
				GH_ParamAccess.list);

			pManager.AddPointParameter(
				((string)children[1].Attribute("name")),
				((string)children[1].Attribute("nickname")),
				((string)children[1].Attribute("description")),
				GH_ParamAccess.list);

			pManager.AddIntegerParameter(
				((string)children[2].Attribute("name")),
				((string)children[2].Attribute("nickname")),
				((string)children[2].Attribute("description")),
				GH_ParamAccess.list);

			pManager.AddBrepParameter(
				((string)children[3].Attribute("name")),
				((string)children[3].Attribute("nickname")),
				((string)children[3].Attribute("description")),
				GH_ParamAccess.list);

			pManager.AddBrepParameter(
				((string)children[4].Attribute("name")),
				((string)children[4].Attribute("nickname")),
				((string)children[4].Attribute("description")),
				GH_ParamAccess.list);

			pManager.AddBrepParameter(
				((string)children[5].Attribute("name")),
				((string)children[5].Attribute("nickname")),
				((string)children[5].Attribute("description")),
				GH_ParamAccess.list);

			pManager.AddBrepParameter(
				((string)children[6].Attribute("name")),
				((string)children[6].Attribute("nickname")),
				((string)children[6].Attribute("description")),
				GH_ParamAccess.list);
		}

		/// <summary>
		/// This is the method that actually does the work.
		/// </summary>
		/// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
		protected override void SolveInstance(IGH_DataAccess DA)
		{
			// declare variables
			string inpPath = "";
			DA.GetData(0, ref inpPath);
			if (inpPath == null || inpPath.Length == 0)
			{
				return;
			}
			// The extension test is case-sensitive, and a path with no dot makes Substring throw.
			if (!File.Exists(inpPath) || !inpPath.Substring(inpPath.LastIndexOf(@".")).Equals(".inp"))
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please insert a valid path refering to an .inp File.");
				return;
			}


			//// ---- start analysis which refers to functions in Epanet.UnsafeNativeMethods ----
			// initialise
			UnsafeNativeMethods.ENopen(inpPath, "", "");
			// The hydraulic solver is opened only so that link and node values can be read; no
			// time step is run.
			UnsafeNativeMethods.ENopenH();
			UnsafeNativeMethods.ENinitH(Epanet.SaveOptions.None);


			//get results
			List<Line> resultPipes = new List<Line>();
			List<Point3d> resultNodes = new List<Point3d>();
			List<int> resultNodesTypes = new List<int>();
			List<Brep> resultPipesBreps = new List<Brep>();
			List<Brep> resultPumpsBreps= new List<Brep>();
			List<Brep> resultTankBreps = new List<Brep>();
			List<Brep> resultResBreps = new List<Brep>();

            int linkCount = 0;
			UnsafeNativeMethods.ENgetcount(CountType.Link, out linkCount);
			if (linkCount > 0)
			{
				for (int j = 0; j < linkCount; j++)
				{
					int indFrom = -1;
					int indTo = -1;
					// The link's end-node indices are 1-based and feed the coordinate and
					// elevation lookups directly.
					UnsafeNativeMethods.ENgetlinknodes(
						j + 1, out indFrom, out indTo);

					Single xFrom;
					Single yFrom;
					UnsafeNativeMethods.ENgetcoord(
						indFrom, out xFrom, out yFrom);

					Single zFrom;
					UnsafeNativeMethods.ENgetnodevalue(
						indFrom, NodeValue.Elevation, out zFrom);

					Single xTo;
					Single yTo;
					UnsafeNativeMethods.ENgetcoord(
						indTo, out xTo, out yTo);

					Single zTo;
					UnsafeNativeMethods.ENgetnodevalue(
						indTo, NodeValue.Elevation, out zTo);

					LinkType type;
					UnsafeNativeMethods.ENgetlinktype(j + 1, out type);

					// Each line runs from the plan coordinates of its start node to those of its
					// end node, with elevation as Z.
					Line geomLine = new Line(
						new Point3d((double)xFrom, (double)yFrom, (double)zFrom), 
						new Point3d((double)xTo, (double)yTo, (double)zTo));
					resultPipes.Add(geomLine);

					// Pumps get a cone rather than a pipe, so their line length sets both cone
					// height and, at a quarter of it, the base radius; a 4 unit link gives a 1
					// unit radius.
					if(type == LinkType.Pump)
                    {
						Plane plane = new Plane();
						// The cone is placed at the higher-elevation end and points back along the
						// link, so its base ends up at the lower node.
						if(zFrom <= zTo)
					    {
							plane = new Plane(geomLine.To, -geomLine.Direction);
					    }
						else
                        {
							plane = new Plane(geomLine.From, geomLine.Direction);
						}
						Cone pump = new Cone(plane, geomLine.Length, 0.25 * geomLine.Length);
						resultPumpsBreps.Add(Brep.CreateFromCone(pump, true));
                    }
					else //pipe
                    {
						Single diameter;
						UnsafeNativeMethods.ENgetlinkvalue(j + 1, LinkValue.Diameter, out diameter);
						// Diameter is halved and divided by 1000, so a 200 diameter becomes a 0.1
						// radius; CreatePipe can return several breps, all of which are kept.
						Rhino.Geometry.Brep[] tmpPipe = Rhino.Geometry.Brep.CreatePipe(geomLine.ToNurbsCurve(), ((double)diameter) / 2 /1000, false, PipeCapMode.Round, true, 0.001, 0.001);
						resultPipesBreps.AddRange(tmpPipe);
					}
				}
			}
			else
			{
				this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Not enough Pipes in Network.");
			}

			UnsafeNativeMethods.ENgetcount(CountType.Node, out linkCount);
			if (linkCount > 0)
			{
				for (int n = 0; n < linkCount; n++)
				{
					Single xCoord;
					Single yCoord;
					UnsafeNativeMethods.ENgetcoord(
						n + 1, out xCoord, out yCoord);

					Single zCoord;
					UnsafeNativeMethods.ENgetnodevalue(
						n + 1, NodeValue.Elevation, out zCoord);

					NodeType type;
					UnsafeNativeMethods.ENgetnodetype(n + 1, out type);

					Point3d geomNode = new Point3d((double)xCoord, (double)yCoord, (double)zCoord);


					if (type == NodeType.Tank)
					{
						Single diameter;
						UnsafeNativeMethods.ENgetnodevalue(n + 1, NodeValue.TankDiam, out diameter);

						Single height;
						UnsafeNativeMethods.ENgetnodevalue(n + 1, NodeValue.MaxLevel, out height);

						// The tank cylinder stands on the node point with radius of half the tank
						// diameter and height equal to the maximum level.
						Cylinder tank = new Cylinder(new Circle(geomNode, (double)(diameter/2)), (double)height);
						resultTankBreps.Add(Brep.CreateFromCylinder(tank, true, true));
					}
					else if (type == NodeType.Reservoir)
					{
						// Reservoirs are drawn as a fixed 4 by 4 by 2 box above the node,
						// independent of any model value.
						Box res = new Box(new Plane(geomNode, new Vector3d(0, 0, 1)), new Interval(-2, 2),new Interval(-2, 2), new Interval(0,2));
						// Face 5 of the box is removed and the rest given 0.2 thickness, producing
						// an open shell; the result may hold several breps.
						Brep[] tmpRes = Brep.CreateShell(res.ToBrep(), new int[] { 5 }, 0.2, 0.01);
						resultResBreps.AddRange(tmpRes);
					}

					// Every node is added to the point and type lists, whatever its type, so these
					// two lists stay index-aligned with the 1-based node indices shifted by one.
					resultNodes.Add(geomNode);
					resultNodesTypes.Add((int)type);
				}
			}
			else
			{
				this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Not enough Nodes in Network.");
			}
			UnsafeNativeMethods.ENcloseH();
			UnsafeNativeMethods.ENclose();


			DA.SetDataList(0, resultPipes);
			DA.SetDataList(1, resultNodes);
			DA.SetDataList(2, resultNodesTypes);
			DA.SetDataList(3, resultPipesBreps);
			DA.SetDataList(4, resultPumpsBreps);
			DA.SetDataList(5, resultTankBreps);
			DA.SetDataList(6, resultResBreps);

		}

		/// <summary>
		/// Provides an Icon for every component that will be visible in the User Interface.
		/// Icons need to be 24x24 pixels.
		/// You can add image files to your project resources and access them like this:
		/// return Resources.IconForThisComponent;
		/// </summary>
		protected override System.Drawing.Bitmap Icon
		{
			get
			{
				// You can add image files to your project resources and access them like this:
				return SharedResources.Properties.Resources.ReadHydroNet;
			}
		}

		/// <summary>
		/// Each component must have a unique Guid to identify it. 
		/// It is vital this Guid doesn't change otherwise old ghx files 
		/// that use the old ID will partially fail during loading.
		/// </summary>
		public override Guid ComponentGuid
		{
			get { return new Guid("963bb1f4-7bd8-4e84-a952-8ac08f093ffc"); }
		}

		/// <summary>
		/// Key into the shared XML metadata; it also selects this component's names and parameter
		/// descriptions.
		/// </summary>
		public static string c_id = "ReadHydrologyNetwork";
	}
}
