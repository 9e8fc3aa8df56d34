using System;
using System.Collections.Generic;
using UrbanFabricSynthesis.StructureObjects;
using GeoModeling.SupportingObjects;
using ZalmeVan.Geometry;
using ZalmeVan.Optimization;
using OpenTK;

using OptimizationGH;

namespace UrbanFabricSynthesis.SynthesisTreeEssentials
{
    /// <summary>
    /// The STreeNode contains a region.
    /// If the operator is 'V' or 'H', the region is split vertically or horizontally into the child nodes.
    /// If the operator is 'o', the node is a leaf.
    /// </summary>
    internal class STreeNode
    {
        public int Index { get; set; }
        public STreeNode LeftChild { get; set; }
        public STreeNode RightChild { get; set; }
        public int Level { get; set; }
        public int NoOfLeaves { get; set; }
        public Char Operator { get; set; }
        public STreeNode Parent { get; set; }
        private CustomizedParameters _pars;

        private InstructionNodeAbsolute _insNode;

        /// <summary>
        /// When no node has been assigned, the getter builds a new InstructionNodeAbsolute(-1) on
        /// every read and does not store it, so changes made to that returned object are not kept.
        /// </summary>
        public InstructionNodeAbsolute InsNode
        {
            get
            {
                if (_insNode != null)
                    return _insNode;
                else return new InstructionNodeAbsolute(-1);
            }
            set { _insNode = value; }
        }

        public STreePoly Region { get; set; }
        public double angle { get; set; }
        public STreePoly RootRegion { get; set; }
        public Line2D[] RestrictionLines { private set; get; }
        public int LongestEdgeOnStreetIdx { get; set; }
        public double sLineLength
        {
            get; set;
        }

        public STreeNode()
        {}

        public STreeNode(int _level)
        {
            Level = _level;
            NoOfLeaves = 0;
        }

        public STreeNode(STreePoly _region)
        {
            Region = _region;
            Level = 0;
            NoOfLeaves = 0;
        }
        /// <summary>
        /// For 'V' the result is an x coordinate and for 'H' a y coordinate, found by moving the
        /// fraction _divFactor across the region's bounds; for example, Left 10, Width 40 and
        /// factor 0.25 give 20. Any other operator, such as the leaf 'o', returns 0.
        /// </summary>
        public double CalculateSplitValue(double _divFactor)
        {
            if (Operator == 'V')
                return Region.Bounds.Left + Region.Bounds.Width * _divFactor;
            else if (Operator == 'H')
                return Region.Bounds.Top + Region.Bounds.Height * _divFactor;

            return 0;
        }
        /// <summary>
        /// Maps a length measured along the street edge onto the bounds extent by the ratio of
        /// bounds size to edge length; for example, Left 0, Width 50, edge length 100 and length 30
        /// give 15. LongestEdgeOnStreetIdx must be a valid index into Region.Edges.
        /// </summary>
        public double CalculateSplitValueWithLength(double length)
        {
            if (Operator == 'V')
            {
                double xpos = Region.Bounds.Left + length * Region.Bounds.Width / Region.Edges[LongestEdgeOnStreetIdx].Length;
                return xpos;
            }
            else if (Operator == 'H')
            {
                double ypos = Region.Bounds.Top + length * Region.Bounds.Height / Region.Edges[LongestEdgeOnStreetIdx].Length;
                return ypos;
            }

            return 0;
        }

        /// <summary>
        /// Renumbers this subtree so that each child sits one level below its parent; it recurses
        /// only when both children are present.
        /// </summary>
        private void AdjustLevel(int _newLevel)
        {
            Level = _newLevel;

            if (LeftChild != null && RightChild != null)
            {
                LeftChild.AdjustLevel(_newLevel + 1);
                RightChild.AdjustLevel(_newLevel + 1);
            }
        }
        
        /// <summary>
        /// Detects leaves by missing child pointers, not by Operator, so each inner node in the
        /// branch must have both children set.
        /// </summary>
        private void FindAllLeavesOfBranch(List<STreeNode> _tmpList, STreeNode _curSTreeNode)
        {
            if (_curSTreeNode.LeftChild == null && _curSTreeNode.RightChild == null)
            {
                _tmpList.Add(_curSTreeNode);
            }
            else
            {
                FindAllLeavesOfBranch(_tmpList, _curSTreeNode.LeftChild);
                FindAllLeavesOfBranch(_tmpList, _curSTreeNode.RightChild);
            }
        }

        /// <summary>
        /// Uses only the operator character; the child pointers are not checked.
        /// </summary>
        public bool IsLeaf()
        {
            if (Operator == 'o')
                return true;
            return false;
        }

        /// <summary>
        /// Rotates the region about the origin by the negated angle, in radians as Math.Cos and
        /// Math.Sin expect; when the angle is within rotationEpsilon of zero, nothing changes.
        /// </summary>
        public void rotateBack(double rotationEpsilon) {
            if (Math.Abs(angle) > rotationEpsilon)
            {
                double angle2 = -angle;
                //Rotate the poly.
                for (int i = 0; i < Region.Vertices.Length; i++)
                {
                    Vector2d v1 = Region.Vertices[i];
                    double x = (v1.X) * Math.Cos(angle2) - (v1.Y) * Math.Sin(angle2);
                    double y = (v1.X) * Math.Sin(angle2) + (v1.Y) * Math.Cos(angle2);
                    Region.Vertices[i] = new Vector2d(x, y);
                }

                // Edges and bounds are rebuilt from the rotated vertices because they would
                // otherwise still describe the unrotated shape.
                Region.Edges = GeoAlgorithms2D.ConnectPoints(true, Region.Vertices);
                Region.Bounds = GeoAlgorithms2D.BoundingBoxAdjusted(Region.Vertices);
                // Clearing the angle makes a second call do nothing instead of rotating the region
                // again.
                angle = 0;
            }
        }
    }
}
