/*
 * Builds, varies and decodes a genome for a multi-objective optimiser: a Grasshopper data tree
 * holding block outlines at {block}, the parcels whose centre lies in each block at
 * {block;parcel}, and five numeric building genes per parcel at {block;parcel;0}. The data
 * constructor copies the inputs, then InitialiseDataTree filters blocks and lays out the tree and
 * NrOfParcels, and only then can SetBuildingParameters find each parcel's street edge through
 * GetStreetSegment and draw its genes. Crossover and Mutate rewrite gene branches in place, and
 * MapToPhenotype reads them back with the same edge logic to build Building geometry. One static
 * Random shared by all instances is replaced by every constructor and by Generate, so creation
 * order affects every later draw.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel;

using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;

using OptimizationGH.Gens;

namespace OptimizationGH.Chromosomes
{
    [Serializable]
    public class ChromosomeBuildingMulti : ChromosomeBaseMulti
    {
        // ID: a unique identification number given to each new chromosome. Once assigned will always remain unchanged.
        // fitnessValues: a double initialised to size of number of objectives
        // DataTree: Consists of initialised number parameters with random values within the given domain and are nested per block and parcel
        // NrOfParcels: Is a counter to for each block to get it's attached number of parcel cells.
        // Seed: Is a number that is used to store the initial seed number to start the initialisation of the random number generation
        // MinHeight: a number representing the minimum building height of a parcel from the given input.
        // MaxHeight: a number representing the maximum building height of a parcel from the given input.
        // MinDepth: a number representing the minimal building depth of a parcel from the given input.
        // MaxDepth: a number representing the maximal building depth of a parcel from the given input.
        // MinWidth: a number representing the minimal building width of a parcel from the given input.
        // MaxWidth: a number representing the maximal building width of a parcel from the given input.
        // StreetSegments: a list of polylines extracted from the parcel list which are adjacent to the road network.
        // AdjacentSegments: a list of lines extracted from the polyline list which of the parcel which are adjacent to the road network.

        // Geometric parameter inputs
        public GH_Structure<IGH_Goo> DataTree { get; set; }
        /// <summary>
        /// Entry i is the number of parcels filed under block i. It must stay aligned with
        /// BlockCurves, because every loop over {i;j} paths uses it as its bound.
        /// </summary>
        public List<int> NrOfParcels { get; set; }
        public List<GH_Curve> BlockCurves { get; set; }
        public List<GH_Curve> ParcelCurves { get; set; }
        /// <summary>
        /// Alternate parcel source. InitialiseDataTree reads it only when ParcelCurves is null or
        /// empty.
        /// </summary>
        public List<GH_Curve> BuildParcelCurves { get; set; }

        // Building parameter inputs
        public GH_Number Seed { get; set; }//double
        /// <summary>
        /// Depth bounds are later divided by the longest edge that meets the street, and width
        /// bounds by the street length, so the stored genes become fractions.
        /// </summary>
        public GH_Number MinDepth { get; set; }//double
        public GH_Number MaxDepth { get; set; }//double
        public GH_Number MinWidth { get; set; }//double
        public GH_Number MaxWidth { get; set; }//double
        /// <summary>
        /// MinHeight is passed on to Building only. The stored height gene is drawn with its own
        /// lower bound of 3.2.
        /// </summary>
        public GH_Number MinHeight { get; set; }
        public GH_Number MaxHeight { get; set; }
        /// <summary>
        /// Holds one street polyline per parcel, in block-then-parcel order, as filled by
        /// SetBuildingParameters.
        /// </summary>
        public List<Polyline> Streetsegments { get; set; }
        public List<Curve> OffsetCurves { get; set; }
        /// <summary>
        /// Filled only by SetBuildingParameters. It holds every parcel edge that meets its street
        /// without matching a street segment's length.
        /// </summary>
        public List<Line> AdjacentSegments { get; set; }
        /// <summary>
        /// Static and shared by every instance, and it hides the base member of the same name.
        /// Constructors and Generate replace it rather than advance it.
        /// </summary>
        public static new System.Random Rnd = new System.Random((int)DateTime.Now.Ticks);

        public static GH_Document _grasshopperDocument;
        public static GH_Component _component;

        /// <summary>
        /// Rhino.Geometry implementation of a Building chromosome which generates building form
        /// parameters which are then mapped to become the phenotype of the chromosome.
        /// </summary>
        public ChromosomeBuildingMulti() : base()
        {
            // Post-increment hands out the current counter value and then advances it, so each
            // default-constructed chromosome gets a distinct ID.
            this._ID = _lastID++;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="source"></param>
        /// <param name="seed"></param>
        public ChromosomeBuildingMulti(ChromosomeBuildingMulti source, int seed = -1)
        {
            // Seed -1 draws the seed from the shared generator; any other value gives a repeatable sequence.
            if (seed == -1)
            {
                // The new generator is seeded from the old one's next draw, so the sequence still
                // depends on every earlier draw in the process.
                Rnd = new System.Random(Rnd.Next());
            }
            else
            {
                Rnd = new System.Random(seed);
            }

            // The tree is duplicated rather than shared, so removing and re-appending branches on
            // the clone does not change the source's branch layout.
            this.DataTree = source.DataTree.Duplicate();

            // Fitness values are copied element by element, so later writes to either array stay
            // separate.
            this._fitnessValues = new double[source.FitnessValues.Length];
            for (int i = 0; i < source.FitnessValues.Length; i++)
            {
                this._fitnessValues[i] = source.FitnessValues[i];
            }

            // Each curve is duplicated, so geometry edits on the clone do not reach the source's
            // curves.
            this.BlockCurves = new List<GH_Curve>();
            foreach (GH_Curve curve in source.BlockCurves)
            {
                GH_Curve item = curve.DuplicateCurve();
                this.BlockCurves.Add(item);
            }
            this.ParcelCurves = new List<GH_Curve>();
            foreach (GH_Curve curve in source.ParcelCurves)
            {
                GH_Curve item = curve.DuplicateCurve();
                this.ParcelCurves.Add(item);
            }
            this.BuildParcelCurves = new List<GH_Curve>();
            foreach (GH_Curve curve in source.BuildParcelCurves)
            {
                GH_Curve item = curve.DuplicateCurve();
                this.BuildParcelCurves.Add(item);
            }

            this.NrOfParcels = new List<int>();
            foreach (int nr in source.NrOfParcels)
            {
                this.NrOfParcels.Add(nr);
            }

            // These GH_Number objects are shared by reference with the source. A write through
            // Value, as Generate does on Seed, is seen by both.
            this.Seed = source.Seed;
            this.MinDepth = source.MinDepth;
            this.MaxDepth = source.MaxDepth;
            this.MinWidth = source.MinWidth;
            this.MaxWidth = source.MaxWidth;
            this.MinHeight = source.MinHeight;
            this.MaxHeight = source.MaxHeight;

            this.Streetsegments = new List<Polyline>();
            foreach (Polyline item in source.Streetsegments)
            {
                this.Streetsegments.Add(item);
            }

            // RefID records the parent's ID, and the clone still takes a fresh _ID from the shared
            // counter.
            this.Age = source.Age;
            this.RefID = source.ChromoID;
            this._ID = _lastID++;
        }

        /// <summary>
        /// Constructor which sets the block, parcel and building parameter inputs.
        /// </summary>
        /// <param name="BlockCurves"></param>
        /// <param name="ParcelCurves"></param>
        /// <param name="MinHeight"></param>
        /// <param name="MaxHeight"></param>
        /// <param name="MinWidth"></param>
        /// <param name="MaxWidth"></param>
        /// <param name="MinDepth"></param>
        /// <param name="MaxDepth"></param>
        /// <param name="seed"></param>
        public ChromosomeBuildingMulti(List<GH_Curve> BlockCurves, List<GH_Curve> ParcelCurves, List<GH_Curve> BuildParcelCurves, GH_Number MinHeight, GH_Number MaxHeight, GH_Number MinDepth, GH_Number MaxDepth, GH_Number MinWidth, GH_Number MaxWidth, 
            int dimensions, int seed = -1, int identity =-1)
        {

            // Seed -1 reseeds from the shared generator. Any other value gives a repeatable
            // sequence for this chromosome's draws.
            if (seed == -1)
                Rnd = new System.Random(Rnd.Next());
            else
                Rnd = new System.Random(seed);

            // Copies go into new lists because InitialiseDataTree removes blocks from
            // this.BlockCurves. Without the copy, the caller's list would shrink.
            this.BlockCurves = new List<GH_Curve>();
            foreach (GH_Curve curve in BlockCurves)
            {
                GH_Curve item = curve.DuplicateCurve();
                this.BlockCurves.Add(item);
            }
            this.ParcelCurves = new List<GH_Curve>();
            foreach (GH_Curve curve in ParcelCurves)
            {
                GH_Curve item = curve.DuplicateCurve();
                this.ParcelCurves.Add(item);
            }
            this.BuildParcelCurves = new List<GH_Curve>();
            foreach (GH_Curve curve in BuildParcelCurves)
            {
                GH_Curve item = curve.DuplicateCurve();
                this.BuildParcelCurves.Add(item);
            }
            // The bounds must be set before the tree is built, because SetBuildingParameters reads
            // them.
            this.MinHeight = MinHeight;
            this.MaxHeight = MaxHeight;
            this.MinWidth = MinWidth;
            this.MaxWidth = MaxWidth;
            this.MinDepth = MinDepth;
            this.MaxDepth = MaxDepth;

            // Order matters: SetBuildingParameters reads the block and parcel curves from DataTree
            // and the counts from NrOfParcels, which only InitialiseDataTree fills.
            this.DataTree = InitialiseDataTree();
            SetBuildingParameters();
            // The array is sized to the number of objectives and starts zero-filled.
            this._fitnessValues = new double[dimensions];
            // An explicit identity is used as given and does not advance the counter. Otherwise
            // the next counter value is taken.
            this._ID = identity != -1 ? identity : _lastID++;
            this.RefID = _ID;
            this.Age = 0;
        }

        #region INITIALISATION_AND_MUTATION
        /// <summary>
        /// Rebuilds DataTree and NrOfParcels from scratch, so calling it again discards every gene
        /// written by SetBuildingParameters.
        /// </summary>
        public GH_Structure<IGH_Goo> InitialiseDataTree()
        {
            DataTree = new GH_Structure<IGH_Goo>();
            NrOfParcels = new List<int>();

            List<GH_Curve> parcels = new List<GH_Curve>();
            // BuildParcelCurves is used only when ParcelCurves is null or empty. When both hold
            // curves, ParcelCurves wins.
            if (BuildParcelCurves == null || BuildParcelCurves.Count() == 0)
            {
                parcels.AddRange(ParcelCurves);
            }
            else if (ParcelCurves == null || ParcelCurves.Count() == 0)
            {
                parcels.AddRange(BuildParcelCurves);
            }
            else if ((ParcelCurves.Any() && BuildParcelCurves.Any()))
            {
                parcels.AddRange(ParcelCurves);
            }

            // The loop walks a snapshot from ToList because it removes from BlockCurves while
            // iterating. A block survives only if at least one parcel's centre point falls inside
            // or on it.
            foreach (GH_Curve curveB in BlockCurves.ToList())
            {
                bool exist = false;
                Polyline block_polyline;
                curveB.Value.TryGetPolyline(out block_polyline);
                for (int j = 0; j < parcels.Count; j++)
                {
                    Polyline curveP;
                    parcels[j].Value.TryGetPolyline(out curveP);

                    if (IsInside(curveP.CenterPoint(), block_polyline))
                    {
                        exist = true;
                    }
                }
                if (!exist)
                {
                    BlockCurves.Remove(curveB);
                }
            }


            // After filtering, block index i is also its tree path {i}.
            for (int i = 0; i < BlockCurves.Count; i++)
            {
                Polyline block_polyline;
                if (BlockCurves[i].Value.TryGetPolyline(out block_polyline))
                {
                    GH_Path pathB = new GH_Path(i);
                    DataTree.Append(BlockCurves[i], pathB);

                }
                else { new Exception("Block at index " + i + " is either invalid or not a polyline."); }
                // x numbers the parcels found in block i. Example: with blocks A and B, where p0
                // and p2 lie in A and p1 lies in B, the paths are {0;0}=p0, {0;1}=p2 and {1;0}=p1,
                // and NrOfParcels becomes [2,1]. A parcel whose centre lies in two overlapping
                // blocks is filed under both.
                int x = 0;
                for (int j = 0; j < parcels.Count; j++)
                {
                    Polyline curveP;
                    if (parcels[j].Value.TryGetPolyline(out curveP))
                    {
                        if (IsInside(curveP.CenterPoint(), block_polyline))
                        {
                            GH_Path path = new GH_Path(i, x);
                            DataTree.Append(parcels[j], path);
                            x = x + 1;
                        }
                    }
                    else { new Exception("Parcel at index " + j + " is either invalid or not a polyline."); }
                }
                // The parcel count for block i is recorded at list index i, which keeps
                // NrOfParcels aligned with the block paths.
                int nrParcel = x; x++;
                NrOfParcels.Add(nrParcel);
            }
            return DataTree;
        }

        /// <summary>
        /// For each parcel, it finds the street edge and the longest edge meeting that street. It
        /// then stores five genes at {i;j;0}: a choice from 0 to 2, a fixed 0.5, width and depth as
        /// fractions of those two lengths, and an absolute height.
        /// </summary>
        public void SetBuildingParameters()
        {
            List<Polyline> streets = new List<Polyline>();
            List<Line> adjacents = new List<Line>();

            // Setting the parameters for all parcels
            for (int i = 0; i < BlockCurves.Count; i++)
            {
                for (int j = 0; j < NrOfParcels[i]; j++)
                {
                    List<GH_Number> Params = new List<GH_Number>();
                    // Gene 0: Next's upper bound is exclusive, so the value is 0, 1 or 2.
                    GH_Number offid = new GH_Number(GetRandomInteger(0, 3));
                    Params.Insert(0, offid);

                    GH_Number offbuild = new GH_Number(0.5);
                    Params.Insert(1, offbuild);

                    GH_Curve curveP = new GH_Curve(); //range between 1 and 0
                    GH_Curve curveB = new GH_Curve(); //range between 1 and 0
                    // This relies on InitialiseDataTree's layout: item 0 of {i;j} is the parcel
                    // curve and item 0 of {i} is the block curve.
                    curveP = (GH_Curve)DataTree.get_DataItem(new GH_Path(i, j), 0);
                    curveB = (GH_Curve)DataTree.get_DataItem(new GH_Path(i), 0);

                    Polyline parcel_polyline;
                    curveP.Value.TryGetPolyline(out parcel_polyline);
                    Polyline block_polyline;
                    curveB.Value.TryGetPolyline(out block_polyline);
                    Line[] bSegments = block_polyline.GetSegments();
                    Line[] pSegments = parcel_polyline.GetSegments();

                    // The returned street is stored at the same position as the parcel's (i, j)
                    // order, which keeps Streetsegments index-aligned with the parcels.
                    Polyline street = GetStreetSegment(bSegments, pSegments, parcel_polyline);
                    streets.Add(street);

                    //Getting the area of the widths
                    double length = street.Length;
                    // A zero-length street would make the width ratios below divide by zero, so
                    // construction stops here.
                    if (length == 0)
                    {
                        throw new ArgumentException("Parcel width cannot be zero.");
                    }
                    // Collects parcel edges that touch the street but are not street segments
                    // themselves. For a rectangular parcel with one street side, these are its two
                    // side edges.
                    List<Line> sss_cutoff = new List<Line>();

                    Line[] segment_cutoff = street.GetSegments();
                    foreach (Line pSeg in pSegments)
                    {
                        bool dontKeep = true;
                        bool intersectionFound = false;
                        double a;
                        double b;

                        // An edge is treated as a street segment when its length exactly equals
                        // one. This is an exact double comparison, so any parcel edge equal in
                        // length to a street segment is treated the same way.
                        foreach (Line sseg in segment_cutoff)
                        {
                            if (sseg.Length == pSeg.Length)
                            {
                                dontKeep = false;
                            }
                        }
                        foreach (Line sseg in segment_cutoff)
                        {
                            // The test uses finite segments with a 0.01 tolerance. The first hit
                            // is enough to keep the edge.
                            if (!Rhino.Geometry.Intersect.Intersection.LineLine(pSeg, sseg, out a, out b, 0.01, true))
                            {
                                continue;

                            }
                            else
                            {
                                intersectionFound = true;
                                break;
                            }
                        }

                        if (dontKeep & intersectionFound)
                        {
                            adjacents.Add(pSeg);
                            sss_cutoff.Add(pSeg);
                        }
                    }

                    double area;

                    // The value named area holds a length: the longest side edge, or the longest
                    // parcel edge when no side edge was found. Example: a 12 by 30 parcel with its
                    // 12 side on the street gives 30.
                    if (sss_cutoff.Count == 0)
                    {
                        Line longest = pSegments[0];
                        foreach (Line pSeg in pSegments)
                        {
                            if (pSeg.Length > longest.Length)
                            {
                                longest = pSeg;
                            }
                        }
                        area = longest.Length;
                    } 
                    else if (sss_cutoff.Count > 0)
                    {
                        Line longest = sss_cutoff[0];
                        foreach(Line pSeg in sss_cutoff)
                        {
                            if(pSeg.Length > longest.Length)
                            {
                                longest = pSeg;
                            }
                        }
                        area = longest.Length;
                    }             
                    else
                    {
                        area = 0;
                    }

                    //Defining the width parameter
                    double maxD = MaxWidth.Value / length;
                    // Width gene: the width bounds are taken as fractions of the street length,
                    // capped at 1. Example: MaxWidth 20, MinWidth 8 and a 12 street give maxD
                    // 1.667→1 and minD 0.667, so the gene is drawn from [0.667, 1).
                    if (maxD > 1)
                    { maxD = 1; }
                    double minD = MinWidth.Value / length;
                    if (minD > 1)
                    { minD = 1; }
                    GH_Number randD = new GH_Number(GetRandomNumber(minD, maxD));
                    Params.Insert(2, randD);

                    //Defining the depth parameter
                    double maxW = MaxDepth.Value / area;
                    // Depth gene: the same scheme, using the side length. Example: MaxDepth 15,
                    // MinDepth 10 and a side of 30 give a draw from [0.333, 0.5).
                    if (maxW > 1)
                    { maxW = 1; }
                    double minW = MinDepth.Value / area;
                    if (minW > 1)
                    { minW = 1; }
                    GH_Number randW = new GH_Number(GetRandomNumber(minW, maxW));
                    Params.Insert(3, randW);

                    //Defining the height parameter
                    double minH = 3.2;
                    // Height gene: absolute, drawn from 3.2 up to MaxHeight. If MaxHeight is below
                    // 3.2, the draw falls between MaxHeight and 3.2.
                    double maxH = MaxHeight.Value;
                    GH_Number surH = new GH_Number(GetRandomNumber(minH, maxH));
                    Params.Insert(4, surH);

                    // Insert at 0–4 on a growing list acts as append. The branch order (choice,
                    // 0.5, width, depth, height) is the gene order that Mutate and Crossover index
                    // by position.
                    GH_Path pathBP = new GH_Path(i, j, 0);
                    DataTree.AppendRange(Params, pathBP);

                }

            }
            // The street list is replaced on every call, so it always matches the tree just built.
            Streetsegments = streets.ToList();
            AdjacentSegments = adjacents.ToList();
        }

        /// <summary>
        /// For each parcel edge, it measures the distance from the edge midpoint to each block edge
        /// that is parallel or antiparallel to it, and keeps the smallest. Every edge within 0.5 of
        /// the overall minimum is a street edge, and these are joined. Example: a corner parcel
        /// with two edges on the block boundary, both at distance 0, yields an L-shaped street.
        /// </summary>
        public Polyline GetStreetSegment(Line[] bSegments, Line[] pSegments, Polyline parcelPoly)
        {
            IDictionary<int, double> min = new Dictionary<int, double>();
            List<Line> streetsegments = new List<Line>();
            Polyline resultStreet = null;

            for (int p = 0; p < pSegments.Count(); p++)
            {
                List<double> lengths = new List<double>();

                for (int b = 0; b < bSegments.Count(); b++)
                {
                    if (Math.Abs(pSegments[p].Direction.IsParallelTo(bSegments[b].Direction)) == 1)
                    {
                        Point3d t;
                        t = new Point3d();
                        t = bSegments[b].ClosestPoint(pSegments[p].PointAt(0.5), true);
                        double length = t.DistanceTo(pSegments[p].PointAt(0.5));
                        lengths.Add(length);

                    }

                }
                if (lengths.Any())
                {
                    double smallest = lengths.Min();
                    min.Add(p, smallest);
                }
            }

            // With no parallel edges, min is empty and DefaultIfEmpty supplies a pair whose Value
            // is 0. The loop below then adds nothing, and the first parcel edge becomes the
            // street.
            double val = min.DefaultIfEmpty().Aggregate((l, r) => l.Value < r.Value ? l : r).Value;
            if (min.Count == 0)
            {
                streetsegments.Add(pSegments[0]);
            }


            foreach (KeyValuePair<int, double> entry in min)
            {
                // The 0.5 tolerance is in absolute model units. Example: with edge distances 0.0,
                // 0.3 and 0.8, the first two are street edges.
                double error = 0.5;
                if (entry.Value >= val - error && entry.Value <= val + error)
                {
                    streetsegments.Add(pSegments[entry.Key]);
                }
            }
            List<Curve> crvs = new List<Curve>();
            for (int i = 0; i < streetsegments.Count; i++)
            {
                // The lines are converted to NURBS curves because Curve.JoinCurves works on
                // curves, not lines.
                var crv = new NurbsCurve(streetsegments[i].ToNurbsCurve());
                crvs.Add(crv);
            }
            // When JoinCurves returns null, the longest single edge is used. Otherwise only the
            // first joined curve is kept, so disconnected street edges are reduced to one chain.
            Curve[] joined = Curve.JoinCurves(crvs);

            if (joined == null)
            {
                Curve longest = crvs[0];
                foreach (Curve crv in crvs)
                {
                    if (crv.GetLength() > longest.GetLength())
                    {
                        longest = crv;
                    }
                }
                longest.TryGetPolyline(out resultStreet);

            }
            else
            {
                joined[0].TryGetPolyline(out resultStreet);

            }
            return resultStreet;

        }

        /// <summary>
        /// Scales a [0,1) draw onto the range. If minimum exceeds maximum, the result lies between
        /// them, counting down from minimum.
        /// </summary>
        public double GetRandomNumber(double minimum, double maximum)
        {
            return (Rnd.NextDouble() * (maximum - minimum) + minimum);
        }
        public int GetRandomInteger(int minimum, int maximum)
        {
            // The upper bound is exclusive, and equal bounds return minimum. Next throws
            // ArgumentOutOfRangeException when minimum exceeds maximum.
            return Rnd.Next(minimum, maximum);
        }

        public bool hasInput(GH_Number myInstance)
        {
            if (myInstance != null && myInstance.GetType() == typeof(IGH_Goo))
            {
                return true;
            }
            else { return false; }
        }

        /// <summary>
        /// One-point crossover. list1 keeps its first position items and takes list2's tail, and
        /// list2 does the reverse. Example: with a0–a4 and b0–b4 at position 2, the results are
        /// [a0,a1,b2,b3,b4] and [b0,b1,a2,a3,a4]. ref is required because both variables are given
        /// new lists.
        /// </summary>
        public static void Swap(ref List<GH_Number> list1, ref List<GH_Number> list2, int position)
        {
            List<GH_Number> f = new List<GH_Number>();
            List<GH_Number> l = new List<GH_Number>();

            f = list1.Take(position).ToList();
            l = list1.Skip(position).ToList();
            List<GH_Number> f2 = new List<GH_Number>();
            List<GH_Number> l2 = new List<GH_Number>();
            f2 = list2.Take(position).ToList();
            l2 = list2.Skip(position).ToList();

            f.AddRange(l2);
            list1 = f;
            f2.AddRange(l);
            list2 = f2;
        }


        #endregion

        /// <summary>
        /// Even-odd ray casting in the XY plane, using coordinates 0 and 1 and ignoring Z. Each
        /// polygon edge crossed to the left of the point flips the result.
        /// </summary>
        public static bool IsInside(Point3d _pt, Polyline _crv)
        {
            Point3d p1; Point3d p2;
            bool inside = false;
            for (int i = 0; i < _crv.SegmentCount; i++)
            {
                p1 = _crv.SegmentAt(i).From;
                p2 = _crv.SegmentAt(i).To;
                // The half-open comparison counts an edge only when it straddles the point's Y, so
                // a vertex shared by two edges is counted once.
                if ((p1[1] < _pt[1] && p2[1] >= _pt[1]) || (p2[1] < _pt[1] && p1[1] >= _pt[1]))
                {
                    // Edges lying wholly to the right of the point cannot cross the leftward ray,
                    // so they are skipped.
                    if (p1[0] <= _pt[0] || p2[0] <= _pt[0])
                    {
                        // This is the X of the edge at the point's Y. A crossing left of the point
                        // toggles inside.
                        inside ^= (p2[0] + (_pt[1] - p2[1]) * (p1[0] - p2[0]) / (p1[1] - p2[1]) < _pt[0]);
                    }
                }
            }
            // Points that ray casting reports as outside still count as inside when they lie
            // within 1e-10 of a segment. This catches boundary points, for which the ray test is
            // unreliable.
            if (!inside)
            {
                double a = 10000000000;

                for (int i = 0; i < _crv.SegmentCount; i++)
                {
                    Point3d test = _crv.SegmentAt(i).ClosestPoint(_pt, true);
                    a = Math.Min(a, test.DistanceTo(_pt));
                }
                if (a < 0.0000000001)
                {
                    return true;
                }
            }
            if (inside) return true;
            return false;
        }

        #region METHODS
        /// <summary>
        /// Returns the stored list itself, so changes made by the caller alter this chromosome's
        /// data.
        /// </summary>
        public List<Polyline> GetStreetSegments()
        {
            return this.Streetsegments;
        }

        public List<Line> GetAdjacentSegments()
        {
            return this.AdjacentSegments;
        }

        /// <summary>
        /// Compares only X and Y against a fixed ±0.001 box around point. Z is ignored.
        /// </summary>
        public bool WithinRange(Point3d point, Point3d other, double distance)
        {
            double deltaMaxX = point.X + 0.001;
            double deltaMinX = point.X - 0.001;
            double deltaMaxY = point.Y + 0.001;
            double deltaMinY = point.Y - 0.001;

            if (other.X >= deltaMinX && other.X <= deltaMaxX && other.Y >= deltaMinY && other.Y <= deltaMaxY)
            {
                return true;
            }
            else { return false; }
        }

        #endregion

        #region CHROMINTERFACE
        public override void AssignResult(object result)
        {
        }

        /// <summary>
        /// Uses the copy constructor with seed -1, so cloning also replaces the shared generator.
        /// </summary>
        public override IMultiChromosome Clone()
        {
            return new ChromosomeBuildingMulti(this);
        }

        public override IMultiChromosome CreateNew()
        {
            // Builds a new random chromosome from this one's already-filtered block list and its
            // parcel inputs, with the same number of objectives.
            return new ChromosomeBuildingMulti(this.BlockCurves, this.ParcelCurves, this.BuildParcelCurves, this.MinHeight, this.MaxHeight, this.MinDepth, this.MaxDepth, this.MinWidth, this.MaxWidth, this.FitnessValues.Length);
        }

        /// <summary>
        /// Reseeds the shared generator and resets fitness, RefID and Age. DataTree keeps its
        /// current genes.
        /// </summary>
        public override void Generate(int seed = -1)
        {
            if (seed.Equals(-1))
            {
                Rnd = new System.Random((int)DateTime.Now.Ticks);
            }
            else
            {
                // Seed is shared by reference with any clones, so this write is visible in each of
                // them.
                Seed.Value = (double)seed;
                Rnd = new System.Random(seed);
            }

            this._fitnessValues = new double[FitnessValues.Length];
            this.RefID = this._ID;
            this.Age = 0;
        }

        /// <summary>
        /// For each parcel, it reads the block, the parcel and the genes at {x;y;0}, and recomputes
        /// the street and adjacent edges as SetBuildingParameters does. It then hands them to
        /// Building and gathers its output.
        /// </summary>
        public override GH_Structure<GH_Curve> MapToPhenotype()
        {
            // DataPath --> {x;y;z}
            // BlockCurves.Count --> Block index 'x'; x={0;N} where N=Last index
            // NrOfParcel --> max number of parcels per block
            GH_Structure<GH_Curve> geometry = new GH_Structure<GH_Curve>();
            // All output geometry goes into a single branch {0}, regardless of block.
            GH_Path path = new GH_Path(0);
            var test = new List<GeometryBase>();
            for (int x = 0; x < BlockCurves.Count; x++)
            {
                for (int y = 0; y < NrOfParcels[x]; y++)
                {
                    IGH_Goo data = DataTree.get_DataItem(new GH_Path(x), 0);
                    GH_Curve block = new GH_Curve();
                    block = data as GH_Curve;

                    IGH_Goo data2 = DataTree.get_DataItem(new GH_Path(x, y), 0);
                    GH_Curve parcel = new GH_Curve();
                    parcel = data2 as GH_Curve;

                    System.Collections.IList p = DataTree.get_Branch(new GH_Path(x, y, 0));
                    List<GH_Number> test1 = new List<GH_Number>();
                    foreach (var item in p)
                    {
                        test1.Add(item as GH_Number);
                    }

                    Polyline parcelPoly;
                    parcel.Value.TryGetPolyline(out parcelPoly);


                    Polyline BlockPoly;
                    block.Value.TryGetPolyline(out BlockPoly);
                    Line[] bSegments = BlockPoly.GetSegments();
                    Line[] pSegments = parcelPoly.GetSegments();

                    Polyline street = GetStreetSegment(bSegments, pSegments, parcelPoly);

                    // Candidate adjacent edges are tried in three steps: edges that meet the
                    // street without matching a street segment's length; then, if none, every edge
                    // not matching a street length; then, if still none, every edge.
                    List<Line> potentialadjacents = new List<Line>();
                    Line[] streetSegments = street.GetSegments();
                    foreach (Line pSeg in pSegments)
                    {
                        bool dontKeep = true;
                        bool intersectionFound = false;
                        double a;
                        double b;

                        foreach (Line sseg in streetSegments)
                        {
                            if (sseg.Length == pSeg.Length)
                            {
                                dontKeep = false;
                            }
                        }
                        foreach (Line sseg in streetSegments)
                        {
                            if (!Rhino.Geometry.Intersect.Intersection.LineLine(pSeg, sseg, out a, out b, 0.01, true))
                            {
                                continue;

                            }
                            else
                            {
                                intersectionFound = true;
                                break;
                            }
                        }

                        if (dontKeep & intersectionFound)
                        {
                            potentialadjacents.Add(pSeg);
                        }
                    }

                    if (potentialadjacents.Count == 0)
                    {
                        foreach (Line pSeg in pSegments)
                        {
                            bool dontKeep = true;
                            foreach (Line sseg in streetSegments)
                            {
                                if (sseg.Length == pSeg.Length)
                                {
                                    dontKeep = false;
                                }
                            }

                            if (dontKeep)
                            {
                                potentialadjacents.Add(pSeg);
                            }
                        }
                    }

                    if (potentialadjacents.Count == 0)
                    {
                        foreach (Line pSeg in pSegments)
                        {
                            potentialadjacents.Add(pSeg);

                        }
                    }


                    // The longest candidate becomes the main adjacent edge passed to Building
                    // alongside the full candidate list.
                    Line adjacent = potentialadjacents[0];
                    foreach (Line pSeg in potentialadjacents)
                    {
                        if (pSeg.Length > adjacent.Length)
                        {
                            adjacent = pSeg;
                        }
                    }

                    Building building = new Building(block, parcel, street, potentialadjacents,
                    adjacent, test1, MinWidth, MaxWidth, MinDepth, MaxDepth, MinHeight, MaxHeight);

                    test.AddRange(building.GetBreps());
                }
            }
            foreach (var item in test)
            {
                // The as cast gives null for any item that is not a Curve, and that null is what
                // gets wrapped.
                var crv = item as Curve;
                geometry.Append((new GH_Curve(crv)), path);                
            }
            return geometry;
        }

        public override void Crossover(IMultiChromosome pair)
        {

            // Both this chromosome and pair are changed in place. A random parcel's gene branch is
            // picked in each, and the two branches exchange tails.
            ChromosomeBuildingMulti _pair = (ChromosomeBuildingMulti)pair;
            GH_Structure<IGH_Goo> blocks;
            GH_Structure<IGH_Goo> blocks_other;
            blocks = this.DataTree;
            blocks_other = _pair.DataTree;

            int blocks_count = this.BlockCurves.Count();
            int blocks_other_count = _pair.BlockCurves.Count();
            List<int> nr1 = this.NrOfParcels;
            List<int> nr2 = _pair.NrOfParcels;

            // Next's exclusive upper bound keeps the indices within 0..count-1 of blocks and
            // parcels.
            int block_number = GetRandomInteger(0, blocks_count); //number of building block
            int parcel_number = GetRandomInteger(0, nr1[block_number]); //number of parcel within building block

            System.Collections.IList current = blocks.get_Branch(new GH_Path(block_number, parcel_number, 0));
            List<GH_Number> parcels = new List<GH_Number>();
            foreach (var item in current)
            {
                parcels.Add(item as GH_Number);
            }
            if (parcels.Count == 0)
            {
                new Exception("Crossover error. Building parameter list of chromosome 1 at (" + block_number + "," + parcel_number + ", 0) is empty or null.");
            }

            int block_number2 = GetRandomInteger(0, blocks_other_count);
            int parcel_number2 = GetRandomInteger(0, nr2[block_number2]);
            System.Collections.IList current2 = blocks_other.get_Branch(new GH_Path(block_number2, parcel_number2, 0));
            List<GH_Number> parcels2 = new List<GH_Number>();
            foreach (var item in current2)
            {
                parcels2.Add(item as GH_Number);
            }
            if (parcels2.Count == 0)
            {
                new Exception("Crossover error. Building parameter list of chromosome 2 at (" + block_number2 + "," + parcel_number2 + ",0) is empty or null.");
            }

            // Position starts at 1, so gene 0 never moves. With five genes, position 3 keeps genes
            // 0–2 and swaps genes 3 and 4.
            int position = GetRandomInteger(1, parcels.Count);
            Swap(ref parcels, ref parcels2, position);

            //Updating the tree structure
            blocks.RemovePath(new GH_Path(block_number, parcel_number, 0));
            // Swap produced new list objects, so each branch is cleared and refilled with the
            // recombined genes.
            blocks.AppendRange(parcels, new GH_Path(block_number, parcel_number, 0));
            blocks_other.RemovePath(new GH_Path(block_number2, parcel_number2, 0));
            blocks_other.AppendRange(parcels2, new GH_Path(block_number2, parcel_number2, 0));
        }

        public override void Mutate(double mutateRate)
        {
            // parcelGen is the total parcel count over all blocks.
            int parcelGen = 0;
            for (int i = 0; i < NrOfParcels.Count; i++)
            {
                parcelGen = parcelGen + NrOfParcels[i];
            }
            // Mutation count is the ceiling of parcels times rate. Example: 7 parcels at 0.2 give
            // ceil(1.4) = 2, and rate 0 gives none. Convert.ToInt16 throws OverflowException above
            // 32767. The same parcel may be drawn more than once.
            int mutationCount = Convert.ToInt16(Math.Ceiling(parcelGen * mutateRate)); //using mutationRate float we determine the number of time to mutate
            for (int i = 0; i < mutationCount; i++)
            {
                int block_number = GetRandomInteger(0, BlockCurves.Count); //number of building block
                int parcel_number = GetRandomInteger(0, NrOfParcels[block_number]); //number of parcel within building block
                System.Collections.IList current = DataTree.get_Branch(new GH_Path(block_number, parcel_number, 0));
                List<GH_Number> parcels = new List<GH_Number>();
                foreach (var item in current)
                {
                    parcels.Add(item as GH_Number);
                }
                //Getting all the parameters of the parcels within the blocks
                if (parcels.Count == 0)
                {
                    new Exception("Crossover error. Building parameter list of chromosome 2 at (" + block_number + "," + parcel_number + ",0) is empty or null.");
                }

                // One gene is chosen uniformly. The redraws use fixed ranges rather than the
                // parcel-specific ones from SetBuildingParameters: width and depth over [0,1), and
                // height over [0, MaxHeight).
                int position = GetRandomInteger(0, parcels.Count);
                if (position == 0)
                {
                    int randomIndex = GetRandomInteger(0, 3);
                    // The GH_Number objects from the branch are changed through Value, so the new
                    // values are written to the objects themselves.
                    parcels[position].Value = (double)randomIndex;
                }
                else if (position == 1)
                {
                    parcels[position].Value = 0.5;
                }
                else if (position == 2)
                {
                    parcels[position].Value = GetRandomNumber(0.0, 1.0);
                }
                else if (position == 3)
                {
                    parcels[position].Value = GetRandomNumber(0.0, 1.0);
                }
                else if (position == 4)
                {
                    parcels[position].Value = GetRandomNumber(0.0, MaxHeight.Value);
                }


                DataTree.RemovePath(new GH_Path(block_number, parcel_number, 0));
                // Replaces the branch with the same list of objects, keeping the gene order
                // intact.
                DataTree.AppendRange(parcels, new GH_Path(block_number, parcel_number, 0));
            }
        }

        #endregion
    }
}
