using System;
using System.Collections.Generic;
using System.Linq;
using OpenTK;
using System.Threading.Tasks;
using ZalmeVan.Evaluation;
using ZalmeVan.Geometry;
using GeoAPI.Geometries;
using QuickGraph;


namespace ZalmeVan.Optimization
{
    /// <summary>
    /// Chromosome that encodes a street layout as a tree of growth instructions. Roots are seeded
    /// from initial-network vertices inside the border, and nodes link by Index and ParentIndex.
    /// </summary>
    [Serializable]
    public class InstructionTree : IMultiChromosome
    {
        /// <summary>Get the stored fitness values for this chromosome.</summary>
        public List<double> FitnessValues
        {
            get { return _fitnessValues; }
        }

        /// <summary>Gets or sets an integer ID for this chromosome.</summary>
        public int ChromoID { get; set; }

        public int Generation { get; set; }

        private int _ID;
        /// <summary>
        /// Shared across all instances and not synchronised. It supplies an ID when none is given.
        /// </summary>
        private static int _lastID;

        /// <summary>
        /// Each instance seeds its own Random from the clock, so trees created in quick succession
        /// may draw the same sequence.
        /// </summary>
        protected Random _rand = new Random();
        private List<double> _fitnessValues = new List<double>();

        /// <summary>defines the maximum range an angle can have in degree.</summary>
        private int _angleRange = 10;
        
        /// <summary>defines the maximum range a street part can have.</summary>
        private int _lengthRange = 30;

        /// <summary>defines the minimum length a street part can have.</summary>
        private int _minLength = 11;

        /// <summary>defines the maximum number of childs from one node.</summary>
        private int _maxChilds = 4;

        public void AssignResult(object result)
        {
        }

        public async Task Evaluate(IMultiFitnessFunction function)
        {
            // Replaces the fitness list with whatever the function returns for this tree.
            _fitnessValues = await function.Evaluate(this);
        }

        /// <summary>Gets or sets the origin of the instruction tree.</summary>
        public Vector2d Origin { get; set; }
        /// <summary>Gets or sets the distance matrix of all intersections as result of Dijkstra.</summary>
        public ShortestPath ShortestPathes { get; set; }
        /// <summary>Gets or sets the network that defines the main roads and is used to set the starting points of the street tree.</summary>
        public UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>> InitalNetwork { get; set; }

        /// <summary>Gets or sets a network resulting from the instructions and the initial network.</summary>
        public UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>> Network { get; set; }

        /// <summary>Gets or sets the given border of the design.</summary>
        public Poly2D Border { get; set; }

        /// <summary>Gets or sets the maximum number generations through tree depth.</summary>
        public int TreeDepth { get; set; }

        /// <summary>Gets or sets the instruction nodes that defines the structure of the trees consist of these.</summary>
        public List<InstructionNode> Nodes { get; private set; }

        /// <summary>Gets the highest known index.</summary>
        public long HighestIdx
        {
            // Returns 0 for an empty tree. Crossover adds this value to indices being moved in to
            // keep them clear of existing ones.
            get
            {
                var maxIdx = (long) 0;
                foreach (var childNode in Nodes)
                {
                    if (childNode.Index > maxIdx)
                        maxIdx = childNode.Index;
                }
                return maxIdx;
            }
        }

        /// <summary>Gets or sets the number of possible instruction nodes.</summary>
        public int MaxSize { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="treeDepth">The defined number of allowed street generations.</param>
        /// <param name="iniNet">The initial network that defines the main traffic flows.</param>
        /// <param name="border">The given border of the neighborhood.</param>
        /// <param name="identity">The numbering of this street structure.</param>
        public InstructionTree(int treeDepth, UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>> iniNet, Poly2D border, int identity = -1)
        {
            Border = border;
            TreeDepth = treeDepth;
            InitalNetwork = iniNet;
            // Passing -1, the default, takes the next shared counter value.
            _ID = (identity != -1) ? identity : _lastID++;
            ChromoID = _ID;

            Initialize();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="source">Source instruction tree.</param>
        protected InstructionTree(InstructionTree source)
        {
            // Nodes are copied one by one so mutating the clone leaves the source's nodes alone.
            // The networks and ShortestPathes stay shared references.
            Nodes = new List<InstructionNode>();

            // create a new street with the same pattern
            foreach (var node in source.Nodes)
            {
                var childNode = new InstructionNode(node);
                Nodes.Add(childNode);
            }

            // The border is rebuilt through the Poly2D copy constructor rather than shared by
            // reference.
            Border = new Poly2D(source.Border);

            ChromoID = source.ChromoID;
            Origin = source.Origin;
            MaxSize = source.MaxSize;
            ShortestPathes = source.ShortestPathes;

            Network = source.Network;
            InitalNetwork = source.InitalNetwork;
            TreeDepth = source.TreeDepth;

            _angleRange = source._angleRange;
            _lengthRange = source._lengthRange;
            _minLength = source._minLength;
            _maxChilds = source._maxChilds;

            // The fitness values are copied into a new list so later evaluation of either tree
            // does not change the other.
            _fitnessValues = new List<double>(source.FitnessValues.Count);
            foreach (var value in source.FitnessValues)
                _fitnessValues.Add(value);
        }

        /// <summary>
        /// Rebuilds the tree from scratch. Any existing nodes are discarded.
        /// </summary>
        public void Initialize()
        {
            Nodes = new List<InstructionNode>();

            Origin = new Vector2d(0, 0);
            var parents = new List<InstructionNode>();

            var uniqueID = 0;
            foreach (var node in InitalNetwork.Vertices)
            {
                if (TestSeedNode(node))
                {
                    // create start nodes
                    var instructionNode = new InstructionNode(uniqueID);
                    uniqueID++;

                    // Roots store their absolute position, and their polar angle and length
                    // relative to the origin.
                    var reposition = new Vector2d(node.X, node.Y);
                    instructionNode.Position = reposition;

                    float angle, length;
                    GeoAlgorithms2D.CartesianToPolar(reposition, out angle, out length);
                    instructionNode.Angle = angle;
                    instructionNode.Length = length;

                    instructionNode.MaxConnectivity = 4;

                    instructionNode.ParentIndex = -1;
                    Nodes.Add(instructionNode);
                    // Each root is added three times, so it grows three first-generation children.
                    for (var i = 0; i < 3; i++)
                        parents.Add(instructionNode);

                }
            }
            // If no initial vertex lies inside the border, parents is empty and the tree stays
            // empty.
            CreateTree(parents, TreeDepth);
        }

        /// <summary>
        /// Tests the node against the border's bounding values only, not the polygon outline.
        /// Points on an edge count as inside.
        /// </summary>
        private bool TestSeedNode(Vector2d node)
        {
            var testNode = true;

            if (node.X < Border.Left) //checks if node are located inside the given border
                testNode = false;
            else if (node.Y < Border.Bottom)
                testNode = false;
            else if (node.X > Border.Right)
                testNode = false;
            else if (node.Y > Border.Top)
                testNode = false;

            return testNode;
        }

        public void Generate()
        {
            Initialize();
        }

        /// <summary>Creates the instruction nodes.</summary>
        /// <remarks>Creates until the given tree depth.</remarks>
        public void CreateTree(List<InstructionNode> parents, int repetitions)
        {
            // Ranges are reloaded from the global ControlParameters on every call, which overrides
            // any values copied from a source tree.
            _angleRange = ControlParameters.AngleRange;
            _lengthRange = ControlParameters.LengthRange;
            _minLength = ControlParameters.MinLength;
            _maxChilds = ControlParameters.MaxChilds;

            var childs = new List<InstructionNode>();
            for (; repetitions > 0; repetitions--)
            {
                foreach (var parent in parents)
                {
                    // The new node's index is the current node count. Angle falls in [-r/2, r/2)
                    // for even r. Length falls in [min, min + lengthRange). With 10, 30 and 11
                    // that gives -5..4 and 11..40.
                    var childNode = new InstructionNode(Nodes.Count,
                        _rand.Next(_angleRange) - (_angleRange/2),
                        _rand.Next(_lengthRange) + _minLength);
                    
                    childNode.ParentIndex = parent.Index;
                    // MaxConnectivity falls in [2, maxChilds]. With maxChilds 4 that is 2 to 4.
                    childNode.MaxConnectivity = _rand.Next(_maxChilds - 1) + 2;
                    Nodes.Add(childNode);


                    // Each child is queued 1 to maxChilds - 1 times, so the next generation grows
                    // that many children from it.
                    var numChilds = _rand.Next(_maxChilds - 1) + 1;
                    for (var i = 0; i < numChilds; i++)
                        childs.Add(childNode);
                }
                parents = new List<InstructionNode>();
                parents.AddRange(childs);
                childs = new List<InstructionNode>();
            }
        }

        /// <summary>Finds all the child nodes.</summary>
        /// <param name="branchNodes">The resulted branch nodes - should be taken equal to a new list, because it is recursive.</param>
        /// <param name="parIdx">The parent node index.</param>
        /// <returns>A list of all child nodes and child nodes of a child note etc. of the given node (parIdx).</returns>
        public List<InstructionNode> FindBranch(List<InstructionNode> branchNodes, long parIdx)
        {
            // Walks the tree depth-first by ParentIndex. A cycle in the parent links would recurse
            // without end.
            var tempNodes = Nodes.FindAll(instructionNode => instructionNode.ParentIndex == parIdx);
            if (tempNodes.Count > 0)
            {
                branchNodes.AddRange(tempNodes);
                foreach (var node in tempNodes)
                    FindBranch(branchNodes, node.Index);
            }
            return branchNodes;
        }


        public UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>> CreateStreetNetwork()
        {
            var streetNetwork = new StreetPattern(Border, null, null, null);
            streetNetwork.CleanUp();
            return streetNetwork.QGraph;
        }


        /// <summary>Generates a new random street structure.</summary>
        /// <returns>a street structure.</returns>
        public IMultiChromosome CreateNew()
        {
            return new InstructionTree(TreeDepth, InitalNetwork, Border);
        }

        /// <summary>Clones this chromosome.</summary>
        /// <returns>A new chromosome.</returns>
        public IMultiChromosome Clone()
        {
            return new InstructionTree(this);
        }

        /// <summary>Mutates this street pattern.<br /> An angle, a length or a number of childs are changed.</summary>
        public void Mutate()
        {
            // Filters on each node's generation against TreeDepth.
            var tempList = Nodes.FindAll(instructionNode => GetGeneration(instructionNode) <= TreeDepth);

            // Mutates about 5% of the filtered nodes, rounded up: 41 nodes give 3 mutations. A
            // single factor drawn once decides which property every mutation in this call changes.
            var numMutations = Convert.ToInt16(Math.Ceiling(tempList.Count*0.05));
            var factor = _rand.NextDouble();
            for (var i = 0; i < numMutations; i++)
            {
                // Skips the first two entries of the filtered list. It needs at least three
                // entries, or Next gets a non-positive bound.
                var tempNode = tempList[_rand.Next(tempList.Count - 2) + 2];
                if (factor < 0.25)
                    tempNode.Angle = _rand.Next(_angleRange) - (_angleRange/2);
                else if (factor < 0.5)
                    tempNode.Length = _rand.Next(_lengthRange) + _minLength;
                else
                    tempNode.MaxConnectivity = _rand.Next(_maxChilds - 1) + 2;
            }
        }

        /// <summary>Crosses over two street structures.<br />
        /// Replaces a random size branch at a random position in the tree.</summary>
        /// <param name="pair">The street structure to mix this with.</param>
        public void Crossover(IMultiChromosome pair)
        {
            MyCrossover(pair);
        }

        /// <summary>Crosses over two street structures.<br />
        /// Replaces a random size branch at a random position in the tree.</summary>
        /// <param name="pair">The street structure to mix this with.</param>
        public void MyCrossover(IMultiChromosome pair)
        {
            // form the params into a couple of parents
            var p = (InstructionTree) pair;
            // The cast throws on an incompatible type rather than giving null, so this test only
            // catches a null pair.
            if (p != null)
            {
                // find all nodes in the tree that are not the three start ones 
                // and do not exceed the number of maximal generation
                var internalListNot1 = Nodes.FindAll(instructionNode => GetGeneration(instructionNode) < TreeDepth);

                // at least one crossover have to be performed
                if (internalListNot1.Count < 4)
                    return;

                // exclude crossover of the three root children

                // get random node from internal node list
                var randomInt = _rand.Next(internalListNot1.Count - 3) + 3;
                var randomNode1 = internalListNot1[randomInt];
                var parIdx = randomNode1.ParentIndex;

                // find branch of the random node
                var branch1 = new List<InstructionNode>();
                // The branch is the chosen node plus all its descendants, found through this
                // tree's parent links.
                branch1 = FindBranch(branch1, randomNode1.Index);
                branch1.Add(randomNode1);

                // find all internal nodes not 1 of instructionTree2
                var internalListNot2 = p.Nodes.FindAll(
                    instructionNode => p.GetGeneration(instructionNode) < p.TreeDepth);

                // at least one crossover have to be performed
                if (internalListNot2.Count < 4)
                    return;

                //do not select the three fist tree root ---------------- but select if child
                var randomInt2 = _rand.Next(internalListNot2.Count - 3) + 3;
                // get random node from internal node list
                var randomNode2 = internalListNot2[randomInt2];
                var parIdx2 = randomNode2.ParentIndex;

                // find branch of the random node
                var branch2 = new List<InstructionNode>();
                branch2 = p.FindBranch(branch2, randomNode2.Index);
                branch2.Add(randomNode2);


                // remove branches from parent lists to replace the nodes
                foreach (var node in branch1)
                {
                    // Both branches leave their own trees before the swap. Indices are shifted
                    // next to avoid clashing with the nodes that remain.
                    if (Nodes.Contains(node))
                        Nodes.Remove(node);
                }

                foreach (var node in branch2)
                {
                    if (p.Nodes.Contains(node))
                        p.Nodes.Remove(node);
                }


                // find heighest index of parent
                var i = HighestIdx;
                foreach (var node in branch2)
                {
                    node.Index = node.Index + i;
                    node.ParentIndex = node.ParentIndex + i;
                }
                // crossover the child
                Nodes.AddRange(branch2);
                // After the shift, the branch root is attached to the parent of the node it
                // replaces. The other ParentIndex values move with the shifted indices and so stay
                // consistent inside the branch.
                randomNode2.ParentIndex = parIdx;

                var j = p.HighestIdx;
                foreach (var node in branch1)
                {
                    node.Index = node.Index + j;
                    node.ParentIndex = node.ParentIndex + j;
                }
                p.Nodes.AddRange(branch1);
                // The same reattachment is done for the branch moved into the partner tree.
                randomNode1.ParentIndex = parIdx2;
            }
        }

        /// <summary>Counts the parent links from the node up to its root.</summary>
        private int GetGeneration(InstructionNode node)
        {
            var generation = 0;
            var current = node;
            while (current != null && current.ParentIndex >= 0 && generation <= Nodes.Count)
            {
                var parIdx = current.ParentIndex;
                current = Nodes.Find(instructionNode => instructionNode.Index == parIdx);
                generation++;
            }
            return generation;
        }

        /// <summary>
        /// Special adaption should be done through a combination of crossover and mutation.
        /// </summary>
        public void Adapt() {}
    }
}
