/*
 * Reads and annotates one chromosome. SolveInstance passes the input chromosome straight through.
 * If a non-empty list of numbers is supplied, it replaces the chromosome's FitnessValues array
 * with those numbers, and then outputs the fitness values together with ChromoID, LastID and Age.
 * Because the pass-through output and the annotated chromosome are the same object, downstream
 * components see the new fitness values. Labels and parameter texts come from the "ChromosomeInfo"
 * metadata entry.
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
    using SharedResources;
    using System.Xml.Linq;
    using System.Linq;

    public class C_ChromosomeInfo : GH_Component
    {
        /// <summary> Extra data </summary>
        public XElement meta;

        /// <summary> private fields </summary>
        private List<ChromosomeBaseMulti> Cromosomes = new List<ChromosomeBaseMulti>();

        public C_ChromosomeInfo() : base("", "", "", "", "")
        {
            // Adds SharedUtils.resolve to AssemblyResolve, once per instance.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(SharedUtils.resolve);

            meta = SharedUtils.getXML("UrbanSynthesis", "ChromosomeInfo");

            Name = meta.Element("name").Value;
            NickName = meta.Element("nickname").Value;
            Description = meta.Element("description").Value;
            Category = meta.Element("category").Value;
            SubCategory = meta.Element("subCategory").Value;

        }
        protected override Bitmap Icon
        {
            get { return SharedResources.Properties.Resources.ChromosomeInfo; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{d867df3c-72c5-405c-b005-efe293b60909}"); }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            meta = SharedUtils.getXML("UrbanSynthesis", "ChromosomeInfo");

            var inputs = meta.Element("inputs").Elements("input").ToList();

            pManager.AddGenericParameter((string)inputs[0].Attribute("name"),
                                         (string)inputs[0].Attribute("nickname"),
                                         (string)inputs[0].Attribute("description"),
                                         GH_ParamAccess.item);
            pManager[0].Optional = false;

            // The fitness input is optional and list-valued; leaving it unconnected keeps whatever
            // values the chromosome already has.
            pManager.AddNumberParameter((string)inputs[1].Attribute("name"),
                                         (string)inputs[1].Attribute("nickname"),
                                         (string)inputs[1].Attribute("description"),
                                         GH_ParamAccess.list);
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            meta = SharedUtils.getXML("UrbanSynthesis", "ChromosomeInfo");
            var outputs = meta.Element("outputs").Elements("output").ToList();
            // There are five outputs in order: the chromosome, its fitness values, then the three
            // integer fields set at the end of SolveInstance.
            pManager.Register_GenericParam((string)outputs[0].Attribute("name"),
                                           (string)outputs[0].Attribute("nickname"),
                                           (string)outputs[0].Attribute("description"));
            pManager.Register_DoubleParam((string)outputs[1].Attribute("name"),
                                           (string)outputs[1].Attribute("nickname"),
                                           (string)outputs[1].Attribute("description"));
            pManager.Register_IntegerParam((string)outputs[2].Attribute("name"),
                                          (string)outputs[2].Attribute("nickname"),
                                          (string)outputs[2].Attribute("description"));
            pManager.Register_IntegerParam((string)outputs[3].Attribute("name"),
                                           (string)outputs[3].Attribute("nickname"),
                                           (string)outputs[3].Attribute("description"));
            pManager.Register_IntegerParam((string)outputs[4].Attribute("name"),
                                           (string)outputs[4].Attribute("nickname"),
                                           (string)outputs[4].Attribute("description"));

        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            //Get chromosome
            ChromosomeBaseMulti solution = null;
            // Without a chromosome no output is set at all.
            if (DA.GetData(0, ref solution))
            {
                // Set before the fitness is assigned, but it is the same object, so the values
                // written below still reach downstream through this output.
                DA.SetData(0, solution);
                List<double> fitness = new List<double>();
                // An empty list counts the same as no list; only a list with at least one number
                // overwrites the fitness.
                if (DA.GetDataList(1, fitness) && fitness.Any())
                {
                    var n = fitness.Count;
                    // A new array sized to the input replaces the old one entirely, e.g. input
                    // [0.4, 1.2] on a chromosome holding three values leaves exactly those two.
                    solution.FitnessValues = new double[n];
                    for (int i = 0; i < n; i++)
                    {
                        solution.FitnessValues[i] = fitness[i];
                    }
                }

                // FitnessValues can still be null when the chromosome never had any and no list
                // was given; the fitness output is then left empty.
                if (solution.FitnessValues != null)
                {
                    DA.SetDataList(1, solution.FitnessValues);
                }

                // These three are written whether or not the fitness was changed.
                DA.SetData(2, solution.ChromoID);
                DA.SetData(3, solution.LastID);
                DA.SetData(4, solution.Age);
            }


        }



    }
}
