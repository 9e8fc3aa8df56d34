/*
 * Turns one chromosome into its phenotype for display or further use. SolveInstance reads the
 * input as IMultiChromosome, calls MapToPhenotype, flattens the resulting data structure into one
 * list and outputs that list. Nothing is stored between solves. Labels and parameter texts come
 * from the "ChromosomeMapper" metadata entry, and the single input is required.
 */
namespace UrbanFabricSynthesis
{
    using System;
    using System.Collections.Generic;
    using Grasshopper.Kernel;
    using Rhino.Geometry;
    using Results;
    using System.Drawing;
    using OptimizationGH;
    using Rhino.Collections;
    using SharedResources;
    using System.Xml.Linq;
    using System.Linq;

    public class C_ChromosomeMapper : GH_Component
    {
        /// <summary> Extra data </summary>
        public XElement meta;

        /// <summary> private fields </summary>
        private List<ChromosomeBaseMulti> Cromosomes = new List<ChromosomeBaseMulti>();

        public C_ChromosomeMapper() : base("", "", "", "", "")
        {
            // Adds SharedUtils.resolve to AssemblyResolve, once per instance.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(SharedUtils.resolve);


            meta = SharedUtils.getXML("UrbanSynthesis", "ChromosomeMapper");

            Name = meta.Element("name").Value;
            NickName = meta.Element("nickname").Value;
            Description = meta.Element("description").Value;
            Category = meta.Element("category").Value;
            SubCategory = meta.Element("subCategory").Value;
        }
        protected override Bitmap Icon
        {
            get { return SharedResources.Properties.Resources.ChromosomeMapper; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{a701a85a-b756-4f84-a0e6-71d9a69e734b}"); }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            meta = SharedUtils.getXML("UrbanSynthesis", "ChromosomeMapper");

            var inputs = meta.Element("inputs").Elements("input").ToList();

            pManager.AddGenericParameter((string)inputs[0].Attribute("name"),
                                         (string)inputs[0].Attribute("nickname"),
                                         (string)inputs[0].Attribute("description"),
                                         GH_ParamAccess.item);
            // The chromosome input is required, so Grasshopper flags the component while it is
            // unconnected.
            pManager[0].Optional = false;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            meta = SharedUtils.getXML("UrbanSynthesis", "ChromosomeMapper");
            var outputs = meta.Element("outputs").Elements("output").ToList();
            pManager.Register_GenericParam((string)outputs[0].Attribute("name"),
                                           (string)outputs[0].Attribute("nickname"),
                                           (string)outputs[0].Attribute("description"));

        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            //Get chromosome
            IMultiChromosome solution = null;
            // If the input is missing or cannot be read as IMultiChromosome, no output is set.
            if (DA.GetData(0, ref solution))
            {

                // The phenotype's curves, all branches in order.
                var phenotype = solution.MapToPhenotype().FlattenData();
                // Flattening drops the branch paths, so downstream gets one list and can no longer
                // tell which branch an item came from.
                DA.SetDataList(0, phenotype);
            }
        }
    }
}
