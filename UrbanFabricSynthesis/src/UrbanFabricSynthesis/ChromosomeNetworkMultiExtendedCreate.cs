using System.Collections.Generic;
using System.Linq;
using OptimizationGH;
using ZalmeVan.Geometry;

namespace UrbanFabricSynthesis
{
    internal partial class ChromosomeNetworkMultiExtended
    {
        // The faces enclosed by the street network, from the minimum block area up. Each block's
        // edges are mapped to the instruction nodes whose streets they lie on.
        List<Poly2D> CreateBlocks()
        {
            var nodes = NodeEdgeMap.Keys.ToList();
            var nodeStreets = NodeEdgeMap.Values.Select(e => new Line2D(e.Source, e.Target)).ToList();
            var streets = Network.Edges.Select(e => new Line2D(e.Source, e.Target)).ToArray();
            var blocks = Subdivision.FromLines(streets, 0).ToPolygons().Select(f => new Poly2D(f)).Where(b => b.Area >= _pars._minBlockArea).ToList();

            foreach (var block in blocks)
            {
                var edgeNodes = new Dictionary<int, InstructionNodeAbsolute>();
                for (int k = 0; k < block.Edges.Count; k++)
                {
                    int street = BlockEdges.StreetIndex(block.Edges[k], nodeStreets, 1e-6);
                    if (street >= 0)
                        edgeNodes.Add(k, nodes[street]);
                }
                BlockEdgeIdxInsNodeMap.Add(block, edgeNodes);
                BlockInstNodesMap.Add(block, edgeNodes.Values.Distinct().ToList());
            }
            return blocks;
        }
    }
}
