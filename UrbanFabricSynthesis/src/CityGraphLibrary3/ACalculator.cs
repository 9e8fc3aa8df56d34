/*
 * Abstract base for calculators that compute graph measures over the segments in
 * builder.PathsNonVector. SetFlags decodes builder.Parameters.MaskInput into boolean switches and
 * sizes one result array per segment. ConvertInputToIdArrays then turns the start and finish
 * inputs, which are Grasshopper lines or points, into segment indices through an RTree of segment
 * endpoints. Empty start or finish input means every segment. SetFlags must run first, because the
 * conversion reads isSG. Subclasses supply the CUDA and parallel CPU versions of the measure
 * passes, which take a three-argument float formula.
 */
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using OpenTK.Graphics.OpenGL4;
using OpenTK.Graphics;
using OpenTK;
using Rhino.DocObjects;
using System.Threading.Tasks;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace CityGraphLibrary3
{
    public abstract class ACalculator
    {
        public bool isBC = false;
        public bool isBW = false;
        public bool isCC = false;
        public bool isCW = false;
        public bool isGW = false;
        public bool isBN = false;
        public bool isGG = false;
        public bool isTag = false;
        public bool isPath = false;
        public bool isLN = false;
        public bool isOG = false;
        public bool isSG = false;

        public List<double> WeightsOrigin;
        public List<double> WeightsDestination;
        public List<double> WeightsOther;

        public int[] result_bc;
        public float[] result_bw;
        public float[] result_bn;
        public float[] result_gw;
        public float[] result_cc;
        public float[] result_cw;

        /// <summary>
        /// Segment indices into builder.PathsNonVector, filled by ConvertInputToIdArrays; an input
        /// that finds no segment is stored as -1.
        /// </summary>
        public short[] startInd;
        public short[] finishInd;
        public Grasshopper.DataTree<object> PathTree;
        public CBuilder builder;

        public const int BlockSize = 16;
        public const int ThreadSize = 2;
        public const int VirtualBlockSize = 32;

        public abstract void ProcessResultAllCUDA(Func<float, float, float, float> formula);
        public abstract void ProcessResultAllParallel(Func<float, float, float, float> formula);
        public abstract void ProcessResultRadiusCUDA(double radius, Func<float, float, float, float> formula);
        public abstract void ProcessResultRadiusParallel(double radius, Func<float, float, float, float> formula);
        public abstract void CalculateGraphInformationCUDA();
        public abstract void CalculateGraphInformationCPU();

        /// <summary>
        /// Only the reference is kept. PathsNonVector and Parameters are read later, so the builder
        /// must be filled before SetFlags or ConvertInputToIdArrays runs.
        /// </summary>
        public ACalculator(ref CBuilder builder)
        {
            this.builder = builder;
            WeightsOrigin = new List<double>();
            WeightsDestination = new List<double>();
        }

        /// <summary>
        /// Each switch is true when every bit of its flag is present in the mask. For example, mask
        /// 192 (64 + 128) sets isSG and isPath, and 640 (512 + 128) sets isTag and isPath.
        /// </summary>
        public void SetFlags()
        {
            isBC = (builder.Parameters.MaskInput & Measures.bc_flag_input) == Measures.bc_flag_input;
            isBN = (builder.Parameters.MaskInput & Measures.bn_flag_input) == Measures.bn_flag_input;
            isBW = (builder.Parameters.MaskInput & Measures.bw_flag_input) == Measures.bw_flag_input;
            isCC = (builder.Parameters.MaskInput & Measures.cc_flag_input) == Measures.cc_flag_input;
            isCW = (builder.Parameters.MaskInput & Measures.cw_flag_input) == Measures.cw_flag_input;
            isGW = (builder.Parameters.MaskInput & Measures.g_flag_input) == Measures.g_flag_input;
            isTag = (Measures.tree_tags_flag_input & builder.Parameters.MaskInput) == Measures.tree_tags_flag_input;
            isPath = (Measures.pth_flag_input & builder.Parameters.MaskInput) == Measures.pth_flag_input;
            isOG = (Measures.output_geometry & builder.Parameters.MaskInput) == Measures.output_geometry;
            isSG = (Measures.additional_geometry_flag_input & builder.Parameters.MaskInput) == Measures.additional_geometry_flag_input;

            // Every result array has one slot per segment, in the same order as PathsNonVector,
            // and is reallocated on each call.
            result_bc = new int[builder.PathsNonVector.Count];
            result_bw = new float[builder.PathsNonVector.Count];
            result_bn = new float[builder.PathsNonVector.Count];
            result_gw = new float[builder.PathsNonVector.Count];
            // The cc and cw results start at positive infinity instead of zero.
            result_cc = Enumerable.Repeat(float.PositiveInfinity, builder.PathsNonVector.Count).ToArray();
            result_cw = Enumerable.Repeat(float.PositiveInfinity, builder.PathsNonVector.Count).ToArray();
            PathTree = new Grasshopper.DataTree<object>();
        }

        public void ConvertInputToIdArrays(List<object> startObject, List<object> finishObject, ref List<Line> additionalGeometry)
        {
            // Cleared first so that indices from an earlier run are never reused.
            startInd = null;
            finishInd = null;

            // Each segment is inserted twice, once per endpoint, and both entries use the segment
            // index as id, so a search returns segment indices directly. The tree is disposed when
            // the block ends.
            using (var rtree = new RTree())
            {
                int numl = 0;
                for (; numl < builder.PathsNonVector.Count; numl++)
                {
                    rtree.Insert(builder.PathsNonVector[numl].From, numl);
                    rtree.Insert(builder.PathsNonVector[numl].To, numl);
                }


                // The kind of input is chosen from the first item alone, and every item is then
                // cast to that kind. A list that mixes lines and points throws
                // InvalidCastException.
                if (startObject.Count > 0)
                {
                    if (startObject.First().GetType().ToString().Contains("Line"))
                    {
                        List<Line> convertedInput = new List<Line>();
                        foreach(var item in startObject)
                        {
                            GH_Line gHLine = (GH_Line)item;

                            convertedInput.Add(new Line(gHLine.Value.From, gHLine.Value.To));
                            
                        }
                        startInd = MapInput(convertedInput, rtree);
                    }
                    else
                    {

                        List<Point3d> convertedInput = new List<Point3d>();
                        foreach (var item in startObject)
                        {
                            GH_Point gHLine = (GH_Point)item;

                            convertedInput.Add(new Point3d(gHLine.Value));

                        }
                        startInd = MapInput(convertedInput, rtree);

                        // With isSG set, each input point gets a connector line from the midpoint
                        // of its matched segment to the point itself.
                        if (isSG)
                            for (int i = 0; i < startInd.Count(); i++)
                                additionalGeometry.Add(new Line(builder.PathsNonVector[startInd[i]].PointAt(0.5), convertedInput[i]));
                    }
                }
                else
                    startInd = builder.PathsNonVector.Select((Line s, int i) => (short)i).ToArray();

                if (finishObject.Count > 0)
                {
                    // Same steps as for the start input, except that line input is recognised only
                    // by the exact GH_Line type name.
                    if (finishObject.First().GetType().ToString() == "Grasshopper.Kernel.Types.GH_Line")
                    {
                        List<Line> convertedInput = new List<Line>();
                        foreach (var item in finishObject)
                        {
                            GH_Line gHLine = (GH_Line)item;

                            convertedInput.Add(new Line(gHLine.Value.From, gHLine.Value.To));
                        }
                        finishInd = MapInput(convertedInput, rtree);
                    }
                    else
                    {

                        List<Point3d> convertedInput = new List<Point3d>();
                        foreach (var item in finishObject)
                        {
                            GH_Point gHLine = (GH_Point)item;

                            convertedInput.Add(new Point3d(gHLine.Value));
                        }
                        finishInd = MapInput(convertedInput, rtree);

                        if (isSG)
                            for (int i = 0; i < finishInd.Count(); i++)
                                additionalGeometry.Add(new Line(builder.PathsNonVector[finishInd[i]].PointAt(0.5), convertedInput[i]));
                    }
                }
                else
                    finishInd = builder.PathsNonVector.Select((Line s, int i) => (short)i).ToArray();
            }
        }


        
        /// <summary>
        /// Matches each input line to a segment with the same endpoints, in either direction.
        /// Candidates are segments with an endpoint within 0.5 of the input's From point. For
        /// example, input (0,0,0)-(10,0,0) matches a segment stored as (10,0,0)-(0,0,0). Endpoints
        /// are compared exactly, so a small coordinate difference leaves the entry at -1.
        /// </summary>
        public short[] MapInput(List<Line> list, RTree rtree)
        {
            short[] result = new short[list.Count];

            ParallelOptions po = new ParallelOptions() { MaxDegreeOfParallelism = Environment.ProcessorCount };

            object locking = new object();


            Parallel.For(0, list.Count, po, i =>
            {
                result[i] = -1;

                // Used as a set of segment ids: when both endpoints of a segment fall inside the
                // sphere, the two hits collapse into one key.
                var dictionary = new Dictionary<int, int>();

                var sphere = new Sphere(list[i].From, 0.5);
                // Every worker searches the same tree, so searches are serialized through this
                // lock. The endpoint comparison after it runs in parallel.
                lock (locking)
                {

                    rtree.Search(sphere, SearchCallback, dictionary);

                }
                foreach (var pair in dictionary)
                {
                    if ((builder.PathsNonVector[pair.Key].From == list[i].From) && (builder.PathsNonVector[pair.Key].To == list[i].To) ||
                        (builder.PathsNonVector[pair.Key].To == list[i].From) && (builder.PathsNonVector[pair.Key].From == list[i].To))
                    {
                        // If several segments coincide, the first one enumerated is kept.
                        result[i] = (short)pair.Key;
                        break;
                    }

                }

            });

            return result;
        }

        /// <summary>
        /// Maps each point to its nearest segment. Candidates are segments with an endpoint within
        /// twice the longest segment length of the point, and the exact point-to-segment distance
        /// then picks the winner.
        /// </summary>
        public short[] MapInput(List<Point3d> list, RTree rtree)
        {
            short[] result = new short[list.Count];

            ParallelOptions po = new ParallelOptions() { MaxDegreeOfParallelism = Environment.ProcessorCount };

            object locking = new object();

            // Max throws InvalidOperationException when PathsNonVector is empty.
            var maxlength = builder.PathsNonVector.Max(s => s.Length);

            Parallel.For(0, list.Count, po, i =>
            {
                result[i] = -1;

                var dictionary = new Dictionary<int, int>();

                var sphere = new Sphere(list[i], maxlength * 2);
                lock (locking)
                {

                    rtree.Search(sphere, SearchCallback, dictionary);

                }

                // Fallback search with radius 1000. If that also finds nothing, the entry stays
                // -1.
                if (dictionary.Count() == 0)
                {
                    sphere = new Sphere(list[i], 1000);
                    lock (locking)
                    {

                        rtree.Search(sphere, SearchCallback, dictionary);

                    }
                }

                double distlength = double.MaxValue;
                foreach (var pair in dictionary)
                {
                    Line dp = builder.PathsNonVector[pair.Key];
                    // Passing true limits the distance to the finite segment. For segment
                    // (0,0)-(10,0) and point (15,3), the result is about 5.83 (to the end (10,0))
                    // rather than 3.
                    var distance = dp.DistanceTo(list[i], true);
                    // The strict comparison keeps the first candidate on ties.
                    if (distance < distlength)
                    {
                        distlength = distance;
                        result[i] = (short)pair.Key;
                        
                    }

                }
            });

            return result;
        }

        /// <summary>
        /// Records each hit id as a key in the dictionary passed as the search tag. The stored
        /// value 0 is never read.
        /// </summary>
        static void SearchCallback(object sender, RTreeEventArgs e)
        {
            if (e != null)
            {
                var dict = e.Tag as Dictionary<int, int>;
                if (dict != null)
                {
                    dict[e.Id] = 0;
                }
            }
        }
    }
}
