/*
 * Turns Grasshopper pipe lines, points and numbers into a sectioned hydraulic network text file
 * and writes it next to the saved definition. SolveInstance reads the inputs and fills any list
 * whose length does not match with defaults. BuildNetwork then merges line endpoints into numbered
 * nodes, and ClosestNode snaps reservoirs, tanks and consumers onto those nodes in that order,
 * each later group skipping nodes already taken. The nodes left over become plain junctions. Every
 * group is formatted into rows that fill the placeholders of inputText, and the file path and the
 * chosen node indices are returned as outputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

using Grasshopper.Kernel;
using Rhino.Geometry;
using System.IO;
using System.Globalization;
using SharedResources;

namespace WriteHydroNet
{
    /// <summary>
    /// A Grasshopper component whose only state is the metadata element; each solve builds the
    /// whole network from its inputs and rewrites the file.
    /// </summary>
    public class WriteHydroNetComponent : GH_Component
    {
        /// <summary>
        /// Key under which this component's names, inputs and outputs are looked up in the shared
        /// metadata.
        /// </summary>
        public static string c_id = "WriteHydrologyNetwork";
        /// <summary>
        /// Reloaded in the constructor and in both Register methods, so each of them reads the same
        /// metadata element without depending on call order.
        /// </summary>
        public XElement meta;

        /// <summary>
        /// Template for the whole file: placeholders {0} to {5} receive the junction, reservoir,
        /// tank, pipe, pump and coordinate sections, in the argument order of the String.Format
        /// call in SolveInstance; every other section is written as fixed text.
        /// </summary>
        private string inputText = @"
[TITLE]
EPANET Network generated through Rhino Grasshopper.
Based on epanet by Open Water Analytics.
Implementation by Jane Doe - Example University - Example Department.

[JUNCTIONS]
{0}

[RESERVOIRS]
{1}

[TANKS]
{2}

[PIPES]
{3}

[PUMPS]
{4}

[VALVES]
;ID              	Node1           	Node2           	Diameter    	Type	Setting     	MinorLoss   

[TAGS]

[DEMANDS]
;Junction        	Demand      	Pattern         	Category

[STATUS]
;ID Status/Setting

[PATTERNS]
;ID              	Multipliers
;Demand Pattern

[CURVES]
;ID X-Value Y-Value

[CONTROLS]

[RULES]

[ENERGY]
 Global Efficiency  	75
 Global Price       	0.0
 Demand Charge      	0.0

[EMITTERS]
;Junction        	Coefficient

[QUALITY]
;Node            	InitQual

[SOURCES]
;Node            	Type        	Quality     	Pattern

[REACTIONS]
;Type     	Pipe/Tank       	Coefficient

[REACTIONS]
 Order Bulk            	1
 Order Tank            	1
 Order Wall            	1
 Global Bulk           	0.0
 Global Wall           	0.0
 Limiting Potential    	0.0
 Roughness Correlation 	0.0

[MIXING]
;Tank            	Model

[TIMES]
 Duration           	0:00 
 Hydraulic Timestep 	1:00 
 Quality Timestep   	0:10 
 Rule Timestep          0:10
 Pattern Timestep   	1:00 
 Pattern Start      	0:00 
 Report Timestep    	1:00 
 Report Start       	0:00 
 Start ClockTime    	12 am
 Statistic          	None

[REPORT]
 Status             	No
 Summary            	No
 Page               	0

[OPTIONS]
 Units              	LPS
 Headloss           	H-W
 Specific Gravity   	1.0
 Viscosity          	1.0
 Trials             	40
 Accuracy           	0.001
 CHECKFREQ          	2
 MAXCHECK           	10
 DAMPLIMIT          	0
 Unbalanced         	Continue 10
 Pattern            	1
 Demand Multiplier  	1.0
 Emitter Exponent   	0.5
 Quality            	None
 Diffusivity        	1.0
 Tolerance        	    0.01

[COORDINATES]
{5}

[VERTICES]
;Link X-Coord Y-Coord

[LABELS]
;X-Coord Y-Coord Label & Anchor Node

[BACKDROP]

[END]";


        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. If you use non-existing tab or panel names, 
        /// new tabs/panels will automatically be created.
        /// </summary>
        public WriteHydroNetComponent()
          : base("", "", "", "", "")
        {
            // The component's display names come from the metadata rather than the base
            // constructor, which is why empty strings are passed to base.
            meta = SharedUtils.getXML("HydrologyAnalysis", c_id);
            Name = meta.Element("name").Value;
            NickName = meta.Element("nickname").Value;
            // The description always ends with a line holding the version tag.
            Description = meta.Element("description").Value + "\nv.1";
            Category = meta.Element("category").Value;
            SubCategory = meta.Element("subCategory").Value;

        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Parameters are registered by position, so inputs[k] must describe input k;
            // SolveInstance reads the inputs back by the same indices 0 to 11.
            meta = SharedUtils.getXML("HydrologyAnalysis", c_id);
            List<XElement> inputs = meta.Element("inputs").Elements("input").ToList();

            // Input 0 is the file name; it is optional, and an empty value is replaced by a
            // generated name.
            pManager.AddTextParameter(inputs[0].Attribute("name").Value, inputs[0].Attribute("nickname").Value, inputs[0].Attribute("description").Value, GH_ParamAccess.item);
            // Input 1, the pipe lines, is the only input left required; every pipe value list is
            // matched against its count.
            pManager.AddLineParameter(inputs[1].Attribute("name").Value, inputs[1].Attribute("nickname").Value, inputs[1].Attribute("description").Value, GH_ParamAccess.list);
            // Defaults of 0.2, 140, 1, 1, 5 and the interval 50 to 100 mean an unconnected input
            // yields a one-item list; SolveInstance then expands that list to one default per
            // element.
            pManager.AddNumberParameter(inputs[2].Attribute("name").Value, inputs[2].Attribute("nickname").Value, inputs[2].Attribute("description").Value, GH_ParamAccess.list, 0.2);
            pManager.AddIntegerParameter(inputs[3].Attribute("name").Value, inputs[3].Attribute("nickname").Value, inputs[3].Attribute("description").Value, GH_ParamAccess.list, 140);
            pManager.AddIntegerParameter(inputs[4].Attribute("name").Value, inputs[4].Attribute("nickname").Value, inputs[4].Attribute("description").Value, GH_ParamAccess.list);

            pManager.AddNumberParameter(inputs[5].Attribute("name").Value, inputs[5].Attribute("nickname").Value, inputs[5].Attribute("description").Value, GH_ParamAccess.list, 1);
            pManager.AddPointParameter(inputs[6].Attribute("name").Value, inputs[6].Attribute("nickname").Value, inputs[6].Attribute("description").Value, GH_ParamAccess.list);
            pManager.AddNumberParameter(inputs[7].Attribute("name").Value, inputs[7].Attribute("nickname").Value, inputs[7].Attribute("description").Value, GH_ParamAccess.list, 1);

            pManager.AddPointParameter(inputs[8].Attribute("name").Value, inputs[8].Attribute("nickname").Value, inputs[8].Attribute("description").Value, GH_ParamAccess.list);
            pManager.AddNumberParameter(inputs[9].Attribute("name").Value, inputs[9].Attribute("nickname").Value, inputs[9].Attribute("description").Value, GH_ParamAccess.list, 5);
            pManager.AddIntervalParameter(inputs[10].Attribute("name").Value, inputs[10].Attribute("nickname").Value, inputs[10].Attribute("description").Value, GH_ParamAccess.list, new Interval(50, 100));

            pManager.AddPointParameter(inputs[11].Attribute("name").Value, inputs[11].Attribute("nickname").Value, inputs[11].Attribute("description").Value, GH_ParamAccess.list);

            pManager[0].Optional = true;

            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;

            pManager[5].Optional = true;
            pManager[6].Optional = true;
            pManager[7].Optional = true;

            pManager[8].Optional = true;
            pManager[9].Optional = true;
            pManager[10].Optional = true;
            pManager[11].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            meta = SharedUtils.getXML("HydrologyAnalysis", c_id);
            List<XElement> outputs = meta.Element("outputs").Elements("output").ToList();

            // Outputs are, in order, the written path and the node indices assigned to consumers,
            // tanks and reservoirs.
            pManager.AddTextParameter((string)outputs[0].Attribute("name"), (string)outputs[0].Attribute("nickname"), (string)outputs[0].Attribute("description"), GH_ParamAccess.item);
            pManager.AddIntegerParameter((string)outputs[1].Attribute("name"), (string)outputs[1].Attribute("nickname"), (string)outputs[1].Attribute("description"), GH_ParamAccess.list);
            pManager.AddIntegerParameter((string)outputs[2].Attribute("name"), (string)outputs[2].Attribute("nickname"), (string)outputs[2].Attribute("description"), GH_ParamAccess.list);
            pManager.AddIntegerParameter((string)outputs[3].Attribute("name"), (string)outputs[3].Attribute("nickname"), (string)outputs[3].Attribute("description"), GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // get path
            string fileName = "";
            // Without a value, the name becomes "hydroanalysis" plus the run counter, so each
            // solve of an unnamed definition writes a new file, for example hydroanalysis3.inp.
            DA.GetData(0, ref fileName);
            if (fileName == null || fileName.Length == 0) fileName = "hydroanalysis" + RunCount;
            fileName += ".inp";

            // Cutting after the last directory separator keeps that separator. For example,
            // C:\a\b.gh with name net.inp gives C:\a\net.inp.
            string path = OnPingDocument().FilePath;
            // The file is placed in the folder of the saved definition by cutting the path after
            // its last directory separator. An unsaved definition has no path, so nothing is written.
            if(path != null) path = path.Substring(0, path.LastIndexOf(Path.DirectorySeparatorChar) + 1) + fileName; else {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please save the definition, so that a file can be created relative to its location.");
                return;
            }

            List<Line> pipeCoords = new List<Line>();
            DA.GetDataList(1, pipeCoords);
            List<double> pipeDiameters = new List<double>();
            DA.GetDataList(2, pipeDiameters);
            // A list whose length differs from the pipe count is replaced entirely by the default.
            // The warning appears only when more than one value was given, because an unconnected
            // input already supplies a single default value.
            if (pipeDiameters.Count != pipeCoords.Count)
            {
                if(pipeDiameters.Count > 1)AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Pipe Diameter must have value for each pipe. Default \"0.2\" is used.");
                pipeDiameters.Clear();
                for (int i = 0; i < pipeCoords.Count; i++)
                {
                    pipeDiameters.Add(0.2);
                }
            }
            List<int> pipeRoughness = new List<int>();
            DA.GetDataList(3, pipeRoughness);
            if (pipeRoughness.Count != pipeCoords.Count)
            {
                if(pipeRoughness.Count > 1) AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Pipe Roughness must have value for each pipe. Default \"140\" is used.");
                pipeRoughness.Clear();
                for (int i = 0; i < pipeCoords.Count; i++)
                {
                    pipeRoughness.Add(140);
                }
            }
            // Pump IDs are pipe indices; the matching pipes are written as pumps instead of pipes.
            List<int> pumpPipeIDs = new List<int>();
            DA.GetDataList(4, pumpPipeIDs);

            List<double> pumpHeads = new List<double>();
            DA.GetDataList(5, pumpHeads);
            // Pump heads are matched by position to pump IDs, not to pipes.
            if (pumpHeads.Count != pumpPipeIDs.Count)
            {
                if (pumpHeads.Count > 1) AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Pump Head must have value for each pump. Default \"1.0\" is used.");
                pumpHeads.Clear();
                for (int i = 0; i < pumpPipeIDs.Count; i++)
                {
                    pumpHeads.Add(1.0);
                }
            }

            List<Point3d> consumerLocation = new List<Point3d>();
            // Without consumer points the solve ends here and no file is written.
            if (!DA.GetDataList(6, consumerLocation)) return;
            List<double> consumerDemand = new List<double>();
            DA.GetDataList(7, consumerDemand);
            if (consumerDemand.Count != consumerLocation.Count)
            {
                if(consumerDemand.Count > 1) AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Consumer Demand must have value for each consumer. Default \"1.0\" is used.");
                consumerDemand.Clear();
                for (int i = 0; i < consumerLocation.Count; i++)
                {
                    consumerDemand.Add(1.0);
                }
            }
            
            List<Point3d> tankLocation = new List<Point3d>();
            DA.GetDataList(8, tankLocation);
            List<double> tankHeight = new List<double>();
            DA.GetDataList(9, tankHeight);
            if (tankHeight.Count != tankLocation.Count)
            {
                if(tankHeight.Count > 1)AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Tank Height must have value for each tank. Default \"5.0\" is used.");
                tankHeight.Clear();
                for (int i = 0; i < tankLocation.Count; i++)
                {
                    tankHeight.Add(5.0);
                }
            }
            List<Interval> tankVolume = new List<Interval>();
            DA.GetDataList(10, tankVolume);
            if (tankVolume.Count != tankLocation.Count)
            {
                if(tankVolume.Count > 1) AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Tank Volume must have value for each tank. Default \"50 to 100\" is used.");
                tankVolume.Clear();
                for (int i = 0; i < tankLocation.Count; i++)
                {
                    tankVolume.Add(new Interval(50, 100));
                }
            }
            List<Point3d> reservoirLocations = new List<Point3d>();
            DA.GetDataList(11, reservoirLocations);

            // uniqueNodes holds the merged node positions, and pipes[i] holds the start and end
            // node indices of pipeCoords[i].
            List<Point3d> uniqueNodes = new List<Point3d>();
            List<Tuple<int, int>> pipes = new List<Tuple<int, int>>();
            uniqueNodes = BuildNetwork(pipeCoords, out pipes);

            List<int> restrictedNodeIDs = new List<int>();

            // Reservoirs are snapped first and may share a node; their raw list, duplicates
            // included, is returned on output 3.
            List<int> reservoirLocationIDs = ClosestNode(uniqueNodes, reservoirLocations);

            // Keeps one entry per reservoir node, so a node hit by two reservoir points is written
            // only once.
            List<int> reservoirRestricted = new List<int>();
            for (int i = 0; i < reservoirLocationIDs.Count; ++i)
            {
                if (!reservoirRestricted.Contains(reservoirLocationIDs[i]))
                {
                    reservoirRestricted.Add(reservoirLocationIDs[i]);
                }
            }
            
            restrictedNodeIDs.AddRange(reservoirRestricted);

            // Tanks avoid reservoir nodes. Several tanks that land on the same free node are
            // merged below.
            List<int> tankLocationIDs = ClosestNode(uniqueNodes, tankLocation, restrictedNodeIDs);

            List<int> tankLocationsAssigned = new List<int>();
            Dictionary<int, Tuple<Interval, double>> combinedTanks = new Dictionary<int, Tuple<Interval, double>>();
            // Merging adds both volume bounds and the heights. For example, two tanks of volume 50
            // to 100 and height 5 on node 3 become one tank with volume 100 to 200 and height 10.
            for (int i = 0; i < tankLocationIDs.Count; ++i)
            {
                if (!combinedTanks.ContainsKey(tankLocationIDs[i]))
                {
                    combinedTanks.Add(tankLocationIDs[i], new Tuple<Interval, double>(tankVolume[i], tankHeight[i]));
                }
                else
                {
                    combinedTanks[tankLocationIDs[i]] = new Tuple<Interval, double>(new Interval(combinedTanks[tankLocationIDs[i]].Item1.Min + tankVolume[i].Min, combinedTanks[tankLocationIDs[i]].Item1.Max + tankVolume[i].Max), combinedTanks[tankLocationIDs[i]].Item2 + tankHeight[i]);
                }
                // The per-input node list is recorded before merging, so output 2 has one entry
                // per tank point.
                tankLocationsAssigned.Add(tankLocationIDs[i]);
            }
            // Keys and Values of the same unmodified dictionary enumerate in matching order, so
            // tankVolume[i] and tankHeight[i] stay paired with tankLocationIDs[i].
            tankLocationIDs = new List<int>(combinedTanks.Keys);
            tankVolume.Clear();
            tankHeight.Clear();
            foreach (Tuple<Interval, double> tp in combinedTanks.Values)
            {
                tankVolume.Add(tp.Item1);
                tankHeight.Add(tp.Item2);
            }

            restrictedNodeIDs.AddRange(tankLocationIDs);

            // Consumers avoid reservoir and tank nodes. Demands of consumers sharing a node are
            // summed, for example 1.0 and 2.5 giving 3.5.
            List<int> consumerLocationIDs = ClosestNode(uniqueNodes, consumerLocation, restrictedNodeIDs);
            Dictionary<int, double> consumers = new Dictionary<int, double>();
            List<int> consumerLocationsAssigned = new List<int>();
            for (int i = 0; i < consumerLocationIDs.Count; ++i)
            {
                if (!consumers.ContainsKey(consumerLocationIDs[i]))
                {
                    consumers.Add(consumerLocationIDs[i], consumerDemand[i]);
                }
                else
                {
                    consumers[consumerLocationIDs[i]] += consumerDemand[i];
                }
                consumerLocationsAssigned.Add(consumerLocationIDs[i]);
            }
            // Rebuilt from the dictionary so each consumer node appears once, with demand order
            // matching key order.
            consumerLocationIDs = new List<int>(consumers.Keys);
            consumerDemand = new List<double>(consumers.Values);

            restrictedNodeIDs.AddRange(consumerLocationIDs);
            

            

            // nodes that have no assigned components

            List<int> junctions = new List<int>();
            // A node becomes a plain junction only if no reservoir, tank or consumer took it;
            // IndexOf makes this a linear search per node.
            for (int i = 0; i < uniqueNodes.Count; ++i)
            {
                if (restrictedNodeIDs.IndexOf(i) == -1)
                {
                    junctions.Add(i);
                }
            }

            


            // Each section starts with a column header row beginning with ";", like the template's
            // own header rows. Data rows are aligned with padded fields and end in "\t;".
            string reservoirText = String.Format("{0,-6}\t{1,-20}\t{2,-8}\n", ";ID", "Head", "Pattern");
            for (int i = 0; i < reservoirRestricted.Count; ++i)
            {
            int currentID = reservoirRestricted[i];
            // A reservoir's head is the Z of its node. InvariantCulture keeps a dot as decimal
            // separator whatever the machine's locale.
            reservoirText += String.Format(CultureInfo.InvariantCulture, "{0,-6}\t{1,-20}\t{2,-8}\t;\n", currentID, uniqueNodes[currentID].Z.ToString(CultureInfo.InvariantCulture), " ");
            }

            string tankText = String.Format("{0,-6}\t{1,-20}\t{2,-12}\t{3,-12}\t{4,-12}\t{5,-12}\n", ";ID","Elevation","InitLevel","MinLevel","MaxLevel","Diameter");
            for (int i = 0; i < tankLocationIDs.Count; ++i)
            {
                int currentID = tankLocationIDs[i];
                double currentHeight = tankHeight[i];
                // The diameter comes from the cylinder volume V = pi d^2 h / 4. For example, a
                // maximum volume of 100 and height 5 gives sqrt(100 / 3.927), about 5.05.
                double currentDiameter = Math.Pow(tankVolume[i].Max / (0.25 * currentHeight * Math.PI),.5);
                // The minimum level scales height by the volume ratio. For example, 5 * (50 / 100)
                // = 2.5; the initial and maximum levels are both the full height.
                double MinLevel = currentHeight * (tankVolume[i].Min / tankVolume[i].Max);
                tankText += String.Format(CultureInfo.InvariantCulture, "{0,-6}\t{1,-20}\t{2,-12}\t{3,-12}\t{4,-12}\t{5,-12}\t;\n", currentID, uniqueNodes[currentID].Z.ToString(CultureInfo.InvariantCulture), currentHeight, MinLevel, currentHeight, currentDiameter);
            }

            string junctionText = String.Format("{0,-6}\t{1,-20}\t{2,-20}\t{3,-20}\n", ";ID", "Elev", "Demand", "Pattern");

            for (int i = 0; i < junctions.Count; ++i)
            {
                int currentID = junctions[i];
                // Free junctions carry zero demand; consumer nodes follow in the same section with
                // their summed demand.
                junctionText += String.Format(CultureInfo.InvariantCulture, "{0,-6}\t{1,-20}\t{2,-20}\t{3,-20}\t;\n", currentID, uniqueNodes[currentID].Z.ToString(CultureInfo.InvariantCulture), "0", " ");
            }

            for (int i = 0; i < consumerLocationIDs.Count; ++i)
            {
                int currentID = consumerLocationIDs[i];
                junctionText += String.Format(CultureInfo.InvariantCulture, "{0,-6}\t{1,-20}\t{2,-20}\t{3,-20}\t;\n", currentID, uniqueNodes[currentID].Z.ToString(CultureInfo.InvariantCulture), consumerDemand[i], " ");
            }

            string pipeText = String.Format("{0,-6}\t{1,-6}\t{2,-6}\t{3,-20}\t{4,-12}\t{5,-12}\t{6,-12}\t{7,-10}\n", ";ID", "Node1", "Node2", "Length", "Diameter","Roughness","MinorLoss","Status");
            // Pipe IDs are their indices in pipeCoords, and pipe length is the line length. Pipes
            // listed as pumps are skipped so the same ID is not written twice.
            for (int i = 0; i < pipeCoords.Count; ++i)
            {
                if (pumpPipeIDs.IndexOf(i) == -1)
                {
                    // Diameter is scaled by 1000, so the default 0.2 is written as 200.
                    pipeText += String.Format(CultureInfo.InvariantCulture, "{0,-6}\t{1,-6}\t{2,-6}\t{3,-20}\t{4,-12}\t{5,-12}\t{6,-12}\t{7,-10}\t;\n", i, pipes[i].Item1, pipes[i].Item2, pipeCoords[i].Length, pipeDiameters[i] * 1000, pipeRoughness[i],"0","Open");
                }
            }

            string pumpText = String.Format("{0,-6}\t{1,-6}\t{2,-6}\t{3,-20}\n", ";ID", "Node1", "Node2", "Parameters");
            for (int i = 0; i < pumpPipeIDs.Count; ++i)
            {
                // Pump IDs outside the pipe index range are dropped from the pump section.
                if (pumpPipeIDs[i] >= 0 && pumpPipeIDs[i] < pipeCoords.Count)
                {
                    // The pump's parameter is the keyword POWER followed by its head value, and
                    // its end nodes are those of the pipe it replaces.
                    pumpText += String.Format(CultureInfo.InvariantCulture, "{0,-6}\t{1,-6}\t{2,-6}\t{3,-20}\t;\n", pumpPipeIDs[i], pipes[pumpPipeIDs[i]].Item1, pipes[pumpPipeIDs[i]].Item2, "POWER " + pumpHeads[i].ToString(CultureInfo.InvariantCulture));
                }
            }

            string coordText = String.Format("{0,-6}\t{1,-20}\t{2,-20}\n", ";Node", "X-Coord", "Y-Coord");
            // Every node gets a coordinate row, including reservoir and tank nodes; only X and Y
            // are written, because elevation goes into the node sections.
            for (int i = 0; i < uniqueNodes.Count; ++i)
            {
                coordText += String.Format(CultureInfo.InvariantCulture, "{0,-6}\t{1,-20}\t{2,-20}\t;\n", i, uniqueNodes[i].X.ToString(CultureInfo.InvariantCulture), uniqueNodes[i].Y.ToString(CultureInfo.InvariantCulture));
            }

            // The six section strings fill the template's placeholders in order; the file is
            // overwritten if it already exists.
            string text = String.Format(inputText, junctionText, reservoirText, tankText, pipeText, pumpText, coordText);

            File.WriteAllText(path, text);
            
            DA.SetData(0, path);
            // Outputs 1 and 2 give the node chosen for each input point before merging, so they
            // line up with the consumer and tank inputs.
            DA.SetDataList(1, consumerLocationsAssigned);
            DA.SetDataList(2, tankLocationsAssigned);
            DA.SetDataList(3, reservoirLocationIDs);
        }

        /// <summary>
        /// assigns to each node the index of its closest coordinate on the list
        /// </summary>
        /// <param name="coordList">the list of reference coordinates</param>
        /// <param name="nodeList">the list of nodes that should be assigned to a coordinate</param>
        /// <returns>the index of the closest coordinate for each node</returns>
        public static List<int> ClosestNode(List<Point3d> coordList, List<Point3d> nodeList)
        {
            // For each point in nodeList, a full scan of coordList finds the index with the
            // smallest distance. Strict less-than keeps the lowest index on ties, and the result
            // stays -1 when coordList is empty.
            List<int> closestList = new List<int>();

            for(int i = 0; i < nodeList.Count; ++i)
            {
                double minDistance = Double.MaxValue;
                int minDistanceID = -1;
                for(int j = 0; j < coordList.Count; ++j)
                {
                    Point3d currentNode = nodeList[i];
                    double currentDist = currentNode.DistanceTo(coordList[j]);
                    if (currentDist < minDistance)
                    {
                        minDistance = currentDist;
                        minDistanceID = j;
                    }
                }
                closestList.Add(minDistanceID);
            }

            return closestList;
        }


        /// <summary>
        /// assigns to each node the index of its closest coordinate on the list; ignores indices on the restricted list
        /// </summary>
        /// <param name="coordList">the list of reference coordinates</param>
        /// <param name="nodeList">the list of nodes that should be assigned to a coordinate</param>
        /// <returns>the index of the closest coordinate for each node</returns>
        public static List<int> ClosestNode(List<Point3d> coordList, List<Point3d> nodeList, List<int> restrictedIDs)
        {
            // Same nearest search, but indices in restrictedIDs are never chosen. If every index
            // is restricted or coordList is empty, the result is -1 for that point.
            List<int> closestList = new List<int>();

            for (int i = 0; i < nodeList.Count; ++i)
            {
                double minDistance = Double.MaxValue;
                int minDistanceID = -1;
                for (int j = 0; j < coordList.Count; ++j)
                {
                    if (restrictedIDs.IndexOf(j) == -1)
                    {
                        Point3d currentNode = nodeList[i];
                        double currentDist = currentNode.DistanceTo(coordList[j]);
                        if (currentDist < minDistance)
                        {
                            minDistance = currentDist;
                            minDistanceID = j;
                        }
                    }
                    
                }
                closestList.Add(minDistanceID);
            }

            return closestList;
        }


        /// <summary>
        /// Merges line endpoints into a node list and returns, through pipeNodes, the start and end
        /// node index for each line in input order.
        /// </summary>
        private static List<Point3d> BuildNetwork(List<Line> l, out List<Tuple<int, int>> pipeNodes)
        {
            List<Point3d> unique = new List<Point3d>();
            pipeNodes = new List<Tuple<int, int>>();
            int noLines = l.Count;
            if (noLines > 0)
            {
                // Endpoints closer than 0.05 model units to an existing node reuse that node's
                // index.
                double tol = 0.05;
                // The first line's endpoints are added without a distance check, as nodes 0 and 1.
                unique.Add(l[0].From);
                unique.Add(l[0].To);
                pipeNodes.Add(Tuple.Create(0, 1));
                for (int i = 1; i < noLines; i++)
                {
                    int orgID = -1;
                    int destID = -1;
                    // Each endpoint takes the first node within tolerance, not the nearest one.
                    // The loop stops once both endpoints are matched.
                    for (int j = 0; j < unique.Count; j++)
                    {
                        if (l[i].From.DistanceTo(unique[j]) < tol && orgID == -1) orgID = j;
                        if (l[i].To.DistanceTo(unique[j]) < tol && destID == -1) destID = j;
                        if (orgID > -1 && destID > -1) break;
                    }
                    // An unmatched endpoint is appended as a new node. For example, lines
                    // (0,0)-(1,0) and (1,0.01)-(2,0) give nodes 0, 1 and 2, and pipes (0,1) and
                    // (1,2).
                    if (orgID == -1) { orgID = unique.Count; unique.Add(l[i].From); }
                    if (destID == -1) { destID = unique.Count; unique.Add(l[i].To); }
                    pipeNodes.Add(Tuple.Create(orgID, destID));
                }
            }
            return unique;
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // The icon is a bitmap from the shared resource library.
                return SharedResources.Properties.Resources.WriteHydroNet;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            // Grasshopper uses this fixed identifier to match saved definitions to the component,
            // so it must stay constant.
            get { return new Guid("067c2aa4-00d5-4b88-ab19-be7d0a8b2640"); }
        }
    }
}
