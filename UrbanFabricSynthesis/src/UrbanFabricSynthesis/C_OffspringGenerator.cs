/*
 * Breeds a new population from a list of parent chromosomes. SolveInstance reads the parents, a
 * population size and three rate values (crossover, mutation and random, by their local names)
 * plus an overlap flag. It passes them all to an Offsprings instance, calls RunEpoch once and
 * outputs its OffspringPopulation. The registered defaults (50, 0.8, 0.8, 0.8, true) are what
 * unconnected optional inputs supply. The local initial values (20 and 0.1) remain only when a
 * read fails. Labels and parameter texts come from the "OffspringGenerator" metadata entry.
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

    public class C_OffspringGenerator : GH_Component
    {
        /// <summary> Extra data </summary>
        public XElement Meta;

        public C_OffspringGenerator() : base("", "", "", "", "")
        {
            // Adds SharedUtils.resolve to AssemblyResolve, once per instance.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(SharedUtils.resolve);
            Meta = SharedUtils.getXML("UrbanSynthesis", "OffspringGenerator");

            Name = Meta.Element("name").Value;
            NickName = Meta.Element("nickname").Value;
            Description = Meta.Element("description").Value;
            Category = Meta.Element("category").Value;
            SubCategory = Meta.Element("subCategory").Value;
        }
        protected override Bitmap Icon
        {
            get { return SharedResources.Properties.Resources.OffspringGenerator; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{4943f91c-247a-4653-95b6-df7278d7a824}"); }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            Meta = SharedUtils.getXML("UrbanSynthesis", "OffspringGenerator");
            var inputs = Meta.Element("inputs").Elements("input").ToList();

            // Parents are read as a list, so one solve sees the whole population at once.
            pManager.AddGenericParameter((string)inputs[0].Attribute("name"),
                                         (string)inputs[0].Attribute("nickname"),
                                         (string)inputs[0].Attribute("description"),
                                         GH_ParamAccess.list);
            pManager[0].Optional = false;

            // The population size defaults to 50 when unconnected; the 20 in SolveInstance applies
            // only if reading this input fails.
            pManager.AddIntegerParameter((string)inputs[1].Attribute("name"),
                                         (string)inputs[1].Attribute("nickname"),
                                         (string)inputs[1].Attribute("description"),
                                         GH_ParamAccess.item, 50);
            pManager[1].Optional = true;

            // All three rates default to 0.8 here, which overrides the 0.1 locals whenever the
            // input is left unconnected.
            pManager.AddNumberParameter((string)inputs[2].Attribute("name"),
                                         (string)inputs[2].Attribute("nickname"),
                                         (string)inputs[2].Attribute("description"),
                                         GH_ParamAccess.item, 0.8);
            pManager[2].Optional = true;

            pManager.AddNumberParameter((string)inputs[3].Attribute("name"),
                                         (string)inputs[3].Attribute("nickname"),
                                         (string)inputs[3].Attribute("description"),
                                         GH_ParamAccess.item, 0.8);
            pManager[3].Optional = true;

            pManager.AddNumberParameter((string)inputs[4].Attribute("name"),
                                         (string)inputs[4].Attribute("nickname"),
                                         (string)inputs[4].Attribute("description"),
                                         GH_ParamAccess.item, 0.8);
            pManager[4].Optional = true;

            pManager.AddBooleanParameter((string)inputs[5].Attribute("name"),
                                         (string)inputs[5].Attribute("nickname"),
                                         (string)inputs[5].Attribute("description"),
                                         GH_ParamAccess.item, true);
            pManager[5].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            Meta = SharedUtils.getXML("UrbanSynthesis", "OffspringGenerator");
            var outs = Meta.Element("outputs");
            // An "outputs" element missing from the metadata leaves the component with no output
            // parameter registered.
            if (outs != null)
            {
                var outputs = outs.Elements("output").ToList();

                pManager.Register_GenericParam((string)outputs[0].Attribute("name"),
                                             (string)outputs[0].Attribute("nickname"),
                                             (string)outputs[0].Attribute("description"));
            }
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {

            // Kept at 20 only when input 1 cannot be read.
            int populationSize = 20;
            DA.GetData(1, ref populationSize);
            List<IMultiChromosome> solutionsList = new List<IMultiChromosome>();

            // Without a parent list nothing is generated and no output is set.
            if (DA.GetDataList(0, solutionsList))
            {
                double cro_per = 0.1;
                DA.GetData(2, ref cro_per);

                double mut_per = 0.1;
                DA.GetData(3, ref mut_per);

                double rand_per = 0.1;
                DA.GetData(4, ref rand_per);
                
                // Passed through unchanged to Offsprings, which decides what overlap means.
                bool overlap = true;
                DA.GetData(5, ref overlap);

                //prepare Generator
                Offsprings g = new Offsprings(solutionsList, populationSize, cro_per, mut_per, rand_per, overlap);


                //Run Generator
                g.RunEpoch();

                // The offspring list is whatever OffspringPopulation holds after the single
                // RunEpoch call, so one solve produces one generation.
                DA.SetDataList(0, g.OffspringPopulation);

            }


        }
    }
}
