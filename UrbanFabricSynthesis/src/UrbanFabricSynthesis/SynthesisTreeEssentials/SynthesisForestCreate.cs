using System.Collections.Generic;
using System.Linq;
using ZalmeVan.Geometry;

namespace UrbanFabricSynthesis.SynthesisTreeEssentials
{
    partial class SynthesisForest
    {
        // The faces enclosed by the forest's streets and borders, from the minimum block area up.
        public List<Poly2D> CreateBlocks()
        {
            var streets = _synthesisForestGeometry.Edges.Select(e => new Line2D(e.Source, e.Target)).ToArray();
            return Subdivision.FromLines(streets, 0).ToPolygons().Select(f => new Poly2D(f)).Where(b => b.Area >= parameters._minBlockArea).ToList();
        }
    }
}
