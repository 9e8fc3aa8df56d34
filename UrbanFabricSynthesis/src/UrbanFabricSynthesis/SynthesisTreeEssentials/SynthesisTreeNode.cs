/*
 * Holds one street segment of a synthesis tree with its parent and child links, its level and
 * index, and its relative and accumulated heading. Nodes built from a length and an angle start at
 * the parent's end point and head along the parent's absolute angle plus their own relative angle,
 * so a parent's segment and heading must be set before its children are built. Nodes built from an
 * existing segment take their length and heading from it. The copy constructor makes a new segment
 * and new lists that still hold the same parent, child and RsTreeNode objects.
 */
using ZalmeVan.Geometry;
using OpenTK;
using System;
using System.Collections.Generic;

namespace UrbanFabricSynthesis.SynthesisTreeEssentials
{
    public class SynthesisTreeNode
    {
        #region fields
        private int _index;
        public int Idx
        {
            get { return _index; }
            set { _index = value; }
        }
        private double _length;
        public double Length
        {
            get { return _length; }
            set { _length = value; }
        }
        private double _angleRelativeDeg;
        public double AngleRelativeDeg
        {
            get { return _angleRelativeDeg; }
            set { _angleRelativeDeg = value; }
        }
        /// <summary>
        /// Heading in degrees: the parent's absolute angle plus this node's relative angle. It is
        /// not wrapped, so it can pass 360 down a long chain.
        /// </summary>
        private double _angleAbsoluteDeg;
        private int _nChildren;
        public int NChildren
        {
            get { return _nChildren; }
            set { _nChildren = value; }
        }
        /// <summary>
        /// Stays true until a constructor sees a positive child count.
        /// </summary>
        private bool _closed = true;
        public bool Closed
        {
            get { return _closed; }
            set { _closed = value; }
        }
        private int _level;
        public int Level
        {
            get { return _level; }
            set { _level = value; }
        }
        public SynthesisTreeNode Parent { get; set; }
        public List<SynthesisTreeNode> Children { get; set; }
        public Line2D StreetSegment { get; set; }
        public bool RandomAngle { get; set; }
        public bool RandomChildren { get; set; }
        public bool RandomLength { get; set; }
        public bool isRoot { get; set; }

		private int _treeIdx = -1;
		public int TreeIdx 
        { 
            get { return _treeIdx; }
            set { _treeIdx = value; }
        }
        
        private CustomizedParameters _pars;
        public CustomizedParameters pars
        {
            get { return _pars; }
            set { _pars = value; }
        }

        private List<RsTreeNode> _rsTreeNodes;
		public List<RsTreeNode> RsTreeNodes 
		{
			get { return _rsTreeNodes; }
			set { _rsTreeNodes = value; }
		}

		private int _parcelWidth;
		private int _scalingFactor;
		private double _splitRate;


		public static readonly SynthesisTreeNode EmptyNode;
        #endregion
        /// <summary>
        /// Index and level of -1 mark a node not yet placed in a tree.
        /// </summary>
        public SynthesisTreeNode()
        {
            _index = -1;
            _level = -1;
            Parent = null;
            StreetSegment = new Line2D();
            Children = new List<SynthesisTreeNode>();

			_rsTreeNodes = new List<RsTreeNode>();
			Closed = true;
        }

        /// <summary>
        /// Level is one more than the parent's, or 0 without one. The node links to its parent only
        /// through Parent and is not added to the parent's Children. The child count is trimmed
        /// against the angle before the heading and segment are derived. With nChildren of 0 or
        /// less, Children stays null.
        /// </summary>
        public SynthesisTreeNode(
            int index,
            double length,
            double angle,
            int nChildren,
            SynthesisTreeNode parent
            )
        {
            _index = index;
            _level = parent!=null ? parent._level+1 : 0;
            _length = length;
            _angleRelativeDeg = angle;
            _nChildren = nChildren;
            Parent = parent;
            if (_nChildren > 0)
            {
                _closed = false;
                Children = new List<SynthesisTreeNode>();
            }
            CheckNumberOfChildrenAgainstAngle();
            SetAbsoluteAngleFromRelative();
            InitializeStreetSegment();
			_rsTreeNodes = new List<RsTreeNode>();
		}

        /// <summary>
        /// Uses the parameter limits as fixed values: length _maxLength, relative angle _angleRange
        /// and child count _nChildren. parameter must be non-null.
        /// </summary>
        public SynthesisTreeNode(int index,CustomizedParameters parameter, SynthesisTreeNode parent)
        {
            _index = index;
            _pars = parameter;
            _level = parent != null ? parent._level + 1 : 0;
            _length = _pars._maxLength;
            _angleRelativeDeg = _pars._angleRange;
            _nChildren = _pars._nChildren;
            Parent = parent;
            if (_nChildren > 0)
            {
                _closed = false;
                Children = new List<SynthesisTreeNode>();
            }
            CheckNumberOfChildrenAgainstAngle();
            SetAbsoluteAngleFromRelative();
            InitializeStreetSegment();

			_parcelWidth = _pars._parcelWidth;
			_scalingFactor = _pars._scalingFactor;
			_splitRate = _pars._splitRate;
			_rsTreeNodes = new List<RsTreeNode>();
		}
		/// <summary>
		/// Without a parent the node gets index 0, level 0 and 3 children. With a parent whose
		/// Children exists, the index is the parent's index plus the child count plus one, e.g. 4 +
		/// 2 + 1 = 7, but the node is not added to that list. Only when the list is missing is it
		/// created with this node in it. The relative angle stays 0, so the trimming check never
		/// changes the inherited count.
		/// </summary>
		public SynthesisTreeNode(SynthesisTreeNode parent, Line2D streetSeg)
        {
            this.StreetSegment = streetSeg;
			_rsTreeNodes = new List<RsTreeNode>();
            this.Parent = parent;
            if (this.Parent == null)
            {
                _index = 0;
                _nChildren = 3;
                _level = 0;
            }
            else
            {
                if (this.Parent.Children != null)
                {
                    _index = this.Parent._index + this.Parent.Children.Count + 1;
                    _level = this.Parent._level + 1;
                }
                else
                {
                    this.Parent.Children = new List<SynthesisTreeNode>();
                    this.Parent.Children.Add(this);
                    _index = this.Parent._index + 1;
                    _level = this.Parent._level + 1;
                }
                _nChildren = this.Parent._nChildren;
            }
            
            if (_nChildren > 0)
            {
                _closed = false;
                Children = new List<SynthesisTreeNode>();
            }
            this._length = streetSeg.Length;
            this._angleAbsoluteDeg = GeoAlgorithms2D.RadianToDegree(streetSeg.Angle);
            CheckNumberOfChildrenAgainstAngle();
			_rsTreeNodes = new List<RsTreeNode>();
        }

        /// <summary>
        /// Makes new Children and RsTreeNodes lists holding the same objects, plus a new Line2D
        /// with the same end points, so moving an end of the copy leaves the source's segment
        /// alone. Parent is shared, and the source's children still name the source as their
        /// parent.
        /// </summary>
        public SynthesisTreeNode(SynthesisTreeNode source)
        {
            this.pars = source.pars;
            this._index=source.Idx;
            this._length=source.Length;
            // Both the relative and the absolute angle are copied from the source.
            this._angleAbsoluteDeg=source._angleAbsoluteDeg;
            this._angleRelativeDeg=source.AngleRelativeDeg;
            this._nChildren=source.NChildren;
            this.Parent=source.Parent;
            this._level=source.Level;
            this.Children=new List<SynthesisTreeNode>();
            foreach (var item in source.Children ?? new List<SynthesisTreeNode>())
            {
                this.Children.Add(item);
            }
            this.TreeIdx = source.TreeIdx;
            this.StreetSegment=new Line2D(source.StreetSegment.Start,source.StreetSegment.End);
            this.Closed=source.Closed;
            this.isRoot=source.isRoot;
            this.RandomAngle=source.RandomAngle;
            this.RandomChildren=source.RandomChildren;
            this.RandomLength=source.RandomLength;
            this._parcelWidth = source._parcelWidth;
            this._scalingFactor = source._scalingFactor;
            this._splitRate = source._splitRate;
            this._rsTreeNodes = new List<RsTreeNode>();
            foreach (var item in source._rsTreeNodes)
            {
                this._rsTreeNodes.Add(item);
            }

        }
        /// <summary>
        /// Starts at the parent's end point and walks _length along the parent's heading plus this
        /// node's relative angle. Parent heading 80 plus relative 30 gives 110 degrees, so length
        /// 10 from (0,0) ends near (-3.42, 9.40). C#'s % keeps the sign of a negative sum. Without
        /// a parent the segment is left as it was.
        /// </summary>
        private void InitializeStreetSegment()
        {
            if (Parent != null)
            {
                var start = Parent.StreetSegment.End;
                double rad = GeoAlgorithms2D.DegreeToRadian((
                    Parent._angleAbsoluteDeg + _angleRelativeDeg) % 360);
                double x = start.X + this._length * Math.Cos(rad);
                double y = start.Y + this._length * Math.Sin(rad);
                Vector2d end = new Vector2d(x, y);
                this.StreetSegment = new Line2D(start, end);
            }
        }

        private void SetAbsoluteAngleFromRelative()
        {
            if (Parent != null)
            {
                _angleAbsoluteDeg = _angleRelativeDeg + Parent._angleAbsoluteDeg;
            }
            else
            {
                _angleAbsoluteDeg = _angleRelativeDeg;
            }
        }
        /// <summary>
        /// When the children fanned out at this angle would span 360 degrees or more, the count
        /// becomes floor(360 / angle) - 1. Angle 100 with 4 children gives 400, so the count drops
        /// to 2. Zero or negative angles never trigger it, and an angle of 200 or more brings the
        /// count to 0 or below.
        /// </summary>
        private void CheckNumberOfChildrenAgainstAngle()
        {
            if (_nChildren * AngleRelativeDeg >= 360)
            {
                _nChildren = (int)Math.Floor(360 / AngleRelativeDeg) - 1;
            }
        }

        /// <summary>
        /// Next(0, 2) returns 0 or 1, which maps to -1 or +1.
        /// </summary>
        private int RandomPositveNegative()
        {
            System.Random rnd = new System.Random();
            return rnd.Next(0, 2) * 2 - 1;
        }

        public void UpdateParametersByParcels()
        {
            
        }
        /// <summary>
        /// Returns a copy made by the copy constructor, so the clone shares its parent, children
        /// and RsTreeNode objects with this node.
        /// </summary>
        public object Clone()
        {
            return new SynthesisTreeNode(this);
        }
    }
}
