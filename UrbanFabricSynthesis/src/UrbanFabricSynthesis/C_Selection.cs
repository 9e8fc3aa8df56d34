/*
 * Runs multi-objective selection over a population of IMultiChromosome objects and outputs the
 * selected, archived, extreme and non-dominated sets. Each solve copies fitness numbers from a
 * data tree onto the chromosomes and maps an integer to a selector name. It then feeds the
 * population to a Selection object kept in a field across solves. That object is rebuilt only when
 * input 6 is 0, and any other value reuses the existing one, so selection state can continue
 * across iterations. Reloading the document and disposing the component both terminate the
 * selector and call PisaWrapper.TerminateAll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using OptimizationGH;
using Rhino.Geometry;
using Grasshopper.Kernel.Parameters;
using System.Xml.Linq;
using SharedResources;

namespace UrbanFabricSynthesis
{
    public class C_Selection : GH_Component, IDisposable
    {
        public XElement Meta = null;     // meta information of the component. Loaded from XML resource file

        public C_Selection()
            : base("", "", "", "", "")
        {
            AppDomain.CurrentDomain.AssemblyResolve += SharedUtils.resolve;
            Meta = SharedUtils.getXML("UrbanSynthesis", "Selection");

            Name = Meta.Element("name").Value;
            NickName = Meta.Element("nickname").Value;
            Description = Meta.Element("description").Value;
            Category = Meta.Element("category").Value;
            SubCategory = Meta.Element("subCategory").Value;
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return SharedResources.Properties.Resources.Selection; }
        }

        /// <summary>
        /// On document load, any selector still held is terminated and dropped, so the next solve
        /// has none unless input 6 is 0.
        /// </summary>
        public override void DocumentContextChanged(GH_Document document, GH_DocumentContext context)
        {
            base.DocumentContextChanged(document, context);
            if (context == GH_DocumentContext.Loaded)
            {
                if (_selector != null)
                {
                    // Sel is terminated before the reference is cleared; after that SolveInstance
                    // produces no output until a new selector is created.
                    _selector.Sel.Terminate();
                    _selector = null;
                }
                PisaWrapper.TerminateAll();
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{0060c719-2bd7-476a-adb0-af3f149bbe4f}"); }
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Reloaded because the base constructor registers parameters before the constructor
            // body sets Meta.
            Meta = SharedUtils.getXML("UrbanSynthesis", "Selection");
            var inputs = Meta.Element("inputs");

            // If the XML entry has no inputs element, no inputs are registered and the population
            // read in SolveInstance fails, so nothing is output.
            if (inputs != null)
            {
                var inputsList = inputs.Elements("input").ToList();

                //Input0
                pManager.AddGenericParameter((string)inputsList[0].Attribute("name"),
                                    (string)inputsList[0].Attribute("nickname"),
                                    (string)inputsList[0].Attribute("description"),
                                    GH_ParamAccess.list);
                // The population is the only required input, and without it Grasshopper does not
                // run SolveInstance.
                pManager[0].Optional = false;

                //Input1
                pManager.AddNumberParameter((string)inputsList[1].Attribute("name"),
                                    (string)inputsList[1].Attribute("nickname"),
                                    (string)inputsList[1].Attribute("description"),
                                    GH_ParamAccess.tree);
                // Read as a tree: branch i holds the objective values of chromosome i.
                pManager[1].Optional = true;

                //Input2
                pManager.AddIntegerParameter((string)inputsList[2].Attribute("name"),
                                    (string)inputsList[2].Attribute("nickname"),
                                    (string)inputsList[2].Attribute("description"),
                                    GH_ParamAccess.item,
                                    50);
                pManager[2].Optional = true;

                //Input3
                pManager.AddIntegerParameter((string)inputsList[3].Attribute("name"),
                                    (string)inputsList[3].Attribute("nickname"),
                                    (string)inputsList[3].Attribute("description"),
                                    GH_ParamAccess.item,
                                    10);
                pManager[3].Optional = true;

                //Input4
                pManager.AddIntegerParameter((string)inputsList[4].Attribute("name"),
                                    (string)inputsList[4].Attribute("nickname"),
                                    (string)inputsList[4].Attribute("description"),
                                    GH_ParamAccess.item,
                                    2);
                pManager[4].Optional = true;

                //Input5
                pManager.AddIntegerParameter((string)inputsList[5].Attribute("name"),
                                    (string)inputsList[5].Attribute("nickname"),
                                    (string)inputsList[5].Attribute("description"),
                                    GH_ParamAccess.item,
                                    2);
                // Marked required even though it carries default 2. The named values below let the
                // user pick a selector by name and must match the switch in SolveInstance.
                pManager[5].Optional = false;
                var param = pManager[5] as Param_Integer;
                {
                    // The null-conditional calls skip naming when the parameter is not a
                    // Param_Integer.
                    param?.AddNamedValue("epsmoea", 0);
                    param?.AddNamedValue("femo", 1);
                    param?.AddNamedValue("hype", 2);
                    param?.AddNamedValue("ibea", 3);
                    param?.AddNamedValue("msops", 4);
                    param?.AddNamedValue("nsga2", 5);
                    param?.AddNamedValue("semo2", 6);
                    param?.AddNamedValue("shv", 7);
                    param?.AddNamedValue("spam", 8);
                    param?.AddNamedValue("spea2", 9);
                }

                //Input6
                pManager.AddIntegerParameter((string)inputsList[6].Attribute("name"),
                                    (string)inputsList[6].Attribute("nickname"),
                                    (string)inputsList[6].Attribute("description"),
                                    GH_ParamAccess.item,
                                    0);
                // Default 0 means that an unconnected input 6 creates a new selector on every
                // solve.
                pManager[6].Optional = true;
            }
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            Meta = SharedUtils.getXML("UrbanSynthesis", "Selection");
            // Output entries 0 to 5 must exist in this order; they map one to one onto the
            // SetDataList indices in SolveInstance.
            var outputs = Meta.Element("outputs").Elements("output").ToList();

            //Output0
            pManager.Register_GenericParam((string)outputs[0].Attribute("name"),
                                (string)outputs[0].Attribute("nickname"),
                                (string)outputs[0].Attribute("description"));

            //Output1
            pManager.Register_GenericParam((string)outputs[1].Attribute("name"),
                                (string)outputs[1].Attribute("nickname"),
                                (string)outputs[1].Attribute("description"));

            //Output2
            pManager.Register_GenericParam((string)outputs[2].Attribute("name"),
                                (string)outputs[2].Attribute("nickname"),
                                (string)outputs[2].Attribute("description"));

            //Output3
            pManager.Register_GenericParam((string)outputs[3].Attribute("name"),
                                (string)outputs[3].Attribute("nickname"),
                                (string)outputs[3].Attribute("description"));

            //Output4
            pManager.Register_GenericParam((string)outputs[4].Attribute("name"),
                                (string)outputs[4].Attribute("nickname"),
                                (string)outputs[4].Attribute("description"));

            //Output5
            pManager.Register_GenericParam((string)outputs[5].Attribute("name"),
                                (string)outputs[5].Attribute("nickname"),
                                (string)outputs[5].Attribute("description"));
        }

        /// <summary>
        /// Lives across solves: it is created in SolveInstance when input 6 is 0, cleared on
        /// document load and terminated in Dispose.
        /// </summary>
        private Selection _selector;

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var intMu = 20;
            // Unconnected inputs return their registered defaults (50, 10 and 2), so these local
            // numbers only matter if a read fails.
            DA.GetData(2, ref intMu);

            var intLamda = 10;
            DA.GetData(3, ref intLamda);

            var intMultiObjSize = 2;
            DA.GetData(4, ref intMultiObjSize);

            var popInput = new List<IMultiChromosome>();
            if (DA.GetDataList(0, popInput))
            {
                var FitnessValues = new GH_Structure<GH_Number>();
                // Only runs when the tree is not empty; otherwise the chromosomes keep whatever
                // fitness values they already carry.
                if (DA.GetDataTree(1, out FitnessValues) && FitnessValues.Any())
                {
                    // The objective count comes from the first branch. For example, 3 chromosomes
                    // with 3 branches of 2 numbers each give every chromosome a new double[2]. The
                    // tree needs at least one branch per chromosome, each at least as long as the
                    // first, or the indexing throws.
                    var intMultiObj = FitnessValues.Branches[0].Count;

                    for (int i = 0; i < popInput.Count; i++)
                    {
                        popInput[i].FitnessValues = new double[intMultiObj];
                        for (int j = 0; j < intMultiObj; j++)
                        {
                            popInput[i].FitnessValues[j] = FitnessValues.Branches[i][j].Value;
                        }
                    }
                }
                
                //Algorithm
                var strSelectorName = "hype";
                var intSelector = 2;
                if (DA.GetData(5, ref intSelector))
                {
                    // Same order as the named values on input 5, from 0 epsmoea to 9 spea2; any
                    // other integer falls back to "hype".
                    switch (intSelector)
                    {
                        case 0:
                            strSelectorName = "epsmoea";
                            break;
                        case 1:
                            strSelectorName = "femo";
                            break;
                        case 2:
                            strSelectorName = "hype";
                            break;
                        case 3:
                            strSelectorName = "ibea";
                            break;
                        case 4:
                            strSelectorName = "msops";
                            break;
                        case 5:
                            strSelectorName = "nsga2";
                            break;
                        case 6:
                            strSelectorName = "semo2";
                            break;
                        case 7:
                            strSelectorName = "shv";
                            break;
                        case 8:
                            strSelectorName = "spam";
                            break;
                        case 9:
                            strSelectorName = "spea2";
                            break;
                        default:
                            strSelectorName = "hype";
                            break;
                    }
                }
                // The local 1 is only a fallback, because with the registered default 0 an
                // unconnected input yields 0.
                int intContrinue = 1;
                DA.GetData(6, ref intContrinue);

                //Selection
                if (intContrinue == 0)
                {
                    // The argument order puts lambda before mu; the new object takes the place of
                    // any earlier selector.
                    _selector = new Selection(intLamda, intMu, intMultiObjSize, strSelectorName);
                }
                // A nonzero input 6 reuses the existing selector, and if none exists yet, on the
                // first solve or after a document load, nothing is output.
                if (!(_selector is null))
                {
                    // RunSelection runs first, and the six lists set below are read from the
                    // selector afterwards.
                    _selector.RunSelection(popInput);
                    DA.SetDataList(0, _selector.SelectedPopulation);
                    DA.SetDataList(1, _selector.ArchivePopulation);
                    DA.SetDataList(2, _selector.Extremes);
                    DA.SetDataList(3, _selector.NonDominatedSet);
                    DA.SetDataList(4, _selector.AllChromosomes);
                    DA.SetDataList(5, _selector.AllArchives);
                }
            }
        }

        public void Dispose()
        {
            // Terminates this selector's Sel, then calls TerminateAll, which runs even when no
            // selector was ever created.
            if (!(_selector is null))
            {
                _selector.Sel.Terminate();
            }
            OptimizationGH.PisaWrapper.TerminateAll();
        }
    }
}
