/*
 * Node types of the split tree: each node holds its region, its place (index, level, parent, two
 * children), the cut applied to it and the street node it is credited to, while the leaf subclass
 * adds parcel size and geometry.
 */
using ZalmeVan.Geometry;
using OpenTK;

namespace UrbanFabricSynthesis.SynthesisTreeEssentials
{
    public class RsTreeNode
    {
        public int Index { get; set; }
        public int Level { get; set; }
        public RsTreeNode Parent { get; set; }
        public RsTreeNode LeftChild { get; set; }
        public RsTreeNode RightChild { get; set; }
        /// <summary>
        /// 'H' or 'V' for a cut; the default char makes CreateSubdivisionsFromNodes leave the node
        /// uncut.
        /// </summary>
        public char SlicingOperator { get; set; }
        public Line2D SlicingLine { get; set; }
        public SynthesisTreeNode synNode { get; set; }
        public Polygon Region { get; set; }
        double min1 = -3 * System.Math.PI / 4, max1 = -System.Math.PI / 4, min2 = System.Math.PI / 4, max2 = 3 * System.Math.PI / 4;

        /// <summary>
        /// -1 marks a node not yet placed in a tree; GrowFromNodes assigns both values when it
        /// visits the node.
        /// </summary>
        public RsTreeNode()
        {
            Index = -1;
            Level = -1;
        }

        public RsTreeNode(RsTree parTree)
        {
        }

        public RsTreeNode(int index, int level, RsTreeNode parent)
        {
            Index = index;
            Level = level;
            Parent = parent;
        }
    }

    /// <summary>
    /// Leaf that carries the parcel data; the constructor with arguments sets its Level and leaves
    /// Index and Parent at their default values.
    /// </summary>
    public class RsTreeLeaf : RsTreeNode
    {
        //Holds the parcel geometry at the leaf nodes
        public int ParcelWidth { get; set; }
        public int ParcelLength { get; set; }
        public int ParcelNum { get; set; }
        public ParcelGeometry Parcel { get; set; }
        public RsTreeLeaf()
        {
            ParcelNum = 0;
            ParcelWidth = 0;
            ParcelLength = 0;
        }

        public RsTreeLeaf(int level, int parcelNum, int parcelWidth, int parcelLength)
        {
            Level = level;
            ParcelNum = parcelNum;
            ParcelWidth = parcelWidth;
            ParcelLength = parcelLength;
        }
    }
}    
