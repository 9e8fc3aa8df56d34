using System.Collections.Generic;
using Tektosyne.Geometry;

namespace ZalmeVan.Evaluation
{
    // A street-graph node: its point, whether it may still grow, and its neighbours.
    public class GNode
    {
        public GNode(PointD point, bool active) { Point = point; Active = active; }

        public PointD Point { get; set; }
        public bool Active { get; set; }
        public int Connectivity { get; set; }
        public IList<PointD> Neighbours { get; set; }
    }
}
