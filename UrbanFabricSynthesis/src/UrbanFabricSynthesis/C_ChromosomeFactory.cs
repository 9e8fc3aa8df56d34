/*
 * Makes a population of chromosomes from one template chromosome. SolveInstance reads the template
 * and a replica count (default 10), calls Generate(-1) on the template, then for each replica
 * clones it and calls Generate again with a seed taken from a fresh Guid's hash. The resulting
 * list is the only output and is rebuilt from scratch on every solve. Labels and parameter texts
 * come from the "ChromosomeFactory" entry of the "UrbanSynthesis" metadata.
 */
namespace UrbanFabricSynthesis
{
    using System;
    using System.Collections.Generic;
    using Grasshopper.Kernel;
    using Rhino.Geometry;
    using Results;
    using System.Drawing;
    using System.Linq;
    using OptimizationGH;
    using SharedResources;
    using System.Xml.Linq;

    public class C_ChromosomeFactory : GH_Component
    {
        /// <summary> Extra data </summary>
        public XElement meta;

        /// <summary> private fields </summary>
        private List<ChromosomeBaseMulti> Cromosomes = new List<ChromosomeBaseMulti>();

        public C_ChromosomeFactory() : base("", "", "", "", "")
        {
            // Adds SharedUtils.resolve to the AssemblyResolve event, so each new instance
            // registers the handler again.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(SharedUtils.resolve);

            meta = SharedUtils.getXML("UrbanSynthesis", "ChromosomeFactory");

            Name = meta.Element("name").Value;
            NickName = meta.Element("nickname").Value;
            Description = meta.Element("description").Value;
            Category = meta.Element("category").Value;
            SubCategory = meta.Element("subCategory").Value;
        }
        protected override Bitmap Icon
        {
            get { return SharedResources.Properties.Resources.ChromosomeFactory; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{9fbb8f75-9dcc-45ce-a076-1f10c6b492bd}"); }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            meta = SharedUtils.getXML("UrbanSynthesis", "ChromosomeFactory");

            var inputs = meta.Element("inputs").Elements("input").ToList();

            pManager.AddGenericParameter((string)inputs[0].Attribute("name"),
                                         (string)inputs[0].Attribute("nickname"),
                                         (string)inputs[0].Attribute("description"),
                                         GH_ParamAccess.item);
            pManager[0].Optional = false;

            // An optional count defaulting to 10; the local default in SolveInstance matches it.
            pManager.AddIntegerParameter((string)inputs[1].Attribute("name"),
                                         (string)inputs[1].Attribute("nickname"),
                                         (string)inputs[1].Attribute("description"),
                                         GH_ParamAccess.item,10);
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            meta = SharedUtils.getXML("UrbanSynthesis", "ChromosomeFactory");
            var outputs = meta.Element("outputs").Elements("output").ToList();
            pManager.Register_GenericParam((string)outputs[0].Attribute("name"),
                                           (string)outputs[0].Attribute("nickname"),
                                           (string)outputs[0].Attribute("description"));
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Keeps 10 if the count cannot be read.
            int replicas = 10;
            DA.GetData(1, ref replicas);
            Cromosomes = new List<ChromosomeBaseMulti>();
            ChromosomeBaseMulti chromosome = null;
            // Without a template the loop is skipped and an empty list is output.
            if (DA.GetData<ChromosomeBaseMulti>(0, ref chromosome))
            {
                //Generate
                chromosome.Generate(-1);
                // A count of zero or less gives an empty list.
                for (int i = 0; i < replicas; i++)
                {
                    // Every replica is cloned from the template after the template's own
                    // Generate(-1), so each one starts from that state before its own Generate
                    // call.
                    ChromosomeBaseMulti c = (ChromosomeBaseMulti)chromosome.Clone();
                    var guid = Guid.NewGuid();
                    // A seed can be any int, negative included; two replicas get the same seed
                    // only if their Guid hashes collide.
                    var hash = guid.GetHashCode();
                    c.Generate(hash);
                    Cromosomes.Add(c);
                }

            }

            DA.SetDataList(0, Cromosomes);
        }
    }
}
