using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using OpenTK;
using QuickGraph;
using ZalmeVan.Geometry;
using ZalmeVan.Evaluation;

namespace OptimizationGH
{
    // Street-network chromosome: a tree of growth instructions rooted at the seed network's vertices,
    // which StreetPattern replays inside the border to grow the streets.
    [Serializable]
    public class ChromosomeNetworkMulti : ChromosomeBaseMulti
    {
        public new static Random Rnd = new Random((int)DateTime.Now.Ticks);
        Vector3d[,] _topoPoints;

        public ChromosomeNetworkMulti()
        {
            _ID = _lastID++;
            RefID = _ID;
        }

        public ChromosomeNetworkMulti(int treeDepth, UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>> iniNet, Poly2D border, int dimension, Poly2D outerBorder = null, int seed = -1, Vector3d[,] topoPoints = null) : this()
        {
            TreeDepth = treeDepth;
            InitalNetwork = iniNet;
            Border = border;
            OuterBorder = outerBorder;
            _topoPoints = topoPoints;
            _fitnessValues = new double[dimension];
            Generate(seed);
        }

        // Nodes and fitness values are copied; borders, networks and the terrain are shared.
        public ChromosomeNetworkMulti(ChromosomeNetworkMulti source) : this()
        {
            Nodes = source.Nodes.Select(n => (InstructionNodeAbsolute)n.Clone()).ToList();
            _fitnessValues = (double[])source.FitnessValues.Clone();
            Border = source.Border;
            OuterBorder = source.OuterBorder;
            InitalNetwork = source.InitalNetwork;
            Network = source.Network;
            _topoPoints = source._topoPoints;
            MinLength = source.MinLength;
            MaxLength = source.MaxLength;
            MinDistance = source.MinDistance;
            AngleRange = source.AngleRange;
            MaxArms = source.MaxArms;
            TreeDepth = source.TreeDepth;
            NrArmsProbab = source.NrArmsProbab;
            Seed = source.Seed;
            Age = source.Age;
            RefID = source.ChromoID;
        }

        public List<InstructionNodeAbsolute> Nodes { get; private set; } = new List<InstructionNodeAbsolute>();
        public Poly2D Border { get; set; }
        public Poly2D OuterBorder { get; set; }
        public UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>> InitalNetwork { get; set; }
        public UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>> Network { get; private set; }
        public int MinLength { get; set; } = ControlParameters.MinLength;
        public int MaxLength { get; set; } = ControlParameters.LengthRange;
        public int MinDistance { get; set; } = ControlParameters.MinDistance;
        public int AngleRange { get; set; } = ControlParameters.AngleRange;
        public int MaxArms { get; set; } = ControlParameters.MaxChilds;
        public int TreeDepth { get; set; } = ControlParameters.TreeDepth;
        public float NrArmsProbab { get; set; } = ControlParameters.ProbabToAddArms;
        public int Seed { get; set; } = -1;
        public long HighestIdx => Nodes.Count == 0 ? 0 : Math.Max(0, Nodes.Max(n => n.Index));

        // A seed other than -1 restarts the shared Rnd, so the same seed gives the same tree.
        public override void Generate(int seed = -1)
        {
            if (seed != -1)
                Rnd = new Random(Seed = seed);
            _fitnessValues = new double[FitnessValues.Length];
            RefID = _ID;
            Age = 0;
            Nodes = new List<InstructionNodeAbsolute>();
            var parents = new List<InstructionNodeAbsolute>();
            foreach (var vertex in InitalNetwork.Vertices)
            {
                var root = new InstructionNodeAbsolute(Nodes.Count) { Position = vertex, MaxConnectivity = 4 };
                Nodes.Add(root);
                // Each root is queued three times, so it gets three first-level children.
                parents.AddRange(new[] { root, root, root });
            }
            CreateTree(parents, TreeDepth);
        }

        // Every queued copy of a node becomes the parent of one child in the next level; past depth 3
        // the extra copies are kept with probability (n + 1) / depth, which thins the deeper levels.
        public void CreateTree(List<InstructionNodeAbsolute> parents, int repetitions)
        {
            for (int depth = 1; repetitions > 0; depth++, repetitions--)
            {
                var next = new List<InstructionNodeAbsolute>();
                foreach (var parent in parents)
                {
                    var node = new InstructionNodeAbsolute(Nodes.Count, Rnd.Next(AngleRange) - AngleRange / 2, Rnd.Next(MaxLength) + MinLength);
                    node.ParentIndex = parent.Index;
                    node.Parent = parent;
                    node.MaxConnectivity = Rnd.Next(MaxArms - 1) + 2;
                    Nodes.Add(node);
                    next.Add(node);
                    int n = Rnd.Next(MaxArms - 1) + 1;
                    for (int j = 0; j < n - 1; j++)
                        if (depth <= 3 || (n + 1) / (double)depth >= Rnd.NextDouble())
                            next.Add(node);
                }
                parents = next;
            }
        }

        // Collects every descendant of parIdx (not parIdx itself) into branchNodes.
        public List<InstructionNodeAbsolute> FindBranch(List<InstructionNodeAbsolute> branchNodes, long parIdx)
        {
            foreach (var node in Nodes.FindAll(n => n.ParentIndex == parIdx))
            {
                branchNodes.Add(node);
                FindBranch(branchNodes, node.Index);
            }
            return branchNodes;
        }

        // The tree is replayed from scratch: (0, 0) marks a node not placed yet (StreetPattern closes it).
        public UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>> CreateStreetNetwork()
        {
            foreach (var node in Nodes.Where(n => n.ParentIndex != -1))
                node.Position = Vector2d.Zero;
            var pattern = new StreetPattern(MaxArms, AngleRange, MinDistance, 80, MaxLength, MinLength, false, false, Border, OuterBorder, ControlParameters.MaxSlope, _topoPoints);
            pattern.GrowStreetPatternNew(this, InitalNetwork);
            return Network = pattern.QGraph;
        }

        public override IMultiChromosome CreateNew()
        {
            var chromosome = new ChromosomeNetworkMulti(this);
            chromosome.Generate();
            return chromosome;
        }

        public override IMultiChromosome Clone() => new ChromosomeNetworkMulti(this);

        public override void AssignResult(object result) { }

        // The streets as lines at z = 0 in branch {0}.
        public override GH_Structure<GH_Curve> MapToPhenotype()
        {
            var tree = new GH_Structure<GH_Curve>();
            foreach (var line in GraphTools.ToListLine2D(CreateStreetNetwork()))
                tree.Append(new GH_Curve(new Rhino.Geometry.LineCurve(new Rhino.Geometry.Line(line.Start.X, line.Start.Y, 0, line.End.X, line.End.Y, 0))), new GH_Path(0));
            return tree;
        }

        // Changes angle, length or connectivity of ceil(count * rate) nodes near the roots (one draw
        // decides which for all), and with probability rate also steps one growth setting by -1, 0 or 1.
        public override void Mutate(double mutateRate)
        {
            var nodes = Nodes.FindAll(n => n.ParentIndex <= TreeDepth);
            double rnd = Rnd.NextDouble();
            for (int i = 0; i < Math.Ceiling(nodes.Count * mutateRate) && nodes.Count > 2; i++)
            {
                var node = nodes[Rnd.Next(nodes.Count - 2) + 2];
                if (rnd < 0.45)
                    node.Angle = Rnd.Next(AngleRange) - AngleRange / 2;
                else if (rnd < 0.9)
                    node.Length = Rnd.Next(MaxLength) + MinLength;
                else
                    node.MaxConnectivity = Rnd.Next(MaxArms - 1) + 2;
            }
            if (rnd >= mutateRate)
                return;
            double rnd2 = Rnd.NextDouble();
            int step = Rnd.Next(3) - 1;
            if (rnd2 < 0.2) MinLength = Math.Max(1, MinLength + step);
            else if (rnd2 < 0.4) MaxLength = Math.Max(1, MaxLength + step);
            else if (rnd2 < 0.6) AngleRange = Math.Max(1, AngleRange + step);
            else if (rnd2 < 0.8) NrArmsProbab = Math.Min(1, Math.Max(0, NrArmsProbab + step / 10f));
            else if (rnd2 < 0.9) MaxArms = Math.Min(5, Math.Max(2, MaxArms + step));
            else TreeDepth = Math.Min(15, Math.Max(1, TreeDepth + step));
        }

        // Swaps a random branch (a non-root node past the first three, and its descendants) with one of the
        // pair; the moved nodes are renumbered past the receiver's highest index and appended trunk
        // first, so StreetPattern places every parent before its children.
        public override void Crossover(IMultiChromosome pair)
        {
            var other = pair as ChromosomeNetworkMulti;
            if (other == null)
                return;
            var nodesA = Nodes.FindAll(n => n.ParentIndex >= 0 && n.ParentIndex < TreeDepth);
            var nodesB = other.Nodes.FindAll(n => n.ParentIndex >= 0 && n.ParentIndex < other.TreeDepth);
            if (nodesA.Count < 4 || nodesB.Count < 4)
                return;
            var trunkA = nodesA[Rnd.Next(nodesA.Count - 3) + 3];
            var trunkB = nodesB[Rnd.Next(nodesB.Count - 3) + 3];
            long parIdxA = trunkA.ParentIndex, parIdxB = trunkB.ParentIndex;
            var branchA = FindBranch(new List<InstructionNodeAbsolute>(), trunkA.Index);
            var branchB = other.FindBranch(new List<InstructionNodeAbsolute>(), trunkB.Index);
            branchA.Insert(0, trunkA);
            branchB.Insert(0, trunkB);
            Nodes.RemoveAll(branchA.Contains);
            other.Nodes.RemoveAll(branchB.Contains);
            Graft(branchB, HighestIdx);
            Nodes.AddRange(branchB);
            trunkB.ParentIndex = parIdxA;
            Graft(branchA, other.HighestIdx);
            other.Nodes.AddRange(branchA);
            trunkA.ParentIndex = parIdxB;
        }

        static void Graft(List<InstructionNodeAbsolute> branch, long shift)
        {
            foreach (var node in branch)
            {
                node.Index += shift;
                node.ParentIndex += shift;
            }
        }
    }
}
