/*
 * Grows a random street tree level by level from a root segment. When two trees are merged, it
 * trims the combined streets to a boundary polygon. CreateTree draws each new segment's length,
 * turn angle and child count from the shared random source, and appends nodes to
 * SynthesisTreeNodes in creation order. The merging constructor hangs the second tree's root under
 * the first. LocalAdaption then clips segments at the boundary, drops those with an end point
 * outside it and splits crossing pairs at their meeting point, before the envelope and geometry
 * list are built.
 */
using ZalmeVan.Geometry;
using OpenTK;
using QuickGraph;
using QuickGraph.Algorithms;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace UrbanFabricSynthesis.SynthesisTreeEssentials
{
    /// <summary>
    /// Orders tagged edges by descending tag, so the edge with the larger tag sorts first. Edges
    /// joining the same two points, in either direction, compare equal whatever their tags.
    /// </summary>
    class EdgeComparer : IComparer<TaggedUndirectedEdge<Vector2d, double>>
    {
        int IComparer<TaggedUndirectedEdge<Vector2d, double>>.Compare(TaggedUndirectedEdge<Vector2d, double> edge1, TaggedUndirectedEdge<Vector2d, double> edge2)
        {
            if ((edge1.Source.Equals(edge2.Source) && edge1.Target.Equals(edge2.Target)) || (edge1.Source.Equals(edge2.Target) && edge1.Target.Equals(edge2.Source)))
            {
                return 0;
            }
            // Distinct edges with equal tags are ordered by their lower end point, then their
            // higher one, so ties order consistently and never compare equal.
            if (edge2.Tag > edge1.Tag)
            {
                return 1;
            }
            else if (edge2.Tag < edge1.Tag)
            {
                return -1;
            }
            else
            {
                // The lower end point of each edge is chosen with VertexComparer, so an edge
                // compares the same whichever way round its source and target lie.
                IComparer<Vector2d> vc = new VertexComparer();
                bool lower1 = vc.Compare(edge1.Source, edge1.Target) < 0, lower2 = vc.Compare(edge2.Source, edge2.Target) < 0;
                int low = vc.Compare(lower1 ? edge1.Source : edge1.Target, lower2 ? edge2.Source : edge2.Target);
                return low != 0 ? low : vc.Compare(lower1 ? edge1.Target : edge1.Source, lower2 ? edge2.Target : edge2.Source);
            }
        }
    }

    /// <summary>
    /// Orders points by X, then by Y, so that sorted vertex lists can be binary-searched.
    /// </summary>
    class VertexComparer : IComparer<Vector2d>
    {
        int IComparer<Vector2d>.Compare(Vector2d v1, Vector2d v2)
        {
            if (v1.X == v2.X && v1.Y == v2.Y)
            {
                return 0;
            }
            // The branches before the last return are all cases of the final X-then-Y test. For
            // example, (1,5) against (2,3) has smaller X and larger Y, and gives -1, as the last
            // line would.
            if (v1.X < v2.X && v1.Y < v2.Y)
            {
                return -1;
            }
            else
            {
                if (v1.X > v2.X && v1.Y > v2.Y)
                {
                    return 1;
                }
                else
                {
                    if (v1.X < v2.X && v1.Y > v2.Y)
                    {
                        return -1;
                    }
                    else
                    {
                        return v1.X < v2.X || v1.X == v2.X && v1.Y < v2.Y ? -1 : 1;
                    }
                }
            }
        }
    }

    class SynthesisTree
    {
        public Poly2D boundary { get; set; }
        private CustomizedParameters layoutPars;
        /// <summary>
        /// Shared random source for every draw made in CreateTree.
        /// </summary>
        private AForge.ThreadSafeRandom rnd = new AForge.ThreadSafeRandom();
        /// <summary>
        /// Root the tree grows from. CreateTree does not add it to SynthesisTreeNodes, and
        /// LocalAdaption compares against it to skip clipping.
        /// </summary>
        private SynthesisTreeNode _root;
        /// <summary>
        /// Holds the same Line2D objects as the nodes' StreetSegment, so later moves of a node's
        /// end points show here too.
        /// </summary>
        public List<Line2D> SynthesisTreeGeometry { get; set; }
        public List<SynthesisTreeNode> SynthesisTreeNodes { get; set; }

        private int _treeIdx = -1;
        public int TreeIdx
        {
            get { return _treeIdx; }
            set { _treeIdx = value; }
        }

        /// <summary>
        /// _snapDistance is compared as a squared distance in ToSnap, _rotEps is used as radians in
        /// CheckLineOverlap, and _epsilon is the tolerance handed to boundary intersection tests.
        /// </summary>
        public const double _splitRate = 0.5;
        public const double _rotEps = 0.01;
        public const double _snapDistance = 0.5;
        public const double _epsilon = 0.001;

        private Poly2D _envelope;
        public Poly2D Envelope
        {
            get { return _envelope; }
            set { _envelope = value; }
        }
        public SynthesisTree()
        {
            SynthesisTreeNodes = new List<SynthesisTreeNode>();
            Initialize();
        }

        /// <summary>
        /// The fields must be set before Initialize, because CreateTree reads layoutPars and
        /// boundary. The geometry list is filled only after the tree has grown.
        /// </summary>
        public SynthesisTree(CustomizedParameters pars, Poly2D bound, SynthesisTreeNode root)
        {
            layoutPars = pars;
            boundary = bound;
            _root = root;
            SynthesisTreeNodes = new List<SynthesisTreeNode>();
            Initialize();
            this.SynthesisTreeGeometry = new List<Line2D>();
            foreach (var item in this.SynthesisTreeNodes)
            {
                this.SynthesisTreeGeometry.Add(item.StreetSegment);
            }
        }

        /// <summary>
        /// Merges in place. t2's root gets t1's root as Parent, but t1's root Children list is left
        /// unchanged. The node objects are the inputs' own, so LocalAdaption may cut and relink
        /// them. t1's nodes are listed first, so the stack in LocalAdaption hands out t2's nodes
        /// first.
        /// </summary>
        public SynthesisTree(SynthesisTree t1, SynthesisTree t2)
        {
            t2._root.Parent = t1._root;
            _root = t1._root;
            layoutPars = t1.layoutPars;
            boundary = t1.boundary;
            SynthesisTreeNodes = new List<SynthesisTreeNode>(t1.SynthesisTreeNodes.Count + t2.SynthesisTreeNodes.Count);
            SynthesisTreeNodes.AddRange(t1.SynthesisTreeNodes);
            SynthesisTreeNodes.AddRange(t2.SynthesisTreeNodes);
            LocalAdaption();
            ExtractEnvelope();
            SynthesisTreeGeometry = new List<Line2D>();
            foreach (var item in SynthesisTreeNodes)
            {
                SynthesisTreeGeometry.Add(item.StreetSegment);
            }
        }

        private void Initialize()
        {
            CreateTree(_root, layoutPars._treeDepth);
        }
        /// <summary>
        /// Breadth-first growth. currentTreeNodes holds one entry per child still to be spawned at
        /// this level, and each entry yields exactly one new segment whose parent is that entry. A
        /// node appears in the next level once for itself plus once per kept extra child. Runs
        /// treeDepth levels; a depth of zero or less adds nothing.
        /// </summary>
        private void CreateTree(SynthesisTreeNode root, int treeDepth)
        {
            var graph = new QuickGraph.Collections.Queue<SynthesisTreeNode>();
            graph.Enqueue(root);
            var visited = new int[boundary.Edges.Count];
            var currentTreeNodes = new List<SynthesisTreeNode>();
            currentTreeNodes.Add(root);
            var newTreeNodes = new List<SynthesisTreeNode>();
            var treeLevel = 1;
            while (treeDepth > 0)
            {
                foreach (var item in currentTreeNodes)
                {
                    // rnd.Next(n) gives 0 to n-1, so length runs from _minLength to _minLength +
                    // _maxLength - 1 and the child count from 1 to _nChildren. The angle is
                    // centred on zero by integer halving: with _angleRange 90 it spans -45 to 44
                    // degrees.
                    var length = rnd.Next(layoutPars._maxLength) + layoutPars._minLength;
                    var angle = rnd.Next(layoutPars._angleRange) - layoutPars._angleRange / 2; ;
                    var nChildren = rnd.Next(layoutPars._nChildren) + 1;
                    // The index is the list size before adding, so indices follow creation order
                    // from 0. The node gets only a Parent link and is not put into item's Children
                    // list.
                    var streetSeg = new SynthesisTreeNode(
                        this.SynthesisTreeNodes.Count,
                        length,
                        angle,
                        nChildren,
                        item
                        );
                    SynthesisTreeNodes.Add(streetSeg);
                    newTreeNodes.Add(streetSeg);
                    // Uses the locally drawn count, not the node's NChildren, which its
                    // constructor may lower when the angle is wide.
                    for (int i = 0; i < nChildren - 1; i++)
                    {
                        // From level 4 on, each extra child survives with probability
                        // (nChildren+1)/treeLevel. At level 5 with three children that is 4/5 =
                        // 0.8 per extra; a ratio of 1 or more always keeps it.
                        if (treeLevel > 3)
                        {
                            var prop = rnd.NextDouble();
                            if ((1/((double)treeLevel / Convert.ToDouble(nChildren+1)) >= prop) == true)
                            {
                                newTreeNodes.Add(streetSeg);
                            }
                        }
                        else 
                        {
                            newTreeNodes.Add(streetSeg);
                        }
                    }
                }
                // Fresh lists keep the next level's entries apart from the level just processed.
                currentTreeNodes = new List<SynthesisTreeNode>();
                currentTreeNodes.AddRange(newTreeNodes);
                newTreeNodes = new List<SynthesisTreeNode>();
                treeLevel++;
                treeDepth--;
            }
        }
        /// <summary>
        /// Writes each node's index, parent index (-1 for none), length and relative angle to the
        /// debug output.
        /// </summary>
        private void PrintOutNodes()
        {
            foreach (var item in this.SynthesisTreeNodes)
            {
                Debug.WriteLine("====== Printing ======");
                Debug.WriteLine("index: " + item.Idx);
                Debug.WriteLine("index Parent: " + (item.Parent != null ? item.Parent.Idx : -1));
                Debug.WriteLine("length: " + item.Length);
                Debug.WriteLine("angle: " + item.AngleRelativeDeg);
                Debug.Write("child indices: ");
                Debug.WriteLine("");
                Debug.WriteLine("======================");
            }
        }
        /// <summary>
        /// Write a tree identifier to nodes
        /// </summary>
        /// <param name="treeIdx"></param>
        /// <returns></returns>
        public bool SetTreeIdx2Nodes(int treeIdx)
        {
            // Returns false without touching anything when there are no nodes; otherwise stamps
            // every node with the same id.
            if (SynthesisTreeNodes == null || SynthesisTreeNodes.Count == 0)
            {
                return false;
            }
            for (int i = 0; i < SynthesisTreeNodes.Count; i++)
            {
                SynthesisTreeNodes[i].TreeIdx = treeIdx;
            }
            return true;
        }

        public bool ToSnap(Vector2d a, Vector2d b)
        {
            // Comparing squared lengths avoids a square root. Points up to 0.5 apart, inclusive,
            // count as the same point.
            return (a-b).LengthSquared <= _snapDistance * _snapDistance;
        }
        /// <summary>
        /// Walks the nodes from the end of the list backwards through a stack and builds a new list
        /// of kept nodes. A popped node is skipped if it or its parent is in the deleted set; the
        /// parent check only sees parents marked earlier in the walk. Crossings are sought only
        /// among nodes still on the stack, so each pair is tested once, from the node popped first.
        /// </summary>
        private void LocalAdaption()
        {
            var synNodesRefined = new List<SynthesisTreeNode>();
            var synNodesStack = new Stack<SynthesisTreeNode>(SynthesisTreeNodes);
            HashSet<SynthesisTreeNode> deleted = new HashSet<SynthesisTreeNode>();
            while (synNodesStack.Any())
            {
                SynthesisTreeNode current = synNodesStack.Pop();
                if (deleted.Contains(current)) continue;
                if (deleted.Contains(current.Parent)) { deleted.Add(current); continue; }
                // The root has no parent for ClipByBoundary to compare against, so it is never
                // clipped.
                if (current != this._root)
                {
                    // A clipped node is marked deleted, which makes its descendants popped later
                    // skip. It still goes through the tests below and can still reach the refined
                    // list.
                    if (ClipByBoundary(ref current))
                    {
                        deleted.Add(current);
                    }
                }

                if (CheckIfOutSideBoundary(current))
                {
                    deleted.Add(current);
                    continue;
                }
                // Segments that share an end point with the current one, within snap distance, are
                // left out, so streets joined at a node are not split at their junction. The first
                // remaining crossing of any type other than None is used.
                var isect = synNodesStack.Where(synNode =>
                {
                    return !deleted.Contains(synNode)
                    && !ToSnap(current.StreetSegment.Start, synNode.StreetSegment.Start)
                    && !ToSnap(current.StreetSegment.Start, synNode.StreetSegment.End)
                    && !ToSnap(current.StreetSegment.End, synNode.StreetSegment.Start)
                    && !ToSnap(current.StreetSegment.End, synNode.StreetSegment.End);
                })
                .Select(synNode =>
                {
                    return Tuple.Create(synNode, GeoAlgorithms2D.LineIntersection(current.StreetSegment.Start, current.StreetSegment.End, synNode.StreetSegment.Start, synNode.StreetSegment.End, type => type != GeoAlgorithms2D.IntersectionType.None));
                })
                .FirstOrDefault(i => i.Item2 != null);
                if (isect != null)
                {
                    // The other node is marked so it is skipped when popped, yet it goes into the
                    // refined list below with its shortened segment.
                    deleted.Add(isect.Item1);
                    // Both crossing segments are cut to end at the intersection; the remainders
                    // become new nodes.
                    SynthesisTreeNode streetA = new SynthesisTreeNode(current, new Line2D((Vector2d)isect.Item2, current.StreetSegment.End));
                    SynthesisTreeNode streetB = new SynthesisTreeNode(isect.Item1, new Line2D((Vector2d)isect.Item2, isect.Item1.StreetSegment.End));
                    current.StreetSegment.End = (Vector2d)isect.Item2;
                    isect.Item1.StreetSegment.End = (Vector2d)isect.Item2;

                    synNodesRefined.Add(isect.Item1);
                    synNodesRefined.Add(current);
                    // A remainder within snap distance is dropped. Otherwise it becomes the only
                    // child of the cut node and is pushed, so it is itself clipped and tested for
                    // crossings.
                    if (this.ToSnap(streetA.StreetSegment.Start, streetA.StreetSegment.End) == false)
                    {
                        streetA.Parent = current;
                        streetA.Children = new List<SynthesisTreeNode>();
                        // Runs only when the next node on the stack is a child of the cut node,
                        // and before Children is replaced, because DeleteChildrenRecursively walks
                        // the old list.
                        if (synNodesStack.Peek().Parent == current) { DeleteChildrenRecursively(current, ref deleted); }
                        current.Children = new List<SynthesisTreeNode>();
                        current.Children.Add(streetA);
                        synNodesStack.Push(streetA);
                    }
                    if (this.ToSnap(streetB.StreetSegment.Start, streetB.StreetSegment.End) == false)
                    {
                        streetB.Parent = isect.Item1;
                        streetB.Children = new List<SynthesisTreeNode>();
                        if (synNodesStack.Peek().Parent == isect.Item1) { DeleteChildrenRecursively(isect.Item1, ref deleted); }
                        isect.Item1.Children = new List<SynthesisTreeNode>();
                        isect.Item1.Children.Add(streetB);
                        synNodesStack.Push(streetB);
                        
                    }
                }
                else
                {
                    synNodesRefined.Add(current);
                }

                
            }
            // Nodes skipped as deleted before being reached are absent from the new list.
            this.SynthesisTreeNodes = synNodesRefined;
        }

        /// <summary>
        /// Two lines overlap when they lie on one line, or when their angles match within _rotEps
        /// in either direction and they are less than 0.05 apart. Angles are radians: 0.005 and
        /// 3.14 differ by 3.135, within 0.01 of π, so they count as parallel.
        /// </summary>
        private bool CheckLineOverlap(Line2D l1, Line2D l2)
        {
            Line2DRelation relation = l1.getLine2DIntersection(l2).Relation;

            double rotDiff = Math.Abs(l1.Angle - l2.Angle);
            bool sameRot = false;
            if (rotDiff > (Math.PI / 2))
            {
                if (Math.Abs(rotDiff - Math.PI) < _rotEps)
                    sameRot = true;
            }
            else
            {
                if (rotDiff < _rotEps)
                    sameRot = true;
            }

            if (relation == Line2DRelation.OnLine ||
                (sameRot == true && l1.DistanceToLine(l2) < 0.05))//parallel nd same
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Seeds four extents from the boundary and passes both end points of every node's segment
        /// through CheckMinMaxValue. That call can only lower its first two arguments and raise its
        /// last two. The results build the envelope polygon.
        /// </summary>
        private void ExtractEnvelope()
        {
            double right = boundary.Right;
            double top = boundary.Top;
            double left = boundary.Left;
            double bottom = boundary.Bottom;

            for (int i = 0; i < SynthesisTreeNodes.Count; i++)
            {
                CheckMinMaxValue(SynthesisTreeNodes[i].StreetSegment.Start.X, SynthesisTreeNodes[i].StreetSegment.Start.Y, ref right, ref top, ref left, ref bottom);
                CheckMinMaxValue(SynthesisTreeNodes[i].StreetSegment.End.X, SynthesisTreeNodes[i].StreetSegment.End.Y, ref right, ref top, ref left, ref bottom);
            }
            this._envelope = new Poly2D(right, top, left, bottom);
        }
        /// <summary>
        /// Only the first boundary edge the segment meets is used. If the segment's start exactly
        /// equals one of its parent's end points, the start is kept as the joint and the end moves
        /// to the crossing; otherwise the start moves. Needs a non-null Parent, and returns true
        /// whenever a cut was made.
        /// </summary>
        private bool ClipByBoundary(ref SynthesisTreeNode synNode)
        {
            for (int edgeOfBoundary = 0; edgeOfBoundary < boundary.Edges.Count; edgeOfBoundary++)
            {
                var isect = GeoAlgorithms2D.LineIntersection(synNode.StreetSegment, boundary.Edges[edgeOfBoundary], _epsilon);
                if (isect.Exists)
                {
                    if (synNode.StreetSegment.Start == synNode.Parent.StreetSegment.End
                        || synNode.StreetSegment.Start == synNode.Parent.StreetSegment.Start
                        )
                    {
                        synNode.StreetSegment.End = (Vector2d)isect.Shared;
                    }
                    else
                    {
                        synNode.StreetSegment.Start = (Vector2d)isect.Shared;
                    }
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Lowers the first and second reference values to x and y when these are smaller, and
        /// raises the third and fourth when they are larger. Values already in range leave all four
        /// unchanged.
        /// </summary>
        private void CheckMinMaxValue(
            double x, double y,
            ref double minX, ref double minY,
            ref double maxX, ref double maxY
            )
        {
            if (x < minX)
                minX = x;
            if (x > maxX)
                maxX = x;
            if (y < minY)
                minY = y;
            if (y > maxY)
                maxY = y;
        }
        /// <summary>
        /// A segment counts as outside when either end point fails the point-in-polygon test. Only
        /// the two end points are tested.
        /// </summary>
        private bool CheckIfOutSideBoundary(SynthesisTreeNode synNode)
        {
            if (!GeoAlgorithms2D.PointInPolygon(synNode.StreetSegment.Start, boundary)
                || !GeoAlgorithms2D.PointInPolygon(synNode.StreetSegment.End, boundary)
                )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Descends through Children lists. Only a node whose Children is null is marked deleted
        /// and removed from its parent's list. A node with an empty list stops the descent without
        /// being marked.
        /// </summary>
        static void DeleteChildrenRecursively(SynthesisTreeNode node, ref HashSet<SynthesisTreeNode> deletedNodes)
        {
            if (node.Children == null)
            {
                deletedNodes.Add(node);
                node.Parent.Children.Remove(node);
                return;
            }
            for (int i = 0; i < node.Children.Count; i++)
            {
                DeleteChildrenRecursively(node.Children[i], ref deletedNodes);
            }
        }
        public static readonly char[] _optSLTree = new char[] { 'H', 'V', 'O' };

    }
}
