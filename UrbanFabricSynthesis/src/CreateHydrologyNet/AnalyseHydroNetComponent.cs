using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using Grasshopper.Kernel;
using Rhino.Geometry;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

using Epanet;
using SharedResources;
using System.Text;

namespace CreateHydrologyNet
{
	public class AnalyseHydroNetComponent : GH_Component
	{
		// Member Variables
		public XElement meta;
		public static string c_id = "AnalyseHydrologyNetwork";

		/// <summary>
		/// Initializes a new instance of the AnalyseHydroNetComponent class.
		/// </summary>
		public AnalyseHydroNetComponent()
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

			pManager.AddIntegerParameter(
				((string)children[1].Attribute("name")),
				((string)children[1].Attribute("nickname")),
				((string)children[1].Attribute("description")),
				GH_ParamAccess.item, 1);

			pManager[1].Optional = true;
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

			pManager.AddNumberParameter(
				((string)children[0].Attribute("name")),
				((string)children[0].Attribute("nickname")),
				((string)children[0].Attribute("description")),
				GH_ParamAccess.tree);

			pManager.AddIntegerParameter(
				((string)children[1].Attribute("name")),
				((string)children[1].Attribute("nickname")),
				((string)children[1].Attribute("description")),
				GH_ParamAccess.list);

			pManager.AddNumberParameter(
				((string)children[2].Attribute("name")),
				((string)children[2].Attribute("nickname")),
				((string)children[2].Attribute("description")),
				GH_ParamAccess.tree);

			pManager.AddIntegerParameter(
				((string)children[3].Attribute("name")),
				((string)children[3].Attribute("nickname")),
				((string)children[3].Attribute("description")),
				GH_ParamAccess.list);

			pManager.AddTextParameter(
				((string)children[4].Attribute("name")),
				((string)children[4].Attribute("nickname")),
				((string)children[4].Attribute("description")),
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

			int simDur = 1;

			DA.GetData(0, ref inpPath);
			// An empty or unset path ends the solve quietly with all outputs unset; only a
			// non-empty path that fails the checks below raises an error.
			if(inpPath == null || inpPath.Length == 0)
			{
				return;
			}
			// The extension test is case-sensitive, so ".INP" is rejected, and a path with no dot
			// makes LastIndexOf return -1 and Substring throw.
			if(!File.Exists(inpPath) || !inpPath.Substring(inpPath.LastIndexOf(@".")).Equals(".inp"))
            {
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please insert a valid path refering to an .inp File.");
				return;
            }

			// The report file sits beside the input with the extension swapped, e.g. "net.inp"
			// becomes "net.rpt", overwriting any file of that name.
			string rptPath = inpPath.Substring(0, inpPath.LastIndexOf(@".")) + ".rpt";

			DA.GetData(1, ref simDur);



			//// ---- start analysis which refers to functions in Epanet.UnsafeNativeMethods ----
			// initialise
			UnsafeNativeMethods.ENopen(inpPath, rptPath, "");
			// The hydraulic solver must be opened and initialised after ENopen and before any
			// ENrunH call; SaveOptions.None keeps results only in memory for the current time.
			UnsafeNativeMethods.ENopenH();
			UnsafeNativeMethods.ENinitH(Epanet.SaveOptions.None);

			int sim, step, timeStep;


			// simulate
			for(sim = 0; sim < simDur;sim++) //sim goes till simDur
            {
				// Each pass solves one hydraulic time and advances to the next, so after the loop
				// the values read below are those of the last solved time, not a series.
				step = -1;
				timeStep = -1;
				UnsafeNativeMethods.ENrunH(out step);
				UnsafeNativeMethods.ENnextH(out timeStep);
			}

			// ENreport writes to the report file named at open; it does not affect the values read
			// afterwards.
			UnsafeNativeMethods.ENreport();

			//get results
			GH_Structure<GH_Number> resultsPipeValues = new GH_Structure<GH_Number>();
			List<int> resultsLinksType = new List<int>();

			int linkCount = 0;
			UnsafeNativeMethods.ENgetcount(CountType.Link, out linkCount);



			if (linkCount > 0)
			{
				// Project indices are 1-based, hence j + 1; the output tree path uses the 0-based
				// j.
				for(int j = 0; j < linkCount; j++)
                {
					// Six link values per link are read, taking the LinkValue enum values 8 to 13;
					// each branch of the output tree therefore holds six numbers in enum order.
					for (int v = 0; v < 6; v++)
                    {
						Single val; //Link Result Variables explained: https://epanet22.readthedocs.io/en/latest/4_network.html#link-types-and-components
						UnsafeNativeMethods.ENgetlinkvalue(j + 1, (LinkValue)(v + 8), out val);
						resultsPipeValues.Append(new GH_Number((double)val), new GH_Path(j));
					}

					int linkType = 0; // pipe
					LinkType type;
					UnsafeNativeMethods.ENgetlinktype(j + 1, out type);
					// Every non-pump link type, including valves, is reported as 0.
					if (type == LinkType.Pump)
                    {
						linkType = 1; // pump
                    }
					resultsLinksType.Add(linkType);
                }

			}
			else
			{
				this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Not enough Pipes in Network.");
			}

			GH_Structure<GH_Number> resultsNodeValues = new GH_Structure<GH_Number>();
			List<int> resultsNodeTypes = new List<int>();
			List<string> resultsNodeNames = new List<string>();

			// The link count variable is reused for the node count.
			UnsafeNativeMethods.ENgetcount(CountType.Node, out linkCount);
			if (linkCount > 0)
			{
				for (int n = 0; n < linkCount; n++)
				{
					// Three node values per node are read, NodeValue 9 to 11, giving three numbers
					// per branch.
					for (int v = 0; v < 3; v++)
					{
						Single val; //Node Result Variables explained: https://epanet22.readthedocs.io/en/latest/4_network.html#nodes
						UnsafeNativeMethods.ENgetnodevalue(n + 1, (NodeValue)(v + 9), out val);
						resultsNodeValues.Append(new GH_Number((double)val), new GH_Path(n));
					}

					// The builder is created with room for the longest node ID (31 characters) plus
					// the terminator and filled by the native call.
					StringBuilder id = new StringBuilder(32);
					UnsafeNativeMethods.ENgetnodeid(n + 1, id);
					resultsNodeNames.Add(id.ToString());
					NodeType type;
					UnsafeNativeMethods.ENgetnodetype(n + 1, out type);
					resultsNodeTypes.Add((int)type);
				}
			}
			else
			{
				this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Not enough Nodes in Network.");
			}

			// Closing the solver and then the project frees the native state so the next solve can
			// open another file.
			UnsafeNativeMethods.ENcloseH();
			UnsafeNativeMethods.ENclose();


			// Output order must match the registration order in RegisterOutputParams.
			DA.SetDataTree(0, resultsPipeValues);
			DA.SetDataList(1, resultsLinksType);
			DA.SetDataTree(2, resultsNodeValues);
			DA.SetDataList(3, resultsNodeTypes);
			DA.SetDataList(4, resultsNodeNames);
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
				return SharedResources.Properties.Resources.AnalyseHydroNet;
			}
		}

		/// <summary>
		/// Each component must have a unique Guid to identify it. 
		/// It is vital this Guid doesn't change otherwise old ghx files 
		/// that use the old ID will partially fail during loading.
		/// </summary>
		public override Guid ComponentGuid
		{
			get { return new Guid("6ADC4035-3177-4F92-8A09-94092BAAF86A"); }
		}
	}
}
