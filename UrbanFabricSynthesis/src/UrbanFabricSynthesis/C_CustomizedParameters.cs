/*
 * Exposes the synthesis settings as a Grasshopper component. Eighteen optional numeric inputs,
 * each with a registered default, are read in index order and packed into one CustomizedParameters
 * object, which is emitted on the single generic output. Labels for the component and for every
 * input and output come from the "CustomizedParameters" entry of SharedUtils.getXML. That entry is
 * read again in the constructor and in both registration methods. Metadata is matched to
 * parameters purely by position, so the XML must list the inputs in the same order as the
 * registrations and the reads in ParameterInitialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Grasshopper.Kernel;
using UrbanFabricSynthesis.SynthesisTreeEssentials;
using Optimization;
using OptimizationGH;
using QuickGraph;
using Rhino.Geometry;
using ZalmeVan.Isovist2D;
using OpenTK;
using ZalmeVan.Geometry;
using ZalmeVan.Optimization;
using Rhino;
using Rhino.DocObjects;
using Rhino.NodeInCode;
using NetTopologySuite.Geometries;
using SharedResources;

namespace UrbanFabricSynthesis
{
    /// <summary>
    /// C_RsTree and C_SynthesisForest each read a CustomizedParameters from their input 0, which is
    /// the type this component produces.
    /// </summary>
    public class C_CustomizedParameters : GH_Component
    {
        /// <summary>
        /// Holds the most recently loaded metadata. Each registration method reloads it itself, so
        /// none of them depends on the constructor having already run.
        /// </summary>
        public XElement meta;

        public C_CustomizedParameters() : base("", "", "", "", "")
        {
            // Hooks the shared assembly resolver before any metadata loads. The handler is added
            // once for every constructed instance, so several copies of the component on a canvas
            // each add it.
            System.AppDomain.CurrentDomain.AssemblyResolve += SharedUtils.resolve;

            meta = SharedUtils.getXML("UrbanSynthesis", "CustomizedParameters");
            // Each Element lookup assumes the tag exists. A missing tag gives null, and .Value
            // then throws, so the component cannot be constructed.
            Name = meta.Element("name").Value;
            NickName = meta.Element("nickname").Value;
            Description = meta.Element("description").Value + "\nv.";
            Category = meta.Element("category").Value;
            SubCategory = meta.Element("subCategory").Value;
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            meta = SharedUtils.getXML("UrbanSynthesis", "CustomizedParameters");
            // Parameters are labelled positionally below: inputs[k] supplies the strings for
            // parameter k. A list with fewer than eighteen entries throws
            // ArgumentOutOfRangeException during registration.
            List<XElement> inputs = meta.Element("inputs").Elements("input").ToList();

            // Every input is an item with a persistent default and is marked Optional, so the
            // component still solves when nothing is wired. An unconnected input then delivers the
            // default given here.
            pManager.AddIntegerParameter((string)inputs[0].Attribute("name"), (string)inputs[0].Attribute("nickname"), (string)inputs[0].Attribute("description"), GH_ParamAccess.item, 1);
            pManager[0].Optional = true;
            pManager.AddIntegerParameter((string)inputs[1].Attribute("name"), (string)inputs[1].Attribute("nickname"), (string)inputs[1].Attribute("description"), GH_ParamAccess.item, 100);
            pManager[1].Optional = true;
            pManager.AddIntegerParameter((string)inputs[2].Attribute("name"), (string)inputs[2].Attribute("nickname"), (string)inputs[2].Attribute("description"), GH_ParamAccess.item, 20);
            pManager[2].Optional = true;
            pManager.AddIntegerParameter((string)inputs[3].Attribute("name"), (string)inputs[3].Attribute("nickname"), (string)inputs[3].Attribute("description"), GH_ParamAccess.item, 90);
            pManager[3].Optional = true;
            pManager.AddIntegerParameter((string)inputs[4].Attribute("name"), (string)inputs[4].Attribute("nickname"), (string)inputs[4].Attribute("description"), GH_ParamAccess.item, 3);
            pManager[4].Optional = true;
            pManager.AddIntegerParameter((string)inputs[5].Attribute("name"), (string)inputs[5].Attribute("nickname"), (string)inputs[5].Attribute("description"), GH_ParamAccess.item, 7);
            pManager[5].Optional = true;
            // Indices 6 to 9 and 15 are number (double) parameters and the rest are integers. The
            // matching locals in ParameterInitialization use the same types, so GetData can fill
            // them.
            pManager.AddNumberParameter((string)inputs[6].Attribute("name"), (string)inputs[6].Attribute("nickname"), (string)inputs[6].Attribute("description"), GH_ParamAccess.item, 10.0);
            pManager[6].Optional = true;
            pManager.AddNumberParameter((string)inputs[7].Attribute("name"), (string)inputs[7].Attribute("nickname"), (string)inputs[7].Attribute("description"), GH_ParamAccess.item, 1.0);
            pManager[7].Optional = true;
            pManager.AddNumberParameter((string)inputs[8].Attribute("name"), (string)inputs[8].Attribute("nickname"), (string)inputs[8].Attribute("description"), GH_ParamAccess.item, 800.0);
            pManager[8].Optional = true;
            pManager.AddNumberParameter((string)inputs[9].Attribute("name"), (string)inputs[9].Attribute("nickname"), (string)inputs[9].Attribute("description"), GH_ParamAccess.item, 0.0);
            pManager[9].Optional = true;
            pManager.AddIntegerParameter((string)inputs[10].Attribute("name"), (string)inputs[10].Attribute("nickname"), (string)inputs[10].Attribute("description"), GH_ParamAccess.item, 4);
            pManager[10].Optional = true;
            pManager.AddIntegerParameter((string)inputs[11].Attribute("name"), (string)inputs[11].Attribute("nickname"), (string)inputs[11].Attribute("description"), GH_ParamAccess.item, 0);
            pManager[11].Optional = true;
            pManager.AddIntegerParameter((string)inputs[12].Attribute("name"), (string)inputs[12].Attribute("nickname"), (string)inputs[12].Attribute("description"), GH_ParamAccess.item, 20);
            pManager[12].Optional = true;
            pManager.AddIntegerParameter((string)inputs[13].Attribute("name"), (string)inputs[13].Attribute("nickname"), (string)inputs[13].Attribute("description"), GH_ParamAccess.item, 5);
            pManager[13].Optional = true;
            pManager.AddIntegerParameter((string)inputs[14].Attribute("name"), (string)inputs[14].Attribute("nickname"), (string)inputs[14].Attribute("description"), GH_ParamAccess.item, 5);
            pManager[14].Optional = true;
            pManager.AddNumberParameter((string)inputs[15].Attribute("name"), (string)inputs[15].Attribute("nickname"), (string)inputs[15].Attribute("description"), GH_ParamAccess.item, 0.5);
            pManager[15].Optional = true;
            pManager.AddIntegerParameter((string)inputs[16].Attribute("name"), (string)inputs[16].Attribute("nickname"), (string)inputs[16].Attribute("description"), GH_ParamAccess.item, 10);
            pManager[16].Optional = true;
            pManager.AddIntegerParameter((string)inputs[17].Attribute("name"), (string)inputs[17].Attribute("nickname"), (string)inputs[17].Attribute("description"), GH_ParamAccess.item, -1);
            pManager[17].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            meta = SharedUtils.getXML("UrbanSynthesis", "CustomizedParameters");
            // The metadata must list at least one output for this index to succeed.
            List<XElement> outputs = meta.Element("outputs").Elements("output").ToList();

            // The output is generic because it carries a CustomizedParameters object, which has no
            // dedicated Grasshopper parameter type.
            pManager.Register_GenericParam((string)outputs[0].Attribute("name"), (string)outputs[0].Attribute("nickname"), (string)outputs[0].Attribute("description"), GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Every solve builds a fresh parameter object; nothing is cached between solves.
            ParameterInitialization(DA);
        }

        /// <summary>
        /// Reads inputs 0 to 17 into typed locals and passes them to the CustomizedParameters
        /// constructor. Each local is initialised first because GetData leaves its ref argument
        /// unchanged when it collects nothing, so the initial value acts as the fallback.
        /// </summary>
        public void ParameterInitialization(IGH_DataAccess DA)
        {
            int _param_selctiveReorderingMinNumTS = 1;
            int _param_primaryMutationMaxNumTS = 100;
            int _param_boundarySizeBandWidth = 20;

            int _param_maximumDepth = 90;
            int _param_nHierarchy = 3;
            int _param_nChildren = 7;
            double _param_limitLength = 10;
            double _param_RegionSize = 1; // site area
            double _param_targetedAreaSize = 800;

            double _param_targetedAreaRatio = 0.0;

            int _param_nConsectiveGoodness = 4;
            int _param_gSTN_rsTreeDepth = 0;

            int _param_cycleLeavesMax = 10;
            int _param_simulationMaxBlockInTime = 5;

            int _param_simulation_targetValue = 22;

            double _param_blackAmp = 0.5;
            int _param_nBlocksMax = 10;

            int _param_intentionalTearTS_minGoodness = -1;

            // Reads follow input index order, which is not the order of the constructor arguments
            // below.
            DA.GetData(0, ref _param_selctiveReorderingMinNumTS);
            DA.GetData(1, ref _param_primaryMutationMaxNumTS);
            DA.GetData(2, ref _param_boundarySizeBandWidth);
            
            DA.GetData(3, ref _param_maximumDepth);
            DA.GetData(4, ref _param_nHierarchy);
            DA.GetData(5, ref _param_nChildren);
            DA.GetData(6, ref _param_limitLength);
            DA.GetData(7, ref _param_RegionSize);
            DA.GetData(8, ref _param_targetedAreaSize);

            DA.GetData(9, ref _param_targetedAreaRatio);

            DA.GetData(10, ref _param_nConsectiveGoodness);
            DA.GetData(11, ref _param_gSTN_rsTreeDepth);

            DA.GetData(12, ref _param_cycleLeavesMax);
            DA.GetData(13, ref _param_simulationMaxBlockInTime);

            DA.GetData(14, ref _param_simulation_targetValue);

            DA.GetData(15, ref _param_blackAmp);

            DA.GetData(16, ref _param_nBlocksMax);
            
            DA.GetData(17, ref _param_intentionalTearTS_minGoodness);

            CustomizedParameters _param;
            // Argument order differs from input order. _param_nBlocksMax (input 16) is passed
            // directly after _param_targetedAreaRatio (input 9) and ahead of
            // _param_nConsectiveGoodness (input 10). When adding or moving a parameter, keep this
            // call, the registration index and the XML entry in step.
            _param = new CustomizedParameters(_param_selctiveReorderingMinNumTS, _param_primaryMutationMaxNumTS, _param_boundarySizeBandWidth, _param_maximumDepth, _param_nHierarchy, _param_nChildren, _param_limitLength, _param_RegionSize, _param_targetedAreaSize, _param_targetedAreaRatio, _param_nBlocksMax, _param_nConsectiveGoodness, _param_gSTN_rsTreeDepth, _param_cycleLeavesMax, _param_simulationMaxBlockInTime, _param_simulation_targetValue, _param_blackAmp, _param_intentionalTearTS_minGoodness);

            // Output 0 carries the assembled object to the generic inputs of downstream
            // components.
            DA.SetData(0, _param);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return SharedResources.Properties.Resources.C_CustomizedParameters;
            }
        }

        /// <summary>
        /// Grasshopper identifies the component in saved definitions by this GUID, so changing it
        /// makes existing files lose the component.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("86bfb4e8-9666-4dff-90ca-2611fe00b392"); }
        }
    }
}
